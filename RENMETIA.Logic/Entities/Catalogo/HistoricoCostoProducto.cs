/*
 * One recorded change of a product's purchase price or margin, with the before and after values,
 * its local time and user; the catalogue service writes these on product updates.
 */
namespace RENMETIA.Logic.Entities.Catalogo;

public class HistoricoCostoProducto
{
    public int IdHistorico { get; set; }
    public int IdProducto { get; set; }
    public Producto? Producto { get; set; }

    public DateTime FechaCambio { get; set; } = DateTime.Now;
    public decimal PrecioCompraAnterior { get; set; }
    public decimal PrecioCompraNuevo { get; set; }
    public decimal MargenAnterior { get; set; }
    public decimal MargenNuevo { get; set; }
    public string Usuario { get; set; } = string.Empty;
}
