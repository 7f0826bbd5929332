/*
 * Prints a sale receipt in two steps. BuildRequest flattens a Venta and the business details into
 * a SaleTicketRequest and fills in fallbacks for missing cashier, customer and product data.
 * PrintSaleTicketAsync lays that request out line by line in an EscPosBuffer sized to the paper
 * width, then sends the bytes raw. The shorter overload chains both steps and keeps the other
 * defaults, such as a cash sale and the dollar sign. SelectedTicketPrinter and PaperWidth are
 * shared defaults, used whenever a request leaves the printer or width unset.
 */
using OBBETIX.Desktop.Models.Printing;
using OBBETIX.Desktop.Services.Printing.EscPosEngine;
using OBBETIX.StoreLogic.Entities.Comercial;

namespace OBBETIX.Desktop.Services.Printing;

/// <summary>
/// Ticket de venta ESC/POS enviado RAW a la impresora termica configurada.
/// </summary>
public class SaleTicketService : ISaleTicketService
{
    public string? SelectedTicketPrinter { get; set; }
    public ThermalPaperWidth PaperWidth { get; set; } = ThermalPaperWidth.Mm80;

    public List<string> GetInstalledPrinters() => ThermalPrinterHelper.GetInstalledPrinters();

    public SaleTicketRequest BuildRequest(
        Venta venta,
        string? printerName = null,
        ThermalPaperWidth? width = null,
        string nombreNegocio = "",
        string direccion = "",
        string telefono = "",
        byte[]? logoBytes = null,
        string tipoDocEmpresa = "RUC",
        string numDocEmpresa = "",
        string telefonoCliente = "",
        string nombreCajero = "",
        string tipoVenta = "CONTADO",
        string simboloMoneda = "$")
    {
        // An explicit cashier name wins over the sale's user, then comes the literal CAJERO; with
        // no customer the ticket shows CONSUMIDOR FINAL and N/A. Item descriptions add the
        // presentation in parentheses when there is one, so presentation "Caja x12" gives "Name
        // (Caja x12)", and a missing product prints as Artículo. A blank printer name falls back
        // to SelectedTicketPrinter, which may still be null until printing settles the printer.
        return new SaleTicketRequest
        {
            NombreImpresora = string.IsNullOrWhiteSpace(printerName) ? SelectedTicketPrinter : printerName,
            AnchoPapel = width ?? PaperWidth,
            LogoBytes = logoBytes,
            NombreNegocio = nombreNegocio,
            Direccion = direccion,
            Telefono = telefono,
            TipoDocumentoEmpresa = tipoDocEmpresa,
            NumeroDocumentoEmpresa = numDocEmpresa,
            TipoDocumento = venta.TipoDocumento,
            NumeroComprobante = venta.NumeroComprobante,
            FechaVenta = venta.FechaVenta,
            FechaVencimiento = venta.FechaVencimiento,
            NombreCajero = !string.IsNullOrWhiteSpace(nombreCajero) ? nombreCajero : venta.Usuario?.NombreCompleto ?? "CAJERO",
            TipoVenta = tipoVenta,
            SimboloMoneda = simboloMoneda,
            ClienteNombre = venta.Cliente?.NombreCompleto ?? "CONSUMIDOR FINAL",
            ClienteDocumento = venta.Cliente?.Documento ?? "N/A",
            ClienteTelefono = !string.IsNullOrWhiteSpace(telefonoCliente) ? telefonoCliente : venta.Cliente?.Telefono ?? "N/A",
            Items = venta.Detalles.Select(d => new SaleTicketItem
            {
                Descripcion = string.IsNullOrWhiteSpace(d.DescripcionPresentacion)
                    ? d.Producto?.NombreProducto ?? "Artículo"
                    : $"{d.Producto?.NombreProducto ?? "Artículo"} ({d.DescripcionPresentacion})",
                Cantidad = d.CantidadPresentacion,
                PrecioUnitario = d.PrecioUnitario,
                Subtotal = d.Subtotal
            }).ToList(),
            Subtotal = venta.Subtotal,
            TotalDescuento = venta.TotalDescuento,
            ImpuestoTotal = venta.ImpuestoTotal,
            TotalFinal = venta.TotalFinal,
            MontoPagado = venta.MontoPagado,
            MontoPendiente = venta.MontoPendiente
        };
    }

