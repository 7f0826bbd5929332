/*
 * Renders the monthly social-security page in C# instead of Razor markup. The layout has a header
 * with two action buttons, then a grid with a fiscal summary card and an explanatory provisions
 * card. On initialization it asks the withholding service for the pending amounts of the year and
 * month captured at construction, and keeps them in _resumen, which the summary card reads on
 * every render. One button opens a modal and reloads the summary only if the modal is not
 * cancelled. The other sends a fixed provisions request and reports the entry number or a warning.
 * Service failures become error snackbars instead of propagating.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Nomina.UI.Components;

namespace ZenvaRa.Nomina.UI.Pages;

/// <summary>
/// The route has no parameters, so the period shown cannot be chosen from the URL; it comes from
/// _anio and _mes.
/// </summary>
[Route("/nomina/seguridad-social")]
public class SeguridadSocialPage : ComponentBase
{
    /// <summary>
    /// Inner SVG markup given to MudButton as StartIcon for the provisions button; MudBlazor
    /// renders icon strings as the content of an svg element.
    /// </summary>
    private const string IconoBanco = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"7\" width=\"3\" x=\"4\" y=\"10\"/><rect height=\"7\" width=\"3\" x=\"10.5\" y=\"10\"/><rect height=\"3\" width=\"20\" x=\"2\" y=\"19\"/><rect height=\"7\" width=\"3\" x=\"17\" y=\"10\"/><polygon points=\"12,1 2,6 2,8 22,8 22,6\"/></g></g>";
    /// <summary>
    /// Same kind of inner SVG markup, used as the StartIcon of the button that opens the
    /// withholding modal.
    /// </summary>
    private const string IconoTarjeta = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>";

    /// <summary>
    /// Used for every user-facing result: load errors, provision success, the no-payroll warning
    /// and provision errors.
    /// </summary>
    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// Used only by CausarProvisionesAsync; the summary data comes from EnteroService instead.
    /// </summary>
    [Inject]
    private ILiquidacionesService LiquidacionesService { get; set; } = default!;

    /// <summary>
    /// Supplies the pending-withholding summary through CargarResumenAsync, both on first load and
    /// after a modal closes without cancelling.
    /// </summary>
    [Inject]
    private IEnteroRetencionesService EnteroService { get; set; } = default!;

    /// <summary>
    /// Null until a load succeeds. While it is null the summary card shows a spinner instead of the
    /// list. A failed reload leaves the previous value in place.
    /// </summary>
    private EnteroRetencionesDto? _resumen;
    /// <summary>
    /// Set once when the component instance is created, and nothing in this class changes _anio or
    /// _mes. Both the summary query and the provisions request therefore use the month the page was
    /// opened in.
    /// </summary>
    private int _anio = DateTime.Today.Year;
    private int _mes = DateTime.Today.Month;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can match frames between
    /// renders. They keep running across the helper methods: the header uses 4–36, the grid 37–40,
    /// the summary 41–95 and the provisions card 96–127. None of them repeats.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.ExtraLarge);
        builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        // The lambda runs when MudContainer renders its child content, not here. It therefore
        // reads _resumen at that later time.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenedor =>
        {
            RenderEncabezado(contenedor);
            // Whitespace markup keeps the spacing of the equivalent Razor source. It uses 37
            // because RenderEncabezado used everything up to 36.
            contenedor.AddMarkupContent(37, "\r\n\r\n    ");
            contenedor.OpenComponent<MudGrid>(38);
            contenedor.AddComponentParameter(39, "Spacing", 3);
            contenedor.AddAttribute(40, "ChildContent", (RenderFragment)(grid =>
            {
                // Both cards use xs 12 and md 6. They stack on small screens and sit side by side
                // from the medium breakpoint up.
                RenderTarjetaResumen(grid);
                grid.AddMarkupContent(96, "\r\n\r\n        ");
                RenderTarjetaProvisiones(grid);
            }));
            contenedor.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the title block on the left and the two action buttons on the right, inside one flex
    /// row with space between them.
    /// </summary>
    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-space-between align-center mb-4");

        builder.OpenElement(6, "div");
        builder.OpenComponent<MudText>(7);
        builder.AddComponentParameter(8, "Typo", Typo.h4);
        builder.AddComponentParameter(9, "Color", Color.Primary);
        builder.AddComponentParameter(10, "Class", "fw-bold");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(texto => texto.AddContent(12, "Seguridad Social y Provisiones")));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\r\n            ");
        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.body2);
        builder.AddComponentParameter(16, "Color", Color.Secondary);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(18, "Entero mensual de retenciones al fisco y causación de provisiones de beneficios laborales.")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(19, "\r\n        ");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex gap-2");
        builder.OpenComponent<MudButton>(22);
        builder.AddComponentParameter(23, "Variant", Variant.Outlined);
        builder.AddComponentParameter(24, "Color", Color.Secondary);
        builder.AddComponentParameter(25, "StartIcon", IconoBanco);
        // Create binds the callback to this component. ComponentBase handles the event and
        // re-renders after the returned task completes. The Func<Task> overload ignores the
        // MouseEventArgs.
        builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CausarProvisionesAsync)));
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(28, "\r\n                Causar Provisiones del Mes\r\n            ")));
        builder.CloseComponent();
        builder.AddMarkupContent(29, "\r\n            ");
        builder.OpenComponent<MudButton>(30);
        builder.AddComponentParameter(31, "Variant", Variant.Filled);
        builder.AddComponentParameter(32, "Color", Color.Primary);
        builder.AddComponentParameter(33, "StartIcon", IconoTarjeta);
        // After AbrirModalEnteroAsync finishes, including its reload, this component re-renders.
        // That is how a refreshed _resumen reaches the summary card.
        builder.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(AbrirModalEnteroAsync)));
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(36, "\r\n                Enterar Retenciones al Fisco\r\n            ")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Shows either the three-row amount list or a spinner, depending on whether _resumen has been
    /// loaded.
    /// </summary>
    private void RenderTarjetaResumen(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(41);
        builder.AddComponentParameter(42, "xs", 12);
        builder.AddComponentParameter(43, "md", 6);
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(45);
            item.AddComponentParameter(46, "Elevation", 2);
            item.AddAttribute(47, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<MudCardHeader>(48);
                tarjeta.AddAttribute(49, "CardHeaderContent", (RenderFragment)(encabezado =>
                {
                    encabezado.OpenComponent<MudText>(50);
                    encabezado.AddComponentParameter(51, "Typo", Typo.h6);
                    encabezado.AddAttribute(52, "ChildContent", (RenderFragment)(texto => texto.AddContent(53, "Resumen Fiscal del Mes en Curso")));
                    encabezado.CloseComponent();
                    encabezado.AddMarkupContent(54, "\r\n                        ");
                    encabezado.OpenComponent<MudText>(55);
                    encabezado.AddComponentParameter(56, "Typo", Typo.caption);
                    encabezado.AddAttribute(57, "ChildContent", (RenderFragment)(texto => texto.AddContent(58, "Total pasivos por retenciones a colaboradores y aportes patronales acumulados.")));
                    encabezado.CloseComponent();
                }));
                tarjeta.CloseComponent();
                tarjeta.AddMarkupContent(59, "\r\n                ");
                tarjeta.OpenComponent<MudCardContent>(60);
                tarjeta.AddAttribute(61, "ChildContent", (RenderFragment)(contenido =>
                {
                    // The return ends the lambda after the list is built, so the spinner below is
                    // only emitted when _resumen is null.
                    if (_resumen != null)
                    {
                        contenido.OpenComponent<MudList<string>>(62);
                        contenido.AddComponentParameter(63, "Dense", true);
                        contenido.AddAttribute(64, "ChildContent", (RenderFragment)(lista =>
                        {
                            lista.OpenComponent<MudListItem<string>>(65);
                            lista.AddAttribute(66, "ChildContent", (RenderFragment)(fila =>
                            {
                                fila.OpenElement(67, "div");
                                fila.AddAttribute(68, "class", "d-flex justify-space-between");
                                fila.AddMarkupContent(69, "<span>Retenciones Empleados (ISSS / Retención):</span>\r\n                                    ");
                                fila.OpenElement(70, "b");
                                // "C2" formats with the current culture's currency symbol and two
                                // decimals. For example, 1234.5 under en-US becomes "$1,234.50".
                                fila.AddContent(71, _resumen.TotalRetencionesEmpleados.ToString("C2"));
                                fila.CloseElement();
                                fila.CloseElement();
                            }));
                            lista.CloseComponent();
                            lista.AddMarkupContent(72, "\r\n                            ");
                            lista.OpenComponent<MudDivider>(73);
                            lista.CloseComponent();
                            lista.AddMarkupContent(74, "\r\n                            ");
                            lista.OpenComponent<MudListItem<string>>(75);
                            lista.AddAttribute(76, "ChildContent", (RenderFragment)(fila =>
                            {
                                fila.OpenElement(77, "div");
                                fila.AddAttribute(78, "class", "d-flex justify-space-between");
                                // The rate in this label is fixed text; this class does not
                                // compute or check it against the amount.
                                fila.AddMarkupContent(79, "<span>Carga Social Patronal (8.5%):</span>\r\n                                    ");
                                fila.OpenElement(80, "b");
                                fila.AddContent(81, _resumen.TotalAportesPatronales.ToString("C2"));
                                fila.CloseElement();
                                fila.CloseElement();
                            }));
                            lista.CloseComponent();
                            lista.AddMarkupContent(82, "\r\n                            ");
                            lista.OpenComponent<MudDivider>(83);
                            lista.CloseComponent();
                            lista.AddMarkupContent(84, "\r\n                            ");
                            lista.OpenComponent<MudListItem<string>>(85);
                            lista.AddAttribute(86, "ChildContent", (RenderFragment)(fila =>
                            {
                                fila.OpenElement(87, "div");
                                fila.AddAttribute(88, "class", "d-flex justify-space-between");
                                // The inline style enlarges and colours only the total row, so it
                                // stands apart from the two component rows above it.
                                fila.AddAttribute(89, "style", "font-size: 1.1rem; color: #1976d2;");
                                fila.AddMarkupContent(90, "<b>Total a Enterar al Fisco:</b>\r\n                                    ");
                                fila.OpenElement(91, "b");
                                // Shows the service's own TotalEnterar; this page does not add the
                                // two rows above to produce it.
                                fila.AddContent(92, _resumen.TotalEnterar.ToString("C2"));
                                fila.CloseElement();
                                fila.CloseElement();
                            }));
                            lista.CloseComponent();
                        }));
                        contenido.CloseComponent();
                        return;
                    }

                    // This spinner stays visible if the first load throws, because _resumen is
                    // then never assigned.
                    contenido.OpenComponent<MudProgressCircular>(93);
                    contenido.AddComponentParameter(94, "Indeterminate", true);
                    contenido.AddComponentParameter(95, "Size", Size.Small);
                    contenido.CloseComponent();
                }));
                tarjeta.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static content only. This card reads no state and changes with no data.
    /// </summary>
    private void RenderTarjetaProvisiones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(97);
        builder.AddComponentParameter(98, "xs", 12);
        builder.AddComponentParameter(99, "md", 6);
        builder.AddAttribute(100, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(101);
            item.AddComponentParameter(102, "Elevation", 2);
            item.AddAttribute(103, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<MudCardHeader>(104);
                tarjeta.AddAttribute(105, "CardHeaderContent", (RenderFragment)(encabezado =>
                {
                    encabezado.OpenComponent<MudText>(106);
                    encabezado.AddComponentParameter(107, "Typo", Typo.h6);
                    // AddMarkupContent inserts the text as raw markup rather than encoded text.
                    // That only matters if these constants ever contain markup characters.
                    encabezado.AddAttribute(108, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(109, "Provisiones Laborales Periódicas")));
                    encabezado.CloseComponent();
                    encabezado.AddMarkupContent(110, "\r\n                        ");
                    encabezado.OpenComponent<MudText>(111);
                    encabezado.AddComponentParameter(112, "Typo", Typo.caption);
                    encabezado.AddAttribute(113, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(114, "Causación mensual del 20.83% sobre la masa salarial (Aguinaldo, Cesantías y Vacaciones).")));
                    encabezado.CloseComponent();
                }));
                tarjeta.CloseComponent();
                tarjeta.AddMarkupContent(115, "\r\n                ");
                tarjeta.OpenComponent<MudCardContent>(116);
                tarjeta.AddAttribute(117, "ChildContent", (RenderFragment)(contenido =>
                {
                    contenido.OpenComponent<MudText>(118);
                    contenido.AddComponentParameter(119, "Typo", Typo.body2);
                    contenido.AddComponentParameter(120, "Class", "mb-3");
                    contenido.AddAttribute(121, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(122, "\r\n                        Garantiza la exactitud contable del Balance General acreditando la provisión de prestaciones en el pasivo no corriente y cargando el gasto al período devengado.\r\n                    ")));
                    contenido.CloseComponent();
                    contenido.AddMarkupContent(123, "\r\n                    ");
                    contenido.OpenComponent<MudAlert>(124);
                    contenido.AddComponentParameter(125, "Severity", Severity.Info);
                    contenido.AddAttribute(126, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(127, "\r\n                        La causación se registra con fecha del último día del mes contra las cuentas de Gasto de Provisión y Pasivo de Beneficios Laborales.\r\n                    ")));
                    contenido.CloseComponent();
                }));
                tarjeta.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// ComponentBase renders once when this awaited task yields and again when it completes. The
    /// first paint therefore shows the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarResumenAsync();
    }

    /// <summary>
    /// Exceptions are caught and shown, not rethrown. On failure _resumen keeps its previous value,
    /// or stays null on the first load.
    /// </summary>
    private async Task CargarResumenAsync()
    {
        try
        {
            _resumen = await EnteroService.ObtenerRetencionesPendientesEnterarAsync(_anio, _mes);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al consultar retenciones: {ex.Message}", Severity.Error);
        }
    }

    /// <summary>
    /// Opens the withholding modal and refreshes the summary only when the dialog reports it was
    /// not cancelled.
    /// </summary>
    private async Task AbrirModalEnteroAsync()
    {
        // Limits the dialog to the small breakpoint width while letting it fill that width.
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        };
        // ShowAsync returns once the dialog is displayed. Awaiting Result then waits until the
        // dialog closes.
        var dialog = await DialogService.ShowAsync<ModalEnteroRetenciones>("Entero de Retenciones y Seguridad Social", options);
        var result = await dialog.Result;

        // A non-cancelled close is taken to mean something changed, so the pending amounts are
        // queried again for the same period.
        if (!result!.Canceled)
        {
            await CargarResumenAsync();
        }
    }

    /// <summary>
    /// Sends a provisions request for the page's period and reports the outcome. The summary card
    /// is not reloaded afterwards.
    /// </summary>
    private async Task CausarProvisionesAsync()
    {
        try
        {
            // The account identifiers are literal values here, not read from configuration or user
            // input. The year and month are the same ones the summary uses.
            var request = new CausarProvisionesMensualesRequest(
                Anio: _anio,
                Mes: _mes,
                IdCuentaGastoProvisiones: 9,
                IdCuentaPasivoProvisiones: 6
            );

            // The call returns an accounting entry id, and its sign decides which message is
            // shown.
            int asientoId = await LiquidacionesService.CausarProvisionesMensualesAsync(request);

            // Any positive id counts as success and is shown in the message. Zero or a negative
            // value, for example 0, shows the warning that there is no active payroll to
            // provision.
            if (asientoId > 0)
            {
                Snackbar.Add($"Provisiones causadas exitosamente en Finanzas (Asiento #{asientoId}).", Severity.Success);
            }
            else
            {
                Snackbar.Add("No hay masa salarial activa para causar provisiones.", Severity.Warning);
            }
        }
        catch (Exception ex)
        {
            // Shows the exception's message as-is with no prefix, unlike the load error, which
            // adds context text.
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }
}
