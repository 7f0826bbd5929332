using ZenvaRa.Prestamos.Shared.Enums;

namespace ZenvaRa.Prestamos.Shared.Entities;

/// <summary>
/// One scheduled instalment of a loan; the scheduled amounts stay as projected while the
/// accumulators below change with each partial payment.
/// </summary>
public class CuotaAmortizacion
{
    public long IdCuota { get; set; }
    public long IdPrestamo { get; set; }
    public int NumeroCuota { get; set; }
    public DateTime FechaVencimiento { get; set; }

    // Valores Originalmente Proyectados (No varían dinámicamente durante el ciclo de vida)
    public decimal MontoCapitalProgramado { get; set; }
    public decimal MontoInteresProgramado { get; set; }
    public decimal MontoComisionYSeguro { get; set; }
    public decimal CuotaTotalProgramada { get; set; }

    // Acumuladores Operativos (Modificados por los pagos parciales de la cuota)
    public decimal MontoMoraAcumulado { get; set; }
    public decimal TotalPagadoAcumulado { get; set; }
    /// <summary>
    /// Outstanding principal after this instalment; unlike the scheduled amounts it is meant to
    /// move with payments.
    /// </summary>
    public decimal SaldoInsolutoRestante { get; set; }

    public bool EstaPagada { get; set; }
    /// <summary>
    /// Null until the instalment is fully settled, together with EstaPagada.
    /// </summary>
    public DateTime? FechaLiquidacionTotal { get; set; }

    public virtual Prestamo? Prestamo { get; set; }
    /// <summary>
    /// Each payment applied to this instalment; the collection starts empty, never null.
    /// </summary>
    public virtual ICollection<PagoCuotaPrestamo> Pagos { get; set; } = new List<PagoCuotaPrestamo>();
}
