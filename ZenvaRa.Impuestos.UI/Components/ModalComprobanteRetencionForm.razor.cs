/*
 * A MudBlazor dialog, built in C# render-tree code, that collects the general data of a
 * withholding voucher and a list of affected invoices, then sends them to IImpuestosService.
 * BuildRenderTree fills the dialog's content and action slots with BuildContenido and
 * BuildAcciones. The helpers Item, SelectItem, TextField, DatePicker and NumericField emit
 * individual controls, and each wires a setter lambda back into the component's private fields or
 * into one FacturaModel row. The row amounts are recomputed by RecalcularRenglon, while the
 * summary totals are summed from _facturas on every render. SubmitAsync maps everything into a
 * CrearComprobanteRetencionRequest and closes the dialog with the returned DTO on success; on an
 * exception it leaves the dialog open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Impuestos.UI.Components;

public class ModalComprobanteRetencionForm : ComponentBase
{
    /// <summary>
    /// Cascaded from the hosting dialog; Cancel and SubmitAsync end the dialog through this
    /// instance.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// Passed as the first argument of the request built in SubmitAsync.
    /// </summary>
    [Parameter] public Guid IdEmpresa { get; set; }

    [Inject] private IImpuestosService ImpuestosService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture at the end of BuildContenido.
    /// </summary>
    private MudForm _form = null!;
    /// <summary>
    /// Mirrors the MudForm's IsValid through the IsValidChanged callback; it disables the submit
    /// button and is checked again at the start of SubmitAsync.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// True only while SubmitAsync awaits the service; it disables the submit button and makes it
    /// show a spinner.
    /// </summary>
    private bool _isSaving;

    private TipoOperacionRetencion _tipoOperacion;
    private TipoRetencionFiscal _tipoRetencion;
    private string _nombreTercero = string.Empty;
    private string _rifTercero = string.Empty;
    private DateTime? _fechaEmision = DateTime.Today;
    /// <summary>
    /// Always day 1 of the current month, whatever today's day is.
    /// </summary>
    private DateTime? _periodoFecha = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

    /// <summary>
    /// One editable invoice row. The defaults are mutually consistent: 1000 × 16 % = 160 tax, and
    /// 160 × 75 % = 120 retained.
    /// </summary>
    private class FacturaModel
    {
        public string NumeroFacturaAfectada { get; set; } = "FAC-001";
        public decimal BaseImponible { get; set; } = 1000;
        public decimal PorcentajeAlicuota { get; set; } = 16.0m;
        public decimal MontoImpuesto { get; set; } = 160m;
        public decimal PorcentajeRetencion { get; set; } = 75.0m;
        public decimal MontoRetenido { get; set; } = 120m;
    }

    /// <summary>
    /// Starts with one row, and the delete button is disabled while only one remains, so the UI
    /// never empties the list.
    /// </summary>
    private readonly List<FacturaModel> _facturas = new() { new FacturaModel() };

    /// <summary>
    /// Each RenderFragment lambda gets its own builder, so sequence numbers restart at 0 inside it.
    /// Within one fragment they must stay fixed, increasing constants for Blazor's diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildContenido);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)BuildAcciones);
        builder.CloseComponent();
    }

    private void BuildContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "IsValid", _isValid);
        // Together with the IsValid parameter this forms a two-way binding; the component
        // re-renders after the callback, which refreshes the submit button's Disabled state.
        builder.AddComponentParameter(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, v => _isValid = v));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            BuildDatosGenerales(b);

            b.OpenComponent<MudDivider>(10);
            b.AddComponentParameter(11, "Class", "my-4");
            b.CloseComponent();

            b.OpenElement(20, "div");
            b.AddAttribute(21, "class", "d-flex justify-space-between align-center mb-2");
            b.OpenComponent<MudText>(22);
            b.AddComponentParameter(23, "Typo", Typo.subtitle2);
            b.AddAttribute(24, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Facturas / Documentos Afectados")));
            b.CloseComponent();
            b.OpenComponent<MudButton>(25);
            b.AddComponentParameter(26, "Size", Size.Small);
            b.AddComponentParameter(27, "Variant", Variant.Outlined);
            b.AddComponentParameter(28, "Color", Color.Primary);
            b.AddComponentParameter(29, "StartIcon", Icons.Material.Filled.Add);
            b.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarFactura));
            b.AddAttribute(31, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Agregar Factura")));
            b.CloseComponent();
            b.CloseElement();

            // The index pairs with each row so BuildFactura's delete button can remove that
            // position.
            foreach (var (factura, index) in _facturas.Select((f, i) => (f, i)))
            {
                BuildFactura(b, factura, index);
            }

            b.OpenComponent<MudAlert>(40);
            b.AddComponentParameter(41, "Severity", Severity.Info);
            b.AddComponentParameter(42, "Class", "mt-2");
            b.AddAttribute(43, "ChildContent", (RenderFragment)(a =>
            {
                a.OpenElement(0, "div");
                a.AddAttribute(1, "class", "d-flex justify-space-between");
                a.OpenElement(2, "span");
                a.AddContent(3, "Base Imponible Total: ");
                a.OpenElement(4, "b");
                // Totals are recomputed from the rows on every render. "C2" formats as currency in
                // the current culture.
                a.AddContent(5, _facturas.Sum(f => f.BaseImponible).ToString("C2"));
                a.CloseElement();
                a.CloseElement();
                a.OpenElement(6, "span");
                a.AddContent(7, "Total Retenido: ");
                a.OpenElement(8, "b");
                a.AddAttribute(9, "style", "font-size: 1.1rem; color: #1976d2;");
                a.AddContent(10, _facturas.Sum(f => f.MontoRetenido).ToString("C2"));
                a.CloseElement();
                a.CloseElement();
                a.CloseElement();
            }));
            b.CloseComponent();
        }));
        // A reference capture must come after all attributes of the component frame, so it follows
        // ChildContent here.
        builder.AddComponentReferenceCapture(4, r => _form = (MudForm)r);
        builder.CloseComponent();
    }

    private void BuildDatosGenerales(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
        {
            // With xs 12 and sm 6, each field takes the full width on extra-small screens and half
            // the width from small screens up.
            Item(b, 12, 6, s =>
            {
                s.OpenComponent<MudSelect<TipoOperacionRetencion>>(0);
                s.AddComponentParameter(1, "Label", "Tipo de Operación");
                s.AddComponentParameter(2, "Variant", Variant.Outlined);
                // Until the user picks an option, this shows the enum's default value.
                s.AddComponentParameter(3, "Value", _tipoOperacion);
                s.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<TipoOperacionRetencion>(this, v => _tipoOperacion = v));
                s.AddAttribute(5, "ChildContent", (RenderFragment)(o =>
                {
                    SelectItem(o, TipoOperacionRetencion.Emitida, "Emitida (A Proveedor)");
                    SelectItem(o, TipoOperacionRetencion.Recibida, "Recibida (De Cliente)");
                }));
                s.CloseComponent();
            });
            Item(b, 12, 6, s =>
            {
                s.OpenComponent<MudSelect<TipoRetencionFiscal>>(0);
                s.AddComponentParameter(1, "Label", "Tipo de Retención");
                s.AddComponentParameter(2, "Variant", Variant.Outlined);
                s.AddComponentParameter(3, "Value", _tipoRetencion);
                s.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<TipoRetencionFiscal>(this, v => _tipoRetencion = v));
                s.AddAttribute(5, "ChildContent", (RenderFragment)(o =>
                {
                    SelectItem(o, TipoRetencionFiscal.IVA, "Retención de IVA");
                    SelectItem(o, TipoRetencionFiscal.ISLR, "Retención de ISLR");
                    SelectItem(o, TipoRetencionFiscal.Municipal, "Retención Municipal (IAE)");
                }));
                s.CloseComponent();
            });
            // Header text fields use the normal margin (dense false), while the invoice row fields
            // pass true.
            Item(b, 12, 6, s => TextField(s, "Razón Social / Tercero", _nombreTercero, v => _nombreTercero = v, false));
            Item(b, 12, 6, s => TextField(s, "RIF / NIT Tercero", _rifTercero, v => _rifTercero = v, false));
            Item(b, 12, 6, s => DatePicker(s, "Fecha de Emisión", _fechaEmision, v => _fechaEmision = v));
            Item(b, 12, 6, s => DatePicker(s, "Período Fiscal (Mes)", _periodoFecha, v => _periodoFecha = v));
        }));
        builder.CloseComponent();
    }

    private void BuildFactura(RenderTreeBuilder builder, FacturaModel factura, int index)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Outlined", true);
        builder.AddComponentParameter(2, "Class", "mb-3 p-3");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenComponent<MudGrid>(0);
            c.AddComponentParameter(1, "Spacing", 1);
            c.AddComponentParameter(2, "Class", "align-center");
            c.AddAttribute(3, "ChildContent", (RenderFragment)(g =>
            {
                // Row fields read from and write directly into the FacturaModel instance captured
                // by this closure.
                Item(g, 12, 3, s => TextField(s, "Nro. Factura", factura.NumeroFacturaAfectada, v => factura.NumeroFacturaAfectada = v, true));
                // Base amount has a minimum of 0.01, while the rate fields allow 0.
                Item(g, 12, 3, s => NumericField(s, "Base Imponible", 0.01m, factura, factura.BaseImponible, v => factura.BaseImponible = v));
                Item(g, 12, 2, s => NumericField(s, "Alícuota %", 0m, factura, factura.PorcentajeAlicuota, v => factura.PorcentajeAlicuota = v));
                Item(g, 12, 2, s => NumericField(s, "% Retención", 0m, factura, factura.PorcentajeRetencion, v => factura.PorcentajeRetencion = v));
                Item(g, 12, 2, s =>
                {
                    s.OpenComponent<MudIconButton>(0);
                    s.AddComponentParameter(1, "Icon", Icons.Material.Filled.Delete);
                    s.AddComponentParameter(2, "Color", Color.Error);
                    s.AddComponentParameter(3, "Size", Size.Small);
                    // Removes by the index captured when this row was rendered; the component then
                    // re-renders and re-numbers the remaining rows.
                    s.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _facturas.RemoveAt(index)));
                    // Disabled when only one row is left, keeping at least one invoice in the
                    // request.
                    s.AddComponentParameter(5, "Disabled", _facturas.Count <= 1);
                    s.CloseComponent();
                }, "d-flex align-center justify-end");
            }));
            c.CloseComponent();

            c.OpenElement(4, "div");
            c.AddAttribute(5, "class", "d-flex justify-end gap-4 mt-2");
            c.AddAttribute(6, "style", "font-size: 0.85rem; color: gray;");
            c.OpenElement(7, "div");
            c.AddContent(8, "Impuesto: ");
            c.OpenElement(9, "b");
            // Shows the stored amount, which changes only through RecalcularRenglon or the row's
            // initial values.
            c.AddContent(10, factura.MontoImpuesto.ToString("C2"));
            c.CloseElement();
            c.CloseElement();
            c.OpenElement(11, "div");
            c.AddContent(12, "Retenido: ");
            c.OpenElement(13, "b");
            c.AddAttribute(14, "style", "color: #1976d2;");
            c.AddContent(15, factura.MontoRetenido.ToString("C2"));
            c.CloseElement();
            c.CloseElement();
            c.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void BuildAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        // Blocked while the form is invalid or a save is in progress, which prevents double
        // submission.
        builder.AddComponentParameter(7, "Disabled", !_isValid || _isSaving);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(t =>
        {
            if (_isSaving)
            {
                t.OpenComponent<MudProgressCircular>(0);
                t.AddComponentParameter(1, "Size", Size.Small);
                t.AddComponentParameter(2, "Indeterminate", true);
                t.AddComponentParameter(3, "Class", "mr-2");
                t.CloseComponent();
            }
            // The label stays visible while saving; only the spinner is added before it.
            t.AddContent(4, "Emitir Comprobante Fiscal");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps content in a MudItem grid cell. When cssClass is null, sequence 3 is simply not
    /// emitted, which is allowed because sequence numbers need only increase.
    /// </summary>
    private static void Item(RenderTreeBuilder builder, int xs, int sm, RenderFragment content, string? cssClass = null)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        builder.AddComponentParameter(2, "sm", sm);
        if (cssClass != null)
        {
            builder.AddComponentParameter(3, "Class", cssClass);
        }
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one MudSelectItem of the enum type T with a fixed display text.
    /// </summary>
    private static void SelectItem<T>(RenderTreeBuilder builder, T value, string text)
    {
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every text field is Required, so an empty value makes the form invalid and disables
    /// submission.
    /// </summary>
    private void TextField(RenderTreeBuilder builder, string label, string value, Action<string> setter, bool dense)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Required", true);
        if (dense)
        {
            builder.AddComponentParameter(3, "Margin", Margin.Dense);
        }
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Value", value);
        // Creating the callback with this as receiver makes the component re-render after the
        // setter runs.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    }

    private void DatePicker(RenderTreeBuilder builder, string label, DateTime? value, Action<DateTime?> setter)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Date", value);
        builder.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    }

    /// <summary>
    /// The factura argument lets the TextChanged callback recompute the row this field belongs to.
    /// </summary>
    private void NumericField(RenderTreeBuilder builder, string label, decimal min, FacturaModel factura, decimal value, Action<decimal> setter)
    {
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Format", "N2");
        builder.AddComponentParameter(3, "Min", min);
        builder.AddComponentParameter(4, "Required", true);
        builder.AddComponentParameter(5, "Margin", Margin.Dense);
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        // The typed text is ignored; RecalcularRenglon recomputes from the values currently stored
        // in the row.
        builder.AddComponentParameter(7, "TextChanged", EventCallback.Factory.Create<string>(this, () => RecalcularRenglon(factura)));
        builder.AddComponentParameter(8, "Value", value);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    }

    /// <summary>
    /// Appends a row numbered from the current count with the fixed prefix "FAC-00". With 1 row the
    /// new row gets FAC-002; with 9 rows it gets FAC-0010. Its defaults are consistent: 500 × 16 %
    /// = 80, and 80 × 75 % = 60.
    /// </summary>
    private void AgregarFactura()
    {
        _facturas.Add(new FacturaModel
        {
            NumeroFacturaAfectada = $"FAC-00{_facturas.Count + 1}",
            BaseImponible = 500,
            PorcentajeAlicuota = 16.0m,
            MontoImpuesto = 80,
            PorcentajeRetencion = 75.0m,
            MontoRetenido = 60
        });
    }

    /// <summary>
    /// Tax comes from base × rate ÷ 100, and the retained amount from that rounded tax × retention
    /// % ÷ 100. Both are rounded to 2 places with midpoints away from zero. For example, base
    /// 1234.56 at 16 % gives 197.5296 → 197.53, and 75 % of that gives 148.1475 → 148.15. A
    /// midpoint such as 0.025 becomes 0.03, not 0.02.
    /// </summary>
    private void RecalcularRenglon(FacturaModel f)
    {
        f.MontoImpuesto = Math.Round(f.BaseImponible * (f.PorcentajeAlicuota / 100m), 2, MidpointRounding.AwayFromZero);
        f.MontoRetenido = Math.Round(f.MontoImpuesto * (f.PorcentajeRetencion / 100m), 2, MidpointRounding.AwayFromZero);
    }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Submits the voucher and manages the saving state around the awaited service call.
    /// </summary>
    private async Task SubmitAsync()
    {
        // Repeats the button's guard, so a click that arrives while the form is invalid does
        // nothing.
        if (!_isValid) return;
        // Set before the await; the render that runs when the handler yields shows the spinner and
        // disables the button.
        _isSaving = true;

        try
        {
            // Null dates fall back to DateTime.UtcNow. Each row gets a new Guid and document type
            // "Factura", and uses the voucher's issue date as its invoice date. Its total is base
            // plus tax, e.g. 1000 + 160 = 1160. The row's retention percentage is sent, but
            // MontoRetenido is not.
            var request = new CrearComprobanteRetencionRequest(
                IdEmpresa,
                _tipoRetencion,
                _tipoOperacion,
                1,
                _nombreTercero,
                _rifTercero,
                _fechaEmision ?? DateTime.UtcNow,
                _periodoFecha ?? DateTime.UtcNow,
                _facturas.Select(f => new ItemDetalleRetencionRequest(
                    Guid.NewGuid(),
                    "Factura",
                    f.NumeroFacturaAfectada,
                    "00-000000",
                    _fechaEmision ?? DateTime.UtcNow,
                    f.BaseImponible + f.MontoImpuesto,
                    f.BaseImponible,
                    f.PorcentajeAlicuota,
                    f.MontoImpuesto,
                    f.PorcentajeRetencion
                )).ToList(),
                1
            );

            var dto = await ImpuestosService.CrearComprobanteRetencionAsync(request);
            Snackbar.Add($"Comprobante {dto.NumeroComprobanteFiscal} emitido exitosamente.", Severity.Success);
            // Closing with DialogResult.Ok passes the created DTO to whoever opened the dialog.
            MudDialog.Close(DialogResult.Ok(dto));
        }
        catch (Exception ex)
        {
            // Any exception is reported only as a snackbar message; the dialog stays open with its
            // data, so the user can retry.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on both paths, so the button re-enables after a failure.
            _isSaving = false;
        }
    }
}
