/*
 * Code-behind for a payment-breakdown form. On start it loads the active payment methods (only
 * cash ones when SoloEfectivo is set), the active currencies and the base currency. It then builds
 * one line from the initial method, currency and reference, with the suggested base amount
 * converted into that currency. Each edit handler changes _lineas and then calls NotificarAsync.
 * NotificarAsync rebuilds the data handed to the parent from copies of the lines, checks validity
 * and raises up to three callbacks. _lineas is the only working state, and the parent only
 * receives snapshots.
 */
using Microsoft.AspNetCore.Components;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.UI.Shared.Components.Finanzas;

/// <summary>
/// Captura el desglose de pagos de un hecho de negocio (una o varias formas de pago, cada una en su moneda) y lo
/// entrega como <see cref="MovimientoFinancieroData"/>. MontoSugerido (en moneda base) solo se aplica al iniciar:
/// para volver a aplicarlo el padre recrea el componente.
/// </summary>
public partial class MovimientoFinancieroComponent
{
    [Inject] private IFormaPagoService FormaPagoService { get; set; } = default!;
    [Inject] private IConversorMoneda Conversor { get; set; } = default!;

    [Parameter] public string Tipo { get; set; } = "EGRESO";
    [Parameter] public decimal MontoSugerido { get; set; }
    [Parameter] public EventCallback<decimal> MontoSugeridoChanged { get; set; }
    [Parameter] public bool MontoSugeridoEditable { get; set; } = true;
    [Parameter] public string ModuloOrigen { get; set; } = "GASTO";
    [Parameter] public int ReferenciaId { get; set; }
    [Parameter] public string DescripcionPredeterminada { get; set; } = string.Empty;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public int? FormaPagoIdInicial { get; set; }
    [Parameter] public string? FormaPagoNombreInicial { get; set; }
    [Parameter] public string? MonedaInicial { get; set; }
    [Parameter] public string? NumeroOperacionInicial { get; set; }
    [Parameter] public bool ReferenciaOpcional { get; set; }
    [Parameter] public bool SoloEfectivo { get; set; }
    [Parameter] public bool ModoAdministrativo { get; set; }
    [Parameter] public EventCallback<MovimientoFinancieroData> OnMovimientoValido { get; set; }
    [Parameter] public EventCallback<bool> OnEstadoValidezChanged { get; set; }

    private readonly List<MovimientoPagoItem> _lineas = new();
    private List<FormaPago> _formasPago = new();
    private List<Divisa> _monedas = new();
    private Divisa? _monedaBase;
    private MovimientoFinancieroData _datos = new();
    private bool? _ultimoEstadoValidez;
    private bool _cargando = true;

    protected override async Task OnInitializedAsync()
    {
        _formasPago = (await FormaPagoService.ObtenerTodasAsync())
            .Where(f => f.Estado && (!SoloEfectivo || MovimientoFinancieroData.EsPagoEfectivo(f.Nombre)))
            .OrderBy(f => f.Orden)
            .ToList();
        _monedas = await Conversor.ObtenerMonedasActivasAsync();
        _monedaBase = await Conversor.ObtenerMonedaBaseAsync();

        // The initial method is matched by id first, then by name ignoring case, then the first in
        // the list. With no methods loaded, forma is null and the line gets id 0, which keeps the
        // capture invalid.
        var forma = _formasPago.FirstOrDefault(f => f.IdFormaPago == FormaPagoIdInicial)
                    ?? _formasPago.FirstOrDefault(f => string.Equals(f.Nombre, FormaPagoNombreInicial, StringComparison.OrdinalIgnoreCase))
                    ?? _formasPago.FirstOrDefault();
        // An unknown or null MonedaInicial falls back to the base currency. If that is null too,
        // AsignarMoneda uses USD at rate 1.
        var moneda = _monedas.FirstOrDefault(m => m.Codigo == MonedaInicial) ?? _monedaBase;

        var linea = new MovimientoPagoItem { NumeroOperacion = NumeroOperacionInicial };
        AsignarFormaPago(linea, forma);
        AsignarMoneda(linea, moneda);
        // MontoSugerido is in base currency, so it is converted with the line's rate and the
        // currency's decimals, using 2 when no currency was found.
        linea.Monto = Conversor.ConvertirDesdeMonedaBase(MontoSugerido, linea.TasaCambio, moneda?.Decimales ?? 2);
        _lineas.Add(linea);

        _cargando = false;
        // One notification runs at start with montoCambiado false. The parent learns the initial
        // validity and, if the line is valid, receives the first capture, but the suggested amount
        // is not echoed back.
        await NotificarAsync(montoCambiado: false);
    }

    /// <summary>
    /// Looks up the full method for a line by its id. It returns null for id 0 or for an id that
    /// was not loaded.
    /// </summary>
    private FormaPago? FormaDe(MovimientoPagoItem linea) => _formasPago.FirstOrDefault(f => f.IdFormaPago == linea.IdFormaPago);

    /// <summary>
    /// Copies a method's settings onto the line. A null method resets it to id 0, an empty name, no
    /// required reference and no accounts.
    /// </summary>
    private static void AsignarFormaPago(MovimientoPagoItem linea, FormaPago? forma)
    {
        linea.IdFormaPago = forma?.IdFormaPago ?? 0;
        linea.FormaPagoNombre = forma?.Nombre ?? string.Empty;
        linea.RequiereReferencia = forma?.RequiereReferencia ?? false;
        linea.IdCuentaBancariaTesoreria = forma?.IdCuentaBancaria;
        linea.IdCuentaFinanciera = forma?.IdCuentaFinanciera;
    }

