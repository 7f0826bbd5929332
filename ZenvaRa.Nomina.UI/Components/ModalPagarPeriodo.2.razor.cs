/*
 * Shows a dialog that confirms payment of one payroll period and starts it. The dialog loads the
 * treasury bank accounts when it is initialized, preselects the first one, and shows the period
 * code and net total. It then sends a PagarPeriodoRequest to the payroll service. The whole render
 * tree is built by hand in BuildRenderTree, which splits into a content fragment and an actions
 * fragment. Both fragments read the shared fields _cuentas, _idCuentaBancaria, _isValid and
 * _isPaying, so a change to any of them shows up on the next render. On success the dialog closes
 * with the paid period as its Ok result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZenvaRa.Nomina.UI.Components;

public class ModalPagarPeriodo : ComponentBase
{
    /// <summary>
    /// SVG path markup passed unchanged to the pay button's StartIcon.
    /// </summary>
    private const string IconoPago = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";

    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog service, and used only to close or cancel this
    /// dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    
    /// <summary>
    /// Must be set by the caller before the first render, because its code, net total and id are
    /// read without a null check.
    /// </summary>
    [Parameter] public PeriodoNominaDto Periodo { get; set; } = default!;
    
    [Inject] private ITesoreriaService TesoreriaService { get; set; } = default!;
    [Inject] private INominaService NominaService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    private MudForm _form = default!;
    /// <summary>
    /// Kept in step with the form through IsValidChanged, and read by both the button's Disabled
    /// state and the guard in SubmitAsync.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// True only while the pay request is in flight; it disables the button and shows the spinner.
    /// </summary>
    private bool _isPaying;
    
    private List<CuentaBancariaDto> _cuentas = new();
    /// <summary>
    /// Zero means no account is chosen, which matches the disabled placeholder items; any value of
    /// zero or less blocks payment.
    /// </summary>
    private long _idCuentaBancaria;
    /// <summary>
    /// Sent as IdCuentaPasivoSueldos in every request; nothing in this component changes it.
    /// </summary>
    private int _idPasivoSueldos = 203;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContenido);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "Typo", Typo.body1);
        builder.AddAttribute(2, "Class", "mb-3");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(texto =>
        {
            texto.AddContent(0, "Se dispersará el pago del período ");
            texto.OpenElement(1, "b");
            texto.AddContent(2, Periodo.CodigoPeriodo);
            texto.CloseElement();
            texto.AddContent(3, " por un monto neto total de:");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudAlert>(4);
        builder.AddAttribute(5, "Severity", Severity.Success);
        builder.AddAttribute(6, "Class", "mb-3");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(alerta =>
        {
            alerta.OpenComponent<MudText>(0);
            alerta.AddAttribute(1, "Typo", Typo.h6);
            alerta.AddAttribute(2, "ChildContent", (RenderFragment)(neto =>
            {
                neto.AddContent(0, "Neto a Dispersar: ");
                neto.AddContent(1, Periodo.SnapshotTotalNetoPagar.ToString("C2"));
                neto.AddContent(2, " USD");
            }));
            alerta.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(8);
        builder.AddAttribute(9, "IsValid", _isValid);
        // Two-way binding by hand: the form reports validity changes, and the callback stores them
        // so the actions fragment can react on the next render.
        builder.AddAttribute(10, "IsValidChanged", EventCallback.Factory.Create<bool>(this, valido => _isValid = valido));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(formulario =>
        {
            formulario.OpenComponent<MudGrid>(0);
            formulario.AddAttribute(1, "Spacing", 2);
            formulario.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddAttribute(1, "xs", 12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)RenderSelectorCuentas);
                grid.CloseComponent();
            }));
            formulario.CloseComponent();
        }));
        // Stores the rendered MudForm instance in _form once the component is created.
        builder.AddComponentReferenceCapture(12, referencia => _form = (MudForm)referencia);
        builder.CloseComponent();
    }

    private void RenderSelectorCuentas(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<long>>(0);
        builder.AddAttribute(1, "Label", "Cuenta Bancaria / Caja de Origen (Tesorería)");
        builder.AddAttribute(2, "Required", true);
        builder.AddAttribute(3, "Variant", Variant.Outlined);
        builder.AddAttribute(4, "HelperText", "Selecciona la cuenta de donde se debitarán los fondos en Tesorería.");
        // Value and ValueChanged together form the two-way binding; the callback is the only place
        // the user's choice reaches _idCuentaBancaria.
        builder.AddAttribute(5, "Value", _idCuentaBancaria);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<long>(this, valor => _idCuentaBancaria = valor));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(opciones =>
        {
            // An empty list shows the loading text, both while loading and after a failed or empty
            // load, because nothing else sets _cuentas.
            if (_cuentas.Count == 0)
            {
                opciones.OpenComponent<MudSelectItem<long>>(0);
                opciones.AddAttribute(1, "Value", 0L);
                opciones.AddAttribute(2, "Disabled", true);
                opciones.AddAttribute(3, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Cargando cuentas bancarias...")));
                opciones.CloseComponent();
                return;
            }

            // The disabled zero item gives the select something to display while _idCuentaBancaria
            // is 0, without letting the user pick it.
            opciones.OpenComponent<MudSelectItem<long>>(4);
            opciones.AddAttribute(5, "Value", 0L);
            opciones.AddAttribute(6, "Disabled", true);
            opciones.AddAttribute(7, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Seleccione una cuenta bancaria...")));
            opciones.CloseComponent();

            foreach (var cuenta in _cuentas)
            {
                // Every item in the loop uses the same sequence number, 8, because Blazor sequence
                // numbers identify a source position rather than an iteration.
                opciones.OpenComponent<MudSelectItem<long>>(8);
                opciones.AddAttribute(9, "Value", cuenta.IdCuenta);
                opciones.AddAttribute(10, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.AddContent(0, cuenta.Banco);
                    texto.AddContent(1, " — ");
                    texto.AddContent(2, cuenta.NumeroCuenta);
                    texto.AddContent(3, " (");
                    texto.AddContent(4, cuenta.MonedaCodigo);
                    texto.AddContent(5, ") | Saldo disponible: ");
                    // SaldoCalculado is formatted with N2, so 1234.5 is shown as 1,234.50 under an
                    // en-US culture.
                    texto.AddContent(6, cuenta.SaldoCalculado.ToString("N2"));
                }));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddAttribute(4, "Color", Color.Primary);
        builder.AddAttribute(5, "Variant", Variant.Filled);
        builder.AddAttribute(6, "StartIcon", IconoPago);
        builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        // For example, with a valid form, account 7 selected and no request running, this is false
        // and the button is enabled. If the account list failed to load, the id stays 0 and the
        // button stays disabled.
        builder.AddAttribute(8, "Disabled", !_isValid || _idCuentaBancaria <= 0 || _isPaying);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(contenido =>
        {
            if (_isPaying)
            {
                contenido.OpenComponent<MudProgressCircular>(0);
                contenido.AddAttribute(1, "Size", Size.Small);
                contenido.AddAttribute(2, "Indeterminate", true);
                contenido.AddAttribute(3, "Class", "mr-2");
                contenido.CloseComponent();
            }
            contenido.AddContent(4, "Ejecutar Dispersión de Pago");
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // On success the list replaces the empty initial one, and selecting the first account
            // lets the button enable without any user choice.
            var cuentasObtenidas = await TesoreriaService.ObtenerCuentasAsync();
            _cuentas = cuentasObtenidas.ToList();
            if (_cuentas.Count > 0)
            {
                _idCuentaBancaria = _cuentas[0].IdCuenta;
            }
        }
        catch (Exception ex)
        {
            // On failure the warning is shown, the list stays empty and the id stays 0, so payment
            // cannot be submitted.
            Snackbar.Add("Error al cargar cuentas de tesorería: " + ex.Message, Severity.Warning);
        }
    }

    /// <summary>
    /// Closes the dialog with a canceled result and does not call the payroll service.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    private async Task SubmitAsync()
    {
        // Repeats the button's disabled conditions, so a click that slips through before a
        // re-render still sends nothing.
        if (!_isValid || _idCuentaBancaria <= 0) return;

        // Because the handler is an EventCallback, Blazor re-renders when it first awaits, so the
        // spinner and the disabled button appear while the request runs.
        _isPaying = true;
        try
        {
            var request = new PagarPeriodoRequest(
                IdPeriodo: Periodo.IdPeriodo,
                IdCuentaBancaria: _idCuentaBancaria,
                IdCuentaPasivoSueldos: _idPasivoSueldos
            );

            // The result must not be null, because its CodigoPeriodo is read right away for the
            // message.
            var periodoPagado = await NominaService.PagarPeriodoNominaAsync(request);
            
            Snackbar.Add($"Período {periodoPagado.CodigoPeriodo} dispersado y pagado exitosamente. Se registró el egreso en Tesorería.", Severity.Success);
            // The caller receives the returned period, not the Periodo parameter, as the dialog's
            // Ok data.
            MudDialog.Close(DialogResult.Ok(periodoPagado));
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open with the same account selected, so the user can
            // retry or cancel.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on both success and failure, so the button is re-enabled if the dialog is still
            // showing.
            _isPaying = false;
        }
    }
}
