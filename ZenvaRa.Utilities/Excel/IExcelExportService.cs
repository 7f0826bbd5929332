/*
 * Contract for exporting a sequence as Excel file bytes; the sheet name defaults to "Reporte".
 */
using System.Collections.Generic;

namespace ZenvaRa.Utilities.Excel;

public interface IExcelExportService
{
    byte[] ExportarAExcel<T>(IEnumerable<T> datos, string nombreHoja = "Reporte");
}
