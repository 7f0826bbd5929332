/*
 * Records a partial payment (abono) against a sale and closes the dialog with a result of true
 * once it is saved. On initialization it loads active currencies, the base currency, active bank
 * accounts and active payment forms, then preselects a currency and the first payment form and
 * prefills the amount with the sale's pending balance. Choosing a payment form can switch the
 * currency, and switching the currency recomputes the amount from the pending balance. Saving
 * checks the amount in base currency and asks for confirmation if no cash session is open. It then
 * registers one financial movement with one detail and asks for the sale's payment status to be
 * recalculated.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.Desktop.Services.Comercial;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Services;
using ZenvaRa.Caja.Shared.Entities;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.DTOs;
using OBBETIX.Desktop.Extensions;
using System.Linq;

namespace OBBETIX.Desktop.Components.Forms.Ventas;

public partial class AbonoVentaDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    
    [Parameter] public Venta Venta { get; set; } = default!;
    /// <summary>
    /// Defaults to 1, and at save time any value of zero or below is also replaced by 1.
    /// </summary>
    [Parameter] public int IdUsuarioActual { get; set; } = 1;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IConversorMoneda Conversor { get; set; } = default!;
    [Inject] private IMonedaCrudService MonedasService { get; set; } = default!;
    [Inject] private ICajaRepository CajaRepository { get; set; } = default!;
    [Inject] private ITesoreriaService TesoreriaService { get; set; } = default!;
    [Inject] private IFinanzasCrudService FinanzasCrudService { get; set; } = default!;
    [Inject] private IComercialCrudService ComercialCrudService { get; set; } = default!;

    private List<FormaPago> _formasPago = new();
    private List<CuentaBancariaDto> _cuentasBancarias = new();
    private List<MonedaDto> _monedas = new();

    /// <summary>
    /// Each selection is kept as an id plus its resolved object, and the change handlers update
    /// both together.
    /// </summary>
    private int _selectedFormaPagoId;
    private FormaPago? _selectedFormaPago;
    private int _selectedMonedaId;
    private MonedaDto? _selectedMoneda;
    private Divisa? _monedaBase;

    /// <summary>
    /// Holds the amount in the selected currency, not the base currency.
    /// </summary>
    private decimal _montoAbono;
    private string _numeroOperacion = string.Empty;
    private string _observaciones = string.Empty;
    private bool _saving = false;

    /// <summary>
    /// Recomputed on every read from the current amount and the selected currency's rate, falling
    /// back to a rate of 1.0 when no currency is selected.
    /// </summary>
    private decimal MontoBaseEquivalente => Conversor.ConvertirConTasa(_montoAbono, _selectedMoneda?.TasaCambio ?? 1.0m);

    /// <summary>
    /// Cash is detected only by name, so a form named "Pago en efectivo" or "cash" in any letter
    /// case counts as cash.
    /// </summary>
    private bool EsFormaPagoEfectivo => _selectedFormaPago != null && 
        (_selectedFormaPago.Nombre.Contains("EFECTIVO", StringComparison.OrdinalIgnoreCase) || _selectedFormaPago.Nombre.Contains("CASH", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// When the form is cash, the currency with code "USDT" is left out of the choices.
    /// </summary>
    private IEnumerable<MonedaDto> MonedasDisponibles => EsFormaPagoEfectivo
        ? _monedas.Where(m => !string.Equals(m.Codigo, "USDT", StringComparison.OrdinalIgnoreCase))
        : _monedas;

    /// <summary>
    /// Null when the form has no linked account or its account is not among the loaded active
    /// accounts, which includes the case where the account list stayed empty.
    /// </summary>
    private CuentaBancariaDto? CuentaSeleccionada => 
        _selectedFormaPago?.IdCuentaBancaria.HasValue == true
            ? _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == _selectedFormaPago.IdCuentaBancaria.Value)
            : null;

    /// <summary>
    /// Builds the label stored in the movement description: a form linked to a found account shows
    /// as "Name (Banco)", a form whose account is missing shows its name alone, and an unknown id
    /// gives an empty string.
    /// </summary>
    private string GetFormaPagoDisplay(int id)
    {
        var fp = _formasPago.FirstOrDefault(f => f.IdFormaPago == id);
        if (fp == null) return string.Empty;
        if (fp.IdCuentaBancaria.HasValue)
        {
            var cuenta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == fp.IdCuentaBancaria.Value);
            if (cuenta != null) return $"{fp.Nombre} ({cuenta.Banco})";
        }
        return fp.Nombre;
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var mon = await MonedasService.ObtenerAsync();
            _monedas = mon.Where(m => m.Estado).ToList();

            _monedaBase = await Conversor.ObtenerMonedaBaseAsync();

            try
            {
                var cuentas = await TesoreriaService.ObtenerCuentasAsync();
                _cuentasBancarias = cuentas.Where(c => c.Activo).ToList();
            }
            catch { /* Ignore tesoreria errors if module not fully configured */ }

            // Prefers the currency flagged as base, then the first active one; the id then falls
            // back to the converter's base currency and finally to 0.
            _selectedMoneda = _monedas.FirstOrDefault(m => m.EsMonedaBase) ?? _monedas.FirstOrDefault();
            _selectedMonedaId = _selectedMoneda?.IdMoneda ?? _monedaBase?.IdMoneda ?? 0;

            // This prefill can be overwritten right below, because syncing the currency calls
            // OnMonedaChanged, which reconverts the pending balance.
            _montoAbono = Venta.MontoPendiente;

            var fpList = await FinanzasCrudService.GetFormasPagoAsync();
            _formasPago = fpList.Where(fp => fp.Estado).ToList();
            // With no active payment forms nothing is selected, and the form id stays 0.
            if (_formasPago.Any())
            {
                _selectedFormaPago = _formasPago.First();
                _selectedFormaPagoId = _selectedFormaPago.IdFormaPago;
                SincronizarMonedaConCuenta();
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error al cargar datos iniciales: " + ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// When the selected form's account has a currency code that matches a loaded currency, that
    /// currency is selected. Only when there is no such account or code does the cash check run,
    /// moving away from "USDT" to the base currency or else the first non-USDT one.
    /// </summary>
    private void SincronizarMonedaConCuenta()
    {
        if (CuentaSeleccionada != null && !string.IsNullOrWhiteSpace(CuentaSeleccionada.MonedaCodigo))
        {
            var monedaCuenta = _monedas.FirstOrDefault(m => string.Equals(m.Codigo, CuentaSeleccionada.MonedaCodigo, StringComparison.OrdinalIgnoreCase));
            if (monedaCuenta != null)
            {
                OnMonedaChanged(monedaCuenta.IdMoneda);
                return;
            }
        }
        else if (EsFormaPagoEfectivo && _selectedMoneda != null && string.Equals(_selectedMoneda.Codigo, "USDT", StringComparison.OrdinalIgnoreCase))
        {
            var fallback = _monedas.FirstOrDefault(m => m.EsMonedaBase) 
                        ?? _monedas.FirstOrDefault(m => !string.Equals(m.Codigo, "USDT", StringComparison.OrdinalIgnoreCase));
            if (fallback != null)
            {
                OnMonedaChanged(fallback.IdMoneda);
            }
        }
    }

    private void OnFormaPagoChanged(int idFormaPago)
    {
        _selectedFormaPagoId = idFormaPago;
        // An unknown id leaves the form object null while the id keeps the given value.
        _selectedFormaPago = _formasPago.FirstOrDefault(f => f.IdFormaPago == idFormaPago);
        SincronizarMonedaConCuenta();
    }

    private void OnMonedaChanged(int idMoneda)
    {
        _selectedMonedaId = idMoneda;
        _selectedMoneda = _monedas.FirstOrDefault(m => m.IdMoneda == idMoneda);
        
        // Any amount the user typed is discarded and replaced by the pending balance converted
        // with the new currency's rate and decimals. An id that is not found leaves the amount
        // unchanged.
        if (_selectedMoneda != null && Venta != null)
        {
            _montoAbono = Conversor.ConvertirDesdeMonedaBase(Venta.MontoPendiente, _selectedMoneda.TasaCambio, _selectedMoneda.Decimales);
        }
    }

    private async Task GuardarAbonoAsync()
    {
        if (_montoAbono <= 0)
        {
            Snackbar.Add("El monto del abono debe ser mayor a cero", Severity.Warning);
            return;
        }

        // Only up to 0.05 over the pending balance in base currency is allowed: with 100.00
        // pending, a base equivalent of 100.04 passes and 100.06 is rejected.
        var montoBase = MontoBaseEquivalente;

        // Validation in base currency (absorbing a rounding tolerance of 0.05)
        if (montoBase > Venta.MontoPendiente + 0.05m)
        {
            Snackbar.Add($"El abono ({montoBase:C2} base) no puede exceder el monto pendiente ({Venta.MontoPendiente:C2})", Severity.Warning);
            return;
        }

        _saving = true;
        try
        {
            // With no open session the user must confirm, and a dismissed dialog (null result)
            // counts the same as a cancel.
            var sesion = await CajaRepository.ObtenerSesionActivaAsync();
            if (sesion == null)
            {
                var res = await (await DialogService.ShowAsync<Common.ConfirmActionDialog>(
                    "Sin Sesión de Caja",
                    new DialogParameters<Common.ConfirmActionDialog> {
                        { x => x.Message, "No hay una sesión de caja abierta en este momento. El movimiento financiero se registrará sin sesión asociada. ¿Desea continuar?" },
                        { x => x.ConfirmText, "Sí, continuar" },
                        { x => x.CancelText, "Cancelar" }
                    }
                )).Result;
                if (res == null || res.Canceled)
                {
                    _saving = false;
                    return;
                }
            }

            // Without a selected currency the detail is recorded at rate 1.0 with code "USD".
            var tasaActual = _selectedMoneda?.TasaCambio ?? 1.0m;
            var codigoMoneda = _selectedMoneda?.Codigo ?? "USD";

            // Totals are stored in base currency with the received amount equal to the total and
            // no change. The chosen currency and its rate go into MonedaVuelto and TasaVuelto.
            var movimiento = new MovimientoFinanciero
            {
                IdSesion = sesion?.IdSesion,
                IdUsuario = IdUsuarioActual > 0 ? IdUsuarioActual : 1,
                Fecha = DateTime.Now,
                TipoMovimiento = "INGRESO",
                ModuloOrigen = "VENTA",
                ReferenciaId = Venta.IdVenta,
                Descripcion = $"Abono venta {Venta.NumeroComprobante} - {GetFormaPagoDisplay(_selectedFormaPagoId)} ({codigoMoneda})" + (!string.IsNullOrWhiteSpace(_observaciones) ? $" ({_observaciones})" : ""),
                MontoTotal = montoBase,
                MontoRecibido = montoBase,
                Vuelto = 0m,
                MonedaVuelto = codigoMoneda,
                TasaVuelto = tasaActual,
                Estado = true
            };

            // The single detail pairs the amount as entered in the chosen currency with its base
            // equivalent and the rate used between them.
            var detalles = new List<DetalleMovimiento>
            {
                new() {
                    IdFormaPago = _selectedFormaPagoId,
                    Monto = _montoAbono,
                    Moneda = codigoMoneda,
                    TasaCambio = tasaActual,
                    MontoBase = montoBase,
                    NumeroOperacion = _numeroOperacion,
                    Estado = true
                }
            };

            // Register the payment movement (caja/tesoreria) + Synchronize sales balance dynamic status
            await FinanzasCrudService.RegistrarMovimientoAsync(movimiento, detalles);
            // Runs only after the movement is registered; if registration throws, the status is
            // not recalculated and the dialog stays open.
            await ComercialCrudService.RecalcularEstadoPagoVentaAsync(Venta.IdVenta);

            Snackbar.Add("Abono registrado correctamente", Severity.Success);
            MudDialog.Close(DialogResult.Ok(true));
        }
        catch (Exception ex)
        {
            // The dialog stays open here, so the user can correct the input and save again.
            Snackbar.Add("Error al registrar el abono: " + ex.Message, Severity.Error);
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Closes the dialog as canceled, so the caller gets no Ok result.
    /// </summary>
    private void Cancelar() => MudDialog.Cancel();
}
