/*
 * Renders a page of tax-withholding vouchers for one fixed company id. The page has a header with
 * two dialog buttons, an operation-type filter and a table of vouchers read from
 * IImpuestosService. The render tree is built by hand: BuildRenderTree calls helper methods that
 * all write into the same container builder, so their sequence numbers form one shared ascending
 * range. CargarComprobantesAsync is the only place that replaces the rows. It runs on
 * initialization, after a filter change, after either dialog closes without cancel, and after a
 * successful annul. The fields _comprobantes, _loading and _filtroOperacion carry state between
 * those loads and each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;
using ZenvaRa.Impuestos.UI.Components;

namespace ZenvaRa.Impuestos.UI.Pages;

/// <summary>
/// Navigating to this path creates a new instance, so OnInitializedAsync runs and the list is
/// loaded fresh on each visit.
/// </summary>
[Route("/impuestos/retenciones")]
public class RetencionesPage : ComponentBase
{
    /// <summary>
    /// Inner SVG markup strings passed as icon parameters; MudBlazor places them inside its own svg
    /// element, so each must remain a valid SVG fragment without an outer svg tag.
    /// </summary>
    private const string IconoEnterar = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"7\" width=\"3\" x=\"4\" y=\"10\"/><rect height=\"7\" width=\"3\" x=\"10.5\" y=\"10\"/><rect height=\"3\" width=\"20\" x=\"2\" y=\"19\"/><rect height=\"7\" width=\"3\" x=\"17\" y=\"10\"/><polygon points=\"12,1 2,6 2,8 22,8 22,6\"/></g></g>";
    private const string IconoNuevo = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,4H4C2.89,4,2.01,4.89,2.01,6L2,18c0,1.11,0.89,2,2,2h10v-2H4v-6h18V6C22,4.89,21.11,4,20,4z M20,8H4V6h16V8z M24,17v2 h-3v3h-2v-3h-3v-2h3v-3h2v3H24z\"/></g>";
    private const string IconoAnular = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.470 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";

    /// <summary>
    /// Injected properties are set before OnInitializedAsync runs; the default! initializers only
    /// silence nullable warnings.
    /// </summary>
    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// The page's only data source: the list query and the annul call both go through it, while the
    /// dialogs receive only the company id.
    /// </summary>
    [Inject]
    private IImpuestosService ImpuestosService { get; set; } = default!;

    /// <summary>
    /// Parsed once per component instance and passed unchanged to the list query and as the
    /// IdEmpresa parameter of both dialogs, so everything on the page is scoped to this one id.
    /// </summary>
    private Guid _idEmpresa = Guid.Parse("11111111-1111-1111-1111-111111111111");
    /// <summary>
    /// Bound to the table's Items. A successful load replaces it whole, and a failed load leaves
    /// the previous list in place.
    /// </summary>
    private List<ComprobanteRetencionDto> _comprobantes = new();
    /// <summary>
    /// Starts true because Blazor renders once while OnInitializedAsync is still awaiting the
    /// service, and the table should show its loading state during that render.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Null means no operation filter. It is passed on every load, so a chosen filter also applies
    /// to reloads triggered by dialogs and by annulment.
    /// </summary>
    private TipoOperacionRetencion? _filtroOperacion = null;

    /// <summary>
    /// All content goes inside the ChildContent fragment of one MudContainer, so the three helpers
    /// write into the container's child builder rather than into the outer builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants tied to each call site. Blazor's diff matches
        // frames by them between renders, so reusing or reordering them within one builder makes
        // updates rebuild frames instead of patching them.
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Medium);
        builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenedor =>
        {
            ConstruirEncabezado(contenedor);
            // The separator numbers 37 and 69 sit between the ranges the helpers use (4–36, 38–68,
            // 70–223), which keeps numbering ascending through the shared builder.
            contenedor.AddMarkupContent(37, "\r\n\r\n    ");
            ConstruirFiltro(contenedor);
            contenedor.AddMarkupContent(69, "\r\n\r\n    ");
            ConstruirTabla(contenedor);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens three div elements and closes all of them, leaving the builder balanced for the filter
    /// that follows. The outer flex row puts the titles on the left and the two buttons on the
    /// right.
    /// </summary>
    private void ConstruirEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex justify-space-between align-center mb-4");

        builder.OpenElement(6, "div");
        builder.OpenComponent<MudText>(7);
        builder.AddComponentParameter(8, "Typo", Typo.h4);
        builder.AddComponentParameter(9, "Color", Color.Primary);
        builder.AddComponentParameter(10, "Class", "fw-bold");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(texto => texto.AddContent(12, "Comprobantes de Retención Fiscal")));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\r\n            ");
        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.body2);
        builder.AddComponentParameter(16, "Color", Color.Secondary);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(texto => texto.AddContent(18, "Emisión de retenciones de IVA/ISLR a proveedores y control de retenciones soportadas de clientes.")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(19, "\r\n        ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex gap-2");
        builder.OpenComponent<MudButton>(22);
        builder.AddComponentParameter(23, "Variant", Variant.Outlined);
        builder.AddComponentParameter(24, "Color", Color.Secondary);
        builder.AddComponentParameter(25, "StartIcon", IconoEnterar);
        // Creating the callback with this as receiver makes Blazor re-render the page after the
        // handler's task finishes; the MouseEventArgs is ignored.
        builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalEnterarAsync));
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(28, "\r\n                Enterar Retenciones al Fisco\r\n            ")));
        builder.CloseComponent();
        builder.AddMarkupContent(29, "\r\n            ");
        builder.OpenComponent<MudButton>(30);
        builder.AddComponentParameter(31, "Variant", Variant.Filled);
        builder.AddComponentParameter(32, "Color", Color.Primary);
        builder.AddComponentParameter(33, "StartIcon", IconoNuevo);
        builder.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalNuevoComprobanteAsync));
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(36, "\r\n                Nuevo Comprobante\r\n            ")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Each nesting level's children live in their own RenderFragment lambda with its own builder,
    /// so every Close call pairs only with the Open call inside the same lambda.
    /// </summary>
    private void ConstruirFiltro(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(38);
        builder.AddComponentParameter(39, "Elevation", 2);
        builder.AddComponentParameter(40, "Class", "mb-4");
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(tarjeta =>
        {
            tarjeta.OpenComponent<MudCardContent>(42);
            tarjeta.AddAttribute(43, "ChildContent", (RenderFragment)(contenido =>
            {
                contenido.OpenComponent<MudGrid>(44);
                contenido.AddComponentParameter(45, "Spacing", 2);
                contenido.AddComponentParameter(46, "Class", "align-center");
                contenido.AddAttribute(47, "ChildContent", (RenderFragment)(grilla =>
                {
                    grilla.OpenComponent<MudItem>(48);
                    grilla.AddComponentParameter(49, "xs", 12);
                    grilla.AddComponentParameter(50, "sm", 4);
                    grilla.AddAttribute(51, "ChildContent", (RenderFragment)(item =>
                    {
                        // Bound one way through Value and ValueChanged instead of two-way binding,
                        // so _filtroOperacion changes only inside OnFiltroChangedAsync, which also
                        // starts the reload.
                        item.OpenComponent<MudSelect<TipoOperacionRetencion?>>(52);
                        item.AddComponentParameter(53, "Value", _filtroOperacion);
                        item.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<TipoOperacionRetencion?>(this, OnFiltroChangedAsync));
                        item.AddComponentParameter(55, "Label", "Tipo de Operación");
                        item.AddComponentParameter(56, "Variant", Variant.Outlined);
                        item.AddComponentParameter(57, "Margin", Margin.Dense);
                        // Clearing the select sends null through ValueChanged, and the next load
                        // then passes a null operation to the service.
                        item.AddComponentParameter(58, "Clearable", true);
                        item.AddAttribute(59, "ChildContent", (RenderFragment)(opciones =>
                        {
                            opciones.OpenComponent<MudSelectItem<TipoOperacionRetencion?>>(60);
                            // Item values use the select's nullable type parameter, so the
                            // selected item and the Value field are compared as the same type.
                            opciones.AddComponentParameter(61, "Value", (TipoOperacionRetencion?)TipoOperacionRetencion.Emitida);
                            opciones.AddAttribute(62, "ChildContent", (RenderFragment)(texto => texto.AddContent(63, "Emitidas (A Proveedores)")));
                            opciones.CloseComponent();
                            opciones.AddMarkupContent(64, "\r\n                        ");
                            opciones.OpenComponent<MudSelectItem<TipoOperacionRetencion?>>(65);
                            opciones.AddComponentParameter(66, "Value", (TipoOperacionRetencion?)TipoOperacionRetencion.Recibida);
                            opciones.AddAttribute(67, "ChildContent", (RenderFragment)(texto => texto.AddContent(68, "Recibidas (De Clientes)")));
                            opciones.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grilla.CloseComponent();
                }));
                contenido.CloseComponent();
            }));
            tarjeta.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Items and Loading are read from the fields each time this runs, so the table shows whatever
    /// state the last load left. NoRecordsContent appears whenever the list is empty, including
    /// after a failed first load.
    /// </summary>
    private void ConstruirTabla(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<ComprobanteRetencionDto>>(70);
        builder.AddComponentParameter(71, "Items", _comprobantes);
        builder.AddComponentParameter(72, "Dense", true);
        builder.AddComponentParameter(73, "Hover", true);
        builder.AddComponentParameter(74, "Striped", true);
        builder.AddComponentParameter(75, "Loading", _loading);
        builder.AddComponentParameter(76, "Elevation", 2);
        // The method group converts directly to RenderFragment because its signature already takes
        // a single builder.
        builder.AddAttribute(77, "HeaderContent", (RenderFragment)ConstruirCabecera);
        // MudTable invokes this RenderFragment<T> once per item, passing the row DTO as context.
        // Every row reuses sequence numbers 121–217, which is allowed because each row renders in
        // its own fragment.
        builder.AddAttribute(120, "RowTemplate", (RenderFragment<ComprobanteRetencionDto>)(context => fila => ConstruirFila(fila, context)));
        builder.AddAttribute(218, "NoRecordsContent", (RenderFragment)(vacio =>
        {
            vacio.OpenComponent<MudText>(219);
            vacio.AddComponentParameter(220, "Align", Align.Center);
            vacio.AddComponentParameter(221, "Class", "py-4");
            vacio.AddAttribute(222, "ChildContent", (RenderFragment)(texto => texto.AddContent(223, "No hay comprobantes de retención registrados.")));
            vacio.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes ten header cells in the same order as the ten cells in ConstruirFila; adding or
    /// moving a column needs the same change in both methods. Right and center alignment here
    /// matches the styles on the corresponding data cells.
    /// </summary>
    private void ConstruirCabecera(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(78);
        builder.AddAttribute(79, "ChildContent", (RenderFragment)(texto => texto.AddContent(80, "Nro. Comprobante")));
        builder.CloseComponent();
        builder.AddMarkupContent(81, "\r\n            ");
        builder.OpenComponent<MudTh>(82);
        builder.AddAttribute(83, "ChildContent", (RenderFragment)(texto => texto.AddContent(84, "Fecha Emisión")));
        builder.CloseComponent();
        builder.AddMarkupContent(85, "\r\n            ");
        builder.OpenComponent<MudTh>(86);
        builder.AddAttribute(87, "ChildContent", (RenderFragment)(texto => texto.AddContent(88, "Período Fiscal")));
        builder.CloseComponent();
        builder.AddMarkupContent(89, "\r\n            ");
        builder.OpenComponent<MudTh>(90);
        builder.AddAttribute(91, "ChildContent", (RenderFragment)(texto => texto.AddContent(92, "Operación")));
        builder.CloseComponent();
        builder.AddMarkupContent(93, "\r\n            ");
        builder.OpenComponent<MudTh>(94);
        builder.AddAttribute(95, "ChildContent", (RenderFragment)(texto => texto.AddContent(96, "Tercero (RIF / Razón Social)")));
        builder.CloseComponent();
        builder.AddMarkupContent(97, "\r\n            ");
        builder.OpenComponent<MudTh>(98);
        builder.AddComponentParameter(99, "Style", "text-align: right;");
        builder.AddAttribute(100, "ChildContent", (RenderFragment)(texto => texto.AddContent(101, "Base Imponible")));
        builder.CloseComponent();
        builder.AddMarkupContent(102, "\r\n            ");
        builder.OpenComponent<MudTh>(103);
        builder.AddComponentParameter(104, "Style", "text-align: right;");
        builder.AddAttribute(105, "ChildContent", (RenderFragment)(texto => texto.AddContent(106, "Monto Retenido")));
        builder.CloseComponent();
        builder.AddMarkupContent(107, "\r\n            ");
        builder.OpenComponent<MudTh>(108);
        builder.AddAttribute(109, "ChildContent", (RenderFragment)(texto => texto.AddContent(110, "Facturas")));
        builder.CloseComponent();
        builder.AddMarkupContent(111, "\r\n            ");
        builder.OpenComponent<MudTh>(112);
        builder.AddAttribute(113, "ChildContent", (RenderFragment)(texto => texto.AddContent(114, "Estado")));
        builder.CloseComponent();
        builder.AddMarkupContent(115, "\r\n            ");
        builder.OpenComponent<MudTh>(116);
        builder.AddComponentParameter(117, "Style", "text-align: center;");
        builder.AddAttribute(118, "ChildContent", (RenderFragment)(texto => texto.AddContent(119, "Acciones")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the cells for one voucher. The DataLabel values label each cell when MudTable
    /// switches to its stacked layout on narrow screens.
    /// </summary>
    private void ConstruirFila(RenderTreeBuilder builder, ComprobanteRetencionDto context)
    {
        builder.OpenComponent<MudTd>(121);
        builder.AddComponentParameter(122, "DataLabel", "Comprobante");
        builder.AddAttribute(123, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(124, "b");
            // AddContent emits encoded text rather than markup, so the number, name and RIF appear
            // literally even if they contain angle brackets.
            celda.AddContent(125, context.NumeroComprobanteFiscal);
            celda.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(126, "\r\n            ");

        builder.OpenComponent<MudTd>(127);
        builder.AddComponentParameter(128, "DataLabel", "Fecha");
        // ToShortDateString follows the current culture, so the same value can read in day-month
        // or month-day order depending on the culture.
        builder.AddAttribute(129, "ChildContent", (RenderFragment)(celda => celda.AddContent(130, context.FechaEmision.ToShortDateString())));
        builder.CloseComponent();
        builder.AddMarkupContent(131, "\r\n            ");

        builder.OpenComponent<MudTd>(132);
        builder.AddComponentParameter(133, "DataLabel", "Período");
        // The custom format gives a four-digit year, a hyphen and a zero-padded month; month 3
        // prints as 03.
        builder.AddAttribute(134, "ChildContent", (RenderFragment)(celda => celda.AddContent(135, context.PeriodoFecha.ToString("yyyy-MM"))));
        builder.CloseComponent();
        builder.AddMarkupContent(136, "\r\n            ");

        builder.OpenComponent<MudTd>(137);
        builder.AddComponentParameter(138, "DataLabel", "Operación");
        builder.AddAttribute(139, "ChildContent", (RenderFragment)(celda =>
        {
            // Only Emitida gets the primary chip. Every other value, Recibida or not, falls
            // through to the secondary Recibida chip.
            if (context.TipoOperacion == TipoOperacionRetencion.Emitida)
            {
                celda.OpenComponent<MudChip<string>>(140);
                celda.AddComponentParameter(141, "Size", (Size?)Size.Small);
                celda.AddComponentParameter(142, "Color", (Color?)Color.Primary);
                celda.AddAttribute(143, "ChildContent", (RenderFragment)(texto => texto.AddContent(144, "Emitida (Proveedor)")));
                celda.CloseComponent();
            }
            else
            {
                celda.OpenComponent<MudChip<string>>(145);
                celda.AddComponentParameter(146, "Size", (Size?)Size.Small);
                celda.AddComponentParameter(147, "Color", (Color?)Color.Secondary);
                celda.AddAttribute(148, "ChildContent", (RenderFragment)(texto => texto.AddContent(149, "Recibida (Cliente)")));
                celda.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(150, "\r\n            ");

        builder.OpenComponent<MudTd>(151);
        builder.AddComponentParameter(152, "DataLabel", "Tercero");
        builder.AddAttribute(153, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(154, "div");
            celda.OpenElement(155, "b");
            celda.AddContent(156, context.NombreTercero);
            celda.CloseElement();
            celda.AddMarkupContent(157, "\r\n                    ");
            celda.OpenElement(158, "div");
            celda.AddAttribute(159, "style", "font-size: 0.8rem; color: gray;");
            celda.AddContent(160, context.RifTercero);
            celda.CloseElement();
            celda.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(161, "\r\n            ");

        builder.OpenComponent<MudTd>(162);
        builder.AddComponentParameter(163, "DataLabel", "Base Imponible");
        builder.AddComponentParameter(164, "Style", "text-align: right;");
        // C2 is currency with two decimals in the current culture; for example, 1234.5 becomes
        // 1,234.50 in a culture that uses a comma as the group separator, with that culture's
        // currency symbol.
        builder.AddAttribute(165, "ChildContent", (RenderFragment)(celda => celda.AddContent(166, context.BaseImponibleTotal.ToString("C2"))));
        builder.CloseComponent();
        builder.AddMarkupContent(167, "\r\n            ");

        builder.OpenComponent<MudTd>(168);
        builder.AddComponentParameter(169, "DataLabel", "Monto Retenido");
        builder.AddComponentParameter(170, "Style", "text-align: right;");
        builder.AddAttribute(171, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenElement(172, "b");
            celda.AddAttribute(173, "style", "color: #1976d2; font-size: 1.05rem;");
            celda.AddContent(174, context.MontoTotalRetenido.ToString("C2"));
            celda.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(175, "\r\n            ");

        builder.OpenComponent<MudTd>(176);
        builder.AddComponentParameter(177, "DataLabel", "Facturas");
        builder.AddAttribute(178, "ChildContent", (RenderFragment)(celda =>
        {
            celda.OpenComponent<MudChip<string>>(179);
            celda.AddComponentParameter(180, "Size", (Size?)Size.Small);
            celda.AddComponentParameter(181, "Color", (Color?)Color.Dark);
            celda.AddComponentParameter(182, "Variant", (Variant?)Variant.Outlined);
            celda.AddAttribute(183, "ChildContent", (RenderFragment)(texto =>
            {
                // Two separate text frames, the count of Detalles and then the label, so a voucher
                // with 3 detail entries shows 3 Facturas.
                texto.AddContent(184, context.Detalles.Count);
                texto.AddContent(185, " Facturas");
            }));
            celda.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(186, "\r\n            ");

        builder.OpenComponent<MudTd>(187);
        builder.AddComponentParameter(188, "DataLabel", "Estado");
        builder.AddAttribute(189, "ChildContent", (RenderFragment)(celda =>
        {
            // A state outside the three cases matches no branch and leaves the cell empty.
            switch (context.Estado)
            {
                case EstadoComprobanteRetencion.Emitido:
                    celda.OpenComponent<MudChip<string>>(190);
                    celda.AddComponentParameter(191, "Size", (Size?)Size.Small);
                    celda.AddComponentParameter(192, "Color", (Color?)Color.Info);
                    celda.AddAttribute(193, "ChildContent", (RenderFragment)(texto => texto.AddContent(194, "Emitido")));
                    celda.CloseComponent();
                    break;
                case EstadoComprobanteRetencion.Declarado:
                    celda.OpenComponent<MudChip<string>>(195);
                    celda.AddComponentParameter(196, "Size", (Size?)Size.Small);
                    celda.AddComponentParameter(197, "Color", (Color?)Color.Success);
                    celda.AddAttribute(198, "ChildContent", (RenderFragment)(texto => texto.AddContent(199, "Declarado")));
                    celda.CloseComponent();
                    break;
                case EstadoComprobanteRetencion.Anulado:
                    celda.OpenComponent<MudChip<string>>(200);
                    celda.AddComponentParameter(201, "Size", (Size?)Size.Small);
                    celda.AddComponentParameter(202, "Color", (Color?)Color.Error);
                    celda.AddAttribute(203, "ChildContent", (RenderFragment)(texto => texto.AddContent(204, "Anulado")));
                    celda.CloseComponent();
                    break;
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(205, "\r\n            ");

        builder.OpenComponent<MudTd>(206);
        builder.AddComponentParameter(207, "DataLabel", "Acciones");
        builder.AddComponentParameter(208, "Style", "text-align: center;");
        builder.AddAttribute(209, "ChildContent", (RenderFragment)(celda =>
        {
            // Annulment is offered only for vouchers still in Emitido state, so Declarado and
            // Anulado rows get an empty actions cell.
            if (context.Estado == EstadoComprobanteRetencion.Emitido)
            {
                celda.OpenComponent<MudTooltip>(210);
                celda.AddComponentParameter(211, "Text", "Anular Comprobante");
                celda.AddAttribute(212, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(213);
                    tooltip.AddComponentParameter(214, "Icon", IconoAnular);
                    tooltip.AddComponentParameter(215, "Size", Size.Small);
                    tooltip.AddComponentParameter(216, "Color", Color.Error);
                    // The lambda captures this row's context, so each button passes its own
                    // voucher id to AnularComprobanteAsync rather than the id from another row.
                    tooltip.AddComponentParameter(217, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnularComprobanteAsync(context.IdComprobanteRetencion)));
                    tooltip.CloseComponent();
                }));
                celda.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The first await here yields, so the first render happens while _loading is still true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarComprobantesAsync();
    }

    /// <summary>
    /// Stores the new filter first because CargarComprobantesAsync reads _filtroOperacion;
    /// reversing the order would reload with the previous filter.
    /// </summary>
    private async Task OnFiltroChangedAsync(TipoOperacionRetencion? val)
    {
        _filtroOperacion = val;
        await CargarComprobantesAsync();
    }

    /// <summary>
    /// Sets _loading, awaits the service and clears _loading in finally, whether the call succeeds
    /// or throws. Exceptions are caught here and shown as an error snackbar, so callers never
    /// receive one. The re-render comes from the calling event callback or lifecycle method, not
    /// from this method.
    /// </summary>
    private async Task CargarComprobantesAsync()
    {
        _loading = true;
        try
        {
            // On success the returned list replaces the rows; if the call throws, this assignment
            // never happens and the old rows stay.
            _comprobantes = await ImpuestosService.ObtenerComprobantesAsync(_idEmpresa, operacion: _filtroOperacion);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar comprobantes: {ex.Message}", Severity.Error);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Opens the issuing dialog at extra-large width and waits for it to close. The list reloads
    /// only for a non-null result that was not canceled, so a canceled dialog leaves the table as
    /// it was.
    /// </summary>
    private async Task AbrirModalNuevoComprobanteAsync()
    {
        // MudBlazor assigns this value to the dialog component's parameter of the same name, so
        // the key must match that parameter name exactly.
        var parameters = new DialogParameters
        {
            { "IdEmpresa", _idEmpresa }
        };
        // FullWidth stretches the dialog to the MaxWidth breakpoint instead of sizing it to its
        // content.
        var options = new DialogOptions { MaxWidth = MaxWidth.ExtraLarge, FullWidth = true };
        var dialog = await DialogService.ShowAsync<ModalComprobanteRetencionForm>("Emitir Comprobante de Retención", parameters, options);
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            await CargarComprobantesAsync();
        }
    }

    /// <summary>
    /// Same open, wait and reload-on-success pattern as the issuing dialog, with a Large maximum
    /// width and the ModalEnterarRetenciones component.
    /// </summary>
    private async Task AbrirModalEnterarAsync()
    {
        var parameters = new DialogParameters
        {
            { "IdEmpresa", _idEmpresa }
        };
        var options = new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true };
        var dialog = await DialogService.ShowAsync<ModalEnterarRetenciones>("Enterar Retenciones Acumuladas al Fisco", parameters, options);
        var result = await dialog.Result;
        if (result is not null && !result.Canceled)
        {
            await CargarComprobantesAsync();
        }
    }

    /// <summary>
    /// The success snackbar and the reload run only if the service call returns without throwing;
    /// any exception's message is shown as is and the list is not refreshed. A failed reload after
    /// a successful annul shows its own error snackbar after the success message, because
    /// CargarComprobantesAsync handles its own errors.
    /// </summary>
    private async Task AnularComprobanteAsync(long idComprobante)
    {
        try
        {
            await ImpuestosService.AnularComprobanteRetencionAsync(idComprobante);
            Snackbar.Add("Comprobante anulado exitosamente.", Severity.Info);
            await CargarComprobantesAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }
}
