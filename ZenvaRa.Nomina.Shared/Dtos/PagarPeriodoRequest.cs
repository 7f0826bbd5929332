namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Parámetros para ejecutar el pago de neto al colaborador.
/// </summary>
public record PagarPeriodoRequest(
    long IdPeriodo,
    long IdCuentaBancariaTesoreria,
    int  IdCuentaPasivoSueldos = 203
);
