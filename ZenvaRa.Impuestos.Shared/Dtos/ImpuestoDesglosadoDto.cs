namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// Una línea del desglose por tasa, con las cuentas contables de la tasa.
/// </summary>
public record ImpuestoDesglosadoDto(
    string Codigo,
    string Descripcion,
    decimal Porcentaje,
    decimal BaseImponible,
    decimal MontoImpuesto,
    decimal PorcentajeRetencion,
    decimal MontoRetencion,
    int? IdCuentaFinancieraPasivo,
    int? IdCuentaFinancieraCredito);
