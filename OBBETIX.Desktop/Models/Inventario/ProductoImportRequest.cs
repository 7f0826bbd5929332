/*
 * Import settings: a file path and a batch size defaulting to 250.
 */
namespace OBBETIX.Desktop.Models.Inventario;

public class ProductoImportRequest
{
    public string FilePath { get; set; } = string.Empty;
    public int BatchSize { get; set; } = 250;
}
