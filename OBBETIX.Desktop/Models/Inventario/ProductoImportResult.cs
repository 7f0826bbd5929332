/*
 * Counts from a product import plus per-row errors; Errores starts as an empty list, each error
 * holding a row number and message.
 */
namespace OBBETIX.Desktop.Models.Inventario;

public class ProductoImportResult
{
    public int TotalRowsRead { get; set; }
    public int ProductosInsertados { get; set; }
    public int CategoriasCreadas { get; set; }
    public List<ProductoImportError> Errores { get; set; } = new();
}

public class ProductoImportError
{
    public int RowNumber { get; set; }
    public string Message { get; set; } = string.Empty;
}
