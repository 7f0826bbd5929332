/*
 * Entity for one invoice line of a withholding receipt. It holds the invoice's identity, amounts,
 * rate and withheld amount, plus its receipt's key and navigation.
 */
namespace ZenvaRa.Impuestos.Shared.Entities;

/// <summary>
/// Factura afectada por un comprobante de retención.
/// </summary>
public class DetalleComprobanteRetencion
{
    public long IdDetalle { get; set; }
    public long IdComprobanteRetencion { get; set; }
    /// <summary>
    /// null! only silences the nullable warning; the reference stays null until assigned or loaded.
    /// </summary>
    public ComprobanteRetencion Comprobante { get; set; } = null!;
    /// <summary>
    /// A Guid plus TipoDocumentoOrigen name the source document, so no foreign key to one specific
    /// table is implied.
    /// </summary>
    public Guid IdDocumentoOrigen { get; set; }
    public string TipoDocumentoOrigen { get; set; } = string.Empty;
    public string NumeroFacturaAfectada { get; set; } = string.Empty;
    public string NumeroControlFactura { get; set; } = string.Empty;
    public DateTime FechaFactura { get; set; }
    public decimal MontoTotalFactura { get; set; }
    public decimal BaseImponible { get; set; }
    public decimal PorcentajeAlicuota { get; set; }
    public decimal MontoImpuesto { get; set; }
    public decimal PorcentajeRetencion { get; set; }
    public decimal MontoRetenido { get; set; }
}
