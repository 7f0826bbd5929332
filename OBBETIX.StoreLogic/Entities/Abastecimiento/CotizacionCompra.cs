/*
 * Purchase quote header from a supplier, with an estimated total, a platform commission, optional
 * shipping fields, a status and its detail lines.
 */
using OBBETIX.StoreLogic.Entities.Comercial;

namespace OBBETIX.StoreLogic.Entities.Abastecimiento;

public class CotizacionCompra
{
    public int IdCotizacion { get; set; }
    public int IdProveedor { get; set; }
    public string TipoDocumento { get; set; } = string.Empty;
    public string NumeroDocumento { get; set; } = string.Empty;
    public DateTime FechaEmision { get; set; } = DateTime.Now;
    public DateTime? FechaVencimiento { get; set; }
    public DateTime? FechaAlerta { get; set; }
    public DateTime? FechaSalida { get; set; }
    public DateTime? FechaLlegadaEstimada { get; set; }
    public decimal MontoTotalEstimado { get; set; }
    public decimal PorcentajeComisionPlataforma { get; set; }
    public decimal MontoComisionPlataforma { get; set; }
    /// <summary>
    /// Flag stored beside the shipping fields that follow, all of which are nullable and can stay
    /// empty.
    /// </summary>
    public bool IncluirDatosEnvio { get; set; }
    public string? TipoEnvio { get; set; }
    public string? AgenciaTransporte { get; set; }
    public string? NumeroGuia { get; set; }
    public string? DireccionDestino { get; set; }
    /// <summary>
    /// Defaults to an empty string, unlike CotizacionVenta, whose status defaults to PENDIENTE.
    /// </summary>
    public string Estado { get; set; } = string.Empty;
    public string? Observaciones { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    /// <summary>
    /// Under the context's mapping, deleting a quote cascades to its lines.
    /// </summary>
    public Proveedor Proveedor { get; set; } = null!;
    public ICollection<DetalleCotizacionCompra> Detalles { get; set; } = new List<DetalleCotizacionCompra>();
}
