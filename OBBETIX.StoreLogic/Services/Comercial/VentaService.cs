/*
 * Serves the point-of-sale sales screens with five operations: a filtered, paged sales search with
 * totals, the product and payment lines of one sale, voiding a sale, and a one-page PDF receipt.
 * Reads go through the store EF Core context without tracking, except voiding, which loads tracked
 * entities so the stock and status edits are written by its single SaveChanges. Payment lines come
 * from the finance gateway, and the PDF export reuses that same method. Every DTO is stamped with
 * the base currency code from the currency converter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.DTOs.Ventas;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Services.Finanzas;
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Entities;

namespace OBBETIX.StoreLogic.Services.Comercial;

/// <summary>
/// Implementacion de consultas locales y gestion de ventas del POS.
/// </summary>
public class VentaService : IVentaService
{
    /// <summary>
    /// Only AnularVentaAsync loads tracked entities through this context; every other query here
    /// uses AsNoTracking.
    /// </summary>
    private readonly StoreDbContext _context;
    private readonly IConversorMoneda _conversor;
    /// <summary>
    /// _finanzas is used only to read movements by origin, and _movimientos only for the voiding
    /// reversal.
    /// </summary>
    private readonly IFinanzasModuleGateway _finanzas;
    private readonly IMovimientoFinancieroService _movimientos;

    public VentaService(StoreDbContext context, IConversorMoneda conversor, IFinanzasModuleGateway finanzas, IMovimientoFinancieroService movimientos)
    {
        _context = context;
        _conversor = conversor;
        _finanzas = finanzas;
        _movimientos = movimientos;
    }

    /// <summary>Busca y filtra ventas con paginacion y totales dinamicos.</summary>
    public async Task<VerVentasResultadoDTO> BuscarVentasAsync(VerVentasFiltroDTO filtro, CancellationToken cancellationToken = default)
    {
        // A null filter becomes a fresh DTO, so every later check reads a non-null object and the
        // result depends on that DTO's defaults.
        if (filtro == null)
        {
            filtro = new VerVentasFiltroDTO();
        }

        // Client and user are included because their names fill each item and the client name is
        // an ordering key.
        IQueryable<Venta> query = _context.Ventas
            .Include(v => v.Cliente)
            .AsNoTracking()
            .Include(v => v.Usuario);

        // 1. Filtro Comprobante (Texto exacto o ID)
        if (!string.IsNullOrWhiteSpace(filtro.NumeroComprobante))
        {
            var term = filtro.NumeroComprobante.Trim();
            // Matches a comprobante containing the term, or a sale whose id as text equals it. For
            // example, "12" finds a comprobante "F001-0123" and also sale 12.
            query = query.Where(v => (v.NumeroComprobante != null && v.NumeroComprobante.Contains(term)) || v.IdVenta.ToString() == term);
        }

        // 2. Filtro Cliente
        if (filtro.IdCliente.HasValue && filtro.IdCliente.Value > 0)
        {
            // A client id of zero or less adds no filter.
            query = query.Where(v => v.IdCliente == filtro.IdCliente.Value);
        }

        // 3. Filtro Tipo de Documento
        if (!string.IsNullOrWhiteSpace(filtro.TipoDocumento) && filtro.TipoDocumento != "TODOS")
        {
            query = query.Where(v => v.TipoDocumento == filtro.TipoDocumento);
        }

        // 4. Filtro Estado de Pago
        if (!string.IsNullOrWhiteSpace(filtro.EstadoPago) && filtro.EstadoPago != "TODOS")
        {
            query = query.Where(v => v.EstadoPago == filtro.EstadoPago);
        }

        // 5. Filtro Estado Venta (Activa / Anulada)
        if (!string.IsNullOrWhiteSpace(filtro.EstadoVenta) && filtro.EstadoVenta != "TODOS")
        {
            query = query.Where(v => v.Estado == filtro.EstadoVenta);
        }

        // 6. Filtro Tipo de Venta (Contado / Credito)
        if (!string.IsNullOrWhiteSpace(filtro.TipoVenta) && filtro.TipoVenta != "TODOS")
        {
            // Only this filter compares case-insensitively. An unrecognised value adds no
            // condition, and because the outer branch was taken, SoloCreditos is then ignored.
            if (filtro.TipoVenta.Equals("CONTADO", StringComparison.OrdinalIgnoreCase))
            {
                // Cash sales are those marked PAGADO with nothing pending.
                query = query.Where(v => v.EstadoPago == "PAGADO" && v.MontoPendiente <= 0);
            }
            else if (filtro.TipoVenta.Equals("CREDITO", StringComparison.OrdinalIgnoreCase))
            {
                // A sale counts as credit if any amount is pending or its payment state is
                // PENDIENTE or PARCIAL. SoloCreditos below applies the same condition.
                query = query.Where(v => v.MontoPendiente > 0 || v.EstadoPago == "PENDIENTE" || v.EstadoPago == "PARCIAL");
            }
        }
        else if (filtro.SoloCreditos)
        {
            query = query.Where(v => v.MontoPendiente > 0 || v.EstadoPago == "PENDIENTE" || v.EstadoPago == "PARCIAL");
        }

        // 7. Filtro Rangos de Fecha
        if (filtro.FechaInicio.HasValue)
        {
            // The start date is cut to midnight, so the whole first day is included.
            DateTime fInicio = filtro.FechaInicio.Value.Date;
            query = query.Where(v => v.FechaVenta >= fInicio);
        }
        if (filtro.FechaFin.HasValue)
        {
            // The end is moved to the last tick of its day, so a FechaFin at any hour includes
            // sales up to 23:59:59.9999999 of that day.
            DateTime fFin = filtro.FechaFin.Value.Date.AddDays(1).AddTicks(-1);
            query = query.Where(v => v.FechaVenta <= fFin);
        }

        // 8. Filtro Estado Vencimiento de Crédito
        if (!string.IsNullOrWhiteSpace(filtro.FiltroVencimiento) && filtro.FiltroVencimiento != "TODOS")
        {
            // Uses the local date, and each due date's Date part, so the time of day never decides
            // whether a sale is overdue.
            DateTime hoy = DateTime.Today;
            if (filtro.FiltroVencimiento == "VENCIDOS")
            {
                // Overdue means money is pending and the due day is before today.
                query = query.Where(v => v.MontoPendiente > 0 && v.FechaVencimiento.HasValue && v.FechaVencimiento.Value.Date < hoy);
            }
            else if (filtro.FiltroVencimiento == "POR_VENCER")
            {
                DateTime sieteDias = hoy.AddDays(7);
                // The window runs from today through today plus seven days, both inclusive, which
                // is eight calendar days. This matches the per-item rule that days <= 7 is
                // POR_VENCER.
                query = query.Where(v => v.MontoPendiente > 0 && v.FechaVencimiento.HasValue && v.FechaVencimiento.Value.Date >= hoy && v.FechaVencimiento.Value.Date <= sieteDias);
            }
            else if (filtro.FiltroVencimiento == "AL_DIA")
            {
                // Covers every pending sale that is not overdue. That includes sales without a due
                // date and those the POR_VENCER option also returns.
                query = query.Where(v => v.MontoPendiente > 0 && (!v.FechaVencimiento.HasValue || v.FechaVencimiento.Value.Date >= hoy));
            }
        }

        // Calcular totales sobre el query aplicado (antes de paginar)
        int totalRegistros = await query.CountAsync(cancellationToken);

        // The totals stay zero when nothing matches. Skipping the sums then avoids four extra
        // queries.
        decimal totalVentas = 0;
        decimal totalCobrado = 0;
        decimal totalPendiente = 0;
        int totalCreditosVencidos = 0;

        // Each Sum and Count re-runs the full filtered query before paging, so the totals cover
        // every matching sale, not only the page shown.
        if (totalRegistros > 0)
        {
            totalVentas = await query.SumAsync(v => v.TotalFinal, cancellationToken);
            totalCobrado = await query.SumAsync(v => v.MontoPagado, cancellationToken);
            totalPendiente = await query.SumAsync(v => v.MontoPendiente, cancellationToken);

            DateTime hoy = DateTime.Today;
            // Uses the same condition as the VENCIDOS filter. When that filter is active, this
            // count equals totalRegistros.
            totalCreditosVencidos = await query.CountAsync(v => v.MontoPendiente > 0 && v.FechaVencimiento.HasValue && v.FechaVencimiento.Value.Date < hoy, cancellationToken);
        }

        // The base currency's Codigo is used as the currency label on every item and on the
        // totals.
        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        string simboloBase = monedaBase.Codigo;

        // Ordenamiento dinamico
        bool desc = filtro.OrdenDescendente;
        // A null sort key falls back to "Fecha". Any unknown key hits the default arm, which sorts
        // by date descending and ignores OrdenDescendente.
        string orderBy = filtro.OrdenarPor ?? "Fecha";
        // Sales without a client sort under "Consumidor Final", the same text the items show for
        // them.
        IOrderedQueryable<Venta> ordenada = orderBy switch
        {
            "Cliente" => desc ? query.OrderByDescending(v => v.Cliente != null ? v.Cliente.NombreCompleto : "Consumidor Final") : query.OrderBy(v => v.Cliente != null ? v.Cliente.NombreCompleto : "Consumidor Final"),
            "Total" => desc ? query.OrderByDescending(v => v.TotalFinal) : query.OrderBy(v => v.TotalFinal),
            "Pendiente" => desc ? query.OrderByDescending(v => v.MontoPendiente) : query.OrderBy(v => v.MontoPendiente),
            "Vencimiento" => desc ? query.OrderByDescending(v => v.FechaVencimiento) : query.OrderBy(v => v.FechaVencimiento),
            "Fecha" => desc ? query.OrderByDescending(v => v.FechaVenta) : query.OrderBy(v => v.FechaVenta),
            _ => query.OrderByDescending(v => v.FechaVenta)
        };

        // Paginacion
        int tamanoPagina = filtro.TamanoPagina > 0 ? filtro.TamanoPagina : 25;
        // Size and page default to 25 and 1 when not positive. For example, page 3 of size 25
        // skips 50 rows and takes the next 25.
        int pagina = filtro.Pagina > 0 ? filtro.Pagina : 1;

        // Skip and Take run in the database on the ordered query, so only one page of sales is
        // loaded.
        List<Venta> listaVentas = await ordenada
            .Skip((pagina - 1) * tamanoPagina)
            .Take(tamanoPagina)
            .ToListAsync(cancellationToken);

        var items = new List<VerVentasItemDTO>();
        // Today is read once, so every item on the page is classified against the same date.
        DateTime today = DateTime.Today;

        foreach (var v in listaVentas)
        {
            // A sale without a due date keeps a null day count and SIN_VENCIMIENTO, whatever its
            // balance.
            int? diasVencimiento = null;
            string estadoVencimiento = "SIN_VENCIMIENTO";

            if (v.FechaVencimiento.HasValue)
            {
                // Whole days from today to the due date. Due in 3 days gives 3, which is
                // POR_VENCER; due yesterday gives -1, which is VENCIDO; due in 10 days gives
                // AL_DIA.
                diasVencimiento = (v.FechaVencimiento.Value.Date - today).Days;
                // The paid check comes first, so a fully paid sale shows PAGADO even when its due
                // date has passed.
                if (v.MontoPendiente <= 0 || v.EstadoPago == "PAGADO")
                {
                    estadoVencimiento = "PAGADO";
                }
                else if (diasVencimiento < 0)
                {
                    estadoVencimiento = "VENCIDO";
                }
                else if (diasVencimiento <= 7)
                {
                    estadoVencimiento = "POR_VENCER";
                }
                else
                {
                    estadoVencimiento = "AL_DIA";
                }
            }

            // A missing client shows as "Consumidor Final", and a missing user as "Cajero".
            items.Add(new VerVentasItemDTO
            {
                IdVenta = v.IdVenta,
                NumeroComprobante = v.NumeroComprobante,
                TipoDocumento = v.TipoDocumento,
                FechaVenta = v.FechaVenta,
                ClienteNombre = v.Cliente?.NombreCompleto ?? "Consumidor Final",
                IdCliente = v.IdCliente,
                UsuarioNombre = v.Usuario?.NombreCompleto ?? "Cajero",
                TotalFinal = v.TotalFinal,
                MontoPagado = v.MontoPagado,
                MontoPendiente = v.MontoPendiente,
                EstadoPago = v.EstadoPago,
                EstadoVenta = v.Estado,
                FechaVencimiento = v.FechaVencimiento,
                DiasVencimiento = diasVencimiento,
                EstadoVencimiento = estadoVencimiento,
                MonedaBase = simboloBase
            });
        }

        // Items hold only the current page, while Totales describe the whole filtered set.
        return new VerVentasResultadoDTO
        {
            Items = items,
            Totales = new VerVentasTotalesDTO
            {
                TotalVentas = totalVentas,
                TotalCobrado = totalCobrado,
                TotalPendiente = totalPendiente,
                TotalCreditosVencidos = totalCreditosVencidos,
                TotalRegistros = totalRegistros,
                MonedaBase = simboloBase
            }
        };
    }

    /// <summary>Obtiene el detalle de productos de una venta especifica.</summary>
    public async Task<List<VerVentasDetalleProductoDTO>> ObtenerDetalleProductosAsync(int idVenta, CancellationToken cancellationToken = default)
    {
        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        string simboloBase = monedaBase.Codigo;

        // An unknown sale id, or a sale with no lines, yields an empty list.
        var detalles = await _context.DetallesVenta
            .Include(d => d.Producto)
            .Include(d => d.Presentacion)
            .AsNoTracking()
            .Where(d => d.IdVenta == idVenta)
            .ToListAsync(cancellationToken);

        // The presentation label prefers the text stored on the line, then the linked
        // presentation, then "Unidad". CantidadUnidadesBase comes from the line's Cantidad.
        return detalles.Select(d => new VerVentasDetalleProductoDTO
        {
            IdDetalleVenta = d.IdDetalleVenta,
            ProductoNombre = d.Producto?.NombreProducto ?? $"Producto #{d.IdProducto}",
            PresentacionDescripcion = !string.IsNullOrWhiteSpace(d.DescripcionPresentacion)
                ? d.DescripcionPresentacion!
                : d.Presentacion?.Descripcion ?? "Unidad",
            CantidadPresentacion = d.CantidadPresentacion,
            CantidadUnidadesBase = d.Cantidad,
            PrecioUnitario = d.PrecioUnitario,
            Subtotal = d.Subtotal,
            MonedaBase = simboloBase
        }).ToList();
    }

    /// <summary>Obtiene el historial financiero de cobros y abonos de una venta.</summary>
    public async Task<List<VerVentasDetalleCobroDTO>> ObtenerCobrosVentaAsync(int idVenta, CancellationToken cancellationToken = default)
    {
        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        string simboloBase = monedaBase.Codigo;

        // Fetches every finance movement whose origin is this sale.
        var movimientos = await _finanzas.ObtenerPorOrigenesAsync(ModuloOrigen.VENTA, idVenta, cancellationToken);

        var finalDetallesLineasCobro = new List<VerVentasDetalleCobroDTO>();

        foreach (var m in movimientos)
        {
            // Regla persistida: Ingreso (recibo) es DEBE con Monto; Egreso (reembolso) es HABER con Monto.
            bool esCobroOReembolso = m.TipoMovimiento == TipoMovimientoFinanciero.INGRESO;
            // Every type other than INGRESO reads its HABER lines.
            TipoLineaContable ladoEcuacion = esCobroOReembolso ? TipoLineaContable.DEBE : TipoLineaContable.HABER;

            // Only active lines on the chosen side are kept. A movement split across several
            // payment lines yields several rows sharing one IdMovimiento.
            var lineasVenta = m.Detalles.Where(d => d.Estado && d.TipoLinea == ladoEcuacion);
            
            foreach (var det in lineasVenta)
            {
                // A blank line currency falls back to the base code, and a line with no payment
                // form shows "Efectivo".
                finalDetallesLineasCobro.Add(new VerVentasDetalleCobroDTO
                {
                    IdMovimiento = m.IdMovimiento,
                    Fecha = m.Fecha,
                    Descripcion = m.Descripcion ?? string.Empty,
                    MontoOriginal = det.Monto,
                    MonedaOriginal = string.IsNullOrWhiteSpace(det.Moneda) ? simboloBase : det.Moneda,
                    TasaCambio = det.TasaCambio,
                    MontoBase = det.MontoBase,
                    FormaPago = det.FormaPago?.Nombre ?? "Efectivo",
                    NumeroOperacion = det.NumeroOperacion,
                    MonedaBase = simboloBase
                });
            }
        }
        // Rows keep the order the gateway returned the movements and their lines in.
        return finalDetallesLineasCobro;
    }

    /// <summary>Anula una venta y reintegra stock y finanzas.</summary>
    public async Task AnularVentaAsync(int idVenta, string motivo, CancellationToken cancellationToken = default)
    {
        // The shared finance reversal writes through its own connection to the same SQLite file,
        // so no store transaction may be open around it: it would hold the file's write lock and
        // the reversal would fail with "database is locked". Any exception, including the
        // not-found and already-voided checks, is rethrown with nothing saved here.
        var venta = await _context.Ventas
            .Include(v => v.Detalles)
            .FirstOrDefaultAsync(v => v.IdVenta == idVenta, cancellationToken);

        // Missing and already-voided sales are rejected before any stock or finance change is
        // made.
        if (venta == null)
        {
            throw new InvalidOperationException($"La venta #{idVenta} no existe.");
        }

        if (venta.Estado == "ANULADA")
        {
            throw new InvalidOperationException($"La venta #{idVenta} ya se encuentra anulada.");
        }

        // 1. Reintegrar Stock al Almacen Local
        foreach (var det in venta.Detalles)
        {
            // Each product is loaded tracked, so the stock edit is saved below. A line whose
            // product is not found is skipped, and its quantity is not returned.
            var producto = await _context.Productos.FirstOrDefaultAsync(p => p.IdProducto == det.IdProducto, cancellationToken);
            if (producto != null)
            {
                // Cantidad is the base-unit quantity, the value the detail DTO exposes as
                // CantidadUnidadesBase. For example, 2 boxes of 12 stored as 24 add 24 to stock.
                producto.StockActual += det.Cantidad;
            }
        }

        // 2. Crear reversion financiera contable compartida (libro mayor y tesorería).
        await _movimientos.AnularPorOrigenAsync("VENTA", idVenta, cancellationToken);

        // 3. Estado final local
        venta.Estado = "ANULADA";
        // Both states become ANULADA, so the search matches the sale with either the EstadoVenta
        // or the EstadoPago filter set to that value.
        venta.EstadoPago = "ANULADA";

        // Stock and state changes are written in one SaveChanges only after the finance reversal
        // has succeeded, so a failed reversal leaves nothing persisted.
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>Genera el archivo PDF del comprobante de venta en memoria sin dependencias externas.</summary>
    public async Task<byte[]> ExportarVentaPdfAsync(int idVenta, CancellationToken cancellationToken = default)
    {
        // Detalles is included twice, once for each ThenInclude, so each line carries both its
        // product and its presentation.
        var venta = await _context.Ventas
            .Include(v => v.Cliente)
            .Include(v => v.Usuario)
            .Include(v => v.Detalles).ThenInclude(d => d.Producto)
            .Include(v => v.Detalles).ThenInclude(d => d.Presentacion)
            .AsNoTracking()
            .FirstOrDefaultAsync(v => v.IdVenta == idVenta, cancellationToken);

        if (venta == null)
        {
            throw new InvalidOperationException($"La venta #{idVenta} no existe.");
        }

        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        string simboloBase = monedaBase.Codigo;
        // Reuses the payment-line query, which reads the base currency a second time.
        var cobros = await ObtenerCobrosVentaAsync(idVenta, cancellationToken);

        return GenerarPdfVenta(venta, cobros, simboloBase);
    }

    /// <summary>
    /// Builds the page text first, because the stream's /Length must be the exact byte count of the
    /// content stream. It then writes five numbered objects, recording each one's byte offset for
    /// the xref table.
    /// </summary>
    private static byte[] GenerarPdfVenta(Venta venta, List<VerVentasDetalleCobroDTO> cobros, string simboloBase)
    {
        var sb = new StringBuilder();
        // BT and ET enclose one text object. Each Td moves relative to the previous line, starting
        // 50 units from the left and 790 up on an 841.89-high A4 page.
        sb.AppendLine("BT");
        sb.AppendLine("/F1 16 Tf");
        sb.AppendLine("50 790 Td");
        sb.AppendLine("(OBBETIX SOFT - COMPROBANTE DE VENTA) Tj");

        sb.AppendLine("/F1 10 Tf");
        sb.AppendLine("0 -25 Td");
        // All data-derived text passes through EscapePdfText before going inside the parentheses
        // of a PDF string.
        sb.AppendLine($"({EscapePdfText($"Venta #{venta.IdVenta} - Comprobante: {venta.NumeroComprobante} ({venta.TipoDocumento})")}) Tj");
        
        sb.AppendLine("0 -15 Td");
        sb.AppendLine($"({EscapePdfText($"Fecha: {venta.FechaVenta:dd/MM/yyyy HH:mm}   |   Cajero/Vendedor: {venta.Usuario?.NombreCompleto ?? "-"}")}) Tj");

        sb.AppendLine("0 -15 Td");
        sb.AppendLine($"({EscapePdfText($"Cliente: {venta.Cliente?.NombreCompleto ?? "Consumidor Final"}   |   Doc: {venta.Cliente?.Documento ?? "-"}")}) Tj");

        sb.AppendLine("0 -15 Td");
        sb.AppendLine($"({EscapePdfText($"Estado Venta: {venta.Estado}   |   Estado Pago: {venta.EstadoPago}")}) Tj");

        sb.AppendLine("0 -25 Td");
        sb.AppendLine("/F1 11 Tf");
        sb.AppendLine("(DETALLE DE PRODUCTOS:) Tj");
        sb.AppendLine("/F1 9 Tf");

        sb.AppendLine("0 -15 Td");
        sb.AppendLine("(Producto                    Cant  Presentacion      Precio Unit     Subtotal) Tj");
        sb.AppendLine("0 -12 Td");
        sb.AppendLine("(----------------------------------------------------------------------) Tj");

        int lines = 0;
        foreach (var det in venta.Detalles)
        {
            // Stops after 20 product rows, since everything is drawn downward on a single page.
            // The 21st line breaks the loop.
            if (lines++ >= 20) break;

            string prodName = (det.Producto?.NombreProducto ?? "Item").PadRight(25);
            // Padding never shortens a name, so only names longer than 25 are cut. A 30-character
            // name becomes its first 22 characters plus "...", exactly 25.
            if (prodName.Length > 25) prodName = prodName.Substring(0, 22) + "...";

            string cant = det.CantidadPresentacion.ToString().PadLeft(5);
            // Unlike ObtenerDetalleProductosAsync, this column uses only the line's stored
            // description and never falls back to the linked presentation. Longer texts are cut to
            // 12 characters plus "...".
            string pres = (!string.IsNullOrWhiteSpace(det.DescripcionPresentacion) ? det.DescripcionPresentacion! : "Unidad").PadRight(15);
            if (pres.Length > 15) pres = pres.Substring(0, 12) + "...";

            // N2 formats with the current culture and two decimals, right-aligned to widths 14 and
            // 13.
            string pUnit = $"{simboloBase} {det.PrecioUnitario:N2}".PadLeft(14);
            string subT = $"{simboloBase} {det.Subtotal:N2}".PadLeft(13);

            sb.AppendLine("0 -13 Td");
            sb.AppendLine($"({EscapePdfText($"{prodName} {cant} {pres} {pUnit} {subT}")}) Tj");
        }

        sb.AppendLine("0 -25 Td");
        sb.AppendLine("/F1 11 Tf");
        sb.AppendLine("(RESUMEN TOTALES:) Tj");
        sb.AppendLine("/F1 10 Tf");

        sb.AppendLine("0 -15 Td");
        sb.AppendLine($"({EscapePdfText($"Subtotal: {simboloBase} {venta.Subtotal:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Descuento: {simboloBase} {venta.TotalDescuento:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Impuesto: {simboloBase} {venta.ImpuestoTotal:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Total Final: {simboloBase} {venta.TotalFinal:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Monto Pagado: {simboloBase} {venta.MontoPagado:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Monto Pendiente: {simboloBase} {venta.MontoPendiente:N2}")}) Tj");

        // The payments section appears only when there are payment lines, and shows at most the
        // first five.
        if (cobros.Count > 0)
        {
            sb.AppendLine("0 -20 Td");
            sb.AppendLine("/F1 10 Tf");
            sb.AppendLine("(PAGOS / ABONOS REGISTRADOS:) Tj");
            sb.AppendLine("/F1 9 Tf");

            foreach (var cob in cobros.Take(5))
            {
                sb.AppendLine("0 -12 Td");
                sb.AppendLine($"({EscapePdfText($" - {cob.Fecha:dd/MM/yyyy}: {cob.MontoOriginal:N2} {cob.MonedaOriginal} -> {simboloBase} {cob.MontoBase:N2} ({cob.FormaPago})")}) Tj");
            }
        }

        sb.AppendLine("ET");

        // Every dynamic string is already limited to printable ASCII by EscapePdfText, so the
        // ASCII encoding loses nothing here. The array length gives /Length.
        byte[] contentBytes = Encoding.ASCII.GetBytes(sb.ToString());
        using var ms = new MemoryStream();

        // leaveOpen keeps the MemoryStream usable after the writer is disposed, so ToArray can
        // read it.
        using (var writer = new StreamWriter(ms, Encoding.ASCII, leaveOpen: true))
        {
            // A single "\n" keeps each line end one byte on every platform, so the recorded
            // offsets match the bytes.
            writer.NewLine = "\n";
            writer.WriteLine("%PDF-1.4");

            var offsets = new List<long>();

            // StreamWriter buffers its output. Flushing before reading Position makes each offset
            // point at the object's first byte rather than at an earlier spot.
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
            writer.WriteLine("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>");
            writer.WriteLine("endobj");

            writer.Flush();
            offsets.Add(ms.Position);
            writer.WriteLine("4 0 obj");
            writer.WriteLine($"<< /Length {contentBytes.Length} >>");
            writer.WriteLine("stream");
            writer.Flush();
            // The content bytes go straight into the stream, after the writer has been flushed, so
            // they land between "stream" and the newline that precedes "endstream".
            ms.Write(contentBytes, 0, contentBytes.Length);
            writer.WriteLine();
            writer.WriteLine("endstream");
            writer.WriteLine("endobj");

            writer.Flush();
            offsets.Add(ms.Position);
            writer.WriteLine("5 0 obj");
            writer.WriteLine("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            writer.WriteLine("endobj");

            writer.Flush();
            // The xref position is taken after a flush, for the same reason as the object offsets.
            long xrefPos = ms.Position;

            writer.WriteLine("xref");
            // Entry 0 plus objects 1 to 5 makes six entries, matching /Size 6. Offsets were added
            // in object order, as the table requires.
            writer.WriteLine("0 6");
            // The trailing space plus "\n" forms the two-byte line end, so each xref entry is
            // exactly 20 bytes.
            writer.WriteLine("0000000000 65535 f ");
            foreach (var o in offsets)
            {
                writer.WriteLine($"{o:D10} 00000 n ");
            }

            writer.WriteLine("trailer");
            writer.WriteLine("<< /Size 6 /Root 1 0 R >>");
            writer.WriteLine("startxref");
            // startxref gives the byte offset of the "xref" keyword.
            writer.WriteLine(xrefPos);
            writer.WriteLine("%%EOF");
            writer.Flush();
        }

        // The writer's disposal has already flushed everything into the stream, so the array is
        // the complete file.
        return ms.ToArray();
    }

    /// <summary>
    /// Returns empty for null or empty text. Parentheses and backslashes are escaped because they
    /// delimit and escape PDF literal strings. Any character outside 32–126, including accents,
    /// tabs and newlines, becomes '?', so "Peña (SA)" becomes "Pe?a \(SA\)".
    /// </summary>
    private static string EscapePdfText(string? text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        var sb = new StringBuilder();
        foreach (char c in text)
        {
            if (c == '(' || c == ')')
            {
                sb.Append('\\').Append(c);
            }
            else if (c == '\\')
            {
                sb.Append("\\\\");
            }
            else if (c >= 32 && c <= 126)
            {
                sb.Append(c);
            }
            else
            {
                sb.Append('?');
            }
        }
        return sb.ToString();
    }
}
