/*
 * Records one payment against a loan installment, linking both the installment and its loan, and
 * splits the paid amount into capital, interest, late fee and commission, with currency and
 * creation audit data.
 */
namespace ZenvaRa.Prestamos.Shared.Entities;

public class PagoCuotaPrestamo
{
    public long IdPagoCuota { get; set; }
    public long IdCuota { get; set; }
    public long IdPrestamo { get; set; }

    /// <summary>
    /// Defaults to the UTC time the object is constructed, so a past payment needs this set
    /// explicitly.
    /// </summary>
    public DateTime FechaPagoUtc { get; set; } = DateTime.UtcNow;

    // Desglose Nativo del Flujo
    public decimal MontoTotalPagado { get; set; }
    public decimal MontoCapitalAplicado { get; set; }
    public decimal MontoInteresAplicado { get; set; }
    public decimal MontoMoraAplicado { get; set; }
    public decimal MontoComisionAplicado { get; set; }

    // Integración Sistémica Financiera
    public string MonedaCodigo { get; set; } = "USD";
    /// <summary>
    /// Defaults to 1.0000, alongside the USD default currency code.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1.0000m;
    public int IdCuentaBancaria { get; set; }
    public int? IdMovimientoFinanzasRef { get; set; } // Vinculación FK Soft con Finanzas
    public string ReferenciaPago { get; set; } = string.Empty;
    public string? Observaciones { get; set; }

    // Auditoría
    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;
    public string IdUsuarioCreacion { get; set; } = string.Empty;

    // Navegaciones
    public virtual CuotaAmortizacion? Cuota { get; set; }
    public virtual Prestamo? Prestamo { get; set; }
}
