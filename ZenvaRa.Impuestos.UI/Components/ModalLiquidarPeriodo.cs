/*
 * Collects the inputs for settling one company's tax period in a MudBlazor dialog and previews the
 * resulting balance. It then sends a LiquidarPeriodoFiscalRequest to IImpuestosService. The inputs
 * are the tax type, debit, credit, the carried-over remanente, the withholdings and six ledger
 * account ids. The markup is built by hand with RenderTreeBuilder, and every input writes back to
 * a private field through its ValueChanged callback. Recalcular derives the amount payable or in
 * favour from those fields: it runs once on initialization and again on each amount field's
 * TextChanged. Submitting is gated by the form's validity and by _isSaving. Success closes the
 * dialog with the service result, while a failure leaves it open and shows the exception message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Impuestos.UI.Components;

public class ModalLiquidarPeriodo : ComponentBase
{
    /// <summary>
    /// Cascaded by MudBlazor's dialog host, and the only way this component ends itself, through
    /// Cancel or Close.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// Supplied by whoever opens the dialog and copied unchanged into the request.
    /// </summary>
    [Parameter] public Guid IdEmpresa { get; set; }

    [Inject] private IImpuestosService ImpuestosService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture inside BuildRenderTree once the MudForm is rendered.
    /// </summary>
    private MudForm _form = null!;
    /// <summary>
    /// Mirrors the MudForm's IsValid through IsValidChanged; it starts false, so the submit button
    /// stays disabled until the form reports itself valid.
    /// </summary>
    private bool _isValid;
    private bool _isSaving;

    /// <summary>
    /// Defaults to the first day of the current month by local date; the picker can clear it to
    /// null.
    /// </summary>
    private DateTime? _periodoFecha = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    private TipoImpuestoDeclaracion _tipoImpuesto = TipoImpuestoDeclaracion.IVA;
    /// <summary>
    /// With these starting amounts the credits total 600 + 100 + 50 = 750 against a debit of 1000,
    /// so the first preview shows 250 payable.
    /// </summary>
    private decimal _debitoFiscal = 1000m;
    private decimal _creditoFiscal = 600m;
    private decimal _remanenteAnterior = 100m;
    private decimal _retencionesSoportadas = 50m;
    private string? _numCertificado;

    /// <summary>
    /// Ledger account ids sent as entered; the user can edit each one in the accounts grid.
    /// </summary>
    private int _idPasivoDebito = 210;
    private int _idActivoCredito = 110;
    private int _idActivoRemanenteAnt = 111;
    private int _idActivoRetSoportadas = 112;
    private int _idPasivoPagarOBanco = 101;
    private int _idActivoRemanenteSig = 113;

    /// <summary>
    /// Both are kept non-negative by Recalcular, so at most one is above zero; both are zero when
    /// debit equals total credits.
    /// </summary>
    private decimal _saldoAPagar;
    private decimal _saldoAFavor;

    /// <summary>
    /// Sequence numbers are local to each builder or lambda, so the literals restart at 0 inside
    /// every fragment and must stay constant across renders for diffing to work.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(0);
            content.AddComponentParameter(1, "IsValid", _isValid);
            content.AddComponentParameter(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
            content.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderFormulario);
            content.AddComponentReferenceCapture(4, reference => _form = (MudForm)reference);
            content.CloseComponent();
        }));
        builder.AddComponentParameter(2, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    /// <summary>
    /// Frames at this level use sequences 0–15 in one flat range: the input grid, the balance
    /// alert, a divider, a heading and the accounts grid.
    /// </summary>
    private void RenderFormulario(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
        {
            RenderItem(grid, 0, 12, 6, item =>
            {
                item.OpenComponent<MudDatePicker>(0);
                item.AddComponentParameter(1, "Label", "Período Fiscal");
                item.AddComponentParameter(2, "Required", true);
                item.AddComponentParameter(3, "Variant", Variant.Outlined);
                item.AddComponentParameter(4, "Date", _periodoFecha);
                item.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _periodoFecha = value));
                item.CloseComponent();
            });
            RenderItem(grid, 1, 12, 6, item =>
            {
                item.OpenComponent<MudSelect<TipoImpuestoDeclaracion>>(0);
                item.AddComponentParameter(1, "Label", "Tipo de Declaración");
                item.AddComponentParameter(2, "Variant", Variant.Outlined);
                item.AddComponentParameter(3, "Value", _tipoImpuesto);
                item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<TipoImpuestoDeclaracion>(this, value => _tipoImpuesto = value));
                item.AddComponentParameter(5, "ChildContent", (RenderFragment)(select =>
                {
                    RenderOpcionImpuesto(select, 0, TipoImpuestoDeclaracion.IVA, "IVA (Débito vs Crédito)");
                    RenderOpcionImpuesto(select, 1, TipoImpuestoDeclaracion.ISLR, "ISLR / Rentas");
                    RenderOpcionImpuesto(select, 2, TipoImpuestoDeclaracion.RetencionesIVA, "Retenciones IVA");
                    RenderOpcionImpuesto(select, 3, TipoImpuestoDeclaracion.IAE_Municipal, "IAE Municipal");
                }));
                item.CloseComponent();
            });
            // Only the debit and credit amounts are marked Required; remanente and withholdings
            // may be left at their values without validation.
            RenderItem(grid, 2, 12, 6, CampoMonto("Débito Fiscal Total (Ventas)", true, _debitoFiscal, value => _debitoFiscal = value));
            RenderItem(grid, 3, 12, 6, CampoMonto("Crédito Fiscal Total (Compras)", true, _creditoFiscal, value => _creditoFiscal = value));
            RenderItem(grid, 4, 12, 6, CampoMonto("Remanente Crédito Período Anterior", false, _remanenteAnterior, value => _remanenteAnterior = value));
            RenderItem(grid, 5, 12, 6, CampoMonto("Retenciones Soportadas por Clientes", false, _retencionesSoportadas, value => _retencionesSoportadas = value));
            // Passing null for sm omits the sm parameter, so this item keeps xs 12 (full row) at
            // every breakpoint.
            RenderItem(grid, 6, 12, null, item =>
            {
                item.OpenComponent<MudTextField<string>>(0);
                item.AddComponentParameter(1, "Label", "Nro. Certificado / Referencia Tributaria (Opcional)");
                item.AddComponentParameter(2, "Variant", Variant.Outlined);
                item.AddComponentParameter(3, "Value", _numCertificado);
                item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _numCertificado = value));
                item.CloseComponent();
            });
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudAlert>(3);
        // Warning only when something is payable; a zero balance in both directions shows Success
        // with the in-favour branch.
        builder.AddComponentParameter(4, "Severity", _saldoAPagar > 0m ? Severity.Warning : Severity.Success);
        builder.AddComponentParameter(5, "Class", "mt-3");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(alert =>
        {
            // The two branches use disjoint sequence ranges (0–5 and 6–11) so the renderer treats
            // switching between them as replacing frames rather than patching them.
            if (_saldoAPagar > 0m)
            {
                alert.OpenElement(0, "div");
                alert.AddMarkupContent(1, "<b>Saldo a Pagar al Fisco:</b> ");
                alert.OpenElement(2, "span");
                alert.AddAttribute(3, "style", "font-size: 1.1rem; color: #d32f2f;");
                // "C2" formats with the current culture's currency symbol, and the literal " USD"
                // is appended after it regardless of culture.
                alert.AddContent(4, _saldoAPagar.ToString("C2"));
                alert.AddContent(5, " USD");
                alert.CloseElement();
                alert.CloseElement();
            }
            else
            {
                alert.OpenElement(6, "div");
                alert.AddMarkupContent(7, "<b>Saldo a Favor (Remanente Próximo Período):</b> ");
                alert.OpenElement(8, "span");
                alert.AddAttribute(9, "style", "font-size: 1.1rem; color: #2e7d32;");
                alert.AddContent(10, _saldoAFavor.ToString("C2"));
                alert.AddContent(11, " USD");
                alert.CloseElement();
                alert.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudDivider>(7);
        builder.AddComponentParameter(8, "Class", "my-3");
        builder.CloseComponent();

        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(11, "Class", "mb-2");
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cuentas Contables en Finanzas")));
        builder.CloseComponent();

        // xs 6 with sm 4 lays the six account fields out two per row on the smallest screens and
        // three per row from sm upward.
        builder.OpenComponent<MudGrid>(13);
        builder.AddComponentParameter(14, "Spacing", 1);
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(grid =>
        {
            RenderItem(grid, 0, 6, 4, CampoCuenta("Pasivo Débito Fiscal", _idPasivoDebito, value => _idPasivoDebito = value));
            RenderItem(grid, 1, 6, 4, CampoCuenta("Activo Crédito Fiscal", _idActivoCredito, value => _idActivoCredito = value));
            RenderItem(grid, 2, 6, 4, CampoCuenta("Activo Remanente Ant.", _idActivoRemanenteAnt, value => _idActivoRemanenteAnt = value));
            RenderItem(grid, 3, 6, 4, CampoCuenta("Activo Ret. Soportadas", _idActivoRetSoportadas, value => _idActivoRetSoportadas = value));
            RenderItem(grid, 4, 6, 4, CampoCuenta("Pasivo Pagar / Banco", _idPasivoPagarOBanco, value => _idPasivoPagarOBanco = value));
            RenderItem(grid, 5, 6, 4, CampoCuenta("Activo Remanente Sig.", _idActivoRemanenteSig, value => _idActivoRemanenteSig = value));
        }));
        builder.CloseComponent();
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        // Disabled while the form is invalid or a save is in flight, so the button cannot start a
        // second submission concurrently.
        builder.AddComponentParameter(7, "Disabled", !_isValid || _isSaving);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(button =>
        {
            // Shown only during the await in SubmitAsync; the label stays visible after the
            // spinner.
            if (_isSaving)
            {
                button.OpenComponent<MudProgressCircular>(0);
                button.AddComponentParameter(1, "Size", Size.Small);
                button.AddComponentParameter(2, "Indeterminate", true);
                button.AddComponentParameter(3, "Class", "mr-2");
                button.CloseComponent();
            }
            button.AddContent(4, "Liquidar y Asentar Período");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wrapping each item in a region scopes its inner sequence numbers, so every caller can start
    /// at 0 and only the outer sequence must be unique per sibling.
    /// </summary>
    private static void RenderItem(RenderTreeBuilder builder, int sequence, int xs, int? sm, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        if (sm.HasValue)
            builder.AddComponentParameter(2, "sm", sm.Value);
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same region pattern as RenderItem, one per select option, so the option sequences 0–3 in
    /// RenderFormulario identify each entry.
    /// </summary>
    private static void RenderOpcionImpuesto(RenderTreeBuilder builder, int sequence, TipoImpuestoDeclaracion valor, string texto)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<TipoImpuestoDeclaracion>>(0);
        builder.AddComponentParameter(1, "Value", valor);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(option => option.AddContent(0, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Captures the field value at render time, so each re-render builds a fresh fragment with
    /// current data; Min 0 and N2 constrain and format input, and TextChanged triggers Recalcular
    /// to refresh the preview.
    /// </summary>
    private RenderFragment CampoMonto(string label, bool required, decimal value, Action<decimal> setter) => builder =>
    {
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Min", 0m);
        builder.AddComponentParameter(3, "Format", "N2");
        if (required)
            builder.AddComponentParameter(4, "Required", true);
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "TextChanged", EventCallback.Factory.Create<string>(this, Recalcular));
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, setter));
        builder.CloseComponent();
    };

    /// <summary>
    /// All six account fields are Required, so any cleared account id keeps the form invalid and
    /// the submit button disabled.
    /// </summary>
    private RenderFragment CampoCuenta(string label, int value, Action<int> setter) => builder =>
    {
        builder.OpenComponent<MudNumericField<int>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<int>(this, setter));
        builder.CloseComponent();
    };

    /// <summary>
    /// Computing once here makes the first render show the balance for the default amounts instead
    /// of zeros.
    /// </summary>
    protected override void OnInitialized()
    {
        Recalcular();
    }

    /// <summary>
    /// Credits are credit + remanente + withholdings and are compared with debit. Debit 1000 and
    /// credits 750 gives 250 payable and 0 in favour. Debit 500 and credits 750 gives 0 payable and
    /// 250 in favour.
    /// </summary>
    private void Recalcular()
    {
        var creditos = _creditoFiscal + _remanenteAnterior + _retencionesSoportadas;
        _saldoAPagar = Math.Max(0m, _debitoFiscal - creditos);
        _saldoAFavor = Math.Max(0m, creditos - _debitoFiscal);
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    /// <summary>
    /// Setting _isSaving before the first await lets Blazor re-render at that await, showing the
    /// spinner and disabling the button while the request runs.
    /// </summary>
    private async Task SubmitAsync()
    {
        // Re-checks validity in case the handler is invoked while the form is invalid.
        if (!_isValid) return;
        _isSaving = true;
        try
        {
            // A cleared period falls back to the current UTC time, the fourth argument is passed
            // as null, and IdUsuario is fixed at 1.
            var request = new LiquidarPeriodoFiscalRequest(
                IdEmpresa,
                _periodoFecha ?? DateTime.UtcNow,
                _tipoImpuesto,
                null,
                _debitoFiscal,
                _creditoFiscal,
                _remanenteAnterior,
                _retencionesSoportadas,
                _numCertificado,
                _idPasivoDebito,
                _idActivoCredito,
                _idActivoRemanenteAnt,
                _idActivoRetSoportadas,
                _idPasivoPagarOBanco,
                _idActivoRemanenteSig,
                IdUsuario: 1L);

            // Any exception from the service is caught below; the returned object's PeriodoFecha,
            // not the local field, is what the success message shows.
            var res = await ImpuestosService.LiquidarPeriodoFiscalAsync(request);
            Snackbar.Add($"Liquidación del período {res.PeriodoFecha:yyyy-MM} procesada exitosamente.", Severity.Success);
            // Returns the service result as the dialog's data so the opener can use it.
            MudDialog.Close(DialogResult.Ok(res));
        }
        catch (Exception ex)
        {
            // Keeps the dialog open with all entered values, so the user can correct them and
            // submit again.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on success and failure alike, re-enabling the button after an error.
            _isSaving = false;
        }
    }
}
