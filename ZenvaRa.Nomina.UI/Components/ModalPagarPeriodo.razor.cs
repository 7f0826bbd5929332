/*
 * Shows a MudBlazor dialog that confirms paying out a payroll period from a chosen treasury
 * account. On initialization it loads the base currency, which is used only to format the net
 * amount, and the active treasury accounts, preselecting the first one. The render tree is built
 * by hand: BuildRenderTree gives the dialog one fragment for the amount text and account form and
 * another for the buttons. The form's validity, the selected account id and the in-progress flag
 * together decide whether the pay button is enabled, and SubmitAsync rechecks them before sending
 * the request and closing with the paid period.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Nomina.UI.Components;

public class ModalPagarPeriodo : ComponentBase
{
    private const string IconoPago = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";

    /// <summary>
    /// Cascaded by MudBlazor to content opened as a dialog; SubmitAsync and Cancel use it to close
    /// the dialog with or without a result.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    /// <summary>
    /// Supplies the id, code and snapshot net total, which are read during render and submit, so it
    /// must be set before the first render.
    /// </summary>
    [Parameter] public PeriodoNominaDto Periodo { get; set; } = default!;

    [Inject] private IConversorMoneda ConversorMoneda { get; set; } = default!;
    [Inject] private ITesoreriaService TesoreriaService { get; set; } = default!;
    [Inject] private INominaService NominaService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    private MudForm _form = default!;
    private bool _isValid;
    private bool _isPaying;
    
    private List<CuentaBancariaDto> _cuentas = new();
    /// <summary>
    /// Sent unchanged in every payment request; nothing in this component changes it.
    /// </summary>
    private int _idPasivoSueldos = 203;
    /// <summary>
    /// Zero means no account is chosen. Both the submit guard and the pay button's Disabled value
    /// treat any value of zero or less as not payable.
    /// </summary>
    private long _idCuentaBancaria;
    /// <summary>
    /// These defaults stay in place when the base currency lookup throws or returns null.
    /// </summary>
    private string _monedaBaseCodigo = "USD";
    private string _simboloMonedaBase = "$";

    protected override async Task OnInitializedAsync()
    {
        // A failure here is swallowed, so the dialog still opens with the USD and $ defaults; only
        // the display text is affected.
        try
        {
            var monedaBase = await ConversorMoneda.ObtenerMonedaBaseAsync();
            if (monedaBase != null)
            {
                _monedaBaseCodigo = monedaBase.Codigo;
                _simboloMonedaBase = monedaBase.Simbolo;
            }
        }
        catch { }

        try
        {
            var cuentas = await TesoreriaService.ObtenerCuentasAsync(soloActivas: true);
            _cuentas = cuentas.ToList();
            // Preselecting the first account lets the user pay without touching the selector. With
            // an empty list the id stays 0, so the button stays disabled.
            if (_cuentas.Count > 0)
            {
                _idCuentaBancaria = _cuentas[0].IdCuenta;
            }
        }
        catch (Exception ex)
        {
            // The dialog stays open. Because the list is empty, the selector shows its loading
            // placeholder.
            Snackbar.Add($"Error al cargar cuentas de tesorería: {ex.Message}", Severity.Warning);
        }
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task SubmitAsync()
    {
        // These are the same conditions the pay button uses for Disabled, so a call reaching this
        // method without a valid form and account returns without sending anything.
        if (!_isValid || _idCuentaBancaria <= 0) return;

        // Set before the await so the re-render Blazor performs when the handler yields shows the
        // spinner and disables the button.
        _isPaying = true;
        try
        {
            var request = new PagarPeriodoRequest(Periodo.IdPeriodo, _idCuentaBancaria, _idPasivoSueldos);
            var pagado = await NominaService.PagarPeriodoNominaAsync(request);

            Snackbar.Add($"Período {pagado.CodigoPeriodo} dispersado y pagado exitosamente. Se registró el egreso en Tesorería.", Severity.Success);
            
            // Ok hands the paid period DTO to whoever awaits the dialog result. On an exception
            // this line is skipped and the dialog stays open.
            MudDialog.Close(DialogResult.Ok(pagado));
        }
        catch (Exception ex)
        {
            // The service's message is shown as is; the user can choose another account and retry.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs after both success and failure, so the button becomes usable again.
            _isPaying = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so Blazor's diff can match frames across
        // renders; each nested fragment restarts its own numbering at 0.
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContenido);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body1);
        builder.AddComponentParameter(2, "Class", "mb-3");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(texto =>
        {
            texto.AddMarkupContent(0, "Se dispersará el pago del período ");
            texto.OpenElement(1, "b");
            texto.AddContent(2, Periodo.CodigoPeriodo);
            texto.CloseElement();
            texto.AddMarkupContent(3, " por un monto neto total de:");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudAlert>(4);
        builder.AddComponentParameter(5, "Severity", Severity.Success);
        builder.AddComponentParameter(6, "Class", "mb-3");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(alerta =>
        {
            alerta.OpenComponent<MudText>(0);
            alerta.AddComponentParameter(1, "Typo", Typo.h6);
            alerta.AddAttribute(2, "ChildContent", (RenderFragment)(monto =>
            {
                monto.AddContent(0, "Neto a Dispersar: ");
                // For example, symbol "$", a total of 1234.5 and code "USD" give "$1,234.50 USD"
                // under a culture with comma group separators. The amount is the period's
                // snapshot, not a recomputed value.
                monto.AddContent(1, $"{_simboloMonedaBase}{Periodo.SnapshotTotalNetoPagar:N2} {_monedaBaseCodigo}");
            }));
            alerta.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(8);
        builder.AddComponentParameter(9, "IsValid", _isValid);
        // MudForm reports validity changes here, and the EventCallback's re-render then updates
        // the pay button's Disabled state. The required selector is what drives this validity.
        builder.AddComponentParameter(10, "IsValidChanged", EventCallback.Factory.Create<bool>(this, valido => _isValid = valido));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(formulario =>
        {
            formulario.OpenComponent<MudGrid>(0);
            formulario.AddComponentParameter(1, "Spacing", 2);
            formulario.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddComponentParameter(1, "xs", 12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)RenderSelectorCuenta);
                grid.CloseComponent();
            }));
            formulario.CloseComponent();
        }));
        // Stores the MudForm instance in _form once the component has been created.
        builder.AddComponentReferenceCapture(12, referencia => _form = (MudForm)referencia);
        builder.CloseComponent();
    }

    private void RenderSelectorCuenta(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<long>>(0);
        builder.AddComponentParameter(1, "Label", "Cuenta Bancaria / Caja de Origen (Tesorería)");
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "HelperText", "Selecciona la cuenta de donde se debitarán los fondos en Tesorería.");
        builder.AddComponentParameter(5, "Value", _idCuentaBancaria);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<long>(this, id => _idCuentaBancaria = id));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(opciones =>
        {
            // An empty list covers three cases: accounts still loading, a failed load, or no
            // active accounts. In each case a single disabled item with value 0 is shown.
            if (_cuentas.Count == 0)
            {
                opciones.OpenComponent<MudSelectItem<long>>(0);
                opciones.AddComponentParameter(1, "Value", 0L);
                opciones.AddComponentParameter(2, "Disabled", true);
                opciones.AddAttribute(3, "ChildContent", (RenderFragment)(item => item.AddContent(0, "Cargando cuentas bancarias...")));
                opciones.CloseComponent();
                return;
            }

            // This disabled item with value 0 matches the unselected state of _idCuentaBancaria,
            // so the selector has an item to display for it.
            opciones.OpenComponent<MudSelectItem<long>>(4);
            opciones.AddComponentParameter(5, "Value", 0L);
            opciones.AddComponentParameter(6, "Disabled", true);
            opciones.AddAttribute(7, "ChildContent", (RenderFragment)(item => item.AddContent(0, "Seleccione una cuenta bancaria...")));
            opciones.CloseComponent();

            foreach (var cuenta in _cuentas)
            {
                // Each iteration reuses sequence numbers 8 to 10, which is how Blazor expects
                // repeated content from one source position.
                opciones.OpenComponent<MudSelectItem<long>>(8);
                opciones.AddComponentParameter(9, "Value", cuenta.IdCuenta);
                opciones.AddAttribute(10, "ChildContent", (RenderFragment)(item =>
                {
                    item.AddContent(0, cuenta.Banco);
                    item.AddMarkupContent(1, " — ");
                    item.AddContent(2, cuenta.NumeroCuenta);
                    item.AddContent(3, " (");
                    item.AddContent(4, cuenta.MonedaCodigo);
                    item.AddContent(5, ") | Saldo disponible: ");
                    // The balance is formatted with N2 but belongs to the account's own currency
                    // code, which can differ from the base currency shown in the alert.
                    item.AddContent(6, cuenta.SaldoCalculado.ToString("N2"));
                }));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        // Cancel closes the dialog without a result, so the caller sees it as canceled.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(boton => boton.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "StartIcon", IconoPago);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        // The button is disabled while the form is invalid, no account is selected or a payment is
        // in flight, which blocks a second submit while a request is pending.
        builder.AddComponentParameter(8, "Disabled", !_isValid || _idCuentaBancaria <= 0 || _isPaying);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(boton =>
        {
            // The spinner is prepended only while paying; the label always stays.
            if (_isPaying)
            {
                boton.OpenComponent<MudProgressCircular>(0);
                boton.AddComponentParameter(1, "Size", Size.Small);
                boton.AddComponentParameter(2, "Indeterminate", true);
                boton.AddComponentParameter(3, "Class", "mr-2");
                boton.CloseComponent();
            }
            boton.AddMarkupContent(4, "Ejecutar Dispersión de Pago");
        }));
        builder.CloseComponent();
    }
}
