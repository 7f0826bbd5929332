/*
 * Turns any sequence of objects into an in-memory .xlsx file with one worksheet, which holds a
 * styled table of the items with columns fitted to their content, and returns the file as bytes.
 */
using ClosedXML.Excel;
using System.Collections.Generic;
using System.IO;

namespace ZenvaRa.Utilities.Excel;

public class ExcelExportService : IExcelExportService
{
    public byte[] ExportarAExcel<T>(IEnumerable<T> datos, string nombreHoja = "Reporte")
    {
        using var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add(nombreHoja);

        // ClosedXML builds the header row from the members of T and writes one row per item.
        worksheet.Cell(1, 1).InsertTable(datos).Theme = XLTableTheme.TableStyleLight1;
        worksheet.Columns().AdjustToContents();

        using var memoryStream = new MemoryStream();
        workbook.SaveAs(memoryStream);

        return memoryStream.ToArray();
    }
}
