/*
 * Builds price-list and quotation exports: two methods lay out an XLSX sheet cell by cell through
 * ClosedXML, and a third writes a one-page PDF whose bytes are assembled by hand. Each public
 * method runs its work inside Task.Run and passes the token only to Task.Run, so cancellation
 * takes effect only if it happens before the delegate starts. All three resolve the output path
 * the same way: they use the given path when it is not blank, otherwise a timestamped name in the
 * user's Documents folder, and they return the path written. The PDF path runs
 * GenerarPdfCotizacion, which passes every dynamic string through EscapePdfText.
 */
using ClosedXML.Excel;
using ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;
using RENMETIA.Logic.DTOs;
using RENMETIA.Logic.Entities.Configuracion;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIA.Desktop.Services.Export;

/// <summary>
/// Implementación de IRenmetiaExportService usando ClosedXML para Excel y un generador PDF nativo.
/// </summary>
public class RenmetiaExportService : IRenmetiaExportService
{
    /// <summary>
    /// Headers for extra currencies come from the first product's Monedas, but each row writes its
    /// own Monedas, so every product must list the same non-base currencies in the same order for
    /// values to sit under the right headers. Example: detallado with two non-base currencies gives
    /// 3 + 4 + 2×3 = 13 columns, and the public layout gives 3 + 1 + 2 = 6.
    /// </summary>
    public async Task<string> ExportarExcelAsync(List<ProductoPreciosMultimonedaDto> productos, ConfiguracionRenmetia config, bool detallado, string? rutaDestino = null, CancellationToken ct = default)
    {
        return await Task.Run(() =>
        {
            using var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("Lista de Precios");

            // Encabezado corporativo
            worksheet.Cell(1, 1).Value = config.NombreEmpresa;
            worksheet.Cell(1, 1).Style.Font.Bold = true;
            worksheet.Cell(1, 1).Style.Font.FontSize = 16;
            worksheet.Cell(1, 1).Style.Font.FontColor = XLColor.FromHtml("#059669");

            var fechaGeneracion = $"RIF/Doc: {config.DocumentoFiscal} | Generado: {DateTime.Now:dd/MM/yyyy HH:mm}";
            worksheet.Cell(2, 1).Value = fechaGeneracion;
            worksheet.Cell(2, 1).Style.Font.Italic = true;
            worksheet.Cell(2, 1).Style.Font.FontSize = 10;
            worksheet.Cell(2, 1).Style.Font.FontColor = XLColor.FromHtml("#64748b");

            // Determinar monedas extra del catálogo
            var monedasExtra = productos.FirstOrDefault()?.Monedas ?? new List<MonedaPrecioDto>();

            // Fila de Títulos (inicia en fila 4)
            int headerRow = 4;
            // Every header write uses colIndex++, so after each write colIndex already points at
            // the next free column.
            int colIndex = 1;

            worksheet.Cell(headerRow, colIndex++).Value = "Código";
            worksheet.Cell(headerRow, colIndex++).Value = "Producto";
            worksheet.Cell(headerRow, colIndex++).Value = "Categoría";
            
            var monedaBaseSimbolo = productos.FirstOrDefault()?.MonedaBaseSimbolo;
            // Falls back to "USD" in the headers when the list is empty or the first product has
            // no base code.
            var monedaBaseCodigo = productos.FirstOrDefault()?.MonedaBaseCodigo ?? "USD";

            // Columnas financieras en base
            if (detallado)
            {
                worksheet.Cell(headerRow, colIndex++).Value = $"Costo Base ({monedaBaseCodigo})";
                worksheet.Cell(headerRow, colIndex++).Value = "Margen %";
                worksheet.Cell(headerRow, colIndex++).Value = $"Precio Venta ({monedaBaseCodigo})";
                worksheet.Cell(headerRow, colIndex++).Value = $"Beneficio ({monedaBaseCodigo})";
            }
            else
            {
                worksheet.Cell(headerRow, colIndex++).Value = $"Precio Venta ({monedaBaseCodigo})";
            }

            // Columnas de monedas extras
            foreach (var m in monedasExtra.Where(x => !x.EsMonedaBase))
            {
                if (detallado)
                {
                    worksheet.Cell(headerRow, colIndex++).Value = $"Costo ({m.CodigoMoneda})";
                    worksheet.Cell(headerRow, colIndex++).Value = $"P. Venta ({m.CodigoMoneda})";
                    worksheet.Cell(headerRow, colIndex++).Value = $"Ganancia ({m.CodigoMoneda})";
                }
                else
                {
                    worksheet.Cell(headerRow, colIndex++).Value = $"P. Venta ({m.CodigoMoneda})";
                }
            }

            // Subtracts one because colIndex ends one past the last written column. Example: 6
            // headers leave colIndex at 7, so totalCols is 6.
            var totalCols = colIndex - 1;
            var headerRange = worksheet.Range(headerRow, 1, headerRow, totalCols);
            headerRange.Style.Font.Bold = true;
            headerRange.Style.Fill.BackgroundColor = XLColor.FromHtml("#059669");
            headerRange.Style.Font.FontColor = XLColor.White;
            headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            // Llenar datos
            int row = headerRow + 1;
            foreach (var prod in productos)
            {
                // Resets to column 1 so each row repeats the header order exactly.
                colIndex = 1;
                worksheet.Cell(row, colIndex++).Value = prod.Codigo;
                worksheet.Cell(row, colIndex++).Value = prod.Nombre;
                worksheet.Cell(row, colIndex++).Value = prod.CategoriaNombre;

                if (detallado)
                {
                    worksheet.Cell(row, colIndex++).Value = prod.PrecioCompraBase;
                    // Margen is multiplied by 100 for the "Margen %" column, so a stored 0.25
                    // shows as 25.
                    worksheet.Cell(row, colIndex++).Value = prod.Margen * 100m;
                    worksheet.Cell(row, colIndex++).Value = prod.PrecioVentaBase;
                    worksheet.Cell(row, colIndex++).Value = prod.BeneficioBase;
                }
                else
                {
                    worksheet.Cell(row, colIndex++).Value = prod.PrecioVentaBase;
                }

                foreach (var m in prod.Monedas.Where(x => !x.EsMonedaBase))
                {
                    if (detallado)
                    {
                        worksheet.Cell(row, colIndex++).Value = m.PrecioCompra;
                        worksheet.Cell(row, colIndex++).Value = m.PrecioVenta;
                        worksheet.Cell(row, colIndex++).Value = m.Beneficio;
                    }
                    else
                    {
                        worksheet.Cell(row, colIndex++).Value = m.PrecioVenta;
                    }
                }

                // Aplicar franjas pares
                if (row % 2 == 0)
                {
                    var rowRange = worksheet.Range(row, 1, row, totalCols);
                    rowRange.Style.Fill.BackgroundColor = XLColor.FromHtml("#f8fafc");
                }
                row++;
            }

            // Sizing runs after all rows are written, so widths fit both headers and values.
            worksheet.Columns(1, totalCols).AdjustToContents();

            // Guardar directamente bajo la ruta solicitada sin diálogo intrusivo
            string finalPath = rutaDestino;
            if (string.IsNullOrWhiteSpace(finalPath))
            {
                var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var fileName = $"RENMETIA_Precios_{(detallado ? "Detallado" : "Publico")}_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx";
                finalPath = Path.Combine(dir, fileName);
            }
            
            workbook.SaveAs(finalPath);
            return finalPath;
        }, ct);
    }

