/*
 * Records one depreciation period for one asset: that period's charge, the accumulated
 * depreciation and book value at the cut, and an optional finance entry link.
 */
namespace ZenvaRa.ActivosFijos.Shared.Entities;

public class HistoricoDepreciacion
{
    public long IdDepreciacion { get; set; }
    public long IdActivo { get; set; }
    public DateTime PeriodoFecha { get; set; }
    public decimal CuotaMensualDepreciada { get; set; }
    public decimal DepreciacionAcumuladaCorte { get; set; }
    public decimal ValorEnLibrosCorte { get; set; }
    public int? IdMovimientoFinanzasAsiento { get; set; }
    public DateTime FechaEjecucionUtc { get; set; } = DateTime.UtcNow;

    public virtual ActivoFijo Activo { get; set; } = null!;
}
