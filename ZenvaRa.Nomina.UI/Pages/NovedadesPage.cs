/*
 * Shows the payroll adjustments page at /nomina/novedades: a MudTable of NovedadNominaDto records,
 * a button that opens ModalNovedadForm in a dialog, and a per-row delete button. Data flows one
 * way: OnInitializedAsync calls CargarNovedadesAsync, which loads the list from INominaService
 * into _novedades and toggles _loading, and BuildRenderTree reads both fields to draw the table.
 * Saving through the dialog and deleting a row both end by calling CargarNovedadesAsync again, so
 * the table is always refetched from the service rather than patched locally. Load and delete
 * failures are shown as snackbar messages instead of being thrown.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Nomina.UI.Components;

namespace ZenvaRa.Nomina.UI.Pages;

/// <summary>
/// Routable page component; the markup is written directly as render-tree calls, so the component
/// has no separate template.
/// </summary>
[Route("/nomina/novedades")]
public class NovedadesPage : ComponentBase
{
    /// <summary>
    /// Each integer passed to the builder is a sequence number that Blazor's diff uses to match
    /// frames between renders. Keep every number unique within this method and unchanged when
    /// editing, or the diff may reuse the wrong frame and misplace or lose UI state.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudContainer>(0);
        __builder.AddComponentParameter(1, "MaxWidth", MudBlazor.MaxWidth.Large);
        __builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        // Everything inside the container is supplied as its ChildContent fragment; nested
        // fragments use __builder2, __builder3 and so on so that each lambda writes to its own
        // builder.
        __builder.AddAttribute(3, "ChildContent", new RenderFragment(__builder2 =>
        {
            // Header bar: the title and subtitle sit on the left, and the action buttons are on
            // the right via justify-space-between.
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "class", "d-flex justify-space-between align-center mb-4");

            __builder2.OpenElement(6, "div");
            __builder2.OpenComponent<MudText>(7);
            __builder2.AddComponentParameter(8, "Typo", MudBlazor.Typo.h4);
            __builder2.AddComponentParameter(9, "Color", MudBlazor.Color.Primary);
            __builder2.AddComponentParameter(10, "Class", "fw-bold");
            __builder2.AddAttribute(11, "ChildContent", new RenderFragment(__builder3 =>
            {
                __builder3.AddContent(12, "Novedades e Incidencias");
            }));
            __builder2.CloseComponent();

            __builder2.AddMarkupContent(13, "\r\n            ");
            __builder2.OpenComponent<MudText>(14);
            __builder2.AddComponentParameter(15, "Typo", MudBlazor.Typo.body2);
            __builder2.AddComponentParameter(16, "Color", MudBlazor.Color.Secondary);
            __builder2.AddAttribute(17, "ChildContent", new RenderFragment(__builder3 =>
            {
                __builder3.AddContent(18, "Registro y control de horas extras, bonos, comisiones, inasistencias e incapacidades.");
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();

            __builder2.AddMarkupContent(19, "\r\n        ");
            __builder2.OpenElement(20, "div");
            __builder2.AddAttribute(21, "class", "d-flex gap-2");

            __builder2.OpenComponent<MudButton>(22);
            __builder2.AddComponentParameter(23, "Variant", MudBlazor.Variant.Filled);
            __builder2.AddComponentParameter(24, "Color", MudBlazor.Color.Primary);
            __builder2.AddComponentParameter(25, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm5 11h-4v4h-2v-4H7v-2h4V7h2v4h4v2z\"/>");
            // AbrirModalNovedadAsync takes no MouseEventArgs; the factory overload accepts a
            // parameterless Func<Task>, and Blazor re-renders once the returned task completes.
            __builder2.AddComponentParameter(26, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AbrirModalNovedadAsync));
            __builder2.AddAttribute(27, "ChildContent", new RenderFragment(__builder3 =>
            {
                __builder3.AddMarkupContent(28, "\r\n                Registrar Novedad / Descuento\r\n            ");
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.AddMarkupContent(29, "\r\n\r\n    ");
            // Columns are matched by position only: the eight MudTh headers below must stay in the
            // same order and count as the eight MudTd cells in RowTemplate.
            __builder2.OpenComponent<MudTable<NovedadNominaDto>>(30);
            // The table binds to the list reference; CargarNovedadesAsync replaces that reference,
            // and the new rows appear on the next render.
            __builder2.AddComponentParameter(31, "Items", _novedades);
            __builder2.AddComponentParameter(32, "Dense", true);
            __builder2.AddComponentParameter(33, "Hover", true);
            __builder2.AddComponentParameter(34, "Striped", true);
            // Because _loading starts true, the first render shows the loading bar until the
            // initial fetch finishes.
            __builder2.AddComponentParameter(35, "Loading", _loading);
            __builder2.AddComponentParameter(36, "Elevation", 2);
            __builder2.AddAttribute(37, "HeaderContent", new RenderFragment(__builder3 =>
            {
                __builder3.OpenComponent<MudTh>(38);
                __builder3.AddAttribute(39, "ChildContent", new RenderFragment(__builder4 =>
                {
                    __builder4.AddContent(40, "Fecha");
                }));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(41, "\r\n            ");
                __builder3.OpenComponent<MudTh>(42);
                __builder3.AddAttribute(43, "ChildContent", new RenderFragment(__builder4 =>
                {
                    __builder4.AddContent(44, "Colaborador");
                }));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(45, "\r\n            ");
                __builder3.OpenComponent<MudTh>(46);
                __builder3.AddAttribute(47, "ChildContent", new RenderFragment(__builder4 =>
                {
                    __builder4.AddContent(48, "Tipo de Novedad");
                }));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(49, "\r\n            ");
                __builder3.OpenComponent<MudTh>(50);
                // Right alignment here matches the numeric cells for hours/days and amount, so
                // headers line up with their values.
                __builder3.AddComponentParameter(51, "Style", "text-align: right;");
                __builder3.AddAttribute(52, "ChildContent", new RenderFragment(__builder4 =>
                {
                    // Inserted as raw markup rather than encoded text; it contains no tags, so it
                    // renders as plain text with the accented character.
                    __builder4.AddMarkupContent(53, "Horas / Días");
                }));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(54, "\r\n            ");
                __builder3.OpenComponent<MudTh>(55);
                __builder3.AddComponentParameter(56, "Style", "text-align: right;");
                __builder3.AddAttribute(57, "ChildContent", new RenderFragment(__builder4 =>
                {
                    __builder4.AddContent(58, "Monto");
                }));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(59, "\r\n            ");
                __builder3.OpenComponent<MudTh>(60);
                __builder3.AddAttribute(61, "ChildContent", new RenderFragment(__builder4 =>
                {
                    __builder4.AddContent(62, "Observaciones");
                }));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(63, "\r\n            ");
                __builder3.OpenComponent<MudTh>(64);
                __builder3.AddAttribute(65, "ChildContent", new RenderFragment(__builder4 =>
                {
                    __builder4.AddContent(66, "Estado");
                }));
                __builder3.CloseComponent();

                __builder3.AddMarkupContent(67, "\r\n            ");
                __builder3.OpenComponent<MudTh>(68);
                __builder3.AddComponentParameter(69, "Style", "text-align: center;");
                __builder3.AddAttribute(70, "ChildContent", new RenderFragment(__builder4 =>
                {
                    __builder4.AddContent(71, "Acciones");
                }));
                __builder3.CloseComponent();
            }));
            // Called once per item in _novedades, with context holding that row's DTO. DataLabel
            // is the caption MudBlazor shows beside a cell when the table stacks on narrow
            // screens.
            __builder2.AddAttribute(72, "RowTemplate", new RenderFragment<NovedadNominaDto>((context) => __builder4 =>
            {
                __builder4.OpenComponent<MudTd>(73);
                __builder4.AddComponentParameter(74, "DataLabel", "Fecha");
                __builder4.AddAttribute(75, "ChildContent", new RenderFragment(__builder5 =>
                {
                    // Converts the stored UTC time to the local zone of the machine running the
                    // component before formatting, e.g. 14:30 UTC becomes 09:30 on a UTC-5 host.
                    __builder5.AddContent(76, context.FechaRegistroUtc.ToLocalTime().ToString("dd/MM/yyyy HH:mm"));
                }));
                __builder4.CloseComponent();

                __builder4.AddMarkupContent(77, "\r\n            ");
                __builder4.OpenComponent<MudTd>(78);
                __builder4.AddComponentParameter(79, "DataLabel", "Colaborador");
                __builder4.AddAttribute(80, "ChildContent", new RenderFragment(__builder5 =>
                {
                    __builder5.OpenElement(81, "b");
                    __builder5.AddContent(82, context.NombreEmpleado);
                    __builder5.CloseElement();
                }));
                __builder4.CloseComponent();

                __builder4.AddMarkupContent(83, "\r\n            ");
                __builder4.OpenComponent<MudTd>(84);
                __builder4.AddComponentParameter(85, "DataLabel", "Tipo de Novedad");
                __builder4.AddAttribute(86, "ChildContent", new RenderFragment(__builder5 =>
                {
                    // Picks the chip colour and variant by adjustment type. Each branch uses its
                    // own sequence numbers, so when a row's type changes Blazor replaces the chip
                    // instead of patching it.
                    switch (context.TipoNovedad)
                    {
                        case TipoNovedadNomina.HorasExtraDiurnas:
                        case TipoNovedadNomina.HorasExtraNocturnas:
                        case TipoNovedadNomina.Comision:
                            __builder5.OpenComponent<MudChip<string>>(87);
                            __builder5.AddComponentParameter(88, "Size", MudBlazor.Size.Small);
                            __builder5.AddComponentParameter(89, "Color", MudBlazor.Color.Primary);
                            __builder5.AddComponentParameter(90, "Variant", MudBlazor.Variant.Filled);
                            __builder5.AddAttribute(91, "ChildContent", new RenderFragment(__builder6 =>
                            {
                                // Passing the enum value renders its ToString, so the chip shows
                                // the member name, such as HorasExtraDiurnas, not a translated
                                // label.
                                __builder6.AddContent(92, context.TipoNovedad);
                            }));
                            __builder5.CloseComponent();
                            break;

                        case TipoNovedadNomina.Bono:
                            __builder5.OpenComponent<MudChip<string>>(93);
                            __builder5.AddComponentParameter(94, "Size", MudBlazor.Size.Small);
                            __builder5.AddComponentParameter(95, "Color", MudBlazor.Color.Success);
                            __builder5.AddComponentParameter(96, "Variant", MudBlazor.Variant.Filled);
                            __builder5.AddAttribute(97, "ChildContent", new RenderFragment(__builder6 =>
                            {
                                __builder6.AddContent(98, context.TipoNovedad);
                            }));
                            __builder5.CloseComponent();
                            break;

                        // Unexcused absence shows fixed text marking it as a deduction rather than
                        // the enum name, in an outlined red chip.
                        case TipoNovedadNomina.InasistenciaInjustificada:
                            __builder5.OpenComponent<MudChip<string>>(99);
                            __builder5.AddComponentParameter(100, "Size", MudBlazor.Size.Small);
                            __builder5.AddComponentParameter(101, "Color", MudBlazor.Color.Error);
                            __builder5.AddComponentParameter(102, "Variant", MudBlazor.Variant.Outlined);
                            __builder5.AddAttribute(103, "ChildContent", new RenderFragment(__builder6 =>
                            {
                                __builder6.AddContent(104, "Descuento (-)");
                            }));
                            __builder5.CloseComponent();
                            break;

                        // Prestamo and the Incapacidad group both use Warning. They are
                        // told apart only by Outlined versus Filled, so keep the variants distinct
                        // if either changes.
                        case TipoNovedadNomina.PrestamoEmpleado:
                            __builder5.OpenComponent<MudChip<string>>(105);
                            __builder5.AddComponentParameter(106, "Size", MudBlazor.Size.Small);
                            __builder5.AddComponentParameter(107, "Color", MudBlazor.Color.Warning);
                            __builder5.AddComponentParameter(108, "Variant", MudBlazor.Variant.Outlined);
                            __builder5.AddAttribute(109, "ChildContent", new RenderFragment(__builder6 =>
                            {
                                // Fixed text again instead of the enum name; the "(-)" marks the
                                // loan as a deduction, like the absence chip above.
                                __builder6.AddMarkupContent(110, "Préstamo (-)");
                            }));
                            __builder5.CloseComponent();
                            break;

                        case TipoNovedadNomina.IncapacidadMedica:
                            __builder5.OpenComponent<MudChip<string>>(111);
                            __builder5.AddComponentParameter(112, "Size", MudBlazor.Size.Small);
                            __builder5.AddComponentParameter(113, "Color", MudBlazor.Color.Warning);
                            __builder5.AddComponentParameter(114, "Variant", MudBlazor.Variant.Filled);
                            __builder5.AddAttribute(115, "ChildContent", new RenderFragment(__builder6 =>
                            {
                                __builder6.AddContent(116, context.TipoNovedad);
                            }));
                            __builder5.CloseComponent();
                            break;

                        // Any type not listed above, including values added to the enum later,
                        // falls back to a neutral chip showing the enum name.
                        default:
                            __builder5.OpenComponent<MudChip<string>>(117);
                            __builder5.AddComponentParameter(118, "Size", MudBlazor.Size.Small);
                            __builder5.AddComponentParameter(119, "Color", MudBlazor.Color.Default);
                            __builder5.AddComponentParameter(120, "Variant", MudBlazor.Variant.Filled);
                            __builder5.AddAttribute(121, "ChildContent", new RenderFragment(__builder6 =>
                            {
                                __builder6.AddContent(122, context.TipoNovedad);
                            }));
                            __builder5.CloseComponent();
                            break;
                    }
                }));
                __builder4.CloseComponent();

                __builder4.AddMarkupContent(123, "\r\n            ");
                __builder4.OpenComponent<MudTd>(124);
                __builder4.AddComponentParameter(125, "DataLabel", "Horas / Días");
                __builder4.AddComponentParameter(126, "Style", "text-align: right;");
                __builder4.AddAttribute(127, "ChildContent", new RenderFragment(__builder5 =>
                {
                    // N2 uses the current culture with grouping and two decimals, e.g. 1234.5
                    // renders as "1,234.50" under en-US.
                    __builder5.AddContent(128, context.HorasODias.ToString("N2"));
                }));
                __builder4.CloseComponent();

                __builder4.AddMarkupContent(129, "\r\n            ");
                __builder4.OpenComponent<MudTd>(130);
                __builder4.AddComponentParameter(131, "DataLabel", "Monto");
                __builder4.AddComponentParameter(132, "Style", "text-align: right;");
                __builder4.AddAttribute(133, "ChildContent", new RenderFragment(__builder5 =>
                {
                    __builder5.OpenElement(134, "b");
                    // C2 formats with the current culture's currency symbol and two decimals, so
                    // the symbol shown depends on the culture, not on the data.
                    __builder5.AddContent(135, context.MontoCalculado.ToString("C2"));
                    __builder5.CloseElement();
                }));
                __builder4.CloseComponent();

                __builder4.AddMarkupContent(136, "\r\n            ");
                __builder4.OpenComponent<MudTd>(137);
                __builder4.AddComponentParameter(138, "DataLabel", "Observaciones");
                __builder4.AddAttribute(139, "ChildContent", new RenderFragment(__builder5 =>
                {
                    // Only null becomes "-"; an empty string renders as an empty cell.
                    __builder5.AddContent(140, context.Observaciones ?? "-");
                }));
                __builder4.CloseComponent();

                __builder4.AddMarkupContent(141, "\r\n            ");
                __builder4.OpenComponent<MudTd>(142);
                __builder4.AddComponentParameter(143, "DataLabel", "Estado");
                __builder4.AddAttribute(144, "ChildContent", new RenderFragment(__builder5 =>
                {
                    // Status is derived only from the Aprobado flag: approved shows a green chip,
                    // anything else shows a neutral "Pendiente".
                    if (context.Aprobado)
                    {
                        __builder5.OpenComponent<MudChip<string>>(145);
                        __builder5.AddComponentParameter(146, "Size", MudBlazor.Size.Small);
                        __builder5.AddComponentParameter(147, "Color", MudBlazor.Color.Success);
                        __builder5.AddAttribute(148, "ChildContent", new RenderFragment(__builder6 =>
                        {
                            __builder6.AddContent(149, "Aprobada");
                        }));
                        __builder5.CloseComponent();
                    }
                    else
                    {
                        __builder5.OpenComponent<MudChip<string>>(150);
                        __builder5.AddComponentParameter(151, "Size", MudBlazor.Size.Small);
                        __builder5.AddComponentParameter(152, "Color", MudBlazor.Color.Default);
                        __builder5.AddAttribute(153, "ChildContent", new RenderFragment(__builder6 =>
                        {
                            __builder6.AddContent(154, "Pendiente");
                        }));
                        __builder5.CloseComponent();
                    }
                }));
                __builder4.CloseComponent();

                __builder4.AddMarkupContent(155, "\r\n            ");
                __builder4.OpenComponent<MudTd>(156);
                __builder4.AddComponentParameter(157, "DataLabel", "Acciones");
                __builder4.AddComponentParameter(158, "Style", "text-align: center;");
                __builder4.AddAttribute(159, "ChildContent", new RenderFragment(__builder5 =>
                {
                    __builder5.OpenComponent<MudIconButton>(160);
                    __builder5.AddComponentParameter(161, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                    __builder5.AddComponentParameter(162, "Size", MudBlazor.Size.Small);
                    __builder5.AddComponentParameter(163, "Color", MudBlazor.Color.Error);
                    // The lambda captures this row's context, so each button deletes its own
                    // IdNovedad. The delete runs immediately on click, with no confirmation step.
                    __builder5.AddComponentParameter(164, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                    {
                        return EliminarNovedadAsync(context.IdNovedad);
                    }));
                    __builder5.CloseComponent();
                }));
                __builder4.CloseComponent();
            }));
            // Shown when _novedades is empty, including after a failed first load, since the list
            // then stays at its initial empty value.
            __builder2.AddAttribute(165, "NoRecordsContent", new RenderFragment(__builder3 =>
            {
                __builder3.OpenComponent<MudText>(166);
                __builder3.AddComponentParameter(167, "Align", MudBlazor.Align.Center);
                __builder3.AddComponentParameter(168, "Class", "py-4");
                __builder3.AddAttribute(169, "ChildContent", new RenderFragment(__builder4 =>
                {
                    __builder4.AddContent(170, "No hay novedades registradas.");
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    #region Statements

    /// <summary>
    /// Set by Blazor dependency injection before OnInitializedAsync runs; the null! initialiser
    /// only silences nullable warnings.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private INominaService NominaService { get; set; } = null!;

    /// <summary>
    /// Starts empty rather than null, so the table can render before the first fetch completes.
    /// </summary>
    private List<NovedadNominaDto> _novedades = new();

    /// <summary>
    /// True while a fetch is in progress; BuildRenderTree passes it to the table's Loading
    /// parameter.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// Blazor renders once when this first awaits, showing the loading state, and again when the
    /// fetch completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarNovedadesAsync();
    }

    /// <summary>
    /// Shared reload used at startup, after a dialog save and after a delete. On failure,
    /// _novedades keeps its previous contents, so the table shows stale rows rather than clearing.
    /// </summary>
    private async Task CargarNovedadesAsync()
    {
        // Set again on reloads so the table shows its loading bar while refetching after a save or
        // delete.
        _loading = true;
        try
        {
            // Passes null as the only argument; which adjustments come back for null is decided by
            // the service.
            var list = await NominaService.ObtenerNovedadesAsync(null);
            _novedades = list;
        }
        catch (Exception ex)
        {
            // Any exception from the service is turned into an error snackbar, so a failed load
            // never escapes to the render pipeline.
            Snackbar.Add($"Error al cargar novedades: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Reset in finally so the loading bar clears on both success and failure.
            _loading = false;
        }
    }

    /// <summary>
    /// Opens the registration form as a modal and waits until the user closes it; the page itself
    /// never sees the submitted data.
    /// </summary>
    private async Task AbrirModalNovedadAsync()
    {
        // Medium max width with FullWidth makes the dialog fill the medium breakpoint width
        // instead of shrinking to its content.
        var dialog = await DialogService.ShowAsync<ModalNovedadForm>(
            "Registrar Novedad / Incidencia",
            new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });

        // Completes only when the dialog closes, so the reload below runs after the form has
        // finished its own save.
        var result = await dialog.Result;
        // The property pattern also rejects a null result; only a non-cancelled close triggers a
        // refetch, so closing without saving costs no service call.
        if (result is { Canceled: false })
        {
            await CargarNovedadesAsync();
        }
    }

    /// <summary>
    /// Deletes one adjustment by id, confirms with an info snackbar, then reloads the whole list
    /// from the service.
    /// </summary>
    private async Task EliminarNovedadAsync(long idNovedad)
    {
        try
        {
            // If this throws, the success message and the reload are both skipped, and the table
            // keeps showing the row.
            await NominaService.EliminarNovedadAsync(idNovedad);
            Snackbar.Add("Novedad eliminada.", Severity.Info);
            // Refetching rather than removing the row locally keeps the table in line with
            // whatever the service holds after the delete.
            await CargarNovedadesAsync();
        }
        catch (Exception ex)
        {
            // Shows the raw exception message; unlike the load path, there is no prefix explaining
            // which operation failed.
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }
    #endregion
}
