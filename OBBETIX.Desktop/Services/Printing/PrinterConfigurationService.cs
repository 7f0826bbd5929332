/*
 * Keeps printer settings in a single database row and copies its values into the in-memory
 * scanner, ticket and label services. GetConfiguracionAsync is the read path for the getters and
 * savers: it creates a default row when the table is empty and merges duplicates into the
 * lowest-id row, so a read can insert or delete rows. The save methods edit the tracked row it
 * returns, commit, then push the new values to the injected services.
 * LoadPrinterConfigurationIntoMemoryAsync pushes stored values to those services without writing
 * anything.
 */
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.Desktop.Services.Printing.EscPosEngine;
using OBBETIX.Desktop.Services.Hardware;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Services.Printing;

public class PrinterConfigurationService : IPrinterConfigurationService
{
    /// <summary>
    /// The context tracks the row returned by GetConfiguracionAsync, so the save method can edit
    /// its properties and call SaveChangesAsync without attaching it.
    /// </summary>
    private readonly StoreDbContext _dbContext;
    private readonly IBarcodePrintingService _barcodePrintingService;
    private readonly ISaleTicketService _saleTicketService;
    private readonly IBarcodeScannerService _barcodeScannerService;

    public PrinterConfigurationService(
        StoreDbContext dbContext,
        IBarcodePrintingService barcodePrintingService,
        ISaleTicketService saleTicketService,
        IBarcodeScannerService barcodeScannerService)
    {
        _dbContext = dbContext;
        _barcodePrintingService = barcodePrintingService;
        _saleTicketService = saleTicketService;
        _barcodeScannerService = barcodeScannerService;
    }

    /// <summary>
    /// All rows are loaded in id order and the first one is kept as the configuration.
    /// </summary>
    public async Task<ConfiguracionImpresora> GetConfiguracionAsync()
    {
        var configs = await _dbContext.ConfiguracionesImpresoras
            .OrderBy(x => x.IdConfiguracionImpresora)
            .ToListAsync();

        var config = configs.FirstOrDefault();

        if (config == null)
        {
            // Default row: no printers chosen, 58 mm paper, auto-print and auto-add on; it is
            // saved at once so later calls find it.
            config = new ConfiguracionImpresora
            {
                ImpresoraTicketVenta = string.Empty,
                ImpresoraEtiquetasProductos = string.Empty,
                AnchoPapelTicket = "58mm",
                AutoImprimirTicket = true,
                AutoAgregarAlEscanearVentas = true,
                FechaActualizacion = DateTime.Now
            };
            _dbContext.ConfiguracionesImpresoras.Add(config);
            await _dbContext.SaveChangesAsync();
        }
        else if (configs.Count > 1)
        {
            // Consolidar múltiples registros en el primero
            foreach (var extra in configs.Skip(1))
            {
                // Extras only fill blank printer names on the kept row, in id order, so the first
                // non-blank value wins; their other fields are lost with the deleted rows.
                // Example: row 1 has an empty ticket printer and label "L1", row 2 has ticket
                // "T2"; row 1 ends with T2 and L1 and row 2 is removed.
                if (string.IsNullOrWhiteSpace(config.ImpresoraTicketVenta) && !string.IsNullOrWhiteSpace(extra.ImpresoraTicketVenta))
                    config.ImpresoraTicketVenta = extra.ImpresoraTicketVenta;
                if (string.IsNullOrWhiteSpace(config.ImpresoraEtiquetasProductos) && !string.IsNullOrWhiteSpace(extra.ImpresoraEtiquetasProductos))
                    config.ImpresoraEtiquetasProductos = extra.ImpresoraEtiquetasProductos;
                _dbContext.ConfiguracionesImpresoras.Remove(extra);
            }
            await _dbContext.SaveChangesAsync();
        }

        return config;
    }

    public async Task<(string ticket, string label)?> GetPrinterConfigurationAsync()
    {
        var config = await GetConfiguracionAsync();
        // The nullable tuple always has a value, because GetConfiguracionAsync always returns a
        // row.
        return (config.ImpresoraTicketVenta, config.ImpresoraEtiquetasProductos);
    }

