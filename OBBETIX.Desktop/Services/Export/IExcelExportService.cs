/*
 * Defines the export contract: each column pairs a header with a per-item value selector and an
 * optional number format for its cells.
 */
namespace OBBETIX.Desktop.Services.Export;

public sealed record ExcelExportColumn<T>(
    string Header,
    Func<T, object?> ValueSelector,
    string? NumberFormat = null);

public interface IExcelExportService
{
    Task<string> ExportAsync<T>(
        IEnumerable<T> data,
        IReadOnlyList<ExcelExportColumn<T>> columns,
        string fileNamePrefix,
        string moduleFolder = "General");
}
