using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Entities;

/// <summary>
/// Desglose individual de cada concepto asignación o deducción
/// incluido en un recibo de nómina específico.
/// </summary>
public class DetalleReciboNomina
{
    /// <summary>Identificador único del renglón de detalle.</summary>
    public long IdDetalle { get; set; }

    /// <summary>Recibo de nómina padre al que pertenece este detalle.</summary>
    public long IdRecibo { get; set; }

    /// <summary>Código alfanumérico corto del concepto (e.g., HNOR, INSS_LAB).</summary>
    public string CodigoConcepto { get; set; } = string.Empty;

    /// <summary>Nombre o descripción legible del concepto.</summary>
    public string Descripcion { get; set; } = string.Empty;

    /// <summary>Tipo de concepto (Percepción o Deducción).</summary>
    public TipoConceptoNomina TipoConcepto { get; set; }

    /// <summary>Base calculada para obtener este monto (e.g., Salario diario multiplicado por horas).</summary>
    public decimal BaseCalculo { get; set; }

    /// <summary>Horas o días referenciados en este concepto.</summary>
    public decimal CantidadHoras { get; set; }

    /// <summary>Monto final en córdobas/divisa de este concepto.</summary>
    public decimal Monto { get; set; }

    /// <summary>
    /// Vínculo lógico hacia la cuota amortizada de un préstamo o anticipo.
    /// </summary>
    public long? IdPrestamoRef { get; set; }

    /// <summary>Cuota específica del préstamo correspondiente a este periodo.</summary>
    public long? IdCuotaPrestamoRef { get; set; }

    // ── Propiedades de Navegación ────────────────────────────────────────────

    /// <summary>Recibo de nómina al que pertenece el detalle.</summary>
    public ReciboNomina? Recibo { get; set; }
}
