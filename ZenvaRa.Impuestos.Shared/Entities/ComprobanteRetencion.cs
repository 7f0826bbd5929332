/*
 * Persisted withholding receipt: a header with party, dates, totals and state. It owns a list of
 * DetalleComprobanteRetencion lines, each pointing back through its Comprobante property. The
 * header adds CreadoPor and FechaCreacion to the fields of ComprobanteRetencionDto.
 */
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Entities;

/// <summary>
/// Comprobante de retención emitido o recibido; sus renglones son las facturas afectadas.
/// </summary>
public class ComprobanteRetencion
{
    public long IdComprobanteRetencion { get; set; }
    public Guid IdEmpresa { get; set; }
    public string NumeroComprobanteFiscal { get; set; } = string.Empty;
    public TipoRetencionFiscal TipoRetencion { get; set; }
    public TipoOperacionRetencion TipoOperacion { get; set; }
    public long IdTercero { get; set; }
    public string NombreTercero { get; set; } = string.Empty;
    public string RifTercero { get; set; } = string.Empty;
    public DateTime FechaEmision { get; set; }
    public DateTime PeriodoFecha { get; set; }
    public decimal BaseImponibleTotal { get; set; }
    public decimal MontoTotalRetenido { get; set; }
    /// <summary>
    /// Nullable, so a receipt can exist with no finance movement reference.
    /// </summary>
    public int? IdMovimientoFinanzasRef { get; set; }
    public EstadoComprobanteRetencion Estado { get; set; }
    public long CreadoPor { get; set; }
    public DateTime FechaCreacion { get; set; }

    /// <summary>
    /// Initialized to an empty list so a new receipt can take lines without a null check.
    /// </summary>
    public List<DetalleComprobanteRetencion> Detalles { get; set; } = new();
}
