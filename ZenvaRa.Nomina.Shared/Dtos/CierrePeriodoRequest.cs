namespace ZenvaRa.Nomina.Shared.Dtos;

/// <summary>
/// Parámetros para ejecutar el cierre contable de un período de nómina.
/// </summary>
public record CierrePeriodoRequest(
    long IdPeriodo,
    int  IdCuentaGastoSueldos      = 501,
    int  IdCuentaGastoAportes      = 502,
    int  IdCuentaPasivoRetenciones = 201,
    int  IdCuentaPasivoAportes     = 202,
    int  IdCuentaPasivoSueldos     = 203
);