    /// <summary>
    /// Lays out rows 1–3 as the heading, an optional budget line at row 5, then the item table. The
    /// table header lands at row 7 when the budget line is shown and at row 5 otherwise.
    /// </summary>
    public async Task<string> ExportarCotizacionExcelAsync(CotizacionTemporal cotizacion, ConfiguracionRenmetia config, string simboloMoneda, string codigoMoneda, string? rutaDestino = null, CancellationToken ct = default)
    {
        return await Task.Run(() =>
        {
            using var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("Cotizacion");

            // A blank company name is replaced with a fixed label, unlike the price-list export,
            // which writes the name as is.
            worksheet.Cell(1, 1).Value = string.IsNullOrWhiteSpace(config.NombreEmpresa) ? "RENMETIA SOFT" : config.NombreEmpresa;
            worksheet.Cell(1, 1).Style.Font.Bold = true;
            worksheet.Cell(1, 1).Style.Font.FontSize = 16;
            worksheet.Cell(1, 1).Style.Font.FontColor = XLColor.FromHtml("#059669");

            worksheet.Cell(2, 1).Value = "COTIZACIÓN DE PRODUCTOS Y SERVICIOS";
            worksheet.Cell(2, 1).Style.Font.Bold = true;
            worksheet.Cell(2, 1).Style.Font.FontSize = 12;
            worksheet.Cell(2, 1).Style.Font.FontColor = XLColor.FromHtml("#334155");

            var fecha = $"RIF/Doc: {config.DocumentoFiscal} | Fecha: {DateTime.Now:dd/MM/yyyy HH:mm} | Moneda: {codigoMoneda} ({simboloMoneda})";
            worksheet.Cell(3, 1).Value = fecha;
            worksheet.Cell(3, 1).Style.Font.Italic = true;
            worksheet.Cell(3, 1).Style.Font.FontSize = 10;
            worksheet.Cell(3, 1).Style.Font.FontColor = XLColor.FromHtml("#64748b");

            // Fila de Presupuesto (si aplica)
            int row = 5;
            // The budget line appears only for a positive budget. A null Restante is printed as 0,
            // and row skips two so one blank row separates it from the table.
            if (cotizacion.Presupuesto.HasValue && cotizacion.Presupuesto.Value > 0)
            {
                worksheet.Cell(row, 1).Value = $"Presupuesto Asignado: {simboloMoneda}{cotizacion.Presupuesto.Value:N2} | Total: {simboloMoneda}{cotizacion.Total:N2} | Saldo: {simboloMoneda}{(cotizacion.Restante ?? 0):N2}";
                worksheet.Cell(row, 1).Style.Font.Bold = true;
                // ExcedePresupuesto switches the line to red, otherwise it uses the header green.
                worksheet.Cell(row, 1).Style.Font.FontColor = cotizacion.ExcedePresupuesto ? XLColor.Red : XLColor.FromHtml("#059669");
                row += 2;
            }

            // Encabezados de tabla
            var headerRow = row;
            int col = 1;
            worksheet.Cell(headerRow, col++).Value = "#";
            worksheet.Cell(headerRow, col++).Value = "Código";
            worksheet.Cell(headerRow, col++).Value = "Tipo";
            worksheet.Cell(headerRow, col++).Value = "Descripción";
            worksheet.Cell(headerRow, col++).Value = "Categoría";
            worksheet.Cell(headerRow, col++).Value = $"P. Unitario ({codigoMoneda})";
            worksheet.Cell(headerRow, col++).Value = "Cantidad";
            worksheet.Cell(headerRow, col++).Value = $"Subtotal ({codigoMoneda})";

            // Eight headers leave col at 9, so totalCols is 8 and the Subtotal column is the last
            // one.
            var totalCols = col - 1;
            var headerRange = worksheet.Range(headerRow, 1, headerRow, totalCols);
            headerRange.Style.Font.Bold = true;
            headerRange.Style.Fill.BackgroundColor = XLColor.FromHtml("#059669");
            headerRange.Style.Font.FontColor = XLColor.White;
            headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            // Datos de items
            row = headerRow + 1;
            // contador numbers items from 1 in the order ItemsSeleccionados yields them.
            int contador = 1;
            foreach (var item in cotizacion.ItemsSeleccionados)
            {
                col = 1;
                worksheet.Cell(row, col++).Value = contador++;
                worksheet.Cell(row, col++).Value = item.Item.Codigo;
                worksheet.Cell(row, col++).Value = item.Item.Tipo == TipoItemCotizable.Producto ? "Producto" : "Servicio";
                worksheet.Cell(row, col++).Value = item.Item.Descripcion;
                worksheet.Cell(row, col++).Value = item.Item.Categoria ?? "-";
                worksheet.Cell(row, col++).Value = item.Item.PrecioUnitario;
                worksheet.Cell(row, col++).Value = item.Cantidad;
                worksheet.Cell(row, col++).Value = item.Subtotal;

                // The table header is always on an odd row (5 or 7), so the first item row is even
                // and shaded, and every other item row after it.
                if (row % 2 == 0)
                {
                    var rowRange = worksheet.Range(row, 1, row, totalCols);
                    rowRange.Style.Fill.BackgroundColor = XLColor.FromHtml("#f8fafc");
                }
                row++;
            }

            // Fila de Totales
            var totalRow = row;
            // The label merges columns 1 through totalCols−1 (1–7), leaving column 8 for the
            // amount under Subtotal. With no items, the total row sits directly under the header.
            var totalLabelRange = worksheet.Range(totalRow, 1, totalRow, totalCols - 1);
            totalLabelRange.Merge();
            totalLabelRange.Value = "TOTAL GENERAL:";
            totalLabelRange.Style.Font.Bold = true;
            totalLabelRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;

            var totalValueCell = worksheet.Cell(totalRow, totalCols);
            // The total comes from cotizacion.Total rather than being summed from the written
            // subtotals.
            totalValueCell.Value = cotizacion.Total;
            totalValueCell.Style.Font.Bold = true;
            totalValueCell.Style.Font.FontSize = 12;
            totalValueCell.Style.Font.FontColor = XLColor.FromHtml("#059669");
            totalValueCell.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            totalValueCell.Style.Border.BottomBorder = XLBorderStyleValues.Double;

            worksheet.Columns(1, totalCols).AdjustToContents();

            string finalPath = rutaDestino;
            if (string.IsNullOrWhiteSpace(finalPath))
            {
                var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var fileName = $"RENMETIA_Cotizacion_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx";
                finalPath = Path.Combine(dir, fileName);
            }

            workbook.SaveAs(finalPath);
            return finalPath;
        }, ct);
    }

