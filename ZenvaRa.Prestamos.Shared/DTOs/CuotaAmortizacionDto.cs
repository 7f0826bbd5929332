namespace ZenvaRa.Prestamos.Shared.DTOs;

/// <summary>
/// Estado proyectado e integrado de una cuota de la tabla de amortización configurada y ejecutada.
/// </summary>
public record CuotaAmortizacionDto(
    long IdCuota,
    long IdPrestamo,
    int NumeroCuota,
    DateTime FechaVencimiento,
    decimal MontoCapitalProgramado,
    decimal MontoInteresProgramado,
    decimal CuotaTotalProgramada,
    decimal MontoMoraAcumulado,
    decimal TotalPagadoAcumulado,
    decimal SaldoInsolutoRestante,
    bool EstaPagada,
    DateTime? FechaLiquidacionTotal,
    string EstadoCuota);
