namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Detalle de un método de pago aplicado en un movimiento.
/// </summary>
public record DetallePagoMovimientoDto(
    int IdFormaPago,
    string FormaPagoNombre,
    string MonedaCodigo,
    decimal TasaCambio,
    decimal Monto,
    decimal MontoBase,
    long IdCuentaBancaria,
    string? Referencia = null
);