    /// <summary>
    /// The whole PDF is built in memory first, then written in one call. The file name follows the
    /// same timestamp pattern as the Excel quotation, with a .pdf extension.
    /// </summary>
    public async Task<string> ExportarCotizacionPdfAsync(CotizacionTemporal cotizacion, ConfiguracionRenmetia config, string simboloMoneda, string codigoMoneda, string? rutaDestino = null, CancellationToken ct = default)
    {
        return await Task.Run(() =>
        {
            var pdfBytes = GenerarPdfCotizacion(cotizacion, config, simboloMoneda, codigoMoneda);

            string finalPath = rutaDestino;
            if (string.IsNullOrWhiteSpace(finalPath))
            {
                var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var fileName = $"RENMETIA_Cotizacion_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
                finalPath = Path.Combine(dir, fileName);
            }

            File.WriteAllBytes(finalPath, pdfBytes);
            return finalPath;
        }, ct);
    }

    /// <summary>
    /// Writes a minimal PDF 1.4 with five objects: catalog, page tree, one A4 page, the content
    /// stream and a Helvetica font. All text is drawn inside a single BT/ET block. Each Td moves
    /// relative to the start of the previous line, so "0 -n Td" steps down n points, starting from
    /// (50, 790) near the top-left of the page.
    /// </summary>
    private static byte[] GenerarPdfCotizacion(CotizacionTemporal cotizacion, ConfiguracionRenmetia config, string simboloMoneda, string codigoMoneda)
    {
        var contentBuilder = new StringBuilder();
        contentBuilder.AppendLine("BT");
        contentBuilder.AppendLine("/F1 16 Tf");
        contentBuilder.AppendLine("50 790 Td");
        var empresa = string.IsNullOrWhiteSpace(config.NombreEmpresa) ? "RENMETIA SOFT" : config.NombreEmpresa;
        // Tj draws a literal string delimited by parentheses, which is why every dynamic value
        // goes through EscapePdfText first.
        contentBuilder.AppendLine($"({EscapePdfText(empresa)} - COTIZACION) Tj");
        
        contentBuilder.AppendLine("/F1 10 Tf");
        contentBuilder.AppendLine("0 -25 Td");
        contentBuilder.AppendLine($"({EscapePdfText($"Doc/RIF: {config.DocumentoFiscal}   |   Fecha: {DateTime.Now:dd/MM/yyyy HH:mm}")}) Tj");
        contentBuilder.AppendLine("0 -15 Td");
        // The count printed here is the full item count, even when the table below stops early.
        contentBuilder.AppendLine($"({EscapePdfText($"Moneda: {codigoMoneda} ({simboloMoneda})   |   Items Cotizados: {cotizacion.ItemsSeleccionados.Count}")}) Tj");

        // The budget line adds a 15-point step only when it is printed, so every line below it
        // shifts down.
        if (cotizacion.Presupuesto.HasValue && cotizacion.Presupuesto.Value > 0)
        {
            contentBuilder.AppendLine("0 -15 Td");
            contentBuilder.AppendLine($"({EscapePdfText($"Presupuesto: {simboloMoneda}{cotizacion.Presupuesto.Value:N2}   |   Consumido: {cotizacion.PorcentajeConsumido}%   |   Saldo: {simboloMoneda}{(cotizacion.Restante ?? 0):N2}")}) Tj");
        }

        contentBuilder.AppendLine("0 -25 Td");
        contentBuilder.AppendLine("/F1 11 Tf");
        contentBuilder.AppendLine("(DETALLE DE ITEMS COTIZADOS:) Tj");
        
        contentBuilder.AppendLine("/F1 9 Tf");
        contentBuilder.AppendLine("0 -15 Td");
        contentBuilder.AppendLine("(Cant  Codigo      Descripcion                        P.Unitario      Subtotal) Tj");
        contentBuilder.AppendLine("0 -12 Td");
        contentBuilder.AppendLine("(----------------------------------------------------------------------------) Tj");

        var itemCount = 0;
        foreach (var item in cotizacion.ItemsSeleccionados)
        {
            // The check increments after comparing, so items 1–28 pass and the 29th breaks the
            // loop. Later items are not drawn, while the total below still uses cotizacion.Total.
            if (itemCount++ >= 28) break; // Máximo 28 líneas por hoja A4 simple
            
            // "G29" prints the quantity without fixed decimal places, then pads it to 5
            // characters.
            var cant = item.Cantidad.ToString("G29").PadRight(5);
            // The code is padded to 11 characters. One longer than 11 is cut to 9 plus "..", so
            // "ABCDEFGHIJKLM" becomes "ABCDEFGHI..", still 11 wide.
            var cod = (!string.IsNullOrWhiteSpace(item.Item.Codigo) ? item.Item.Codigo : "-").PadRight(11);
            if (cod.Length > 11) cod = cod.Substring(0, 9) + "..";
            
            // The description column is 34 wide. Longer text keeps 31 characters plus "...",
            // giving 34.
            var desc = item.Item.Descripcion.PadRight(34);
            if (desc.Length > 34) desc = desc.Substring(0, 31) + "...";
            
            // PadLeft(14) right-aligns the amounts in fixed-width fields.
            var unit = $"{simboloMoneda}{item.Item.PrecioUnitario:N2}".PadLeft(14);
            var sub = $"{simboloMoneda}{item.Subtotal:N2}".PadLeft(14);
            
            contentBuilder.AppendLine("0 -13 Td");
            contentBuilder.AppendLine($"({EscapePdfText($"{cant} {cod} {desc} {unit} {sub}")}) Tj");
        }

        contentBuilder.AppendLine("0 -20 Td");
        contentBuilder.AppendLine("(----------------------------------------------------------------------------) Tj");
        contentBuilder.AppendLine("0 -15 Td");
        contentBuilder.AppendLine("/F1 12 Tf");
        contentBuilder.AppendLine($"({EscapePdfText($"TOTAL COTIZADO: {simboloMoneda} {cotizacion.Total:N2}")}) Tj");

        contentBuilder.AppendLine("0 -30 Td");
        contentBuilder.AppendLine("/F1 8 Tf");
        contentBuilder.AppendLine($"({EscapePdfText("Documento generado por RENMETIA Gestor de Precios y Cotizaciones. Validez: 15 dias.")}) Tj");
        contentBuilder.AppendLine("ET");

        // EscapePdfText limits text to printable ASCII, so the byte count equals the character
        // count, and /Length below matches the stream exactly.
        var contentBytes = Encoding.ASCII.GetBytes(contentBuilder.ToString());
        using var ms = new MemoryStream();
        // leaveOpen is true, so disposing the writer does not close ms. The writer buffers, so it
        // must be flushed before ms.Position is read or raw bytes are written.
        using var writer = new StreamWriter(ms, Encoding.ASCII, -1, true);
        // A single LF line ending keeps every written line the same byte length on any platform,
        // which the xref entries rely on.
        writer.NewLine = "\n";

        writer.WriteLine("%PDF-1.4");
        var offsets = new List<long>();

        // Each flush before reading Position makes the recorded offset the true byte position of
        // the "n 0 obj" line. The list order matches object numbers 1 to 5.
        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("1 0 obj");
        writer.WriteLine("<< /Type /Catalog /Pages 2 0 R >>");
        writer.WriteLine("endobj");

        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("2 0 obj");
        writer.WriteLine("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
        writer.WriteLine("endobj");

        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("3 0 obj");
        // The MediaBox is A4 in points, and resource name F1 maps to object 5, the font the
        // content stream selects with "/F1 n Tf".
        writer.WriteLine("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>");
        writer.WriteLine("endobj");

        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("4 0 obj");
        // Length is the exact byte count of the content, taken before any of it is written.
        writer.WriteLine($"<< /Length {contentBytes.Length} >>");
        writer.WriteLine("stream");
        // Flushing here puts the "stream" keyword in ms before the raw content bytes are written
        // straight to the stream.
        writer.Flush();
        ms.Write(contentBytes, 0, contentBytes.Length);
        // Ends the content with a newline so "endstream" starts on its own line.
        writer.WriteLine();
        writer.WriteLine("endstream");
        writer.WriteLine("endobj");

        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("5 0 obj");
        writer.WriteLine("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
        writer.WriteLine("endobj");

        writer.Flush();
        // The flush makes this the byte offset of the "xref" keyword, which startxref reports at
        // the end.
        var xrefPos = ms.Position;
        writer.WriteLine("xref");
        // There are six entries: the free entry for object 0 plus the five objects. Each entry is
        // 20 bytes: a 10-digit offset, a space, a 5-digit generation, a space, the flag and a
        // trailing space before the LF.
        writer.WriteLine("0 6");
        writer.WriteLine("0000000000 65535 f ");
        foreach (var offset in offsets)
        {
            writer.WriteLine($"{offset:D10} 00000 n ");
        }
        writer.WriteLine("trailer");
        // Size matches the six xref entries, and Root points to the catalog, object 1.
        writer.WriteLine("<< /Size 6 /Root 1 0 R >>");
        writer.WriteLine("startxref");
        writer.WriteLine(xrefPos);
        writer.WriteLine("%%EOF");
        writer.Flush();

        return ms.ToArray();
    }

    /// <summary>
    /// Escapes parentheses and backslashes for PDF literal-string syntax and replaces anything
    /// outside ASCII 32–126 with '?'. For example, "Cotización" becomes "Cotizaci?n". Null or empty
    /// input returns an empty string.
    /// </summary>
    private static string EscapePdfText(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        var sb = new StringBuilder();
        foreach (var c in text)
        {
            if (c == '(' || c == ')')
                sb.Append('\\').Append(c);
            else if (c == '\\')
                sb.Append(@"\\");
            else if (c >= 32 && c <= 126)
                sb.Append(c);
            else
                sb.Append('?'); // Reemplazo seguro para caracteres fuera del ASCII imprimible
        }
        return sb.ToString();
    }
}
