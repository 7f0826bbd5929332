namespace ZenvaRa.Compras.Shared.Entities;

/// <summary>
/// Detalle de ítem averiado o retornado en una Devolución de Compra.
/// </summary>
public class DetalleDevolucionCompra
{
    /// <summary>Identificador único.</summary>
    public long IdDetalleDevolucion { get; set; }

    /// <summary>Cabecera de devolución.</summary>
    public long IdDevolucion { get; set; }

    /// <summary>FK al producto retornado.</summary>
    public long? IdProducto { get; set; }

    /// <summary>FK opcional presentación.</summary>
    public long? IdPresentacion { get; set; }

    /// <summary>Descripción del ítem.</summary>
    public string DescripcionItem { get; set; } = null!;

    /// <summary>Cantidad neta devuelta.</summary>
    public int CantidadDevuelta { get; set; } = 1;

    /// <summary>Costo unitario reversado.</summary>
    public decimal CostoUnitarioReversado { get; set; } = 0m;

    /// <summary>Subtotal de crédito.</summary>
    public decimal Subtotal { get; set; } = 0m;
}
