using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Dtos;

/// <summary>
/// Resultado matemático determinístico devuelto por el Módulo de Impuestos al procesar una factura.
/// </summary>
public record ResultadoCalculoImpuestoDto(
    decimal TotalExento,
    decimal TotalBaseImponible,
    decimal TotalImpuestos,
    decimal TotalRetenciones,
    decimal TotalBruto,
    decimal TotalNetoConRetenciones,
    List<ImpuestoDesglosadoDto> Desglose
);
