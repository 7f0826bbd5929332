/*
 * Lets the user build a list of payment lines for a money movement, where each line holds an
 * outgoing account, a payment method, a currency, an exchange rate, an entered amount and its
 * equivalent in the base currency. On initialization it loads accounts requested with soloActivas,
 * plus currencies and payment methods whose Estado is true. It then picks a default account, and
 * that choice sets the payment method, the currency and the rate, and pre-fills the amount still
 * owed. The parent owns LineasPago and is notified through LineasPagoChanged after each add or
 * remove. A positive MontoSugerido drives both the pre-filled amount and the remaining/excess
 * summary. The markup is built by hand in BuildRenderTree and its fragment helpers, and public
 * members let a parent read the effective payments or check balances before saving.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Services;

namespace ZenvaRa.Nomina.UI.Components;

public class ComponenteMovimientoDinero : ComponentBase
{
    /// <summary>
    /// Shared inline style for every table header cell; AgregarEncabezado appends a right alignment
    /// to it for the numeric columns.
    /// </summary>
    private const string EstiloEncabezado = "font-size: 0.74rem; font-weight: 800; color: #64748b; letter-spacing: 0.05em; text-transform: uppercase;";

    [Inject] 
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject] 
    private IFormaPagoService FormaPagoService { get; set; } = null!;

    [Inject]
    private ZenvaRa.Moneda.Shared.Ports.IConversorMoneda Conversor { get; set; } = null!;

    [Inject]
    private ZenvaRa.Moneda.Shared.Services.IMonedaCrudService MonedasService { get; set; } = null!;

    [Inject]
    private ZenvaRa.Tesoreria.Shared.Ports.ITesoreriaService TesoreriaService { get; set; } = null!;

    [Parameter]
    public string Titulo { get; set; } = "DATOS DEL MOVIMIENTO / CUENTA DE PAGO";

    [Parameter]
    public decimal MontoSugerido { get; set; }

    [Parameter]
    public List<DetallePagoMovimientoDto> LineasPago { get; set; } = new();

    [Parameter]
    public EventCallback<List<DetallePagoMovimientoDto>> LineasPagoChanged { get; set; }

    /// <summary>
    /// Catalogs filled once in OnInitializedAsync. Every lookup by id or code searches these lists,
    /// so an id or code that is not loaded resolves to null.
    /// </summary>
    private List<ZenvaRa.Tesoreria.Shared.DTOs.CuentaBancariaDto> _cuentasBancarias = new();
    private List<ZenvaRa.Moneda.Shared.DTOs.MonedaDto> _monedas = new();
    private List<Finanzas.Shared.Entities.FormaPago> _formasPago = new();

    /// <summary>
    /// Current selection state. A zero id or an empty code means nothing is selected, and
    /// AgregarLineaPago and the Add button's Disabled flag both require the account id to be above
    /// 0.
    /// </summary>
    private int _selectedFormaPagoId = 0;
    private long _selectedIdCuentaBancaria = 0;
    private string _selectedMonedaCodigo = string.Empty;
    /// <summary>
    /// Defaults that remain in use until OnInitializedAsync finds a base currency, either in the
    /// loaded list or from the converter.
    /// </summary>
    private string _monedaBaseCodigo = "USD";
    private string _simboloMonedaBase = "$";
    /// <summary>
    /// Rate for the selected currency. ActualizarTasa rewrites it after every account or currency
    /// change, and both conversions replace a non-positive value with 0.1 before use.
    /// </summary>
    private decimal _tasaCambioActual = 0.1m;
    /// <summary>
    /// Pending input in the selected currency, not yet added as a line. The reference is cleared
    /// after each add and whenever a cash account is chosen.
    /// </summary>
    private decimal _montoInput = 0;
    private string? _referenciaInput = null;

    /// <summary>
    /// Recomputed by scanning the cached list on every read. Returns null while the selection is 0
    /// or the id is not among the loaded accounts.
    /// </summary>
    private ZenvaRa.Tesoreria.Shared.DTOs.CuentaBancariaDto? CuentaSeleccionada => 
        _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == _selectedIdCuentaBancaria);

    private Finanzas.Shared.Entities.FormaPago? FormaPagoSeleccionada => 
        _formasPago.FirstOrDefault(f => f.IdFormaPago == _selectedFormaPagoId);

    /// <summary>
    /// Cash rule used for default selection, payment method resolution, labels and field
    /// visibility. An account counts as cash when IdCuentaFinanciera equals 1 or when its Banco
    /// contains CAJA or EFECTIVO in any letter case, so a Banco of "Caja chica" qualifies.
    /// </summary>
    private bool EsCaja(ZenvaRa.Tesoreria.Shared.DTOs.CuentaBancariaDto? cuenta)
    {
        // A null account is not cash, so with nothing selected CuentaActualEsCaja is false. In
        // that state the reference field is shown and the currency select is disabled.
        if (cuenta == null) return false;
        return cuenta.IdCuentaFinanciera == 1 || 
               cuenta.Banco.Contains("CAJA", System.StringComparison.OrdinalIgnoreCase) || 
               cuenta.Banco.Contains("EFECTIVO", System.StringComparison.OrdinalIgnoreCase);
    }

    private bool CuentaActualEsCaja => EsCaja(CuentaSeleccionada);

    /// <summary>
    /// Sum of the base-currency equivalents of all lines; 0 when the list is empty.
    /// </summary>
    public decimal TotalMontoBase => LineasPago.Sum(l => l.MontoBase);

    /// <summary>
    /// The first line's account when there are lines, otherwise the account currently selected in
    /// the header.
    /// </summary>
    public long CuentaBancariaPrincipalId => 
        LineasPago.FirstOrDefault()?.IdCuentaBancaria ?? _selectedIdCuentaBancaria;

    /// <summary>
    /// Falls back to "$" when the selected code is not among the loaded currencies.
    /// </summary>
    private string SimboloMonedaSeleccionada => 
        _monedas.FirstOrDefault(m => m.Codigo == _selectedMonedaCodigo)?.Simbolo ?? "$";

    /// <summary>
    /// Derived on each read from the pending amount and the current rate and never stored. Editing
    /// either value therefore changes the base equivalent used by the overdraft check and by new
    /// lines.
    /// </summary>
    private decimal MontoBaseCalculado => 
        Conversor.ConvertirConTasa(_montoInput, _tasaCambioActual <= 0 ? 0.1m : _tasaCambioActual);

    /// <summary>
    /// Order matters: currencies and payment methods must be loaded before a default account is
    /// chosen, because OnCuentaBancariaChanged reads both lists.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // 1. Asegurar y cargar cuentas desde Tesoreria
            try
            {
                // A failure here is swallowed so that the account list is still fetched.
                await TesoreriaService.ObtenerOAsegurarCuentaEfectivoEmpresaAsync();
            }
            catch
            {
            }

            // Only accounts returned by this call can be selected, validated or named in the
            // table.
            var cuentas = await TesoreriaService.ObtenerCuentasAsync(null, soloActivas: true);
            _cuentasBancarias = cuentas.ToList();

            // 2. Cargar monedas activas
            var monedasRaw = await MonedasService.ObtenerAsync();
            // If no currency passes this filter, the else branch below asks the converter for the
            // base currency.
            _monedas = monedasRaw.Where(m => m.Estado).ToList();

            // Configurar moneda base
            var monedaBaseDto = _monedas.FirstOrDefault(m => m.EsMonedaBase) ?? _monedas.FirstOrDefault();
            // The EsMonedaBase flag is preferred, then the first listed currency. The selection is
            // only filled in when empty, which is always true on first load because the field
            // starts as string.Empty.
            if (monedaBaseDto != null)
            {
                _monedaBaseCodigo = monedaBaseDto.Codigo;
                _simboloMonedaBase = monedaBaseDto.Simbolo;
                if (string.IsNullOrEmpty(_selectedMonedaCodigo))
                {
                    _selectedMonedaCodigo = monedaBaseDto.Codigo;
                }
            }
            else
            {
                // Reached only when no currency was loaded. Errors are ignored and the USD and "$"
                // defaults stay in place.
                try
                {
                    var monedaBase = await Conversor.ObtenerMonedaBaseAsync();
                    if (monedaBase != null)
                    {
                        _monedaBaseCodigo = monedaBase.Codigo;
                        _simboloMonedaBase = monedaBase.Simbolo;
                        if (string.IsNullOrEmpty(_selectedMonedaCodigo))
                        {
                            _selectedMonedaCodigo = monedaBase.Codigo;
                        }
                    }
                }
                catch { /* ignored */ }
            }

            // 3. Cargar formas de pago operativas
            var todasFormasPago = await FormaPagoService.ObtenerTodasAsync();
            // Sorting by Orden makes every "first" fallback in ResolverFormaPagoAutomatica pick
            // the method with the lowest Orden.
            _formasPago = todasFormasPago
                .Where(f => f.Estado)
                .OrderBy(f => f.Orden)
                .ToList();

            // Seleccionar default e inicializar
            if (_cuentasBancarias.Any())
            {
                // The first cash account is preferred. Going through OnCuentaBancariaChanged
                // applies the same method, currency, rate and pre-fill logic as a manual
                // selection.
                var cuentaDefecto = _cuentasBancarias.FirstOrDefault(c => EsCaja(c)) ?? _cuentasBancarias.First();
                OnCuentaBancariaChanged(cuentaDefecto.IdCuenta);
            }
            else
            {
                // With no accounts there is nothing to select, but the rate and the pre-filled
                // amount are still set.
                ActualizarTasa();
                RecalcularMontoInputDesdeBase();
            }
        }
        catch (System.Exception ex)
        {
            // Any exception stops the remaining steps, so catalogs after the failing step keep
            // their empty or default values; the problem is only shown as a warning.
            Snackbar.Add("Error al cargar catálogos de tesorería/moneda/formas de pago: " + ex.Message, Severity.Warning);
        }
    }

    /// <summary>
    /// Meant for a parent holding a component reference. StateHasChanged is required because this
    /// call does not come from a render or event of this component. A non-positive amount leaves
    /// the pending input unchanged, because RecalcularMontoInputDesdeBase returns early.
    /// </summary>
    public void SetMontoSugerido(decimal monto)
    {
        MontoSugerido = monto;
        RecalcularMontoInputDesdeBase();
        StateHasChanged();
    }

    /// <summary>
    /// Bound to the account select's ValueChanged and also called once from OnInitializedAsync.
    /// </summary>
    private void OnCuentaBancariaChanged(long idCuenta)
    {
        _selectedIdCuentaBancaria = idCuenta;
        var cuenta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == idCuenta);
        // For an id that is not loaded only the selected id changes; method, currency, rate and
        // amount keep their previous values.
        if (cuenta != null)
        {
            ResolverFormaPagoAutomatica(cuenta);

            if (EsCaja(cuenta))
            {
                // Cash accounts keep the current currency while it is still in the loaded list;
                // otherwise the base code is used.
                if (string.IsNullOrEmpty(_selectedMonedaCodigo) || !_monedas.Any(m => m.Codigo == _selectedMonedaCodigo))
                {
                    _selectedMonedaCodigo = _monedaBaseCodigo;
                }
                // The reference field is hidden for cash, so a stale value would otherwise leak
                // into the next line.
                _referenciaInput = null;
            }
            else
            {
                // Para Bancos, actualizamos la moneda a la del banco
                if (!string.IsNullOrEmpty(cuenta.MonedaCodigo) && _monedas.Any(m => m.Codigo == cuenta.MonedaCodigo))
                {
                    // Bank accounts switch to their own currency only if that code is among the
                    // loaded currencies; otherwise the previous selection remains.
                    _selectedMonedaCodigo = cuenta.MonedaCodigo;
                }
            }

            // The rate must be updated first because the recalculation converts with
            // _tasaCambioActual.
            ActualizarTasa();
            RecalcularMontoInputDesdeBase();
        }
    }

    /// <summary>
    /// Picks a payment method for the account in priority order. Cash uses a name containing
    /// EFECTIVO, then IdCuentaFinanciera 1, then the first method. Bank accounts use a method
    /// linked by IdCuentaBancaria, then a name match, then TRANSFERENCIA, then the first method.
    /// </summary>
    private void ResolverFormaPagoAutomatica(ZenvaRa.Tesoreria.Shared.DTOs.CuentaBancariaDto cuenta)
    {
        if (EsCaja(cuenta))
        {
            var efectivo = _formasPago.FirstOrDefault(f => f.Nombre.Contains("EFECTIVO", System.StringComparison.OrdinalIgnoreCase))
                ?? _formasPago.FirstOrDefault(f => f.IdCuentaFinanciera.GetValueOrDefault() == 1) 
                ?? _formasPago.FirstOrDefault();
            if (efectivo != null)
            {
                _selectedFormaPagoId = efectivo.IdFormaPago;
            }
            // Returning here keeps the bank rules below from overriding the cash choice.
            return;
        }

        var formaPago = _formasPago.FirstOrDefault(f => f.IdCuentaBancaria == cuenta.IdCuenta);
        if (formaPago != null)
        {
            _selectedFormaPagoId = formaPago.IdFormaPago;
        }
        else
        {
            // The match works in both directions and ignores case. For example, a Banco of "Banco
            // Norte Ahorros" matches a method named "Banco Norte", and a method named "Pago Banco
            // Norte" also matches a Banco of "Banco Norte". A blank Banco matches nothing.
            var porNombre = _formasPago.FirstOrDefault(f => 
                !string.IsNullOrWhiteSpace(cuenta.Banco) && (
                f.Nombre.Contains(cuenta.Banco, System.StringComparison.OrdinalIgnoreCase) ||
                cuenta.Banco.Contains(f.Nombre, System.StringComparison.OrdinalIgnoreCase)));

            if (porNombre != null)
            {
                _selectedFormaPagoId = porNombre.IdFormaPago;
            }
            else
            {
                // If _formasPago is empty, no branch applies and _selectedFormaPagoId keeps its
                // previous value.
                var transferencia = _formasPago.FirstOrDefault(f => f.Nombre.Contains("TRANSFERENCIA", System.StringComparison.OrdinalIgnoreCase));
                if (transferencia != null)
                {
                    _selectedFormaPagoId = transferencia.IdFormaPago;
                }
                else if (_formasPago.Any())
                {
                    _selectedFormaPagoId = _formasPago.First().IdFormaPago;
                }
            }
        }
    }

    /// <summary>
    /// Cash always yields "Efectivo", whatever method is selected. Otherwise the selected method's
    /// name is used, then the bank name, then "Transferencia". RenderFilaPago compares this stored
    /// label against EFECTIVO to choose the row icon.
    /// </summary>
    private string ObtenerFormaPagoNombre(ZenvaRa.Tesoreria.Shared.DTOs.CuentaBancariaDto? cuenta)
    {
        if (cuenta != null && EsCaja(cuenta))
        {
            return "Efectivo";
        }
        return FormaPagoSeleccionada?.Nombre ?? cuenta?.Banco ?? "Transferencia";
    }

    /// <summary>
    /// Reachable only while a cash account is selected, because the currency select is disabled for
    /// bank accounts.
    /// </summary>
    private void OnMonedaChanged(string codigo)
    {
        _selectedMonedaCodigo = codigo;
        ActualizarTasa();
        RecalcularMontoInputDesdeBase();
    }

    private void ActualizarTasa()
    {
        var moneda = _monedas.FirstOrDefault(m => m.Codigo == _selectedMonedaCodigo);
        // The base currency missing from the list uses 1; any other unknown currency or a
        // non-positive rate falls back to 0.1.
        if (moneda != null && moneda.TasaCambio > 0)
        {
            _tasaCambioActual = moneda.TasaCambio;
        }
        else if (moneda == null && _selectedMonedaCodigo == _monedaBaseCodigo)
        {
            _tasaCambioActual = 1m;
        }
        else
        {
            _tasaCambioActual = 0.1m; // Default en caso de error
        }
    }

    /// <summary>
    /// Pre-fills the pending amount with what is still missing. With MontoSugerido 100 and lines
    /// totalling 60 in base, 40 is converted into the selected currency at the current rate; with
    /// lines totalling 120 the amount becomes 0.
    /// </summary>
    private void RecalcularMontoInputDesdeBase()
    {
        if (MontoSugerido <= 0) return;
        // Clamped at 0, so an excess never produces a negative suggestion.
        var faltante = System.Math.Max(0, MontoSugerido - TotalMontoBase);
        _montoInput = Conversor.ConvertirDesdeMonedaBase(
            faltante, 
            _tasaCambioActual <= 0 ? 0.1m : _tasaCambioActual, 
            2);
    }

    private void AgregarLineaPago()
    {
        // Same condition as the Add button's Disabled flag, so a direct call also does nothing
        // without an amount and an account.
        if (_montoInput <= 0 || _selectedIdCuentaBancaria <= 0)
        {
            return;
        }

        var cuenta = CuentaSeleccionada;

        // Only loaded accounts without PermiteSobregiro are checked, and the comparison is made in
        // base currency. With SaldoCalculado 500, existing lines on that account totalling 300 and
        // a new base amount of 250, the sum is 550 and the line is rejected.
        if (cuenta != null && !cuenta.PermiteSobregiro)
        {
            decimal montoEnDestinoSalida = LineasPago
                .Where(l => l.IdCuentaBancaria == cuenta.IdCuenta)
                .Sum(l => l.MontoBase) + MontoBaseCalculado;

            if (montoEnDestinoSalida > cuenta.SaldoCalculado)
            {
                Snackbar.Add($"Fondos insuficientes en la cuenta seleccionada ({cuenta.Banco}) para cubrir este pago.", Severity.Warning);
                return;
            }
        }

        // Label and base amount are captured before the line is built, so the line stores the
        // values shown at click time.
        string formaPagoNombre = ObtenerFormaPagoNombre(cuenta);
        decimal montoBase = MontoBaseCalculado;

        var nuevaLinea = new DetallePagoMovimientoDto(
            _selectedFormaPagoId,
            formaPagoNombre,
            _selectedMonedaCodigo,
            _tasaCambioActual,
            _montoInput,
            montoBase,
            _selectedIdCuentaBancaria,
            _referenciaInput);

        // The parent's list is modified in place and the same instance is then passed to the
        // callback.
        LineasPago.Add(nuevaLinea);
        LineasPagoChanged.InvokeAsync(LineasPago);

        _referenciaInput = null;

        // With a suggested total the input moves on to whatever is still missing; otherwise it is
        // reset to 0.
        if (MontoSugerido > 0)
        {
            RecalcularMontoInputDesdeBase();
        }
        else
        {
            _montoInput = 0;
        }
    }

    /// <summary>
    /// Valida que cada cuenta sin sobregiro permitido tenga saldo para cubrir los pagos indicados.
    /// </summary>
    public string? ValidarDisponibilidadFondos(List<DetallePagoMovimientoDto> pagos)
    {
        // Each account's lines are summed in base currency. Two lines of 200 and 350 on one
        // account with SaldoCalculado 500 total 550 and fail.
        var agrupadoPorCuenta = pagos.GroupBy(p => p.IdCuentaBancaria);
        foreach (var grupo in agrupadoPorCuenta)
        {
            var cuenta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == grupo.Key);
            // Accounts that are not loaded, or that allow overdraft, are skipped without error.
            if (cuenta != null)
            {
                if (!cuenta.PermiteSobregiro)
                {
                    decimal totalDesembolsoEnCuenta = grupo.Sum(x => x.MontoBase);
                    if (totalDesembolsoEnCuenta > cuenta.SaldoCalculado)
                    {
                        return $"Fondos insuficientes en la cuenta {cuenta.Banco} para cubrir el desembolso.";
                    }
                }
            }
        }
        // The first failing account's message is returned; null means every checked account has
        // enough balance.
        return null;
    }

    /// <summary>
    /// After removal the missing amount grows, so a positive MontoSugerido triggers a new pre-fill.
    /// Otherwise the pending input is left as it was.
    /// </summary>
    private void RemoverLineaPago(DetallePagoMovimientoDto linea)
    {
        LineasPago.Remove(linea);
        LineasPagoChanged.InvokeAsync(LineasPago);
        if (MontoSugerido > 0)
        {
            RecalcularMontoInputDesdeBase();
        }
    }

    /// <summary>
    /// Returns the LineasPago instance itself when it has lines, so changes made by the caller
    /// affect the parent's list.
    /// </summary>
    public List<DetallePagoMovimientoDto> ObtenerPagosEfectivos()
    {
        if (LineasPago.Any())
        {
            return LineasPago;
        }

        // When no line was added, the pending header input becomes a single line under the same
        // guard that AgregarLineaPago uses.
        if (_montoInput > 0 && _selectedIdCuentaBancaria > 0)
        {
            var cuenta = CuentaSeleccionada;
            string formaPagoNombre = ObtenerFormaPagoNombre(cuenta);

            // Unlike AgregarLineaPago, this path runs no balance check;
            // ValidarDisponibilidadFondos can be applied to the result.
            return new List<DetallePagoMovimientoDto>
            {
                new DetallePagoMovimientoDto(
                    _selectedFormaPagoId, 
                    formaPagoNombre, 
                    _selectedMonedaCodigo, 
                    _tasaCambioActual, 
                    _montoInput, 
                    MontoBaseCalculado, 
                    _selectedIdCuentaBancaria,
                    _referenciaInput)
            };
        }

        // No lines and no usable pending input yields an empty list, not null.
        return new List<DetallePagoMovimientoDto>();
    }

    /// <summary>
    /// Table label for a line. An unloaded id shows as "Cuenta #id", cash shows "(Caja)", and banks
    /// show their currency code.
    /// </summary>
    private string ObtenerNombreCuenta(long idCuenta)
    {
        var c = _cuentasBancarias.FirstOrDefault(x => x.IdCuenta == idCuenta);
        if (c == null) return $"Cuenta #{idCuenta}";
        return EsCaja(c) 
            ? $"{c.Banco} (Caja)" 
            : $"{c.Banco} ({c.MonedaCodigo})";
    }

    /// <summary>
    /// Sequence numbers are fixed literals per call site because Blazor's diff matches render
    /// frames by them. A new element needs its own unused number, not a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mb-3");
        builder.AddAttribute(2, "style", "background: #ffffff; border: 1px solid #cbd5e1; border-radius: 8px; overflow: hidden;");

        // Cabecera con los datos de entrada del pago
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pos-payments-header-banner px-3 py-1");
        builder.AddAttribute(5, "style", "min-height: 42px; gap: 8px;");
        builder.AddMarkupContent(6, "<span class=\"pos-payments-header-title\" style=\"margin-right: 4px;\">CUENTA / PAGO:</span>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "pos-payments-header-inputs");
        builder.AddAttribute(9, "style", "gap: 8px !important;");

        // The account selection feeds OnCuentaBancariaChanged, which cascades into method,
        // currency, rate and amount.
        builder.OpenComponent<MudSelect<long>>(10);
        builder.AddComponentParameter(11, "Placeholder", "Cuenta / Caja de Salida");
        builder.AddComponentParameter(12, "Value", _selectedIdCuentaBancaria);
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<long>(this, OnCuentaBancariaChanged));
        builder.AddComponentParameter(14, "Margin", Margin.Dense);
        builder.AddComponentParameter(15, "Variant", Variant.Outlined);
        builder.AddComponentParameter(16, "Dense", true);
        builder.AddComponentParameter(17, "Class", "pos-payment-select-dark");
        builder.AddComponentParameter(18, "Style", "flex: 38 1 0% !important; min-width: 175px !important;");
        builder.AddComponentParameter(19, "AnchorOrigin", Origin.BottomLeft);
        builder.AddComponentParameter(20, "TransformOrigin", Origin.TopLeft);
        builder.AddComponentParameter(21, "ChildContent", (RenderFragment)RenderOpcionesCuenta);
        builder.CloseComponent();

        // Disabled for bank accounts, whose currency is forced to the account's own currency in
        // OnCuentaBancariaChanged.
        builder.OpenComponent<MudSelect<string>>(54);
        builder.AddComponentParameter(55, "Placeholder", "Moneda");
        builder.AddComponentParameter(56, "Value", _selectedMonedaCodigo);
        builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, OnMonedaChanged));
        builder.AddComponentParameter(58, "Disabled", !CuentaActualEsCaja);
        builder.AddComponentParameter(59, "Margin", Margin.Dense);
        builder.AddComponentParameter(60, "Variant", Variant.Outlined);
        builder.AddComponentParameter(61, "Dense", true);
        builder.AddComponentParameter(62, "Class", "pos-payment-select-dark pos-pay-col-moneda");
        builder.AddComponentParameter(63, "AnchorOrigin", Origin.BottomLeft);
        builder.AddComponentParameter(64, "TransformOrigin", Origin.TopLeft);
        builder.AddComponentParameter(65, "ChildContent", (RenderFragment)RenderOpcionesMoneda);
        builder.CloseComponent();

        // ValueChanged only stores the number; the base equivalent is derived later through
        // MontoBaseCalculado.
        builder.OpenComponent<MudNumericField<decimal>>(71);
        builder.AddComponentParameter(72, "Placeholder", "Monto");
        builder.AddComponentParameter(73, "Format", "N2");
        builder.AddComponentParameter(74, "Min", 0.01m);
        builder.AddComponentParameter(75, "Margin", Margin.Dense);
        builder.AddComponentParameter(76, "Variant", Variant.Outlined);
        builder.AddComponentParameter(77, "Adornment", Adornment.Start);
        builder.AddComponentParameter(78, "AdornmentText", SimboloMonedaSeleccionada);
        builder.AddComponentParameter(79, "Class", "pos-payment-amount-dark pos-pay-col-monto");
        builder.AddComponentParameter(80, "InputClass", "mud-text-align-right");
        builder.AddComponentParameter(81, "InputStyle", "padding-right: 10px !important; text-align: right !important; font-weight: 700;");
        builder.AddComponentParameter(82, "Value", _montoInput);
        builder.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => _montoInput = valor));
        builder.CloseComponent();

        // The reference field exists only for non-cash accounts, which matches clearing
        // _referenciaInput when cash is chosen.
        if (!CuentaActualEsCaja)
        {
            builder.OpenComponent<MudTextField<string>>(84);
            builder.AddComponentParameter(85, "Placeholder", "Ref / N° Op");
            builder.AddComponentParameter(86, "Margin", Margin.Dense);
            builder.AddComponentParameter(87, "Variant", Variant.Outlined);
            builder.AddComponentParameter(88, "Class", "pos-payment-select-dark pos-pay-col-ref");
            builder.AddComponentParameter(89, "Value", _referenciaInput);
            builder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _referenciaInput = valor));
            builder.CloseComponent();
        }

        // Disabled uses the same test as the guard at the top of AgregarLineaPago.
        builder.OpenComponent<MudButton>(91);
        builder.AddComponentParameter(92, "Size", Size.Small);
        builder.AddComponentParameter(93, "Variant", Variant.Filled);
        builder.AddComponentParameter(94, "Color", Color.Success);
        builder.AddComponentParameter(95, "StartIcon", Icons.Material.Filled.Add);
        builder.AddComponentParameter(96, "Class", "pos-payment-add-btn pos-pay-col-btn");
        builder.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarLineaPago));
        builder.AddComponentParameter(98, "Disabled", _montoInput <= 0 || _selectedIdCuentaBancaria <= 0);
        builder.AddComponentParameter(99, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(100, "\n                Agregar\n            ")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Tabla de líneas de pago
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "pos-payments-table-container");
        // Rows come directly from LineasPago, so adds and removes show on the next render.
        builder.OpenComponent<MudTable<DetallePagoMovimientoDto>>(104);
        builder.AddComponentParameter(105, "Items", (IEnumerable<DetallePagoMovimientoDto>)LineasPago);
        builder.AddComponentParameter(106, "Dense", true);
        builder.AddComponentParameter(107, "Elevation", 0);
        builder.AddComponentParameter(108, "Hover", true);
        builder.AddComponentParameter(109, "Class", "w-100");
        builder.AddComponentParameter(110, "HeaderContent", (RenderFragment)RenderEncabezadoTabla);
        builder.AddComponentParameter(145, "RowTemplate", (RenderFragment<DetallePagoMovimientoDto>)RenderFilaPago);
        builder.AddComponentParameter(218, "NoRecordsContent", (RenderFragment)(b => b.AddMarkupContent(219,
            "<div class=\"pa-6 text-center\" style=\"color: #64748b; font-size: 0.85rem; background: #ffffff;\">\n                    Sin registros de pago ingresados.\n                </div>")));
        builder.CloseComponent();
        builder.CloseElement();

        // The summary appears once there is a line or a positive suggested total.
        if (LineasPago.Count > 0 || MontoSugerido > 0)
        {
            RenderResumen(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// With no accounts loaded, a single disabled item with value 0 is shown, matching the
    /// unselected id.
    /// </summary>
    private void RenderOpcionesCuenta(RenderTreeBuilder builder)
    {
        if (_cuentasBancarias.Count == 0)
        {
            builder.OpenComponent<MudSelectItem<long>>(22);
            builder.AddComponentParameter(23, "Value", 0L);
            builder.AddComponentParameter(24, "Disabled", true);
            builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(b => b.AddContent(26, "Cargando cuentas...")));
            builder.CloseComponent();
            return;
        }

        // Each option shows a cash or bank icon, the Banco text, and a chip with the account
        // currency, or Multimoneda for cash accounts.
        foreach (var cuenta in _cuentasBancarias)
        {
            builder.OpenComponent<MudSelectItem<long>>(27);
            builder.AddComponentParameter(28, "Value", cuenta.IdCuenta);
            builder.AddComponentParameter(29, "ChildContent", (RenderFragment)(b =>
            {
                bool esCaja = EsCaja(cuenta);

                b.OpenElement(30, "div");
                b.AddAttribute(31, "class", "d-flex align-center justify-space-between gap-2");
                b.OpenElement(32, "span");
                b.OpenComponent<MudIcon>(33);
                b.AddComponentParameter(34, "Icon", esCaja ? Icons.Material.Filled.Payments : Icons.Material.Filled.AccountBalance);
                b.AddComponentParameter(35, "Size", Size.Small);
                b.AddComponentParameter(36, "Class", "mr-1");
                b.AddComponentParameter(37, "Style", esCaja
                    ? "font-size: 1rem; vertical-align: text-bottom; color: #10b981;"
                    : "font-size: 1rem; vertical-align: text-bottom; color: #3b82f6;");
                b.CloseComponent();
                b.AddContent(43, cuenta.Banco);
                b.CloseElement();

                b.OpenComponent<MudChip<string>>(45);
                b.AddComponentParameter(46, "Size", (Size?)Size.Small);
                b.AddComponentParameter(47, "Variant", (Variant?)Variant.Outlined);
                b.AddComponentParameter(48, "Color", (Color?)Color.Primary);
                b.AddComponentParameter(49, "Class", "ma-0 px-1");
                b.AddComponentParameter(50, "Style", "font-size: 0.72rem; height: 18px;");
                b.AddComponentParameter(51, "ChildContent", (RenderFragment)(chip => chip.AddContent(52, esCaja ? "Multimoneda" : cuenta.MonedaCodigo)));
                b.CloseComponent();
                b.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// One item per loaded currency, showing only its code.
    /// </summary>
    private void RenderOpcionesMoneda(RenderTreeBuilder builder)
    {
        foreach (var moneda in _monedas)
        {
            builder.OpenComponent<MudSelectItem<string>>(66);
            builder.AddComponentParameter(67, "Value", moneda.Codigo);
            builder.AddComponentParameter(68, "ChildContent", (RenderFragment)(b => b.AddContent(69, moneda.Codigo)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Seven header cells line up with the seven MudTd cells in RenderFilaPago; the last one is
    /// left empty for the delete button.
    /// </summary>
    private void RenderEncabezadoTabla(RenderTreeBuilder builder)
    {
        AgregarEncabezado(builder, "CUENTA DE SALIDA", false);
        AgregarEncabezado(builder, "MONEDA", false);
        AgregarEncabezado(builder, "TASA", false);
        AgregarEncabezado(builder, "MONTO", true);
        AgregarEncabezado(builder, $"EQUIV. BASE ({_monedaBaseCodigo})", true);
        AgregarEncabezado(builder, "REF / N° OP", false);

        builder.OpenComponent<MudTh>(143);
        builder.AddComponentParameter(144, "Style", "width: 44px;");
        builder.CloseComponent();
    }

    /// <summary>
    /// Called once per column, so sequence 111 repeats the way it would inside a loop.
    /// </summary>
    private static void AgregarEncabezado(RenderTreeBuilder builder, string texto, bool alinearDerecha)
    {
        builder.OpenComponent<MudTh>(111);
        builder.AddComponentParameter(112, "Style", alinearDerecha ? EstiloEncabezado + " text-align: right;" : EstiloEncabezado);
        builder.AddComponentParameter(113, "ChildContent", (RenderFragment)(b => b.AddContent(114, texto)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns one fragment per row, and its lambdas capture linea, so each cell and the delete
    /// button act on that row's line.
    /// </summary>
    private RenderFragment RenderFilaPago(DetallePagoMovimientoDto linea) => builder =>
    {
        builder.OpenComponent<MudTd>(146);
        builder.AddComponentParameter(147, "DataLabel", "Cuenta");
        builder.AddComponentParameter(148, "ChildContent", (RenderFragment)(b =>
        {
            // Matches the "Efectivo" label that ObtenerFormaPagoNombre assigns to cash accounts,
            // ignoring case.
            bool esEfectivo = linea.FormaPagoNombre.Equals("EFECTIVO", System.StringComparison.OrdinalIgnoreCase);

            b.OpenElement(149, "div");
            b.AddAttribute(150, "class", "d-flex align-center gap-2");
            b.OpenComponent<MudIcon>(151);
            b.AddComponentParameter(152, "Icon", esEfectivo ? Icons.Material.Filled.Payments : Icons.Material.Filled.AccountBalance);
            b.AddComponentParameter(153, "Size", Size.Small);
            b.AddComponentParameter(154, "Style", esEfectivo ? "color: #10b981;" : "color: #3b82f6;");
            b.CloseComponent();

            b.OpenElement(159, "div");
            b.OpenElement(160, "strong");
            b.AddAttribute(161, "class", "d-block");
            b.AddAttribute(162, "style", "font-size: 0.85rem;");
            b.AddContent(163, ObtenerNombreCuenta(linea.IdCuentaBancaria));
            b.CloseElement();
            b.OpenElement(165, "span");
            b.AddAttribute(166, "class", "d-block");
            b.AddAttribute(167, "style", "font-size: 0.72rem; color: #64748b;");
            b.AddContent(168, "Medio: ");
            b.AddContent(169, linea.FormaPagoNombre);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(171);
        builder.AddComponentParameter(172, "DataLabel", "Moneda");
        builder.AddComponentParameter(173, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudChip<string>>(174);
            b.AddComponentParameter(175, "Size", (Size?)Size.Small);
            b.AddComponentParameter(176, "Color", (Color?)Color.Primary);
            b.AddComponentParameter(177, "Variant", (Variant?)Variant.Outlined);
            b.AddComponentParameter(178, "Class", "ma-0 font-weight-bold");
            b.AddComponentParameter(179, "ChildContent", (RenderFragment)(chip => chip.AddContent(180, linea.MonedaCodigo)));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(182);
        builder.AddComponentParameter(183, "DataLabel", "Tasa");
        // The rate is shown with four decimals, while amounts use two.
        builder.AddComponentParameter(184, "ChildContent", (RenderFragment)(b => b.AddContent(185, linea.TasaCambio.ToString("N4"))));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(187);
        builder.AddComponentParameter(188, "DataLabel", "Monto");
        builder.AddComponentParameter(189, "Style", "text-align: right;");
        builder.AddComponentParameter(190, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(191, "strong");
            b.AddAttribute(192, "style", "font-size: 0.9rem;");
            b.AddContent(193, linea.Monto.ToString("N2"));
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(195);
        builder.AddComponentParameter(196, "DataLabel", "Equiv. Base");
        builder.AddComponentParameter(197, "Style", "text-align: right; color: #0d9488; font-weight: 700;");
        // The base equivalent is shown with the base currency's symbol and code, whatever the
        // line's own currency is.
        builder.AddComponentParameter(198, "ChildContent", (RenderFragment)(b =>
            b.AddContent(199, $"{_simboloMonedaBase}{linea.MontoBase:N2} {_monedaBaseCodigo}")));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(201);
        builder.AddComponentParameter(202, "DataLabel", "Referencia");
        builder.AddComponentParameter(203, "ChildContent", (RenderFragment)(b =>
        {
            // Blank or whitespace references show a grey dash instead.
            if (!string.IsNullOrWhiteSpace(linea.Referencia))
            {
                b.OpenElement(204, "span");
                b.AddAttribute(205, "style", "font-family: monospace; font-size: 0.8rem; background: #f1f5f9; padding: 2px 6px; border-radius: 4px;");
                b.AddContent(206, linea.Referencia);
                b.CloseElement();
            }
            else
            {
                b.AddMarkupContent(207, "<span style=\"color: #94a3b8; font-size: 0.75rem;\">-</span>");
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(209);
        builder.AddComponentParameter(210, "Style", "text-align: center;");
        builder.AddComponentParameter(211, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(212);
            b.AddComponentParameter(213, "Icon", Icons.Material.Filled.Delete);
            b.AddComponentParameter(214, "Size", Size.Small);
            b.AddComponentParameter(215, "Color", Color.Error);
            // Removes this row's captured line through RemoverLineaPago, which also notifies the
            // parent.
            b.AddComponentParameter(216, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoverLineaPago(linea)));
            b.AddComponentParameter(217, "Title", "Eliminar línea de pago");
            b.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Footer with the base total and, when a suggested amount exists, the gap between them.
    /// </summary>
    private void RenderResumen(RenderTreeBuilder builder)
    {
        builder.OpenElement(220, "div");
        builder.AddAttribute(221, "class", "d-flex justify-space-between align-center px-3 py-2");
        builder.AddAttribute(222, "style", "background: #f8fafc; border-top: 1px solid #e2e8f0; font-size: 0.82rem;");

        builder.OpenElement(223, "div");
        builder.AddMarkupContent(224, "<span style=\"color: #64748b; font-weight: 600;\">Total Registrado: </span>\n                ");
        builder.OpenElement(225, "strong");
        builder.AddAttribute(226, "style", "color: #0d9488; font-size: 0.95rem;");
        builder.AddContent(227, $"{_simboloMonedaBase}{TotalMontoBase:N2} {_monedaBaseCodigo}");
        builder.CloseElement();
        builder.CloseElement();

        if (MontoSugerido > 0)
        {
            // The difference is suggested total minus registered base total. With 100 and 60 it
            // shows 40 still missing, with 100 and 100 a covered chip, and with 100 and 120 an
            // excess of 20 shown as a positive number.
            decimal diferencia = MontoSugerido - TotalMontoBase;

            builder.OpenElement(228, "div");
            if (diferencia > 0)
            {
                builder.OpenElement(229, "span");
                builder.AddAttribute(230, "style", "color: #d97706; font-weight: 700;");
                builder.AddContent(231, "Falta por cubrir: ");
                builder.AddContent(232, $"{_simboloMonedaBase}{diferencia:N2} {_monedaBaseCodigo}");
                builder.CloseElement();
            }
            else if (diferencia == 0)
            {
                builder.OpenComponent<MudChip<string>>(233);
                builder.AddComponentParameter(234, "Color", (Color?)Color.Success);
                builder.AddComponentParameter(235, "Size", (Size?)Size.Small);
                builder.AddComponentParameter(236, "Variant", (Variant?)Variant.Filled);
                builder.AddComponentParameter(237, "ChildContent", (RenderFragment)(b => b.AddContent(238, "Monto Total Cubierto")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(239, "span");
                builder.AddAttribute(240, "style", "color: #2563eb; font-weight: 700;");
                builder.AddContent(241, "Excedente: ");
                builder.AddContent(242, $"{_simboloMonedaBase}{System.Math.Abs(diferencia):N2} {_monedaBaseCodigo}");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
