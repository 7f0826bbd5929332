using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Entities;

/// <summary>
/// Orden de Compra emitida hacia proveedor.
/// </summary>
public class OrdenCompra
{
    /// <summary>Identificador único de la orden de compra.</summary>
    public long IdOrdenCompra { get; set; }

    /// <summary>Empresa que emite la orden.</summary>
    public long IdEmpresa { get; set; }

    /// <summary>Número físico de la orden de compra.</summary>
    public string NumeroOrden { get; set; } = null!;

    /// <summary>ID del proveedor.</summary>
    public long IdProveedor { get; set; }

    /// <summary>ID del usuario que emite.</summary>
    public long IdUsuario { get; set; }

    /// <summary>Naturaleza de la compra.</summary>
    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCADERIA;

    /// <summary>Fecha de emisión.</summary>
    public DateTime FechaEmision { get; set; }

    /// <summary>Fecha estimada de entrega/recepción.</summary>
    public DateTime? FechaEstimadaEntrega { get; set; }

    /// <summary>Código ISO de moneda.</summary>
    public string MonedaCodigo { get; set; } = "USD";

    /// <summary>Tasa pactada.</summary>
    public decimal TasaCambio { get; set; } = 1.0m;

    // ============================================================
    // DATOS DE TRANSPORTE INTERNACIONAL Y ADUANAS
    // ============================================================

    /// <summary>Empresa transportista o consolidadora.</summary>
    public string? EmpresaTransporte { get; set; }

    /// <summary>Número de guía o tracking de carga.</summary>
    public string? NumeroGuiaTracking { get; set; }

    /// <summary>País de origen aduanero.</summary>
    public int? IdPaisOrigenAduanero { get; set; }

    /// <summary>Estado actual de la orden.</summary>
    public EstadoOrdenCompra Estado { get; set; } = EstadoOrdenCompra.BORRADOR;

    /// <summary>Total base estimado (Σ Detalles).</summary>
    public decimal Subtotal { get; set; } = 0m;

    /// <summary>Impuesto estimado del proveedor.</summary>
    public decimal MontoImpuesto { get; set; } = 0m;

    /// <summary>Total general proyectado.</summary>
    public decimal TotalEstimado { get; set; } = 0m;

    /// <summary>Observaciones logísticas o comerciales.</summary>
    public string? Observaciones { get; set; }

    /// <summary>Compra generada al facturar la orden.</summary>
    public long? IdCompraGenerada { get; set; }

    // Navegación
    public List<DetalleOrdenCompra> Detalles { get; set; } = new();
}
