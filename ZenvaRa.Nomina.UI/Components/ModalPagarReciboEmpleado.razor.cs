/*
 * Records a payment against one employee pay receipt from inside a MudBlazor dialog. On init it
 * loads the base currency code and symbol, which every formatted amount uses. The render tree
 * builds an employee summary, a pending-balance alert, quick-fill buttons and a form that hosts a
 * ComponenteMovimientoDinero. Its reference is captured into _movimientoControl, so the quick-fill
 * handlers and SubmitAsync depend on that form having rendered first. SubmitAsync checks the
 * payment lines the child returns and sends one request to INominaService. It then closes the
 * dialog with the returned receipt, or shows the error and stays open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Ports;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ZenvaRa.Nomina.UI.Components;

public class ModalPagarReciboEmpleado : ComponentBase
{
    /// <summary>
    /// Inline SVG path markup, passed as StartIcon to the two quick-fill buttons and the submit
    /// button.
    /// </summary>
    private const string IconoPagarTodo = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 7l-1.41-1.41-6.34 6.34 1.41 1.41L18 7zm4.24-1.41L11.66 16.17 7.48 12l-1.41 1.41L11.66 19l12-12-1.42-1.41zM.41 13.41L6 19l1.41-1.41L1.83 12 .41 13.41z\"/>";
    private const string IconoPagarMitad = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 2v20c-5.07-.5-9-4.79-9-10s3.93-9.5 9-10zm2.03 0v8.99H22c-.47-4.74-4.24-8.52-8.97-8.99zm0 11.01V22c4.74-.47 8.5-4.25 8.97-8.99h-8.97z\"/>";
    private const string IconoDesembolsar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";

    /// <summary>
    /// Supplied by the hosting dialog. Cancel uses it to dismiss, and SubmitAsync uses it to close
    /// with the saved receipt as the result.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// Read during every render and in SubmitAsync without null checks, so the caller must always
    /// pass a receipt when opening the dialog.
    /// </summary>
    [Parameter] public NominaEmpleadoMesDto Recibo { get; set; } = null!;

    // Inyección estricta de interfaces (cero inyecciones nulas)
    [Inject] private IConversorMoneda ConversorMoneda { get; set; } = null!;
    [Inject] private ITesoreriaService TesoreriaService { get; set; } = null!;
    [Inject] private INominaService NominaService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture in ConstruirFormulario. It stays null until the first
    /// render completes, so the handlers that use it only work once the form is on screen.
    /// </summary>
    private ComponenteMovimientoDinero _movimientoControl = null!;
    private MudForm _form = null!;
    /// <summary>
    /// True while the pay request is in flight. It disables the submit button and shows a spinner,
    /// and the finally block in SubmitAsync resets it.
    /// </summary>
    private bool _isSaving = false;
    /// <summary>
    /// Starts at local today and is bound to the date picker. If the user clears the picker it
    /// becomes null, and SubmitAsync then sends DateTime.UtcNow instead.
    /// </summary>
    private DateTime? _fechaPago = DateTime.Today;
    private string? _observaciones;

    /// <summary>
    /// Defaults used until OnInitializedAsync replaces them. They are kept if the lookup returns
    /// null or throws.
    /// </summary>
    private string _monedaBaseCodigo = "USD";
    private string _simboloMonedaBase = "$";

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The result only fills the two currency display fields; amounts are not converted
            // here.
            var moneda = await ConversorMoneda.ObtenerMonedaBaseAsync();
            if (moneda != null)
            {
                _monedaBaseCodigo = moneda.Codigo;
                _simboloMonedaBase = moneda.Simbolo;
            }
        }
        catch { }
    }

    /// <summary>
    /// Pushes the whole pending balance into the child as its suggested amount, replacing whatever
    /// amount it held.
    /// </summary>
    private void SeleccionarMontoCompleto()
        => _movimientoControl.SetMontoSugerido(Recibo.MontoPendiente);

    /// <summary>
    /// Halves the pending balance and rounds to two decimals with the default to-even midpoint
    /// rule. Example: 1000.05 / 2 = 500.025, which rounds to 500.02.
    /// </summary>
    private void SeleccionarMontoMitad()
        => _movimientoControl.SetMontoSugerido(Math.Round(Recibo.MontoPendiente / 2m, 2));

    private void Cancel() => MudDialog.Cancel();

    private async Task SubmitAsync()
    {
        // Each returned line carries a base-currency amount (MontoBase) and a treasury account id.
        // The list is indexed below, so the order matters.
        var pagos = _movimientoControl.ObtenerPagosEfectivos();

        // An empty list means the child produced no usable line. The warning asks for both an
        // amount and an account.
        if (pagos.Count == 0)
        {
            Snackbar.Add("Debe ingresar un monto válido y seleccionar la cuenta de tesorería para el pago.", MudBlazor.Severity.Warning);
            return;
        }

        // The total is taken in base currency across all lines, so lines in different currencies
        // add up on one scale.
        decimal montoTotalBase = pagos.Sum(p => p.MontoBase);

        if (montoTotalBase <= 0)
        {
            Snackbar.Add("El monto a pagar debe ser mayor a cero.", MudBlazor.Severity.Warning);
            return;
        }

        // Allows one cent over the pending balance. With 100.00 pending, a total of 100.01 passes
        // and 100.02 is rejected.
        if (montoTotalBase > Recibo.MontoPendiente + 0.01m)
        {
            Snackbar.Add($"El monto ({_simboloMonedaBase}{montoTotalBase:N2}) no puede exceder el saldo pendiente ({_simboloMonedaBase}{Recibo.MontoPendiente:N2}).", MudBlazor.Severity.Warning);
            return;
        }

        // VALIDACIÓN DE DISPONIBILIDAD DE FONDOS
        var mensajeFondos = _movimientoControl.ValidarDisponibilidadFondos(pagos);
        if (!string.IsNullOrEmpty(mensajeFondos))
        {
            Snackbar.Add(mensajeFondos, MudBlazor.Severity.Warning);
            return;
        }

        // The first line's account goes in the request as the main account, while the full list is
        // sent alongside it.
        var principal = pagos[0];
        // Set only after every validation return, so an early exit never leaves the submit button
        // disabled.
        _isSaving = true;

        try
        {
            var request = new PagarReciboEmpleadoRequest(
                Recibo.IdRecibo,
                montoTotalBase,
                principal.IdCuentaBancaria,
                _observaciones,
                _fechaPago ?? DateTime.UtcNow,
                pagos);

            // Any exception here, including one from the service, lands in the catch below.
            var recibo = await NominaService.PagarReciboEmpleadoAsync(request);

            Snackbar.Add($"Pago de {_simboloMonedaBase}{montoTotalBase:N2} {_monedaBaseCodigo} registrado exitosamente para {Recibo.NombreEmpleado}.", MudBlazor.Severity.Success);
            // The caller receives the receipt returned by the service through DialogResult.Ok.
            MudDialog.Close(DialogResult.Ok(recibo));
        }
        catch (Exception ex)
        {
            // Only the exception message is shown. The dialog stays open with its inputs intact so
            // the user can retry.
            Snackbar.Add(ex.Message, MudBlazor.Severity.Error);
        }
        finally
        {
            // Runs on success and on failure alike.
            _isSaving = false;
        }
    }

    /// <summary>
    /// Hand-built render tree. Each constant sequence number marks a fixed position for Blazor's
    /// diffing, so numbers must stay unique and not be reused when editing. DialogActions takes
    /// 147, after the range the content fragments use.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Style", "min-width: min(100%, 780px);");
        // Method groups cast to RenderFragment, so the dialog content and actions are rebuilt from
        // current state on every render.
        builder.AddAttribute(2, "DialogContent", (RenderFragment)ConstruirContenido);
        builder.AddAttribute(147, "DialogActions", (RenderFragment)ConstruirAcciones);
        builder.CloseComponent();
    }

    private void ConstruirContenido(RenderTreeBuilder builder)
    {
        // Card with the employee summary built by ConstruirResumenEmpleado.
        builder.OpenComponent<MudCard>(3);
        builder.AddComponentParameter(4, "Elevation", 0);
        builder.AddComponentParameter(5, "Outlined", true);
        builder.AddComponentParameter(6, "Class", "mb-3 pa-3");
        builder.AddComponentParameter(7, "Style", "background-color: var(--mud-palette-background-grey);");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)ConstruirResumenEmpleado);
        builder.CloseComponent();

        // Filled warning alert whose body, built by ConstruirSaldoPendiente, shows the pending
        // balance.
        builder.OpenComponent<MudAlert>(59);
        builder.AddComponentParameter(60, "Severity", MudBlazor.Severity.Warning);
        builder.AddComponentParameter(61, "Variant", Variant.Filled);
        builder.AddComponentParameter(62, "Class", "mb-3");
        builder.AddAttribute(63, "ChildContent", (RenderFragment)ConstruirSaldoPendiente);
        builder.CloseComponent();

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "d-flex gap-2 mb-3");
        builder.OpenComponent<MudButton>(88);
        builder.AddComponentParameter(89, "Size", Size.Small);
        builder.AddComponentParameter(90, "Variant", Variant.Outlined);
        builder.AddComponentParameter(91, "Color", Color.Primary);
        builder.AddComponentParameter(92, "StartIcon", IconoPagarTodo);
        // Built with this as the receiver, so the component re-renders after the click.
        builder.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SeleccionarMontoCompleto));
        builder.AddAttribute(94, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(95, "Pagar Todo (");
            // The label shows the exact pending balance that SeleccionarMontoCompleto sets.
            b.AddContent(96, $"{_simboloMonedaBase}{Recibo.MontoPendiente:N2}");
            b.AddContent(97, ")");
        }));
        builder.CloseComponent();
        // The half button appears only when more than 1 is pending. At exactly 1.00 only the
        // full-payment button shows.
        if (Recibo.MontoPendiente > 1m)
        {
            builder.OpenComponent<MudButton>(98);
            builder.AddComponentParameter(99, "Size", Size.Small);
            builder.AddComponentParameter(100, "Variant", Variant.Outlined);
            builder.AddComponentParameter(101, "Color", Color.Secondary);
            builder.AddComponentParameter(102, "StartIcon", IconoPagarMitad);
            builder.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SeleccionarMontoMitad));
            builder.AddAttribute(104, "ChildContent", (RenderFragment)(b =>
            {
                b.AddContent(105, "Pagar 50% (");
                // This label formats the unrounded half, while the click sets the value rounded by
                // Math.Round.
                b.AddContent(106, $"{_simboloMonedaBase}{Recibo.MontoPendiente / 2m:N2}");
                b.AddContent(107, ")");
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenComponent<MudForm>(109);
        builder.AddAttribute(110, "ChildContent", (RenderFragment)ConstruirFormulario);
        // Stores the MudForm instance in _form once it renders.
        builder.AddComponentReferenceCapture(146, value => _form = (MudForm)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the summary: name, ID document and position on the left, base salary on the right,
    /// then deductions and amount already paid below a divider.
    /// </summary>
    private void ConstruirResumenEmpleado(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "d-flex justify-space-between align-center");

        builder.OpenElement(11, "div");
        builder.OpenComponent<MudText>(12);
        builder.AddComponentParameter(13, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(14, "Class", "fw-bold");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(16, Recibo.NombreEmpleado)));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(18);
        builder.AddComponentParameter(19, "Typo", Typo.caption);
        builder.AddComponentParameter(20, "Color", Color.Secondary);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(22, "DNI: ");
            b.AddContent(23, Recibo.DocumentoIdentidad);
            b.AddContent(24, " | Cargo: ");
            b.AddContent(25, Recibo.Cargo);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "text-right");
        builder.OpenComponent<MudText>(29);
        builder.AddComponentParameter(30, "Typo", Typo.caption);
        builder.AddComponentParameter(31, "Color", Color.Secondary);
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(b => b.AddContent(33, "Total Sueldo Base")));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(35);
        builder.AddComponentParameter(36, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(37, "Class", "fw-bold");
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(b => b.AddContent(39, $"{_simboloMonedaBase}{Recibo.SueldoBase:N2} {_monedaBaseCodigo}")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<MudDivider>(41);
        builder.AddComponentParameter(42, "Class", "my-2");
        builder.CloseComponent();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "d-flex justify-space-between text-secondary");
        builder.AddAttribute(46, "style", "font-size: 0.85rem;");
        builder.OpenElement(47, "span");
        builder.AddContent(48, "Descuentos: ");
        builder.OpenElement(49, "b");
        // The minus sign is a separate literal, so TotalDescontado is shown as a positive number
        // with "-" in front.
        builder.AddContent(50, "-");
        builder.AddContent(51, $"{_simboloMonedaBase}{Recibo.TotalDescontado:N2}");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(53, "span");
        builder.AddContent(54, "Ya Pagado: ");
        builder.OpenElement(55, "b");
        builder.AddAttribute(56, "class", "text-success");
        builder.AddContent(57, $"{_simboloMonedaBase}{Recibo.MontoPagado:N2}");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the alert body: the pending balance with currency code, plus a chip when part of the
    /// receipt was already paid.
    /// </summary>
    private void ConstruirSaldoPendiente(RenderTreeBuilder builder)
    {
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "d-flex justify-space-between align-center");

        builder.OpenElement(66, "div");
        builder.OpenComponent<MudText>(67);
        builder.AddComponentParameter(68, "Typo", Typo.caption);
        builder.AddComponentParameter(69, "Style", "color: rgba(255,255,255,0.85);");
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(b => b.AddContent(71, "SALDO PENDIENTE POR PAGAR")));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(73);
        builder.AddComponentParameter(74, "Typo", Typo.h5);
        builder.AddComponentParameter(75, "Class", "fw-bold");
        builder.AddComponentParameter(76, "Style", "color: white;");
        builder.AddAttribute(77, "ChildContent", (RenderFragment)(b => b.AddContent(78, $"{_simboloMonedaBase}{Recibo.MontoPendiente:N2} {_monedaBaseCodigo}")));
        builder.CloseComponent();
        builder.CloseElement();

        // The chip appears only when MontoPagado is above zero, that is, when an earlier partial
        // payment exists.
        if (Recibo.MontoPagado > 0m)
        {
            builder.OpenComponent<MudChip<string>>(79);
            builder.AddComponentParameter(80, "Color", Color.Dark);
            builder.AddComponentParameter(81, "Size", Size.Small);
            builder.AddComponentParameter(82, "Variant", Variant.Filled);
            builder.AddAttribute(83, "ChildContent", (RenderFragment)(b => b.AddContent(84, "Pago Parcial Previo")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds a grid with the money-movement child across the full width, then the date and note
    /// fields side by side from the sm breakpoint.
    /// </summary>
    private void ConstruirFormulario(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(111);
        builder.AddComponentParameter(112, "Spacing", 2);
        builder.AddAttribute(113, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(114);
            grid.AddComponentParameter(115, "xs", 12);
            grid.AddAttribute(116, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<ComponenteMovimientoDinero>(117);
                item.AddComponentParameter(118, "Titulo", "DATOS DEL PAGO (CUENTA DE SALIDA Y MONEDA)");
                // The child's starting suggestion is the full pending balance. The quick-fill
                // buttons later change it through SetMontoSugerido, not through this parameter.
                item.AddComponentParameter(119, "MontoSugerido", Recibo.MontoPendiente);
                // This capture is what makes _movimientoControl usable by the quick-fill buttons
                // and SubmitAsync.
                item.AddComponentReferenceCapture(120, value => _movimientoControl = (ComponenteMovimientoDinero)value);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(122);
            grid.AddComponentParameter(123, "xs", 12);
            grid.AddComponentParameter(124, "sm", 5);
            grid.AddAttribute(125, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDatePicker>(126);
                item.AddComponentParameter(127, "Label", "Fecha de Pago");
                item.AddComponentParameter(128, "Required", true);
                item.AddComponentParameter(129, "Variant", Variant.Outlined);
                item.AddComponentParameter(130, "DateFormat", "dd/MM/yyyy");
                item.AddComponentParameter(131, "Margin", Margin.Dense);
                item.AddComponentParameter(132, "Date", _fechaPago);
                // Manual two-way binding: Date feeds the picker and DateChanged writes back into
                // _fechaPago.
                item.AddComponentParameter(133, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _fechaPago = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(135);
            grid.AddComponentParameter(136, "xs", 12);
            grid.AddComponentParameter(137, "sm", 7);
            grid.AddAttribute(138, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(139);
                item.AddComponentParameter(140, "Label", "Observación / Referencia (Opcional)");
                item.AddComponentParameter(141, "Variant", Variant.Outlined);
                item.AddComponentParameter(142, "Placeholder", "Ej: Pago quincenal acordado");
                item.AddComponentParameter(143, "Margin", Margin.Dense);
                item.AddComponentParameter(144, "Value", _observaciones);
                // Same manual binding pattern for the optional note, which is sent as-is and may
                // be null.
                item.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _observaciones = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the Cancel and submit buttons.
    /// </summary>
    private void ConstruirAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(148);
        builder.AddComponentParameter(149, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(150, "ChildContent", (RenderFragment)(b => b.AddContent(151, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(153);
        builder.AddComponentParameter(154, "Color", Color.Success);
        builder.AddComponentParameter(155, "Variant", Variant.Filled);
        builder.AddComponentParameter(156, "StartIcon", IconoDesembolsar);
        builder.AddComponentParameter(157, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        // Bound to _isSaving, so a second click cannot start another request while one is awaited.
        builder.AddComponentParameter(158, "Disabled", _isSaving);
        builder.AddAttribute(159, "ChildContent", (RenderFragment)(b =>
        {
            // The spinner shows only while saving; the button text stays in both states.
            if (_isSaving)
            {
                b.OpenComponent<MudProgressCircular>(160);
                b.AddComponentParameter(161, "Size", Size.Small);
                b.AddComponentParameter(162, "Indeterminate", true);
                b.AddComponentParameter(163, "Class", "mr-2");
                b.CloseComponent();
            }
            b.AddContent(164, "Confirmar y Desembolsar Sueldo");
        }));
        builder.CloseComponent();
    }
}
