/*
 * Entity for one line of a sales or purchases VAT book in a period. It holds the document, the
 * counterpart, and the total, exempt, taxable, rate, VAT and withheld VAT amounts.
 */
namespace ZenvaRa.Impuestos.Shared.Entities;

/// <summary>
/// Renglón del libro de ventas (EsLibroVentas) o de compras de un período.
/// </summary>
public class LibroFiscalRegistro
{
    public long IdRegistro { get; set; }
    public Guid IdEmpresa { get; set; }
    public DateTime PeriodoFecha { get; set; }
    public bool EsLibroVentas { get; set; }
    /// <summary>
    /// NumeroOperacion is a plain int; this type enforces no uniqueness per book or period.
    /// </summary>
    public int NumeroOperacion { get; set; }
    public DateTime FechaDocumento { get; set; }
    public string RifTercero { get; set; } = string.Empty;
    public string NombreTercero { get; set; } = string.Empty;
    public string NumeroFactura { get; set; } = string.Empty;
    public string NumeroControl { get; set; } = string.Empty;
    public string TipoDocumento { get; set; } = string.Empty;
    public decimal TotalDocumento { get; set; }
    public decimal MontoExento { get; set; }
    public decimal BaseImponible { get; set; }
    public decimal PorcentajeAlicuota { get; set; }
    public decimal MontoIva { get; set; }
    public decimal IvaRetenido { get; set; }
    /// <summary>
    /// Nullable, so a line can be stored without a withholding receipt number.
    /// </summary>
    public string? NumeroComprobanteRetencion { get; set; }
}
