/*
 * Entity for one tax return: debit and credit totals, carried-over credit and withholdings, the
 * amount to pay or credit to carry forward, filing data and state.
 */
using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Entities;

/// <summary>
/// Declaración (liquidación) de un impuesto para un período; Quincena es null en las mensuales.
/// </summary>
public class DeclaracionFiscal
{
    public long IdDeclaracion { get; set; }
    public Guid IdEmpresa { get; set; }
    public DateTime PeriodoFecha { get; set; }
    public TipoImpuestoDeclaracion TipoImpuesto { get; set; }
    public int? Quincena { get; set; }
    public decimal DebitoFiscalTotal { get; set; }
    public decimal CreditoFiscalTotal { get; set; }
    /// <summary>
    /// The carried-over credit and the credit passed to the next period are separate stored values;
    /// nothing in this type keeps them in step with the totals.
    /// </summary>
    public decimal RemanenteCreditoPeriodoAnterior { get; set; }
    public decimal RetencionesSoportadasPeriodo { get; set; }
    public decimal SaldoAPagar { get; set; }
    public decimal SaldoAFavorSiguientePeriodo { get; set; }
    public DateTime FechaPresentacion { get; set; }
    public string? NumeroCertificadoDeclaracion { get; set; }
    /// <summary>
    /// A nullable int like the finance movement key, so a return may have no linked movement.
    /// </summary>
    public int? IdMovimientoFinanzasRef { get; set; }
    public EstadoDeclaracionFiscal Estado { get; set; }
    public long CreadoPor { get; set; }
    public long? ModificadoPor { get; set; }
    public DateTime FechaCreacion { get; set; }
}