    public async Task<(string ticket, string label, bool autoAgregar)?> GetFullConfigurationAsync()
    {
        var config = await GetConfiguracionAsync();
        return (config.ImpresoraTicketVenta, config.ImpresoraEtiquetasProductos, config.AutoAgregarAlEscanearVentas);
    }

    public async Task SavePrinterConfigurationAsync(string ticketPrinter, string labelPrinter)
    {
        // Uses the scanner service's current in-memory auto-add flag, not the stored one.
        await SaveFullConfigurationAsync(ticketPrinter, labelPrinter, _barcodeScannerService.AutoAgregarAlEscanearVentas);
    }

    public async Task SaveFullConfigurationAsync(string ticketPrinter, string labelPrinter, bool autoAgregarAlEscanearVentas)
    {
        // Saving through this overload keeps the stored paper width, auto-print and margin formula.
        var current = await GetConfiguracionAsync();
        await SavePOSConfigurationAsync(ticketPrinter, labelPrinter, current.AnchoPapelTicket, current.AutoImprimirTicket, autoAgregarAlEscanearVentas, current.TipoFormulaMargenDefault);
    }

    public async Task SavePOSConfigurationAsync(
        string ticketPrinter,
        string labelPrinter,
        string anchoPapel,
        bool autoImprimirTicket,
        bool autoAgregarAlEscanearVentas,
        int tipoFormulaMargenDefault = 1)
    {
        // Edits go to the row returned here, which the context tracks.
        var config = await GetConfiguracionAsync();

        config.ImpresoraTicketVenta = ticketPrinter ?? string.Empty;
        config.ImpresoraEtiquetasProductos = labelPrinter ?? string.Empty;
        // A blank paper width is stored as "58mm" and a margin formula of zero or below as 1.
        config.AnchoPapelTicket = string.IsNullOrWhiteSpace(anchoPapel) ? "58mm" : anchoPapel;
        config.AutoImprimirTicket = autoImprimirTicket;
        config.AutoAgregarAlEscanearVentas = autoAgregarAlEscanearVentas;
        config.TipoFormulaMargenDefault = tipoFormulaMargenDefault > 0 ? tipoFormulaMargenDefault : 1;
        config.FechaActualizacion = DateTime.Now;

        await _dbContext.SaveChangesAsync();

        // The in-memory services change only after the save succeeds. A blank printer name is
        // stored but leaves the previously selected printer in memory, while paper width is always
        // updated.
        _barcodeScannerService.AutoAgregarAlEscanearVentas = autoAgregarAlEscanearVentas;
        
        if (!string.IsNullOrWhiteSpace(ticketPrinter))
        {
            _saleTicketService.SelectedTicketPrinter = ticketPrinter;
        }
        _saleTicketService.PaperWidth = config.AnchoPapelTicket == "80mm" 
            ? ThermalPaperWidth.Mm80 
            : ThermalPaperWidth.Mm58;

        if (!string.IsNullOrWhiteSpace(labelPrinter))
        {
            _barcodePrintingService.SelectedLabelPrinter = labelPrinter;
        }
    }

    public async Task LoadPrinterConfigurationIntoMemoryAsync()
    {
        // Unlike GetConfiguracionAsync, this takes the most recently updated row and never creates
        // or merges rows; with an empty table the services keep their current values.
        var config = await _dbContext.ConfiguracionesImpresoras
            .AsNoTracking()
            .OrderByDescending(x => x.FechaActualizacion)
            .FirstOrDefaultAsync();

        if (config == null)
        {
            return;
        }

        _barcodeScannerService.AutoAgregarAlEscanearVentas = config.AutoAgregarAlEscanearVentas;

        if (!string.IsNullOrWhiteSpace(config.ImpresoraTicketVenta))
        {
            _saleTicketService.SelectedTicketPrinter = config.ImpresoraTicketVenta;
        }
        _saleTicketService.PaperWidth = config.AnchoPapelTicket == "80mm" 
            ? ThermalPaperWidth.Mm80 
            : ThermalPaperWidth.Mm58;

        if (!string.IsNullOrWhiteSpace(config.ImpresoraEtiquetasProductos))
        {
            _barcodePrintingService.SelectedLabelPrinter = config.ImpresoraEtiquetasProductos;
        }
    }
}
