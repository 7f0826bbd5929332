/*
 * Exports any sequence to Excel from typed column definitions and returns a string. The module
 * folder defaults to "General".
 */
namespace OBBETIX.Desktop.Services.Export;

public interface IExcelExportService
{
    Task<string> ExportAsync<T>(
        IEnumerable<T> data,
        IReadOnlyList<ExcelExportColumn<T>> columns,
        string fileNamePrefix,
        string moduleFolder = "General");
}
