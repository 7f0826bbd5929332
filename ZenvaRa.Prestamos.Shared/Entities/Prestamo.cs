using ZenvaRa.Prestamos.Shared.Enums;

namespace ZenvaRa.Prestamos.Shared.Entities;

/// <summary>
/// A loan to or from a customer, supplier or other counterparty, owning its instalment schedule and
/// payments.
/// </summary>
public class Prestamo
{
    public long IdPrestamo { get; set; }
    public Guid? IdEmpresa { get; set; }

    // Clasificación del Flujo
    public TipoPrestamo TipoPrestamo { get; set; }
    public long? IdTercero { get; set; }               // Cliente/proveedor del catálogo externo
    /// <summary>
    /// Used for the counterparty name when IdTercero is null.
    /// </summary>
    public string? NombreContraparteExterno { get; set; } // Razón cuando IdTercero es null (proveedor/empleado sin Id de catálogo)
    /// <summary>
    /// Links the reciprocal loan, for example a payable generated from a receivable.
    /// </summary>
    public long? IdPrestamoOrigen { get; set; }        // Recíproco enlazado (Ej: CXP generada por una cxc)

    // Configuración de Capital y Tasa
    public decimal MontoPrincipal { get; set; }
    public decimal TasaInteresAnualPorcentual { get; set; }
    public TipoTasaInteres TipoTasa { get; set; } = TipoTasaInteres.Efectiva;
    public MetodoAmortizacion MetodoAmortizacion { get; set; }
    public PeriodicidadCuota Periodicidad { get; set; } = PeriodicidadCuota.Mensual;
    /// <summary>
    /// Number of instalments the schedule is built with, one per period of Periodicidad.
    /// </summary>
    public int CantidadCuotasTotal { get; set; }

    // Ciclo de Vida en Fechas
    public DateTime FechaDesembolsoUtc { get; set; } = DateTime.UtcNow;
    public DateTime FechaPrimerVencimiento { get; set; }
    public EstadoPrestamo Estado { get; set; }

    // Amarres Contables y Moneda
    public string MonedaCodigo { get; set; } = "USD";
    public int? IdMovimientoFinanzasDesembolso { get; set; }
    /// <summary>
    /// Separate accounts for principal, interest, late fees and bank let each payment component
    /// post to its own account.
    /// </summary>
    public int IdCuentaFinancieraPrincipal { get; set; }
    public int IdCuentaFinancieraIntereses { get; set; }
    public int IdCuentaFinancieraMora { get; set; }
    public int IdCuentaFinancieraBanco { get; set; }
    public string? Observaciones { get; set; }

    // Auditoría
    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;
    public string IdUsuarioCreacion { get; set; } = string.Empty;
    public DateTime? FechaModificacionUtc { get; set; }

    // Propiedades de Navegación
    public virtual ICollection<CuotaAmortizacion> Cuotas { get; set; } = new List<CuotaAmortizacion>();
    public virtual ICollection<PagoCuotaPrestamo> Pagos { get; set; } = new List<PagoCuotaPrestamo>();
}
