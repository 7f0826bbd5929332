/*
 * Builds a list of payment lines for a money movement, each tied to a bank or cash account, a
 * payment method, a currency and that currency's rate. On init it loads accounts, active
 * currencies and active payment methods from the injected services, then picks a cash-like account
 * by default, which in turn picks a payment method, a currency, the rate and a suggested input
 * amount. Account and currency changes both end in ActualizarTasa followed by
 * RecalcularMontoInputDesdeBase, so while MontoSugerido is positive the input amount follows what
 * is still pending. Adding or removing lines changes LineasPago in place and raises
 * LineasPagoChanged, and a parent holding a reference can call SetMontoSugerido,
 * ValidarDisponibilidadFondos and ObtenerPagosEfectivos.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Services;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Nomina.UI.Components;

public partial class ComponenteMovimientoDinero : ComponentBase
{
    /// <summary>
    /// Form state for the line being entered. A zero id means nothing is selected, and no line is
    /// built while the account id is zero or less.
    /// </summary>
    private int _selectedFormaPagoId = 0;
    private long _selectedIdCuentaBancaria = 0;
    private decimal _montoInput = 0m;
    private string? _referenciaInput = null;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IFormaPagoService FormaPagoService { get; set; } = null!;

    [Inject]
    private IConversorMoneda Conversor { get; set; } = null!;

    [Inject]
    private IMonedaCrudService MonedasService { get; set; } = null!;

    [Inject]
    private ITesoreriaService TesoreriaService { get; set; } = null!;

    [Parameter]
    public string Titulo { get; set; } = "DATOS DEL MOVIMIENTO / CUENTA DE PAGO";

    /// <summary>
    /// Shared with the parent by reference: the add and remove methods change this same list and
    /// then pass it to LineasPagoChanged.
    /// </summary>
    [Parameter]
    public List<DetallePagoMovimientoDto> LineasPago { get; set; } = new();

    /// <summary>
    /// Target amount in base terms. When it is zero or less, no input amount is computed
    /// automatically.
    /// </summary>
    [Parameter]
    public decimal MontoSugerido { get; set; } = 0m;

    [Parameter]
    public EventCallback<List<DetallePagoMovimientoDto>> LineasPagoChanged { get; set; }

    private List<CuentaBancariaDto> _cuentasBancarias = new();
    private List<MonedaDto> _monedas = new();
    private List<FormaPago> _formasPago = new();

    /// <summary>
    /// Defaults to USD, the same code used by the fallback currency list built during init.
    /// </summary>
    private string _selectedMonedaCodigo = "USD";
    /// <summary>
    /// Rate of the selected currency. ActualizarTasa keeps it above zero.
    /// </summary>
    private decimal _tasaCambioActual = 1.0m;

    /// <summary>
    /// Both properties are looked up on each access, so they return null when the stored id is 0 or
    /// is not in the loaded lists.
    /// </summary>
    private CuentaBancariaDto? CuentaSeleccionada => _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == _selectedIdCuentaBancaria);
    private FormaPago? FormaPagoSeleccionada => _formasPago.FirstOrDefault(f => f.IdFormaPago == _selectedFormaPagoId);

    /// <summary>
    /// Determina si una cuenta bancaria es Caja Física / Efectivo de Empresa
    /// </summary>
    private bool EsCaja(CuentaBancariaDto? cuenta)
    {
        if (cuenta == null) return false;
        // Any one of three tests is enough: financial account id 1, or a bank name containing CAJA
        // or EFECTIVO in any letter case.
        return cuenta.IdCuentaFinanciera == 1 || 
               cuenta.Banco.Contains("CAJA", StringComparison.OrdinalIgnoreCase) ||
               cuenta.Banco.Contains("EFECTIVO", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Indica si la cuenta seleccionada en la UI es Caja
    /// </summary>
    private bool CuentaActualEsCaja => EsCaja(CuentaSeleccionada);

    /// <summary>
    /// RecalcularMontoInputDesdeBase subtracts this sum from MontoSugerido to get the amount still
    /// pending.
    /// </summary>
    public decimal TotalMontoBase => LineasPago.Sum(l => l.MontoBase);

    /// <summary>
    /// The first added line's account wins. With no lines it falls back to the account selected in
    /// the form.
    /// </summary>
    public long CuentaBancariaPrincipalId => LineasPago.FirstOrDefault()?.IdCuentaBancaria ?? _selectedIdCuentaBancaria;

    /// <summary>
    /// Falls back to $ when the selected code is not among the loaded currencies.
    /// </summary>
    private string SimboloMonedaSeleccionada => _monedas.FirstOrDefault(m => m.Codigo == _selectedMonedaCodigo)?.Simbolo ?? "$";

    /// <summary>
    /// Converts the typed amount with the current rate through the injected converter, using 1 if
    /// the rate is not positive. Both the overdraft check and the built lines use this value.
    /// </summary>
    private decimal MontoBaseCalculado => Conversor.ConvertirConTasa(_montoInput, _tasaCambioActual > 0 ? _tasaCambioActual : 1.0m);

    protected override async Task OnInitializedAsync()
    {
        // A failure in steps 1 to 3 skips the rest of initialisation and shows a warning, so any
        // list not yet loaded stays empty.
        try
        {
            // 0. Asegurar la cuenta de efectivo de la empresa
            try
            {
                // A failure here is swallowed, so the account list is still loaded afterwards.
                await TesoreriaService.ObtenerOAsegurarCuentaEfectivoEmpresaAsync();
            }
            catch { }

            // 1. Cargar Cuentas
            var cuentas = await TesoreriaService.ObtenerCuentasAsync(null, true);
            _cuentasBancarias = cuentas.ToList();

            // 2. Cargar Monedas. Filtramos las activas; si no hay ninguna, se usa USD
            var monedasDb = await MonedasService.ObtenerAsync();
            _monedas = monedasDb.Where(m => m.Estado).ToList();
            if (_monedas.Count == 0)
            {
                // The fallback keeps currency selection and rate lookup working with USD at rate
                // 1.
                _monedas = new List<MonedaDto>
                {
                    new MonedaDto { IdMoneda = 1, Nombre = "Dólar Estadounidense", Codigo = "USD", Simbolo = "$", TasaCambio = 1.0m, EsMonedaBase = true, Estado = true }
                };
            }

            // 3. Cargar Formas de Pago
            var formasPago = await FormaPagoService.ObtenerTodasAsync();
            // Only active methods, sorted by Orden, so "first" in ResolverFormaPagoAutomatica
            // means the lowest Orden.
            _formasPago = formasPago.Where(f => f.Estado).OrderBy(f => f.Orden).ToList();

            // Selección por defecto: Caja
            if (_cuentasBancarias.Count > 0)
            {
                // Prefers the first cash-like account, else the first account. Going through
                // OnCuentaBancariaChanged also sets the payment method, currency, rate and input
                // amount.
                var cuentaPorDefecto = _cuentasBancarias.FirstOrDefault(c => EsCaja(c)) ?? _cuentasBancarias[0];
                OnCuentaBancariaChanged(cuentaPorDefecto.IdCuenta);
            }
            else
            {
                // With no accounts, the rate and the suggested amount are still set for the
                // default currency.
                ActualizarTasa();
                RecalcularMontoInputDesdeBase();
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar catálogos de tesorería/moneda/formas de pago: {ex.Message}", Severity.Warning);
        }
    }

    /// <summary>
    /// Sets the target, recomputes the input amount and asks for a re-render.
    /// </summary>
    public void SetMontoSugerido(decimal monto)
    {
        MontoSugerido = monto;
        RecalcularMontoInputDesdeBase();
        StateHasChanged();
    }

    private void OnCuentaBancariaChanged(long idCuenta)
    {
        // The id is stored even when no loaded account matches it, and in that case nothing else
        // is updated.
        _selectedIdCuentaBancaria = idCuenta;
        var cuenta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == idCuenta);
        
        if (cuenta != null)
        {
            ResolverFormaPagoAutomatica(cuenta);

            if (EsCaja(cuenta))
            {
                // Si es CAJA: Desbloqueamos selección de moneda extranjera e IGNORAMOS la moneda contable
                if (string.IsNullOrEmpty(_selectedMonedaCodigo) || !_monedas.Any(m => m.Codigo == _selectedMonedaCodigo))
                {
                    // A cash account keeps whatever currency the user already picked. It resets to
                    // USD only when the current code is empty or not among the loaded currencies.
                    _selectedMonedaCodigo = "USD";
                }
                // Referencia nula en Efectivo
                _referenciaInput = null;
            }
            else
            {
                // Si es BANCO: Forzamos la moneda contable de esa cuenta bancaria
                if (!string.IsNullOrEmpty(cuenta.MonedaCodigo) && _monedas.Any(m => m.Codigo == cuenta.MonedaCodigo))
                {
                    // A bank account whose currency code is missing or not loaded leaves the
                    // previous currency in place.
                    _selectedMonedaCodigo = cuenta.MonedaCodigo;
                }
            }

            // The rate must be refreshed first, because the recalculated input amount is the
            // pending base amount times this rate.
            ActualizarTasa();
            RecalcularMontoInputDesdeBase();
        }
    }

    /// <summary>
    /// Selecciona automáticamente la forma de pago según el tipo de cuenta
    /// </summary>
    private void ResolverFormaPagoAutomatica(CuentaBancariaDto cuenta)
    {
        if (EsCaja(cuenta))
        {
            // For cash, the order is a method named like EFECTIVO, then a method with financial
            // account id 1, then the first method. With no methods the previous selection stays.
            var fpEfectivo = _formasPago.FirstOrDefault(f => f.Nombre.Contains("EFECTIVO", StringComparison.OrdinalIgnoreCase)) 
                             ?? _formasPago.FirstOrDefault(f => f.IdCuentaFinanciera == 1) 
                             ?? _formasPago.FirstOrDefault();
            if (fpEfectivo != null) _selectedFormaPagoId = fpEfectivo.IdFormaPago;
            return;
        }

        // Cuenta de Banco
        var fpMatch = _formasPago.FirstOrDefault(f => f.IdCuentaBancaria == cuenta.IdCuenta);
        // For banks, a method bound to this exact account id wins over the name-based fallbacks
        // below.
        if (fpMatch != null)
        {
            _selectedFormaPagoId = fpMatch.IdFormaPago;
            return;
        }

        // Names may match in either direction: bank "Banco Sur Ahorros" contains method "Banco
        // Sur", and method "Transferencia Banco Sur" contains bank "Banco Sur". A blank bank name
        // skips this step.
        var fpBanco = _formasPago.FirstOrDefault(f => !string.IsNullOrWhiteSpace(cuenta.Banco) && (f.Nombre.Contains(cuenta.Banco, StringComparison.OrdinalIgnoreCase) || cuenta.Banco.Contains(f.Nombre, StringComparison.OrdinalIgnoreCase)));
        if (fpBanco != null)
        {
            _selectedFormaPagoId = fpBanco.IdFormaPago;
            return;
        }

        var fpTrans = _formasPago.FirstOrDefault(f => f.Nombre.Contains("TRANSFERENCIA", StringComparison.OrdinalIgnoreCase));
        if (fpTrans != null)
        {
            _selectedFormaPagoId = fpTrans.IdFormaPago;
            return;
        }

        // Last resort. When no methods are loaded, the previous selection stays.
        if (_formasPago.Count > 0)
        {
            _selectedFormaPagoId = _formasPago[0].IdFormaPago;
        }
    }

    private string ObtenerFormaPagoNombre(CuentaBancariaDto? cuenta)
    {
        // Cash always reads Efectivo. Otherwise the name is the selected method's name, then the
        // bank name, then Transferencia when there is no account.
        if (cuenta != null && EsCaja(cuenta)) return "Efectivo";
        return FormaPagoSeleccionada?.Nombre ?? (cuenta != null ? cuenta.Banco : "Transferencia");
    }

    private void OnMonedaChanged(string codigo)
    {
        _selectedMonedaCodigo = codigo;
        ActualizarTasa();
        RecalcularMontoInputDesdeBase();
    }

    private void ActualizarTasa()
    {
        var monedaSel = _monedas.FirstOrDefault(m => m.Codigo == _selectedMonedaCodigo);
        // A missing currency or a non-positive rate both fall back to 1.
        _tasaCambioActual = monedaSel != null && monedaSel.TasaCambio > 0 ? monedaSel.TasaCambio : 1.0m;
    }

    /// <summary>
    /// Calcula automáticamente el monto en moneda extranjera para cubrir el monto contable remanente
    /// </summary>
    private void RecalcularMontoInputDesdeBase()
    {
        // Without a target, the amount the user typed is left untouched.
        if (MontoSugerido <= 0) return;

        // Example: target 100, lines totalling 40, rate 36.5 gives 60 pending and an input of
        // 2190.00. Lines totalling 120 give -20, which is clamped to 0, so the input becomes 0.
        var pendienteOriginal = MontoSugerido - TotalMontoBase;
        var montoCalculadoExtranjero = Math.Max(0m, pendienteOriginal);
        
        // Multiplicar por la tasa de la moneda seleccionada
        _montoInput = Math.Round(montoCalculadoExtranjero * _tasaCambioActual, 2);
    }

    private void AgregarLineaPago()
    {
        // A line needs a positive amount and a selected account; otherwise the call returns
        // silently.
        if (_montoInput <= 0) return;
        if (_selectedIdCuentaBancaria <= 0) return;

        // Ejecutar validación en tiempo real del saldo disponible si la cuenta NO permite sobregiro
        var cuenta = CuentaSeleccionada;
        // Only accounts that disallow overdraft are checked, and amounts already added for the
        // same account count against the balance. Example: balance 500, 300 already added and a
        // new 250 gives 550 > 500, so the line is rejected.
        if (cuenta != null && !cuenta.PermiteSobregiro)
        {
            decimal montoBaseNuevoPago = MontoBaseCalculado;
            decimal yaAgregado = LineasPago.Where(l => l.IdCuentaBancaria == cuenta.IdCuenta).Sum(l => l.MontoBase);
            if ((yaAgregado + montoBaseNuevoPago) > cuenta.SaldoCalculado)
            {
                Snackbar.Add($"Fondos insuficientes en la cuenta seleccionada ({cuenta.Banco}) para cubrir este pago.", Severity.Warning);
                return;
            }
        }

        var nombreFormaPago = ObtenerFormaPagoNombre(cuenta);
        var montoBase = MontoBaseCalculado;

        // Each line records the rate used, the typed amount in its currency and the converted base
        // amount, so later changes in the form do not alter it.
        var nuevaLinea = new DetallePagoMovimientoDto(
            _selectedFormaPagoId,
            nombreFormaPago,
            _selectedMonedaCodigo,
            _tasaCambioActual,
            _montoInput,
            montoBase,
            _selectedIdCuentaBancaria,
            _referenciaInput
        );

        LineasPago.Add(nuevaLinea);
        // The callback receives the same list instance that was just changed.
        LineasPagoChanged.InvokeAsync(LineasPago);

        // Limpiar campos para el siguiente pago parcial o completar el resto
        _referenciaInput = null;
        // With a target, the input jumps to what is still pending, which is 0 once the lines cover
        // it. Without a target it is cleared.
        if (MontoSugerido > 0)
        {
            RecalcularMontoInputDesdeBase();
        }
        else
        {
            _montoInput = 0m;
        }
    }

    public string? ValidarDisponibilidadFondos(List<DetallePagoMovimientoDto> pagos)
    {
        // Sums base amounts per account and returns the first error message, or null when every
        // checked account covers its total. Accounts not in the loaded list and overdraft-allowed
        // accounts are not checked.
        var grupos = pagos.GroupBy(p => p.IdCuentaBancaria);
        foreach (var grupo in grupos)
        {
            var cuenta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == grupo.Key);
            if (cuenta != null && !cuenta.PermiteSobregiro)
            {
                var totalDesembolso = grupo.Sum(x => x.MontoBase);
                if (totalDesembolso > cuenta.SaldoCalculado)
                {
                    return $"Fondos insuficientes en la cuenta {cuenta.Banco} para cubrir el desembolso.";
                }
            }
        }
        return null;
    }

    private void RemoverLineaPago(DetallePagoMovimientoDto linea)
    {
        LineasPago.Remove(linea);
        LineasPagoChanged.InvokeAsync(LineasPago);
        
        // Recomputing makes the removed amount pending again. With no target, the typed amount is
        // kept.
        if (MontoSugerido > 0)
        {
            RecalcularMontoInputDesdeBase();
        }
    }

    public List<DetallePagoMovimientoDto> ObtenerPagosEfectivos()
    {
        // Added lines take priority, so the in-progress form values are ignored whenever at least
        // one line exists.
        if (LineasPago.Count > 0)
        {
            return LineasPago;
        }

        // With no lines, the unsubmitted form is returned as a single line without the overdraft
        // check that AgregarLineaPago applies. If the form has no amount or account, an empty list
        // is returned.
        if (_montoInput > 0 && _selectedIdCuentaBancaria > 0)
        {
            var cuenta = CuentaSeleccionada;
            var nombreFormaPago = ObtenerFormaPagoNombre(cuenta);
            return new List<DetallePagoMovimientoDto>
            {
                new DetallePagoMovimientoDto(
                    _selectedFormaPagoId,
                    nombreFormaPago,
                    _selectedMonedaCodigo,
                    _tasaCambioActual,
                    _montoInput,
                    MontoBaseCalculado,
                    _selectedIdCuentaBancaria,
                    _referenciaInput
                )
            };
        }

        return new List<DetallePagoMovimientoDto>();
    }

    private string ObtenerNombreCuenta(long idCuenta)
    {
        var c = _cuentasBancarias.FirstOrDefault(x => x.IdCuenta == idCuenta);
        if (c == null) return $"Cuenta #{idCuenta}";
        // Unknown ids show as "Cuenta #" plus the id. Cash accounts are labelled Caja instead of
        // their currency code.
        return EsCaja(c) ? $"{c.Banco} (Caja)" : $"{c.Banco} ({c.MonedaCodigo})";
    }
}
