/*
 * Code-behind for a settings section that loads, edits and saves point-of-sale printer, scanning,
 * margin-formula and tax settings. On initialization it first fills the printer fields from the
 * stored printer configuration, then fills the tax fields from the company record. Blank stored
 * printers fall back to the services' selected printers, then to the first installed printer.
 * Saving writes the printer settings through the printer configuration service, then copies the
 * tax fields into a freshly read company record and saves it. The bound properties are the state
 * shared by the load and save paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.Desktop.Services.Configuracion;
using OBBETIX.Desktop.Services.Printing;

namespace OBBETIX.Desktop.Components.Pages.Administrador.Configuraciones.Secciones;

public partial class PosParametrosConfig
{
    /// <summary>
    /// Cache of installed printer names, filled on load and refilled by GetImpresorasOpciones while
    /// it is empty.
    /// </summary>
    private List<string> _impresorasSistema = new();

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IEmpresaService EmpresaService { get; set; } = null!;

    [Inject]
    private IPrinterConfigurationService PrinterConfigurationService { get; set; } = null!;

    [Inject]
    private ISaleTicketService SaleTicketService { get; set; } = null!;

    [Inject]
    private IBarcodePrintingService BarcodePrintingService { get; set; } = null!;

    /// <summary>
    /// Initial values stay in place whenever the loaders find nothing to replace them with.
    /// </summary>
    private string ImpresoraTicketVenta { get; set; } = "EPSON TM-T20";
    private string ImpresoraEtiquetasProductos { get; set; } = "XPRINTER XP-58";
    private string AnchoPapelTicket { get; set; } = "58mm";
    private bool AutoAgregarAlEscanearVentas { get; set; } = true;
    private int TipoFormulaMargenDefault { get; set; } = 1;
    private int StockMinimoAlerta { get; set; } = 5;
    private bool AutoImprimirTicket { get; set; } = true;

    /// <summary>
    /// Tax defaults remain if reading the company record throws.
    /// </summary>
    private string TipoImpuesto { get; set; } = "IVA";
    private decimal PorcentajeImpuesto { get; set; } = 16.0m;
    private bool ImpuestoActivo { get; set; } = false;

    protected override async Task OnInitializedAsync()
    {
        // Printer loading runs first; if it throws, the exception leaves this method and the tax
        // settings are never loaded.
        await LoadPrinterConfigurationAsync();
        await LoadTaxConfigurationAsync();
    }

    private async Task LoadPrinterConfigurationAsync()
    {
        _impresorasSistema = BarcodePrintingService.GetInstalledPrinters();
        var config = await PrinterConfigurationService.GetConfiguracionAsync();
        
        // A blank stored width falls back to "58mm".
        AnchoPapelTicket = !string.IsNullOrWhiteSpace(config.AnchoPapelTicket) ? config.AnchoPapelTicket : "58mm";
        AutoImprimirTicket = config.AutoImprimirTicket;
        AutoAgregarAlEscanearVentas = config.AutoAgregarAlEscanearVentas;
        // A zero or negative stored formula type becomes 1.
        TipoFormulaMargenDefault = config.TipoFormulaMargenDefault > 0 ? config.TipoFormulaMargenDefault : 1;

        var dbTicket = config.ImpresoraTicketVenta;
        var dbLabel = config.ImpresoraEtiquetasProductos;

        var serviceTicket = SaleTicketService.SelectedTicketPrinter;
        var serviceLabel = BarcodePrintingService.SelectedLabelPrinter;

        // The stored printer takes precedence over the service's selection. For example, stored ""
        // and service "X" gives "X".
        var ticketPrinter = !string.IsNullOrWhiteSpace(dbTicket) ? dbTicket : serviceTicket;
        var labelPrinter = !string.IsNullOrWhiteSpace(dbLabel) ? dbLabel : serviceLabel;

        // If both sources are blank, the first installed printer is used; with none installed, the
        // initializer default is kept.
        if (!string.IsNullOrWhiteSpace(ticketPrinter))
            ImpresoraTicketVenta = ticketPrinter;
        else if (_impresorasSistema.Any())
            ImpresoraTicketVenta = _impresorasSistema.First();

        if (!string.IsNullOrWhiteSpace(labelPrinter))
            ImpresoraEtiquetasProductos = labelPrinter;
        else if (_impresorasSistema.Any())
            ImpresoraEtiquetasProductos = _impresorasSistema.First();
    }

    private async Task LoadTaxConfigurationAsync()
    {
        // Any failure is swallowed, leaving the tax fields at their current values.
        try
        {
            var empresa = await EmpresaService.GetEmpresaAsync();
            TipoImpuesto = !string.IsNullOrWhiteSpace(empresa.TipoImpuesto) ? empresa.TipoImpuesto : "IVA";
            PorcentajeImpuesto = empresa.PorcentajeImpuesto;
            ImpuestoActivo = empresa.ImpuestoActivo;
        }
        catch
        {}
    }

    private List<string> GetImpresorasOpciones()
    {
        // The installed printers are queried again only while the cache is empty, so an empty list
        // at load is retried on each request.
        if (!_impresorasSistema.Any())
        {
            _impresorasSistema = BarcodePrintingService.GetInstalledPrinters();
        }
        return _impresorasSistema;
    }

    private async Task GuardarPOSParametrosAsync()
    {
        // This call sits outside the try, so its failure skips both the tax save and the success
        // message.
        await PrinterConfigurationService.SavePOSConfigurationAsync(
            ImpresoraTicketVenta,
            ImpresoraEtiquetasProductos,
            AnchoPapelTicket,
            AutoImprimirTicket,
            AutoAgregarAlEscanearVentas,
            TipoFormulaMargenDefault);

        try
        {
            var empresa = await EmpresaService.GetEmpresaAsync();
            // Only the saved copy is trimmed. The page property keeps its spacing, and a blank
            // value is stored as "IVA".
            empresa.TipoImpuesto = !string.IsNullOrWhiteSpace(TipoImpuesto) ? TipoImpuesto.Trim() : "IVA";
            empresa.PorcentajeImpuesto = PorcentajeImpuesto;
            empresa.ImpuestoActivo = ImpuestoActivo;
            await EmpresaService.SaveEmpresaAsync(empresa);
        }
        catch (Exception ex)
        {
            // A tax save failure only warns, and the success message below still follows.
            Snackbar.Add("Error al guardar configuración de impuestos: " + ex.Message, Severity.Warning);
        }

        // The percentage is shown with two decimals, so 16 appears as 16.00 under a culture that
        // uses a dot separator.
        Snackbar.Add($"Configuración guardada: Tiquera POS ({ImpresoraTicketVenta} - {AnchoPapelTicket}), Fórmula de Ganancia (Fórmula {TipoFormulaMargenDefault}), Impuesto ({TipoImpuesto} {PorcentajeImpuesto:N2}%), Auto-Imprimir ({(AutoImprimirTicket ? "Activo" : "Inactivo")})", Severity.Success);
    }
}
