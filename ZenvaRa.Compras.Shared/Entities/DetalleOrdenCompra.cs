namespace ZenvaRa.Compras.Shared.Entities;

/// <summary>
/// Detalle de ítem solicitado en una Orden de Compra.
/// </summary>
public class DetalleOrdenCompra
{
    /// <summary>Identificador único.</summary>
    public long IdDetalleOrden { get; set; }

    /// <summary>Cabecera de la orden.</summary>
    public long IdOrdenCompra { get; set; }

    /// <summary>FK al producto físico.</summary>
    public long? IdProducto { get; set; }

    /// <summary>FK opcional presentación.</summary>
    public long? IdPresentacion { get; set; }

    /// <summary>Descripción del ítem.</summary>
    public string DescripcionItem { get; set; } = null!;

    /// <summary>Cantidad solicitada al proveedor.</summary>
    public int CantidadPedida { get; set; } = 1;

    /// <summary>Costo unitario pactado.</summary>
    public decimal CostoUnitarioPactado { get; set; } = 0m;

    /// <summary>Subtotal extendido.</summary>
    public decimal Subtotal { get; set; } = 0m;
}