    private static void AsignarMoneda(MovimientoPagoItem linea, Divisa? moneda)
    {
        linea.Moneda = moneda?.Codigo ?? "USD";
        // The rate becomes 1 for the base currency, for no currency or for a stored rate of 0 or
        // less. For example, a currency stored with TasaCambio 0 gets 1, so a line never holds a
        // non-positive rate.
        linea.TasaCambio = moneda == null || moneda.EsMonedaBase || moneda.TasaCambio <= 0 ? 1m : moneda.TasaCambio;
    }

    private Task CambiarFormaPago(MovimientoPagoItem linea, int idFormaPago)
    {
        AsignarFormaPago(linea, _formasPago.FirstOrDefault(f => f.IdFormaPago == idFormaPago));
        // Changing the method leaves the amount and currency alone. It can still change
        // RequiereReferencia, and with it the validity.
        return NotificarAsync(montoCambiado: false);
    }

    private Task CambiarMoneda(MovimientoPagoItem linea, string codigo)
    {
        // El monto se reexpresa en la nueva moneda para conservar su equivalente en moneda base.
        var montoBase = linea.MontoBase;
        // montoBase was read above, before AsignarMoneda replaces Moneda and TasaCambio on the
        // line.
        var moneda = _monedas.FirstOrDefault(m => m.Codigo == codigo);
        AsignarMoneda(linea, moneda);
        linea.Monto = Conversor.ConvertirDesdeMonedaBase(montoBase, linea.TasaCambio, moneda?.Decimales ?? 2);
        // montoCambiado is false because the base equivalent is meant to stay the same.
        return NotificarAsync(montoCambiado: false);
    }

    private Task CambiarMonto(MovimientoPagoItem linea, decimal monto)
    {
        // Negative input is clamped to 0, and a 0 amount keeps the capture invalid. The base total
        // can move here, so the parent is told.
        linea.Monto = monto < 0 ? 0 : monto;
        return NotificarAsync(montoCambiado: true);
    }

    private Task CambiarReferencia(MovimientoPagoItem linea, string? referencia)
    {
        linea.NumeroOperacion = referencia;
        return NotificarAsync(montoCambiado: false);
    }

    private Task AgregarLinea()
    {
        // La nueva línea propone lo que falta para cubrir el monto sugerido.
        var linea = new MovimientoPagoItem();
        AsignarFormaPago(linea, _formasPago.FirstOrDefault());
        AsignarMoneda(linea, _monedaBase);
        // The new line uses the base currency, so this amount needs no conversion. Example: with a
        // suggestion of 100 and lines worth 60 in base, it proposes 40. If the lines already reach
        // 100 or more, it proposes 0, which stays invalid until edited.
        linea.Monto = Math.Max(0, MontoSugerido - _lineas.Sum(l => l.MontoBase));
        _lineas.Add(linea);
        return NotificarAsync(montoCambiado: true);
    }

    private Task QuitarLinea(MovimientoPagoItem linea)
    {
        // Removing can leave no lines. All over an empty list is true, so validity then depends
        // only on the total MontoBase.
        _lineas.Remove(linea);
        return NotificarAsync(montoCambiado: true);
    }

    private async Task NotificarAsync(bool montoCambiado)
    {
        _datos = new MovimientoFinancieroData
        {
            TipoMovimiento = Tipo,
            Descripcion = DescripcionPredeterminada,
            ModuloOrigen = ModuloOrigen,
            ReferenciaId = ReferenciaId,
            ExigeSesionCaja = !ModoAdministrativo,
            // Copias: la captura entregada al padre no cambia con las ediciones siguientes.
            Pagos = _lineas.Select(l => new MovimientoPagoItem
            {
                IdFormaPago = l.IdFormaPago,
                FormaPagoNombre = l.FormaPagoNombre,
                Monto = l.Monto,
                Moneda = l.Moneda,
                TasaCambio = l.TasaCambio,
                NumeroOperacion = l.NumeroOperacion,
                RequiereReferencia = l.RequiereReferencia,
                IdCuentaBancariaTesoreria = l.IdCuentaBancariaTesoreria,
                IdCuentaFinanciera = l.IdCuentaFinanciera
            }).ToList()
        };

        // Valid when the total base amount is positive and every line has a method and a positive
        // amount. Unless ReferenciaOpcional is set, a line whose method requires a reference also
        // needs a non-blank operation number.
        var esValido = _datos.MontoBase > 0 && _lineas.All(l =>
            l.IdFormaPago > 0 && l.Monto > 0 &&
            (ReferenciaOpcional || !l.RequiereReferencia || !string.IsNullOrWhiteSpace(l.NumeroOperacion)));

        // Callbacks run in a fixed order, each awaited: the new total first, then the valid
        // capture, then any validity change.
        if (montoCambiado)
        {
            await MontoSugeridoChanged.InvokeAsync(_datos.MontoBase);
        }
        if (esValido)
        {
            await OnMovimientoValido.InvokeAsync(_datos);
        }
        // Validity is reported only when it changes. The first call always reports, because the
        // last known state starts as null.
        if (_ultimoEstadoValidez != esValido)
        {
            _ultimoEstadoValidez = esValido;
            await OnEstadoValidezChanged.InvokeAsync(esValido);
        }
    }
}
