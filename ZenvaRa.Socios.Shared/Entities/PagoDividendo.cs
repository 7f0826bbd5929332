/*
 * One partner's payment under a dividend declaration. It holds the shares held at the cut-off, the
 * gross dividend, the withholding percentage, the withheld amount and the net paid. It also
 * records the source finance account, a payment reference and an optional finance movement id. Its
 * state starts as Pendiente.
 */
using ZenvaRa.Socios.Shared.Enums;

namespace ZenvaRa.Socios.Shared.Entities;

public class PagoDividendo
{
    public long IdPagoDividendo { get; set; }
    public long IdDecreto { get; set; }
    public long IdSocio { get; set; }

    public decimal CantidadAccionesAlCorte { get; set; }
    public decimal MontoBrutoDividendo { get; set; }
    public decimal PorcentajeRetencion { get; set; }
    public decimal MontoRetenidoImpuesto { get; set; }
    public decimal NetoPagado { get; set; }

    public int IdCuentaFinancieraOrigen { get; set; }
    public DateTime FechaPagoUtc { get; set; } = DateTime.UtcNow;
    public string ReferenciaPago { get; set; } = string.Empty;
    public int? IdMovimientoFinanzasRef { get; set; }
    public EstadoPagoDividendo Estado { get; set; } = EstadoPagoDividendo.Pendiente;

    // Navegaciones
    public virtual DecretoDividendo? Decreto { get; set; }
    public virtual Socio? Socio { get; set; }
}
