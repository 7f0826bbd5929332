using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.DTOs;

/// <summary>
/// Una línea del desglose de pagos de un hecho de negocio (la misma venta/compra puede cobrarse con
/// varios métodos a la vez: parte en Efectivo, parte en Zelle, etc.). Cada ítem genera su propio asiento gemelo
/// Debe/Haber; el desglose es la fuente de verdad del EE.FF. y de los saldos de caja.
/// </summary>
public class MovimientoPagoItem
{
    public int IdFormaPago { get; set; }
    /// <summary>
    /// An item built without a name counts as cash, because EsPagoEfectivo matches "EFECTIVO"
    /// ignoring case, and so it demands an open cash session.
    /// </summary>
    public string FormaPagoNombre { get; set; } = "EFECTIVO";
    public decimal Monto { get; set; }
    public string Moneda { get; set; } = "USD";
    /// <summary>
    /// MontoBase divides Monto by this rate: 3650 at 36.5 gives 100.00, and 10 at 3 gives 3.33. A
    /// zero or negative rate leaves Monto unconverted, the same as 1.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1m;

    /// <summary>Monto convertido a la moneda de la app (USD), para que los dashboards sumen siempre en una misma unidad.</summary>
    public decimal MontoBase => TasaCambio > 0 && TasaCambio != 1m
        ? Math.Round(Monto / TasaCambio, 2, MidpointRounding.AwayFromZero)
        : Monto;
    public string? NumeroOperacion { get; set; }
    public bool RequiereReferencia { get; set; }

    /// <summary>CuentaBancaria concreta (catálogo de la Tesorería Multidivisa) por la que entró el pago dentro de la forma de pago seleccionada. Opcional.</summary>
    public long? IdCuentaBancariaTesoreria { get; set; }

    /// <summary>Cuenta del Plan Maestro a la que apunta el pago.</summary>
    public int? IdCuentaFinanciera { get; set; }
}

public class MovimientoFinancieroData
{
    /// <summary>
    /// These fields are read only while Pagos is empty. Once Pagos has items, values set here are
    /// kept, but no getter returns them.
    /// </summary>
    private int _idFormaPagoLegacy;
    private string _formaPagoNombreLegacy = string.Empty;
    private string? _numeroOperacionLegacy;
    private decimal _montoLegacy;
    private string _monedaLegacy = "USD";
    private decimal _tasaCambioLegacy = 1m;

    /// <summary>
    /// Multi-pago: la fuente de verdad pasó a ser <see cref="Pagos"/>. Estos campos siguen
    /// existiendo como "espejo" del primer ítem para no romper a los módulos existentes que aún
    /// construyen el DTO con un solo método de pago; si <see cref="Pagos"/> tiene al menos un ítem,
    /// manda él.
    /// </summary>
    public int IdFormaPago
    {
        get => Pagos.FirstOrDefault()?.IdFormaPago ?? _idFormaPagoLegacy;
        set => _idFormaPagoLegacy = value;
    }

    public string FormaPagoNombre
    {
        // Several items give their distinct names joined in order, so Efectivo, Zelle, Efectivo
        // becomes "Efectivo + Zelle".
        get => Pagos.Count > 0
            ? Pagos.Count == 1 ? Pagos[0].FormaPagoNombre : string.Join(" + ", Pagos.Select(p => p.FormaPagoNombre).Distinct())
            : _formaPagoNombreLegacy;
        set => _formaPagoNombreLegacy = value;
    }

    public bool RequiereReferencia => Pagos.Any(p => p.RequiereReferencia);

    public string? NumeroOperacion
    {
        // With items but no reference numbers this yields an empty string, not null, and blank
        // numbers are skipped.
        get => Pagos.Count > 0 ? string.Join(", ", Pagos.Where(p => !string.IsNullOrWhiteSpace(p.NumeroOperacion)).Select(p => p.NumeroOperacion)) : _numeroOperacionLegacy;
        set => _numeroOperacionLegacy = value;
    }

    public decimal Monto
    {
        // Sums the raw item amounts whatever each item's Moneda is. Moneda and TasaCambio reflect
        // only the first item, so use MontoBase for a total in one unit.
        get => Pagos.Count > 0 ? Pagos.Sum(p => p.Monto) : _montoLegacy;
        set => _montoLegacy = value;
    }

    public string Moneda
    {
        get => Pagos.FirstOrDefault()?.Moneda ?? _monedaLegacy;
        set => _monedaLegacy = value;
    }

    public decimal TasaCambio
    {
        get => Pagos.FirstOrDefault()?.TasaCambio ?? _tasaCambioLegacy;
        set => _tasaCambioLegacy = value;
    }

    /// <summary>
    /// Monto del hecho de negocio convertido a la moneda de la app (USD), dividiendo por la tasa cuando es
    /// distinta de 1. Si hay desglose en varios métodos, se suma el <see cref="MovimientoPagoItem.MontoBase"/>
    /// de cada ítem, calculado con su propia tasa.
    /// </summary>
    public decimal MontoBase
    {
        // Each item is rounded before summing: two items of 10 at rate 3 give 3.33 + 3.33 = 6.66,
        // not 6.67.
        get => Pagos.Count > 0
            ? Pagos.Sum(p => p.MontoBase)
            : (TasaCambio > 0 && TasaCambio != 1m ? Math.Round(Monto / TasaCambio, 2, MidpointRounding.AwayFromZero) : Monto);
    }

    /// <summary>
    /// Tipo del hecho de negocio: "INGRESO" (le suma a Caja) o "EGRESO" (le resta).
    /// </summary>
    public string TipoMovimiento { get; set; } = "EGRESO";

    public string? Descripcion { get; set; }

    public int? IdSesion { get; set; }
    public string? ModuloOrigen { get; set; }
    public int ReferenciaId { get; set; }

    public List<MovimientoPagoItem> Pagos { get; set; } = new();

    /// <summary>
    /// Solo los pagos en efectivo exigen una sesión de caja abierta, salvo que <see cref="ExigeSesionCaja"/> sea false.
    /// Banco, Zelle y pagos móviles se pueden registrar sin abrir caja.
    /// </summary>
    public bool RequiereSesionCaja => ExigeSesionCaja
        && (Pagos.Any(p => EsPagoEfectivo(p.FormaPagoNombre))
            || (Pagos.Count == 0 && EsPagoEfectivo(FormaPagoNombre)));

    /// <summary>
    /// Case-insensitive substring match, so "Efectivo Bs" counts as cash, while null or blank never
    /// does.
    /// </summary>
    public static bool EsPagoEfectivo(string? formaPago) =>
        !string.IsNullOrWhiteSpace(formaPago) && (formaPago.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || formaPago.Contains("Cash", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// True si el DTO trae una sesión de caja válida (Id mayor que cero).
    /// </summary>
    public bool TieneSesionActiva => IdSesion.HasValue && IdSesion.Value > 0;

    /// <summary>
    /// Permite al módulo llamador desactivar la exigencia de sesión de caja para los pagos en efectivo.
    /// </summary>
    public bool ExigeSesionCaja { get; set; } = true;

    /// <summary>
    /// Zero or negative totals fail. A missing or non-positive IdSesion fails only when a cash
    /// payment needs a session.
    /// </summary>
    public bool EsValido => MontoBase > 0 && (!RequiereSesionCaja || TieneSesionActiva);

}
