/*
 * Purchase header for a supplier order. It holds document identity, a registration date plus
 * optional shipping and settlement dates, order and payment status strings, and money totals, with
 * navigations to the supplier, the recording user and the detail lines.
 */
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.StoreLogic.Entities.Abastecimiento;

public class Compra
{
    public int IdCompra { get; set; }
    public int IdProveedor { get; set; }
    public int IdUsuario { get; set; }
    public string TipoDocumento { get; set; } = string.Empty;
    public string NumeroDocumento { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to the local clock at construction, which also runs when EF materializes a row
    /// before it overwrites the value.
    /// </summary>
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
    public DateTime? FechaVencimiento { get; set; }
    public DateTime? FechaRecepcion { get; set; }
    public DateTime? FechaDespacho { get; set; }
    public DateTime? FechaEstimadaLlegada { get; set; }
    public DateTime? FechaLiquidacion { get; set; }
    public int? DiasEstimadosEntrega { get; set; }
    public string? EmpresaEnvio { get; set; }
    public string? NumeroGuiaSeguimiento { get; set; }
    public string? PaisOrigen { get; set; }
    public string? PaisDestino { get; set; }
    public string EstadoOrden { get; set; } = string.Empty;
    public string EstadoPago { get; set; } = string.Empty;
    public decimal MontoTotalFactura { get; set; }
    public decimal MontoPagado { get; set; }
    /// <summary>
    /// Stored rather than computed from MontoTotalFactura and MontoPagado, and nothing in this
    /// class keeps it in step with them.
    /// </summary>
    public decimal MontoPendiente { get; set; }
    public decimal TotalCostosAdicionales { get; set; }
    public decimal PorcentajeComisionPlataforma { get; set; }
    public decimal MontoComisionPlataforma { get; set; }
    public string? MetodoProrrateoPredeterminado { get; set; }
    public string? Observaciones { get; set; }

    /// <summary>
    /// The null! initializers only silence the compiler: these references stay null until EF
    /// populates them, for example through Include.
    /// </summary>
    public Proveedor Proveedor { get; set; } = null!;
    public Usuario Usuario { get; set; } = null!;
    public ICollection<DetalleCompra> Detalles { get; set; } = new List<DetalleCompra>();
}
