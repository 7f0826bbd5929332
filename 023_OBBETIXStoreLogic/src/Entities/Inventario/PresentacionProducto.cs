namespace OBBETIX.StoreLogic.Entities.Inventario;

public class PresentacionProducto
{
    public int IdPresentacion { get; set; }
    public int IdProducto { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public string? CodigoBarras { get; set; }
    /// <summary>Unidades base que contiene la presentación.</summary>
    public int Unidades { get; set; } = 1;
    public decimal PrecioCompra { get; set; }
    public bool EsPrecioPorcentaje { get; set; }
    public decimal PorcentajeGanancia { get; set; }
    public decimal PrecioVentaFijo { get; set; }
    public decimal PrecioVentaFinal { get; set; }
    public decimal GananciaBruta { get; set; }
    public int TipoFormulaMargen { get; set; } = 1;
    public bool PrecioModificadoManualmente { get; set; }
    public bool Estado { get; set; } = true;

    public Producto Producto { get; set; } = null!;
}
