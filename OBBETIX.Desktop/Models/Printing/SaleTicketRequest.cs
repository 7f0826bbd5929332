/*
 * Holds what a sale ticket print needs: printer and paper width, optional logo bytes, business and
 * document header, customer, item lines, totals and payment lines. Items and payment lines start
 * as empty lists. No total here is computed from the items, so callers fill Subtotal, TotalFinal
 * and the rest themselves.
 */
using OBBETIX.Desktop.Services.Printing.EscPosEngine;

namespace OBBETIX.Desktop.Models.Printing;

public class SaleTicketRequest
{
    public string? NombreImpresora { get; set; }
    /// <summary>
    /// 80 mm paper unless set.
    /// </summary>
    public ThermalPaperWidth AnchoPapel { get; set; } = ThermalPaperWidth.Mm80;
    public byte[]? LogoBytes { get; set; }

    public string NombreNegocio { get; set; } = string.Empty;
    public string Direccion { get; set; } = string.Empty;
    public string Telefono { get; set; } = string.Empty;
    /// <summary>
    /// Header defaults: 'RUC' here, TipoVenta 'CONTADO' and SimboloMoneda '$' below.
    /// </summary>
    public string TipoDocumentoEmpresa { get; set; } = "RUC";
    public string NumeroDocumentoEmpresa { get; set; } = string.Empty;

    public string TipoDocumento { get; set; } = string.Empty;
    public string NumeroComprobante { get; set; } = string.Empty;
    public DateTime FechaVenta { get; set; }
    /// <summary>
    /// FechaVencimiento is optional, unlike FechaVenta, which stays default(DateTime) if never set.
    /// </summary>
    public DateTime? FechaVencimiento { get; set; }
    public string NombreCajero { get; set; } = string.Empty;
    public string TipoVenta { get; set; } = "CONTADO";
    public string SimboloMoneda { get; set; } = "$";

    public string ClienteNombre { get; set; } = string.Empty;
    public string ClienteDocumento { get; set; } = string.Empty;
    public string ClienteTelefono { get; set; } = string.Empty;

    public List<SaleTicketItem> Items { get; set; } = new();

    public decimal Subtotal { get; set; }
    public decimal TotalDescuento { get; set; }
    public decimal ImpuestoTotal { get; set; }
    public decimal TotalFinal { get; set; }
    public decimal MontoPagado { get; set; }
    public decimal MontoPendiente { get; set; }
    public decimal Cambio { get; set; }
    public List<SaleTicketPaymentLine> FormasDePago { get; set; } = new();
}

public class SaleTicketItem
{
    public string Descripcion { get; set; } = string.Empty;
    public int Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal Subtotal { get; set; }
}

public class SaleTicketPaymentLine
{
    public string FormaPago { get; set; } = string.Empty;
    public decimal Monto { get; set; }
}
