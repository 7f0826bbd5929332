namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// Documento a calcular: sus renglones por código de tasa y si se aplica retención de IVA. Un
/// porcentaje personalizado tiene prioridad sobre el de la configuración fiscal.
/// </summary>
public record CalculoImpuestoRequest(
    Guid IdEmpresa,
    List<ItemCalculoImpuestoRequest> Items,
    bool AplicarRetencionIva = false,
    decimal? PorcentajeRetencionIvaPersonalizado = null);

public record ItemCalculoImpuestoRequest(
    string CodigoTasa,
    decimal MontoBase,
    bool EsExento = false);
