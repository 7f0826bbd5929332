/*
 * Stores a purchase order with its lines and states; orders start as BORRADOR and can point
 * through IdCompraGenerada to the purchase generated from them. Unlike Compra, its status is
 * EstadoOrdenCompra, which has transit, customs and partial-receipt steps.
 */
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Entities;

public class OrdenCompra
{
    public long IdOrdenCompra { get; set; }
    public long IdEmpresa { get; set; }
    public long IdProveedor { get; set; }
    public long IdUsuario { get; set; }

    public string NumeroOrden { get; set; } = string.Empty;
    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCANCIA;
    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime? FechaEstimadaEntrega { get; set; }

    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    
    /// <summary>
    /// Subtotal, tax and estimated total are stored values, not computed in this class.
    /// </summary>
    public decimal Subtotal { get; set; }
    public decimal MontoImpuesto { get; set; }
    public decimal TotalEstimado { get; set; }

    public EstadoOrdenCompra Estado { get; set; } = EstadoOrdenCompra.BORRADOR;
    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
    public string? IdPaisOrigenAduanero { get; set; }

    public string? Observaciones { get; set; }
    public long? IdCompraGenerada { get; set; }

    public List<DetalleOrdenCompra> Detalles { get; set; } = new();
}

public class DetalleOrdenCompra
{
    public long IdDetalleOrden { get; set; }
    public long IdOrdenCompra { get; set; }
    public OrdenCompra OrdenCompra { get; set; } = null!;

    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionItem { get; set; } = string.Empty;

    public int CantidadPedida { get; set; }
    /// <summary>
    /// Each line keeps ordered and received quantities apart; the received quantity stays 0 until
    /// something sets it.
    /// </summary>
    public int CantidadRecibida { get; set; }
    public decimal CostoUnitarioPactado { get; set; }
    public decimal Subtotal { get; set; }
}
