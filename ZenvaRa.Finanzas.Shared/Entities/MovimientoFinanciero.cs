/*
 * Header of one ledger entry: totals, change given, origin module and reference, plus its detail
 * lines. The repository looks entries up by ModuloOrigen plus ReferenciaId and may find several
 * for one business event, so that pair is not unique.
 */
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Entities;

public class MovimientoFinanciero
{
    public int IdMovimiento { get; set; }
    public int? IdSesion { get; set; }
    public int IdUsuario { get; set; }
    public DateTime Fecha { get; set; }
    public TipoMovimientoFinanciero TipoMovimiento { get; set; }

    /// <summary>
    /// Grupo contable del asiento (ACTIVO, PASIVO, PATRIMONIO, INGRESO, GASTO o NEUTRAL).
    /// </summary>
    public string GrupoContable { get; set; } = "NEUTRAL";
    public ModuloOrigen ModuloOrigen { get; set; }
    public int ReferenciaId { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public decimal MontoTotal { get; set; }
    public decimal MontoRecibido { get; set; }
    public decimal Vuelto { get; set; }
    public string? MonedaVuelto { get; set; }
    public decimal? TasaVuelto { get; set; }
    public bool Estado { get; set; } = true;

    /// <summary>
    /// Starts empty so a new entry can collect lines before saving.
    /// </summary>
    public ICollection<DetalleMovimiento> Detalles { get; set; } = new List<DetalleMovimiento>();
}
