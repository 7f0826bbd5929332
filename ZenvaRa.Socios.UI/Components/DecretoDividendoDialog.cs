/*
 * Shows a MudBlazor dialog that collects an assembly minutes number, fiscal period, total amount
 * and currency for a dividend decree. The dialog is built with RenderTreeBuilder calls instead of
 * Razor markup. Each form field writes straight into a private field through its ValueChanged
 * callback, and MudForm reports its validity into _isValid through IsValidChanged. That flag and
 * the amount decide whether the submit button is enabled. Submit checks them again before closing
 * the cascaded dialog instance with a CrearDecretoDividendoDto as its Ok result, while Cancel
 * closes it with no data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Socios.Shared.DTOs;

namespace ZenvaRa.Socios.UI.Components;

public class DecretoDividendoDialog : ComponentBase
{
    /// <summary>
    /// SVG path markup given to MudIcon as its Icon parameter, since MudBlazor icons are strings of
    /// inner SVG content.
    /// </summary>
    private const string PieChartIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 2v20c-5.07-.5-9-4.79-9-10s3.93-9.5 9-10zm2.03 0v8.99H22c-.47-4.74-4.24-8.52-8.97-8.99zm0 11.01V22c4.74-.47 8.5-4.25 8.97-8.99h-8.97z\"/>";

    /// <summary>
    /// Supplied as a cascading value when the component is shown through the MudBlazor dialog
    /// service, and Cancel and Submit both depend on it.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    private string _numeroActa  = "";
    /// <summary>
    /// Defaults to the year before today, for example "2024" when today falls in 2025. It is stored
    /// as text because it is bound to a string text field.
    /// </summary>
    private string _periodoFiscal = $"{DateTime.Today.Year - 1}";
    private decimal _montoTotal;
    private string _moneda = "USD";
    private MudForm? _form;
    /// <summary>
    /// Starts false, so the submit button stays disabled until MudForm first reports the form as
    /// valid.
    /// </summary>
    private bool _isValid;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Title, content and actions are passed as RenderFragments, so MudDialog renders each one
        // inside its own frames and their sequence numbers start again at 0.
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderContent);
        builder.AddAttribute(3, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudIcon>(0);
            title.AddComponentParameter(1, "Icon", PieChartIcon);
            title.AddComponentParameter(2, "Class", "mr-2");
            title.CloseComponent();
            title.AddMarkupContent(3, "\n            Decretar Distribución de Dividendos\n        ");
        }));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "IsValid", _isValid);
        builder.AddComponentParameter(2, "IsValidChanged",
            EventCallback.Factory.Create<bool>(this, value => _isValid = value));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(form =>
        {
            form.OpenComponent<MudGrid>(0);
            form.AddComponentParameter(1, "Spacing", 2);
            form.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                // RenderItem uses sequence numbers sequence through sequence+3, so items are
                // spaced by 10 to keep their ranges apart. For example, the third item uses 20 to
                // 23.
                RenderItem(grid, 0, field => RenderTextField(field, "N° Acta de Asamblea", _numeroActa, value => _numeroActa = value));
                RenderItem(grid, 10, field => RenderTextField(field, "Período Fiscal (ej. 2025)", _periodoFiscal, value => _periodoFiscal = value));
                RenderItem(grid, 20, RenderMontoField);
                RenderItem(grid, 30, field => RenderTextField(field, "Moneda", _moneda, value => _moneda = value));
            }));
            form.CloseComponent();
        }));
        // The reference capture comes after the form's parameters and child content, which is
        // where Blazor accepts it for the open component.
        builder.AddComponentReferenceCapture(4, reference => _form = (MudForm)reference);
        builder.CloseComponent();
    }

    private static void RenderItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddComponentParameter(sequence + 2, "sm", 6);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    private void RenderTextField(RenderTreeBuilder builder, string label, string value, Action<string> setValue)
    {
        // Starts at 0 because each field is rendered inside its own MudItem ChildContent fragment.
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Value", value);
        // The callback is created with this component as receiver, so the caller's setter stores
        // the typed text and this dialog re-renders.
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    }

    private void RenderMontoField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Label", "Monto Total a Distribuir");
        builder.AddComponentParameter(2, "Required", true);
        // Each spin step changes the amount by 0.01.
        builder.AddComponentParameter(3, "Step", 0.01m);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Value", _montoTotal);
        builder.AddComponentParameter(6, "ValueChanged",
            EventCallback.Factory.Create<decimal>(this, value => _montoTotal = value));
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        // Required alone accepts a zero decimal, so the button is also disabled for amounts of
        // zero or less.
        builder.AddComponentParameter(7, "Disabled", !_isValid || _montoTotal <= 0);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(button => button.AddContent(0, "Decretar Dividendos")));
        builder.CloseComponent();
    }

    private void Cancel() => MudDialog.Cancel();

    private void Submit()
    {
        // Repeats the button's disabled test, so the dialog never closes with an invalid form or a
        // non-positive amount even if Submit runs while the rendered button state is stale.
        if (!_isValid || _montoTotal <= 0)
            return;

        // The company id, effective date and exchange rate are left null; this dialog only captures the
        // minutes number, period, amount and currency.
        var dto = new CrearDecretoDividendoDto(
            IdEmpresa: null,
            NumeroActaAsamblea: _numeroActa,
            PeriodoFiscal: _periodoFiscal,
            MontoTotalDecretado: _montoTotal,
            MonedaCodigo: _moneda,
            Fecha: null,
            TasaCambioManual: null);

        // Whoever awaits the dialog's result receives this DTO as its data, with the result not
        // marked as canceled.
        MudDialog.Close(DialogResult.Ok(dto));
    }
}
