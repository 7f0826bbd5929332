/*
 * Writes a collection to a new .xlsx workbook with one sheet: a bold grey header row built from
 * the column definitions, then one row per item filled by each column's ValueSelector. Files go
 * under LocalApplicationData/ObbetixPOS_Data/Exportaciones/<module>/<prefix>_<timestamp>.xlsx, and
 * the full path is returned. The work runs synchronously and is wrapped in a completed task.
 */
using ClosedXML.Excel;

namespace OBBETIX.Desktop.Services.Export;

public class ExcelExportService : IExcelExportService
{
    private static readonly string ExportBasePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ObbetixPOS_Data",
        "Exportaciones");

    public Task<string> ExportAsync<T>(
        IEnumerable<T> data,
        IReadOnlyList<ExcelExportColumn<T>> columns,
        string fileNamePrefix,
        string moduleFolder = "General")
    {
        Directory.CreateDirectory(ExportBasePath);

        var moduleDir = Path.Combine(ExportBasePath, SanitizeSegment(moduleFolder));
        Directory.CreateDirectory(moduleDir);

        // The timestamp has one-second resolution, so two exports with the same prefix and module
        // in the same second get the same path.
        var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        var safeName = $"{SanitizeSegment(fileNamePrefix)}_{timestamp}.xlsx";
        var outputPath = Path.Combine(moduleDir, safeName);

        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Datos");

        for (var i = 0; i < columns.Count; i++)
            sheet.Cell(1, i + 1).Value = columns[i].Header;

        var row = 2;
        foreach (var item in data)
        {
            for (var col = 0; col < columns.Count; col++)
            {
                var column = columns[col];
                var cell = sheet.Cell(row, col + 1);
                cell.Value = XLCellValue.FromObject(column.ValueSelector(item));

                if (!string.IsNullOrWhiteSpace(column.NumberFormat))
                    cell.Style.NumberFormat.Format = column.NumberFormat;
            }

            row++;
        }

        var headerRange = sheet.Range(1, 1, 1, columns.Count);
        headerRange.Style.Font.Bold = true;
        headerRange.Style.Fill.BackgroundColor = XLColor.LightGray;
        sheet.Columns().AdjustToContents();

        workbook.SaveAs(outputPath);
        return Task.FromResult(outputPath);
    }

    /// <summary>
    /// Produces a single file or folder name. Blank input becomes "Export", and invalid filename
    /// characters, including path separators, become '_'; for example, "Caja/Ventas" gives
    /// "Caja_Ventas".
    /// </summary>
    private static string SanitizeSegment(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "Export";

        var invalidChars = Path.GetInvalidFileNameChars();
        return new string(value.Trim().Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
    }
}
