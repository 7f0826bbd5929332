/*
 * Builds and prints sale tickets. BuildRequest turns a Venta plus business, customer and cashier
 * details into a SaleTicketRequest. PrintSaleTicketAsync prints either such a request or a Venta
 * directly.
 */
using OBBETIX.Desktop.Models.Printing;
using OBBETIX.Desktop.Services.Printing.EscPosEngine;
using OBBETIX.StoreLogic.Entities.Comercial;

namespace OBBETIX.Desktop.Services.Printing;

public interface ISaleTicketService
{
    string? SelectedTicketPrinter { get; set; }
    ThermalPaperWidth PaperWidth { get; set; }
    List<string> GetInstalledPrinters();
    /// <summary>
    /// Printer and width are optional. The other defaults include document type "RUC", sale type
    /// "CONTADO" and the symbol "$".
    /// </summary>
    SaleTicketRequest BuildRequest(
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
        string simboloMoneda = "$");
    Task<bool> PrintSaleTicketAsync(SaleTicketRequest request);
    Task<bool> PrintSaleTicketAsync(
        Venta venta,
        string nombreNegocio = "",
        string direccion = "",
        string telefono = "",
        byte[]? logoBytes = null);
}