    public async Task<bool> PrintSaleTicketAsync(SaleTicketRequest request)
    {
        // Body lines are added in print order; BuildBytes puts the logo ahead of them at the end.
        var b = new EscPosBuffer(request.AnchoPapel);
        if (request.LogoBytes != null && request.LogoBytes.Length > 0)
        {
            b.LogoBytes = request.LogoBytes;
        }

        b.TextoIzquierda(" ");
        // With no business name the header falls back to OBBETIX Soft; header texts are
        // upper-cased before they are encoded.
        b.TextoCentroNegrita((string.IsNullOrWhiteSpace(request.NombreNegocio) ? "OBBETIX Soft" : request.NombreNegocio).ToUpper());
        if (!string.IsNullOrWhiteSpace(request.NumeroDocumentoEmpresa))
            b.TextoCentro($"{request.TipoDocumentoEmpresa}: {request.NumeroDocumentoEmpresa}".ToUpper());
        if (!string.IsNullOrWhiteSpace(request.Direccion)) b.TextoCentro(request.Direccion.ToUpper());
        if (!string.IsNullOrWhiteSpace(request.Telefono)) b.TextoCentro(request.Telefono.ToUpper());
        b.TextoIzquierda(" ");
        b.TextoCentroNegrita($"{request.TipoDocumento} {request.NumeroComprobante}".Trim().ToUpper());
        b.TextoExtremos($"FECHA: {request.FechaVenta:dd/MM/yyyy}", $"HORA: {request.FechaVenta:HH:mm:ss}");
        b.TextoIzquierda($"CAJERO   : {request.NombreCajero.ToUpper()}");
        b.TextoIzquierda($"CONDICION: {request.TipoVenta.ToUpper()}");
        // The due date shows only for non-cash sales; the match against CONTADO is exact and
        // case-sensitive, so "contado" would still print it.
        if (request.FechaVencimiento.HasValue && request.TipoVenta != "CONTADO")
            b.TextoIzquierda($"VENCE    : {request.FechaVencimiento.Value:dd/MM/yyyy}");
        b.TextoIzquierda(" ");
        b.TextoIzquierda($"CLIENTE  : {request.ClienteNombre.ToUpper()}");
        b.TextoIzquierda($"DOC      : {request.ClienteDocumento.ToUpper()}");
        b.TextoIzquierda($"TELEFONO : {request.ClienteTelefono.ToUpper()}");

        b.lineasGuio();
        b.EncabezadoVenta();
        b.lineasGuio();
        foreach (var item in request.Items)
        {
            b.AgregaArticulo(item.Descripcion, item.PrecioUnitario, item.Cantidad, item.Subtotal);
        }
        b.lineasGuio();

        // The symbol is trimmed and followed by a space, so each totals label ends in something
        // like "$ " and TextoExtremos right-aligns the amount.
        var moneda = !string.IsNullOrWhiteSpace(request.SimboloMoneda) ? $"{request.SimboloMoneda.Trim()} " : "$ ";
        b.AgregarTotales($"IMPORTE      : {moneda}", request.Subtotal);
        // Discount, tax, paid, change and pending lines appear only when their amount is above
        // zero; subtotal and total always print.
        if (request.TotalDescuento > 0) b.AgregarTotales($"DESCUENTO    : {moneda}", request.TotalDescuento);
        if (request.ImpuestoTotal > 0) b.AgregarTotales($"IMPUESTO     : {moneda}", request.ImpuestoTotal);
        b.AgregarTotales($"MONTO TOTAL  : {moneda}", request.TotalFinal);

        // The payment-method block, with its own separator, prints only when the list has entries.
        if (request.FormasDePago.Count > 0)
        {
            b.lineasGuio();
            foreach (var pago in request.FormasDePago)
            {
                b.AgregarTotales($"{pago.FormaPago.ToUpper()}: {moneda}", pago.Monto);
            }
        }
        if (request.MontoPagado > 0) b.AgregarTotales($"PAGADO       : {moneda}", request.MontoPagado);
        if (request.Cambio > 0) b.AgregarTotales($"CAMBIO       : {moneda}", request.Cambio);
        if (request.MontoPendiente > 0) b.AgregarTotales($"PENDIENTE    : {moneda}", request.MontoPendiente);

        b.lineasGuio();
        b.lineasAsteriscos();
        b.TextoCentroNegrita("GRACIAS POR SU COMPRA!");
        b.CortaTicket();

        // The printer is chosen in this order: the request's name, then SelectedTicketPrinter,
        // then the first installed printer, then an empty string. The chosen name is written back
        // into the request, so the caller can see which printer was used.
        var printerName = !string.IsNullOrWhiteSpace(request.NombreImpresora)
            ? request.NombreImpresora
            : SelectedTicketPrinter ?? GetInstalledPrinters().FirstOrDefault() ?? string.Empty;
        request.NombreImpresora = printerName;

        return await ThermalPrinterHelper.SendRawAsync(printerName, b.BuildBytes());
    }

    public Task<bool> PrintSaleTicketAsync(
        Venta venta,
        string nombreNegocio = "",
        string direccion = "",
        string telefono = "",
        byte[]? logoBytes = null)
    {
        // Only the business name, address, phone and logo are passed through; every other
        // BuildRequest parameter keeps its default.
        return PrintSaleTicketAsync(BuildRequest(venta, nombreNegocio: nombreNegocio, direccion: direccion, telefono: telefono, logoBytes: logoBytes));
    }
}
