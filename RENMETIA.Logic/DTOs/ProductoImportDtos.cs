/*
 * Request, result and per-row error types for a product import from a file. The batch size
 * defaults to 250, and each error records its row number.
 */
namespace RENMETIA.Logic.DTOs;

public class ProductoImportRequest
{
    public string FilePath { get; set; } = string.Empty;
    public int BatchSize { get; set; } = 250;
}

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
