/*
 * Dividend declaration tied to an assembly minute and a fiscal period. It holds a total amount and
 * an amount per share in a currency with its rate, USD and 1 by default. It also holds an optional
 * finance movement id and a state that starts as Decretado. Its Pagos collection holds the
 * payments to each partner and is empty when created.
 */
using ZenvaRa.Socios.Shared.Enums;

namespace ZenvaRa.Socios.Shared.Entities;

public class DecretoDividendo
{
    public long IdDecreto { get; set; }
    public Guid? IdEmpresa { get; set; }
    public string NumeroActaAsamblea { get; set; } = string.Empty;
    public DateTime FechaDecretoUtc { get; set; } = DateTime.UtcNow;
    public string PeriodoFiscal { get; set; } = string.Empty;

    public decimal MontoTotalDecretado { get; set; }
    public decimal MontoDividendoPorAccion { get; set; }
    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0000m;

    public int? IdMovimientoFinanzasRef { get; set; }
    public EstadoDecretoDividendo Estado { get; set; } = EstadoDecretoDividendo.Decretado;

    // Auditoría
    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;
    public string IdUsuarioCreacion { get; set; } = string.Empty;

    // Navegaciones
    public virtual ICollection<PagoDividendo> Pagos { get; set; } = new List<PagoDividendo>();
}
