/*
 * Carries the data to register a purchase order: supplier, user, type, dates, currency and rate,
 * optional shipping fields, and its lines. Company defaults to 1, type to MERCANCIA, currency to
 * USD with rate 1.0, and emission date to UTC creation time.
 */
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.DTOs;

public class RegistrarOrdenCompraDTO
{
    public long IdEmpresa { get; set; } = 1; 
    public long IdProveedor { get; set; }
    public long IdUsuario { get; set; }

    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCANCIA;
    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime? FechaEstimadaEntrega { get; set; }

    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    
    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
    public string? IdPaisOrigenAduanero { get; set; }
    public string? Observaciones { get; set; }

    public List<RegistrarDetalleOrdenDTO> Detalles { get; set; } = new();
}

public class RegistrarDetalleOrdenDTO
{
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionItem { get; set; } = string.Empty;
    /// <summary>
    /// Quantity and agreed unit cost both stay 0 when not sent.
    /// </summary>
    public int CantidadPedida { get; set; }
    public decimal CostoUnitarioPactado { get; set; }
}
