using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Entities;

/// <summary>
/// Periodo de nómina (quincenal, mensual, etc.) con snapshots
/// inmutables de totales consolidados al momento del cierre.
/// </summary>
public class PeriodoNomina
{
    /// <summary>Identificador único del periodo.</summary>
    public long IdPeriodo { get; set; }

    /// <summary>Código legible del periodo (e.g., NOMINA-2026-05-Q1).</summary>
    public string CodigoPeriodo { get; set; } = string.Empty;

    /// <summary>Fecha de inicio efectivo de cobertura del periodo.</summary>
    public DateTime FechaDesde { get; set; }

    /// <summary>Fecha de finalización de la cobertura del periodo.</summary>
    public DateTime FechaHasta { get; set; }

    /// <summary>Frecuencia de nómina aplicada (Quincenal o Mensual).</summary>
    public FrecuenciaPago Frecuencia { get; set; } = FrecuenciaPago.Quincenal;

    /// <summary>
    /// Snapshot del total bruto congelado al momento del cierre.
    /// Garantiza que los saldos anuales no oscilen por recálculos futuros.
    /// </summary>
    public decimal SnapshotTotalBruto { get; set; }

    /// <summary>Snapshot del total de deducciones de ley y comunes.</summary>
    public decimal SnapshotTotalDeducciones { get; set; }

    /// <summary>Snapshot del total de aportes patronales de seguridad social.</summary>
    public decimal SnapshotTotalAportesPatronales { get; set; }

    /// <summary>Snapshot del gran total neto a depositar en cuentas bancarias.</summary>
    public decimal SnapshotTotalNetoPagar { get; set; }

    /// <summary>Estado operativo actual de la nómina.</summary>
    public EstadoPeriodoNomina Estado { get; set; }

    // ── Vínculos de Integración con Finanzas y Tesorería ─────────────────────

    /// <summary>
    /// Identificador del movimiento en Finanzas (Egreso Contable / CxP)
    /// generado al congelar la nómina (Partida Doble).
    /// </summary>
    public int? IdMovimientoFinanzasDevengo { get; set; }

    /// <summary>
    /// Identificador del movimiento en Tesorería correspondiente
    /// al desembolso real hacia la cuenta bancaria del empleado.
    /// </summary>
    public int? IdMovimientoFinanzasPago { get; set; }

    /// <summary>Fecha y hora UTC en que se congeló y cerró el periodo.</summary>
    public DateTime? FechaCierreUtc { get; set; }

    /// <summary>Fecha y hora UTC del desembolso confirmado en Tesorería.</summary>
    public DateTime? FechaPagoUtc { get; set; }

    // ── Propiedades de Navegación ────────────────────────────────────────────

    /// <summary>Recibos detallados pertenecientes a este periodo.</summary>
    public List<ReciboNomina> Recibos { get; set; } = [];

    /// <summary>Novedades vinculadas o aplicadas a este periodo.</summary>
    public List<NovedadNomina> Novedades { get; set; } = [];
}
