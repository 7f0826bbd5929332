/*
 * Prints a sale receipt on a thermal printer. Both entry points end in the Venta overload, which
 * resolves every collaborator from the provider stored by Initialize, so Initialize must run
 * first. Until then each lookup yields null: the Venta overload falls back to defaults, and the id
 * overload throws. The Venta overload gathers printer settings, company data, the currency symbol
 * and an optional logo. It then either passes a request to ISaleTicketService, with paid and
 * change amounts possibly replaced by the sale's recorded financial movements, or, when that
 * service is absent, lays out the receipt in an EscPosBuffer and sends the raw bytes itself.
 */
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.Desktop.Services.Printing.EscPosEngine;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Services.Printing;

/// <summary>
/// Impresión de tickets ESC/POS para el POS de OBBETIX Soft.
///
/// Uso:
///   await ImprimirTicket.ImprimirTicketVenta(venta);
///   await ImprimirTicket.ImprimirTicketVenta(idVenta); // carga la venta de BD
/// </summary>
public static class ImprimirTicket
{
    /// <summary>
    /// Shared by all print calls; while it is null, every GetService lookup below yields null.
    /// </summary>
    private static IServiceProvider? _serviceProvider;

    /// <summary>
    /// Inicializa con el ServiceProvider de DI.
    /// </summary>
    public static void Initialize(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Returns the print result of whichever path runs. totalPagado overrides the sale's stored
    /// paid amount only when positive, and cambio counts as given only when positive.
    /// </summary>
    public static async Task<bool> ImprimirTicketVenta(
        Venta venta,
        decimal totalPagado = 0m,
        decimal cambio = 0m)
    {
        // A null sale fails here, before any service is resolved.
        if (venta == null) throw new ArgumentNullException(nameof(venta));

        // Any of these lookups may be null; a missing service switches to a default value or skips
        // a step instead of failing.
        var config = _serviceProvider?.GetService<IPrinterConfigurationService>();
        
        // Resolvemos el EmpresaService para leer los datos de la empresa activa
        var empresaService = _serviceProvider?.GetService<Desktop.Services.Configuracion.IEmpresaService>();
        
        var saleTicketService = _serviceProvider?.GetService<ISaleTicketService>();
        var fileStorageService = _serviceProvider?.GetService<Desktop.Services.Storage.IFileStorageService>();
        var finanzasCrudService = _serviceProvider?.GetService<Desktop.Services.Finanzas.IFinanzasCrudService>();
        var currencyStateService = _serviceProvider?.GetService<Desktop.Services.Finanzas.ICurrencyStateService>();
        
        // Cargar configuración de impresora (con fallback seguro)
        var posConfig = config != null ? await config.GetConfiguracionAsync() : new ConfiguracionImpresora();
        
        // Cargar datos de la empresa activa (con fallback seguro)
        var empresa = empresaService != null ? await empresaService.GetEmpresaAsync() : new Empresa();
        
        // A blank trade name or document type gets a default, and other missing texts become empty
        // strings, so the ToUpper calls and string building later never meet null.
        string nombreNegocio = !string.IsNullOrWhiteSpace(empresa.NombreComercial) ? empresa.NombreComercial : "OBBETIX Soft";
        string direccion = empresa.Direccion ?? string.Empty;
        string telefono = empresa.Telefono ?? string.Empty;
        string tipoDocEmpresa = !string.IsNullOrWhiteSpace(empresa.TipoDocumento) ? empresa.TipoDocumento : "RUC";
        string numDocEmpresa = empresa.NumeroDocumento ?? string.Empty;
        string nombreCajero = venta.Usuario?.NombreCompleto ?? "CAJERO";
        string telefonoCliente = venta.Cliente?.Telefono ?? string.Empty;
        // Falls back to "$" when the currency service is missing or its symbol is null.
        string simboloMoneda = currencyStateService?.SimboloBase ?? "$";

        // Cargar bytes del logo
        byte[]? logoBytes = null;
        // The logo is read only when a path is stored, the storage service is available and the
        // resolved file exists; a read error is swallowed and the ticket prints without a logo.
        if (!string.IsNullOrWhiteSpace(empresa.LogoRuta) && fileStorageService != null)
        {
            var rutaAbsoluta = fileStorageService.ObtenerRutaAbsoluta(empresa.LogoRuta);
            if (!string.IsNullOrWhiteSpace(rutaAbsoluta) && File.Exists(rutaAbsoluta))
            {
                try
                {
                    logoBytes = await File.ReadAllBytesAsync(rutaAbsoluta);
                }
                catch { /* logo opcional — si falla no interrumpe la impresión */ }
            }
        }

        // Anything other than exactly "80mm", including null or "80 mm", selects 58 mm paper.
        var paperWidth = posConfig.AnchoPapelTicket == "80mm" 
            ? ThermalPaperWidth.Mm80 
            : ThermalPaperWidth.Mm58;

        // 1. Ruta principal: ISaleTicketService con SaleTicketRequest
        if (saleTicketService != null)
        {
            // tipoVenta is "CONTADO" only when EstadoPago is exactly "PAGADO"; every other state
            // prints as "CRÉDITO".
            var request = saleTicketService.BuildRequest(
                venta,
                printerName: posConfig.ImpresoraTicketVenta,
                width: paperWidth,
                nombreNegocio: nombreNegocio,
                direccion: direccion,
                telefono: telefono,
                logoBytes: logoBytes,
                tipoDocEmpresa: tipoDocEmpresa,
                numDocEmpresa: numDocEmpresa,
                telefonoCliente: telefonoCliente,
                nombreCajero: nombreCajero,
                tipoVenta: venta.EstadoPago == "PAGADO" ? "CONTADO" : "CRÉDITO",
                simboloMoneda: simboloMoneda
            );

            // Example: totalPagado 0 with a stored MontoPagado of 50 gives 50; totalPagado 100
            // gives 100.
            request.MontoPagado = totalPagado > 0 ? totalPagado : venta.MontoPagado;
            request.Cambio = cambio;

            // Recuperar el pago real hecho en el cobro desde MovimientoFinanciero
            if (finanzasCrudService != null && venta.IdVenta > 0)
            {
                // Runs only for a saved sale (IdVenta above zero) and reads the movements recorded
                // under module "VENTA" for that id.
                var movimientos = await finanzasCrudService.GetMovimientosByModuloAsync("VENTA", venta.IdVenta);
                if (movimientos.Any())
                {
                    // Sums across all movements, so a sale collected in several payments shows the
                    // combined received and change amounts.
                    decimal totalRecibido = movimientos.Sum(m => m.MontoRecibido);
                    decimal totalVuelto = movimientos.Sum(m => m.Vuelto);

                    // The received total replaces the paid amount only when it does not exceed the
                    // stored one. Example: totalPagado 100 against a stored 80 keeps 100;
                    // totalPagado 0 against a stored 80 becomes the received total.
                    if (totalRecibido > 0 && request.MontoPagado <= venta.MontoPagado) // Sobreescribe solo si es el POS/Caja
                    {
                        request.MontoPagado = totalRecibido;
                    }
                    
                    // Precedence for change: a positive cambio argument, then recorded change,
                    // then overpayment. Example: paid 100, TotalFinal 85, no recorded change gives
                    // 15.
                    if (totalVuelto > 0 && request.Cambio <= 0)
                    {
                        request.Cambio = totalVuelto;
                    }
                    else if (request.MontoPagado > request.TotalFinal && request.Cambio <= 0)
                    {
                        request.Cambio = request.MontoPagado - request.TotalFinal;
                    }

                    // One payment line per movement detail, labelled "PAGO" when no payment method
                    // name is loaded; this replaces whatever list the request already held.
                    request.FormasDePago = movimientos.SelectMany(m => m.Detalles).Select(d => new Models.Printing.SaleTicketPaymentLine
                    {
                        FormaPago = d.FormaPago?.Nombre ?? "PAGO",
                        Monto = d.MontoBase
                    }).ToList();
                }
            }

            // Returning here means the buffer layout below runs only when ISaleTicketService is
            // not available.
            return await saleTicketService.PrintSaleTicketAsync(request);
        }

        // 2. Fallback: buffer ESC/POS directo
        var b = new EscPosBuffer(paperWidth);
        // An empty byte array counts as no logo.
        if (logoBytes != null && logoBytes.Length > 0)
        {
            b.LogoBytes = logoBytes;
        }

        b.TextoIzquierda(" ");
        b.TextoCentroNegrita((nombreNegocio ?? "OBBETIX Soft").ToUpper());

        if (!string.IsNullOrWhiteSpace(numDocEmpresa))
            b.TextoCentro($"{tipoDocEmpresa}: {numDocEmpresa}".ToUpper());

        b.TextoCentro((direccion ?? "").ToUpper());
        b.TextoCentro((telefono ?? "").ToUpper());
        // Date and time of the sale share one line, pushed to opposite edges.
        b.TextoExtremos($"DATE : {venta.FechaVenta:dd/MM/yyyy}", $"HOUR : {venta.FechaVenta:HH:mm:ss}");
        b.TextoExtremos($"COL  : {nombreCajero.ToUpper()}", $"VENTA : {venta.NumeroComprobante}");
        b.TextoIzquierda(" ");

        // A sale without a client prints generic placeholders instead of blank fields.
        string clienteNombre = venta.Cliente?.NombreCompleto ?? "CONSUMIDOR FINAL";
        string clienteDoc = venta.Cliente?.Documento ?? "N/A";
        string clienteTel = venta.Cliente?.Telefono ?? "N/A";
        b.TextoIzquierda($"CLIENTE  : {clienteNombre.ToUpper()}");
        b.TextoIzquierda($"DOC      : {clienteDoc.ToUpper()}");
        b.TextoIzquierda($"TELEFONO : {clienteTel.ToUpper()}");
        b.TextoIzquierda(" ");

        b.lineasGuio();
        b.EncabezadoVenta();
        b.lineasGuio();

        // One item row per detail, with "Artículo" when the product is not loaded.
        foreach (var detalle in venta.Detalles)
        {
            var nombre = detalle.Producto?.NombreProducto ?? "Artículo";
            b.AgregaArticulo(nombre, detalle.PrecioUnitario, detalle.Cantidad, detalle.Subtotal);
        }

        b.lineasGuio();

        // The symbol is trimmed and followed by one space; a blank symbol gives "$ ".
        var moneda = !string.IsNullOrWhiteSpace(simboloMoneda) ? $"{simboloMoneda.Trim()} " : "$ ";
        // The amount and total lines always print; discount, tax, paid and change lines only when
        // positive. Change here is only the cambio argument, never derived from movements.
        b.AgregarTotales($"          IMPORTE      : {moneda}", venta.Subtotal);
        if (venta.TotalDescuento > 0) b.AgregarTotales($"          DESCUENTO    : {moneda}", venta.TotalDescuento);
        if (venta.ImpuestoTotal > 0) b.AgregarTotales($"          IMPUESTO     : {moneda}", venta.ImpuestoTotal);
        b.AgregarTotales($"          MONTO TOTAL  : {moneda}", venta.TotalFinal);
        if (venta.MontoPagado > 0) b.AgregarTotales($"          ABONO        : {moneda}", venta.MontoPagado);
        if (cambio > 0) b.AgregarTotales($"          CAMBIO       : {moneda}", cambio);

        b.lineasGuio();
        b.lineasAsteriscos();
        b.TextoCentroNegrita("GRACIAS POR SU COMPRA!");
        b.CortaTicket();

        var bytes = b.BuildBytes();
        // With no configured printer, the first installed printer is used, or an empty name when
        // none is installed.
        var printerName = string.IsNullOrWhiteSpace(posConfig.ImpresoraTicketVenta)
            ? (ThermalPrinterHelper.GetInstalledPrinters().FirstOrDefault() ?? string.Empty)
            : posConfig.ImpresoraTicketVenta;

        return await ThermalPrinterHelper.SendRawAsync(printerName, bytes);
    }

    /// <summary>
    /// Loads the sale by id and prints it with its stored paid amount and zero change. Throws when
    /// the commercial service is not registered or the sale does not exist.
    /// </summary>
    public static async Task<bool> ImprimirTicketVenta(int idVenta)
    {
        var comercialSvc = _serviceProvider?.GetService<Desktop.Services.Comercial.IComercialCrudService>();
        if (comercialSvc == null) throw new InvalidOperationException("Servicio IComercialCrudService no registrado.");

        var venta = await comercialSvc.GetVentaByIdAsync(idVenta);
        if (venta == null)
            throw new Exception($"Venta #{idVenta} no encontrada.");

        return await ImprimirTicketVenta(venta, venta.MontoPagado, 0m);
    }
}
