/*
 * Renders a sales list as a MudBlazor table with a pagination bar underneath, building the whole
 * tree by hand in BuildRenderTree. The parent supplies the rows, the filter, the total record
 * count and the loading flag. Every user action (row click, header sort, page change, page-size
 * change and the per-row buttons) is forwarded through an EventCallback for the parent to handle.
 * Sort arrows, the current page and the page size are read from Filtro on every render. They only
 * change after the parent updates Filtro and re-renders this component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.StoreLogic.DTOs.Ventas;
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Services.Seguridad;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

public class VerVentasTabla : ComponentBase
{
    /// <summary>
    /// Inline SVG markup passed as the Icon parameter of MudIcon and MudIconButton. The names are
    /// the only description of each glyph.
    /// </summary>
    private const string IconoOrdenDescendente = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 12l-1.41-1.41L13 16.17V4h-2v12.17l-5.58-5.59L4 12l8 8 8-8z\"/>";
    private const string IconoOrdenAscendente = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 12l1.41 1.41L11 7.83V20h2V7.83l5.58 5.59L20 12l-8-8-8 8z\"/>";
    private const string IconoImprimir = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 17H6v-2h12v2zm0-4H6v-2h12v2zm0-4H6V7h12v2zM3 22l1.5-1.5L6 22l1.5-1.5L9 22l1.5-1.5L12 22l1.5-1.5L15 22l1.5-1.5L18 22l1.5-1.5L21 22V2l-1.5 1.5L18 2l-1.5 1.5L15 2l-1.5 1.5L12 2l-1.5 1.5L9 2 7.5 3.5 6 2 4.5 3.5 3 2v20z\"/>";
    private const string IconoAbonar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";
    private const string IconoProrroga = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><polygon points=\"10,8 10,14 14.7,16.9 15.5,15.7 11.5,13.3 11.5,8\"/><path d=\"M17.92,12c0.05,0.33,0.08,0.66,0.08,1c0,3.9-3.1,7-7,7s-7-3.1-7-7c0-3.9,3.1-7,7-7c0.7,0,1.37,0.1,2,0.29V4.23 C12.36,4.08,11.69,4,11,4c-5,0-9,4-9,9s4,9,9,9s9-4,9-9c0-0.34-0.02-0.67-0.06-1H17.92z\"/><polygon points=\"20,5 20,2 18,2 18,5 15,5 15,7 18,7 18,10 20,10 20,7 23,7 23,5\"/></g></g>";
    private const string IconoAnular = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";
    private const string IconoSinVentas = "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>";
    private const string IconoPrimeraPagina = "<path d=\"M18.41 16.59L13.82 12l4.59-4.59L17 6l-6 6 6 6zM6 6h2v12H6z\"/><path d=\"M24 24H0V0h24v24z\" fill=\"none\"/>";
    private const string IconoPaginaAnterior = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
    private const string IconoPaginaSiguiente = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";
    private const string IconoUltimaPagina = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M5.59 7.41L10.18 12l-4.59 4.59L7 18l6-6-6-6zM16 6h2v12h-2z\"/>";

    [Inject] private IAuthorizationPermissionService AuthService { get; set; } = null!;

    /// <summary>
    /// Data parameters owned by the parent. Ventas holds only the current page of rows, while
    /// TotalRegistros is the count across all pages and drives the pagination math.
    /// </summary>
    [Parameter] public List<VerVentasItemDTO> Ventas { get; set; } = new();
    /// <summary>
    /// Two-way bindable selection. VentaSeleccionadaChanged is raised from HandleRowClick, and
    /// GetRowClass reads VentaSeleccionada to highlight the row.
    /// </summary>
    [Parameter] public VerVentasItemDTO? VentaSeleccionada { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO?> VentaSeleccionadaChanged { get; set; }
    [Parameter] public VerVentasFiltroDTO Filtro { get; set; } = new();
    [Parameter] public int TotalRegistros { get; set; }
    [Parameter] public bool IsLoading { get; set; }

    /// <summary>
    /// Intent callbacks. The component never sorts, pages or alters sales itself; it only reports
    /// the requested column, page, page size or row to the parent.
    /// </summary>
    [Parameter] public EventCallback<string> OnOrdenar { get; set; }
    [Parameter] public EventCallback<int> OnPaginaCambiada { get; set; }
    [Parameter] public EventCallback<int> OnTamanoPaginaCambiado { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO> OnImprimirTicket { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO> OnAbonarVenta { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO> OnProrrogaVenta { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO> OnAnularVenta { get; set; }

    /// <summary>
    /// Ceiling division of total records by page size. For example, 53 records at 25 per page give
    /// 3 pages. A page size of zero or less yields 1. Zero records yield 0, so every CambiarPagina
    /// call is rejected and the forward buttons stay disabled.
    /// </summary>
    private int TotalPaginas => Filtro.TamanoPagina > 0 ? (int)Math.Ceiling((double)TotalRegistros / Filtro.TamanoPagina) : 1;

    /// <summary>
    /// Matches MudTable's RowClassFunc signature, so rowNumber is received but not used. The
    /// selection test compares IdVenta rather than object identity, so a row rebuilt after a reload
    /// with the same id is still highlighted.
    /// </summary>
    private string GetRowClass(VerVentasItemDTO item, int rowNumber)
    {
        var cssClass = "obbetix-compras-row-clickable";
        if (VentaSeleccionada != null && VentaSeleccionada.IdVenta == item.IdVenta)
        {
            cssClass += " obbetix-compras-row-selected";
        }
        return cssClass;
    }

    /// <summary>
    /// Stores the clicked item locally first so GetRowClass highlights it on this render, then
    /// notifies the parent. Clicks inside the Acciones cell never reach here because that cell
    /// stops propagation.
    /// </summary>
    private async Task HandleRowClick(TableRowClickEventArgs<VerVentasItemDTO> args)
    {
        if (args.Item != null)
        {
            VentaSeleccionada = args.Item;
            await VentaSeleccionadaChanged.InvokeAsync(args.Item);
        }
    }

    /// <summary>
    /// Sends only the column key. Direction toggling and reloading belong to the parent, which
    /// reports the result back through Filtro.OrdenarPor and Filtro.OrdenDescendente.
    /// </summary>
    private async Task SortBy(string columna)
    {
        await OnOrdenar.InvokeAsync(columna);
    }

    /// <summary>
    /// Drops out-of-range or same-page requests before raising the event. For example, on page 3 of
    /// 3, "next" asks for 4 and is ignored. Clicking "first" while already on page 1 also raises
    /// nothing.
    /// </summary>
    private async Task CambiarPagina(int nuevaPagina)
    {
        if (nuevaPagina >= 1 && nuevaPagina <= TotalPaginas && nuevaPagina != Filtro.Pagina)
        {
            await OnPaginaCambiada.InvokeAsync(nuevaPagina);
        }
    }

    /// <summary>
    /// Raised by the MudSelect's ValueChanged. Choosing the size that is already active does not
    /// notify the parent.
    /// </summary>
    private async Task HandleTamanoPaginaCambiado(int nuevoTamano)
    {
        if (nuevoTamano != Filtro.TamanoPagina)
        {
            await OnTamanoPaginaCambiado.InvokeAsync(nuevoTamano);
        }
    }

    /// <summary>
    /// Sequence numbers here are fixed literals so the Blazor diff can match frames between
    /// renders. The pagination bar uses its own range starting at 20, so it does not overlap the
    /// 0–16 used for the wrapper and table.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "compra-table-container");

        // MudTable receives the current page of rows. Its row template, header and empty-state
        // content are method groups cast to RenderFragment or RenderFragment<T> so they can be
        // passed as delegates.
        builder.OpenComponent<MudTable<VerVentasItemDTO>>(2);
        builder.AddComponentParameter(3, "Items", Ventas);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "Hover", true);
        builder.AddComponentParameter(6, "Striped", true);
        builder.AddComponentParameter(7, "Elevation", 0);
        builder.AddComponentParameter(8, "FixedHeader", true);
        builder.AddComponentParameter(9, "Height", "100%");
        builder.AddComponentParameter(10, "Loading", IsLoading);
        // RowClassFunc and OnRowClick wire styling and selection back into this component.
        // EventCallback.Factory.Create with this as receiver makes the component re-render after
        // HandleRowClick finishes.
        builder.AddComponentParameter(11, "RowClassFunc", new Func<VerVentasItemDTO, int, string>(GetRowClass));
        builder.AddComponentParameter(12, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<VerVentasItemDTO>>(this, HandleRowClick));
        builder.AddComponentParameter(13, "Class", "v2-table-header");
        builder.AddAttribute(14, "HeaderContent", (RenderFragment)RenderEncabezados);
        builder.AddAttribute(15, "RowTemplate", (RenderFragment<VerVentasItemDTO>)RenderFila);
        builder.AddAttribute(16, "NoRecordsContent", (RenderFragment)RenderSinRegistros);
        builder.CloseComponent();

        // Rendered inside the same outer div after the table, so the bar sits below the table's
        // scrolling area.
        RenderPaginacion(builder);

        builder.CloseElement();
    }

    /// <summary>
    /// Declares 12 columns whose order must match the cells emitted by RenderFila, or headers and
    /// data will misalign. Five headers are sortable. Their keys ("Fecha", "Cliente", "Total",
    /// "Pendiente", "Vencimiento") are what OnOrdenar receives, so "Total Venta" sends "Total".
    /// </summary>
    private void RenderEncabezados(RenderTreeBuilder builder)
    {
        RenderEncabezado(builder, "Nº FACTURA", null);
        RenderEncabezadoOrdenable(builder, "Fecha", "Fecha", false);
        RenderEncabezadoOrdenable(builder, "Cliente", "Cliente", false);
        RenderEncabezado(builder, "Tipo Doc.", null);
        RenderEncabezado(builder, "Estado Venta", null);
        RenderEncabezadoOrdenable(builder, "Total Venta", "Total", true);
        RenderEncabezado(builder, "Pagado", "text-right");
        RenderEncabezadoOrdenable(builder, "Pendiente", "Pendiente", true);
        RenderEncabezado(builder, "Estado Pago", null);
        RenderEncabezadoOrdenable(builder, "Vencimiento", "Vencimiento", false);
        RenderEncabezado(builder, "Cajero", null);
        RenderEncabezado(builder, "Acciones", "text-right");
    }

    /// <summary>
    /// Plain, non-clickable header. A null class leaves MudTh's default styling, and "text-right"
    /// is used for the numeric and action columns.
    /// </summary>
    private static void RenderEncabezado(RenderTreeBuilder builder, string titulo, string? clase)
    {
        builder.OpenComponent<MudTh>(0);
        if (clase != null)
        {
            builder.AddComponentParameter(1, "Class", clase);
        }
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, titulo)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The whole header div is clickable and calls SortBy with the column key. The arrow icon
    /// appears only when Filtro.OrdenarPor equals the key exactly (ordinal, case-sensitive), with
    /// its direction taken from Filtro.OrdenDescendente.
    /// </summary>
    private void RenderEncabezadoOrdenable(RenderTreeBuilder builder, string titulo, string columna, bool alineadoDerecha)
    {
        builder.OpenComponent<MudTh>(0);
        if (alineadoDerecha)
        {
            builder.AddComponentParameter(1, "Class", "text-right");
        }
        // The lambda captures columna, so each header keeps its own key when clicked.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", alineadoDerecha
                ? "d-flex align-center justify-end cursor-pointer"
                : "d-flex align-center cursor-pointer");
            b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy(columna)));
            b.OpenElement(3, "span");
            b.AddContent(4, titulo);
            b.CloseElement();
            if (Filtro.OrdenarPor == columna)
            {
                b.OpenComponent<MudIcon>(5);
                b.AddComponentParameter(6, "Icon", Filtro.OrdenDescendente ? IconoOrdenDescendente : IconoOrdenAscendente);
                b.AddComponentParameter(7, "Size", Size.Small);
                b.AddComponentParameter(8, "Class", "ml-1");
                b.CloseComponent();
            }
            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Row template invoked by MudTable once per item. Every cell closure captures venta, so the
    /// action buttons act on that row's item.
    /// </summary>
    private RenderFragment RenderFila(VerVentasItemDTO venta) => builder =>
    {
        RenderCelda(builder, "Nº FACTURA", null, b =>
        {
            b.OpenElement(0, "strong");
            b.AddAttribute(1, "class", "color-primary");
            b.AddContent(2, venta.NumeroFactura);
            b.CloseElement();
        });

        RenderCelda(builder, "Fecha", null, b =>
        {
            b.OpenElement(0, "span");
            // Formats with a 24-hour clock and a four-digit year, for example 05/03/2024 14:07.
            // The current culture supplies only the digits.
            b.AddContent(1, venta.FechaVenta.ToString("dd/MM/yyyy HH:mm"));
            b.CloseElement();
        });

        // The visible name is truncated by CSS, and the tooltip repeats the full ClienteNombre on
        // hover.
        RenderCelda(builder, "Cliente", null, b =>
        {
            b.OpenComponent<MudTooltip>(0);
            b.AddComponentParameter(1, "Text", venta.ClienteNombre);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(t =>
            {
                t.OpenElement(0, "span");
                t.AddAttribute(1, "class", "font-weight-bold d-inline-block text-truncate app-filter-input");
                t.AddContent(2, venta.ClienteNombre);
                t.CloseElement();
            }));
            b.CloseComponent();
        });

        RenderCelda(builder, "Tipo Doc.", null, b =>
            RenderChip(b, Color.Default, Variant.Outlined, null, c => c.AddContent(0, venta.TipoDocumento)));

        // Only the three exact uppercase values get a colored chip with a symbol prefix. Any other
        // value, including different casing, is shown raw in a default chip.
        RenderCelda(builder, "Estado Venta", null, b =>
        {
            switch (venta.EstadoVenta)
            {
                case "COMPLETADA":
                    RenderChip(b, Color.Success, Variant.Filled, null, c => c.AddContent(0, "\u2714\uFE0F Completada"));
                    break;
                case "ANULADA":
                    RenderChip(b, Color.Dark, Variant.Filled, null, c => c.AddContent(0, "\u274C Anulada"));
                    break;
                case "DEVUELTA":
                    RenderChip(b, Color.Warning, Variant.Filled, null, c => c.AddContent(0, "\u21A9\uFE0F Devuelta"));
                    break;
                default:
                    RenderChip(b, Color.Default, Variant.Filled, null, c => c.AddContent(0, venta.EstadoVenta));
                    break;
            }
        });

        RenderCelda(builder, "Total Venta", "text-right", b =>
        {
            b.OpenComponent<MudText>(0);
            b.AddComponentParameter(1, "Typo", Typo.body2);
            b.AddComponentParameter(2, "Class", "app-text-bold color-primary");
            b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(0, venta.TotalFinal.ToBaseCurrencyFormat())));
            b.CloseComponent();
        });

        RenderCelda(builder, "Pagado", "text-right text-success font-weight-bold", b =>
            b.AddContent(0, venta.MontoPagado.ToBaseCurrencyFormat()));

        // Highlighted in error color only when something is still owed. Zero or negative amounts
        // use the default color.
        RenderCelda(builder, "Pendiente", "text-right", b =>
        {
            b.OpenComponent<MudText>(0);
            b.AddComponentParameter(1, "Typo", Typo.body2);
            b.AddComponentParameter(2, "Color", venta.MontoPendiente > 0m ? Color.Error : Color.Default);
            b.AddComponentParameter(3, "Class", "app-text-bold");
            b.AddAttribute(4, "ChildContent", (RenderFragment)(t => t.AddContent(0, venta.MontoPendiente.ToBaseCurrencyFormat())));
            b.CloseComponent();
        });

        // Same pattern as Estado Venta: four recognized payment states each get a color, and
        // unknown values fall through to a neutral chip showing the raw text.
        RenderCelda(builder, "Estado Pago", null, b =>
        {
            switch (venta.EstadoPago)
            {
                case "PAGADO":
                    RenderChip(b, Color.Success, Variant.Outlined, null, c => c.AddContent(0, "PAGADO"));
                    break;
                case "PARCIAL":
                    RenderChip(b, Color.Warning, Variant.Outlined, null, c => c.AddContent(0, "PARCIAL"));
                    break;
                case "PENDIENTE":
                    RenderChip(b, Color.Error, Variant.Outlined, null, c => c.AddContent(0, "PENDIENTE"));
                    break;
                case "ANULADA":
                    RenderChip(b, Color.Dark, Variant.Outlined, null, c => c.AddContent(0, "ANULADA"));
                    break;
                default:
                    RenderChip(b, Color.Default, Variant.Outlined, null, c => c.AddContent(0, venta.EstadoPago));
                    break;
            }
        });

        RenderCelda(builder, "Vencimiento", null, b => RenderVencimiento(b, venta));

        RenderCelda(builder, "Cajero", null, b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "text-caption");
            b.AddContent(2, venta.UsuarioNombre);
            b.CloseElement();
        });

        // The action cell stops click propagation so pressing a button does not also fire
        // OnRowClick and change the selection.
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", "Acciones");
        builder.AddComponentParameter(2, "Class", "text-right");
        builder.AddEventStopPropagationAttribute(3, "onclick", true);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudStack>(0);
            b.AddComponentParameter(1, "Row", true);
            b.AddComponentParameter(2, "Justify", (Justify?)Justify.FlexEnd);
            b.AddComponentParameter(3, "Spacing", 0);
            b.AddAttribute(4, "ChildContent", (RenderFragment)(s =>
            {
                // Print is always offered. Abono and prórroga require an outstanding balance on a
                // non-annulled sale, and annul requires only that the sale is not already
                // annulled. For example, an ANULADA sale with 50 pending shows print only, while a
                // DEVUELTA sale with 0 pending shows print and annul.
                RenderBotonAccion(s, IconoImprimir, Color.Primary, "Imprimir Ticket", () => OnImprimirTicket.InvokeAsync(venta));
                if (venta.MontoPendiente > 0m && venta.EstadoVenta != "ANULADA")
                {
                    RenderBotonAccion(s, IconoAbonar, Color.Success, "Registrar Abono", () => OnAbonarVenta.InvokeAsync(venta));
                    RenderBotonAccion(s, IconoProrroga, Color.Info, "Otorgar Prórroga", () => OnProrrogaVenta.InvokeAsync(venta));
                }
                if (venta.EstadoVenta != "ANULADA")
                {
                    RenderBotonAccion(s, IconoAnular, Color.Error, "Anular Venta", () => OnAnularVenta.InvokeAsync(venta));
                }
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// With no due date the cell shows a muted dash. Otherwise it stacks the date over a status
    /// badge chosen by EstadoVencimiento.
    /// </summary>
    private static void RenderVencimiento(RenderTreeBuilder builder, VerVentasItemDTO venta)
    {
        if (!venta.FechaVencimiento.HasValue)
        {
            RenderTextoApagado(builder, "—");
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "text-caption");
        builder.AddContent(4, venta.FechaVencimiento.Value.ToString("dd/MM/yyyy"));
        builder.CloseElement();

        // A missing day count becomes 0, so a status without DiasVencimiento renders as "(0 d)".
        var dias = venta.DiasVencimiento.GetValueOrDefault();
        switch (venta.EstadoVencimiento)
        {
            // Overdue counts are shown as absolute values. For example, DiasVencimiento -5 renders
            // "Vencido (5 d)", while the POR_VENCER and AL_DIA counts are printed as given.
            case "VENCIDO":
                RenderChip(builder, Color.Error, Variant.Filled, "ma-0 py-0 text-caption font-weight-bold",
                    c => c.AddContent(0, $"Vencido ({Math.Abs(dias)} d)"));
                break;
            case "POR_VENCER":
                RenderChip(builder, Color.Warning, Variant.Filled, "ma-0 py-0 text-caption font-weight-bold",
                    c => c.AddContent(0, $"Por vencer ({dias} d)"));
                break;
            case "AL_DIA":
                RenderChip(builder, Color.Success, Variant.Outlined, "ma-0 py-0 text-caption",
                    c => c.AddContent(0, $"Al día ({dias} d)"));
                break;
            case "PAGADO":
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "text-caption text-success");
                builder.AddContent(7, "Pagado");
                builder.CloseElement();
                break;
            // Any unrecognized status keeps the date but shows a muted dash instead of a badge.
            default:
                RenderTextoApagado(builder, "—");
                break;
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shared muted caption used for absent values in the due-date column.
    /// </summary>
    private static void RenderTextoApagado(RenderTreeBuilder builder, string texto)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "text-caption u-text-muted");
        builder.AddContent(2, texto);
        builder.CloseElement();
    }

    /// <summary>
    /// DataLabel gives MudTable the label it shows beside the cell in its stacked small-screen
    /// layout. The optional class is only set when non-null so MudTd keeps its defaults.
    /// </summary>
    private static void RenderCelda(RenderTreeBuilder builder, string etiqueta, string? clase, RenderFragment contenido)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", etiqueta);
        if (clase != null)
        {
            builder.AddComponentParameter(2, "Class", clase);
        }
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
    }

    /// <summary>
    /// Small chip used for every status badge. The string type argument is the chip's value type,
    /// and no value is assigned, so the chip is display only.
    /// </summary>
    private static void RenderChip(RenderTreeBuilder builder, Color color, Variant variant, string? clase, RenderFragment contenido)
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Size", (Size?)Size.Small);
        builder.AddComponentParameter(2, "Color", (Color?)color);
        builder.AddComponentParameter(3, "Variant", (Variant?)variant);
        if (clase != null)
        {
            builder.AddComponentParameter(4, "Class", clase);
        }
        builder.AddAttribute(5, "ChildContent", contenido);
        builder.CloseComponent();
    }

    /// <summary>
    /// Creating the callback with this as receiver re-renders the table after the parent's handler
    /// completes, so button visibility reflects updated row data once the parent refreshes Ventas.
    /// </summary>
    private void RenderBotonAccion(RenderTreeBuilder builder, string icono, Color color, string titulo, Func<Task> accion)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icono);
        builder.AddComponentParameter(2, "Size", Size.Small);
        builder.AddComponentParameter(3, "Color", color);
        builder.AddComponentParameter(4, "Title", titulo);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shown by MudTable in place of rows when Ventas is empty, including after a filter that
    /// matches nothing.
    /// </summary>
    private void RenderSinRegistros(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "obbetix-compras-empty-state");

        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", IconoSinVentas);
        builder.AddComponentParameter(4, "Size", Size.Large);
        builder.AddComponentParameter(5, "Class", "mb-2 u-text-muted");
        builder.CloseComponent();

        builder.OpenComponent<MudText>(6);
        builder.AddComponentParameter(7, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(8, "Class", "app-text-bold");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b => b.AddContent(0, "No se encontraron ventas")));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(10);
        builder.AddComponentParameter(11, "Typo", Typo.caption);
        builder.AddComponentParameter(12, "Class", "u-text-muted");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Ajuste los filtros de búsqueda o registre una nueva venta en el Punto de Venta.")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Left side holds the page-size selector and right side holds the "Página X de Y" text and the
    /// four navigation buttons.
    /// </summary>
    private void RenderPaginacion(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex align-center justify-space-between pa-2 bg-surface border-t");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "d-flex align-center gap-2");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "text-caption u-text-muted");
        builder.AddContent(26, "Filas por página:");
        builder.CloseElement();

        // The options are fixed at 10, 25, 50 and 100. The selected value always comes from
        // Filtro.TamanoPagina, so it changes only after the parent applies the new size.
        builder.OpenComponent<MudSelect<int>>(27);
        builder.AddComponentParameter(28, "Value", Filtro.TamanoPagina);
        builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<int>(this, HandleTamanoPaginaCambiado));
        builder.AddComponentParameter(30, "Dense", true);
        builder.AddComponentParameter(31, "Margin", Margin.Dense);
        builder.AddComponentParameter(32, "Variant", Variant.Outlined);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(b =>
        {
            foreach (var tamano in new[] { 10, 25, 50, 100 })
            {
                b.OpenComponent<MudSelectItem<int>>(0);
                b.AddComponentParameter(1, "Value", tamano);
                b.AddAttribute(2, "ChildContent", (RenderFragment)(i => i.AddContent(0, tamano.ToString())));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "d-flex align-center gap-1");
        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "text-caption u-text-muted mr-3");
        // Page and total come from the parent's filter and count. With zero records this reads
        // "Página 1 de 0 (0 ventas)", because TotalPaginas is 0.
        builder.AddContent(38, $"Página {Filtro.Pagina} de {TotalPaginas} ({TotalRegistros} ventas)");
        builder.CloseElement();

        // Navigation is disabled at the range ends and also while IsLoading is true. The lambdas
        // read Filtro.Pagina at click time, and CambiarPagina re-checks the range anyway.
        RenderBotonPagina(builder, IconoPrimeraPagina, Filtro.Pagina <= 1 || IsLoading, () => CambiarPagina(1), "Primera página");
        RenderBotonPagina(builder, IconoPaginaAnterior, Filtro.Pagina <= 1 || IsLoading, () => CambiarPagina(Filtro.Pagina - 1), "Página anterior");
        RenderBotonPagina(builder, IconoPaginaSiguiente, Filtro.Pagina >= TotalPaginas || IsLoading, () => CambiarPagina(Filtro.Pagina + 1), "Página siguiente");
        RenderBotonPagina(builder, IconoUltimaPagina, Filtro.Pagina >= TotalPaginas || IsLoading, () => CambiarPagina(TotalPaginas), "Última página");

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shared builder for the four navigation buttons. It reuses the same sequence numbers for each
    /// call because every call emits an identical frame structure.
    /// </summary>
    private void RenderBotonPagina(RenderTreeBuilder builder, string icono, bool deshabilitado, Func<Task> accion, string titulo)
    {
        builder.OpenComponent<MudIconButton>(40);
        builder.AddComponentParameter(41, "Icon", icono);
        builder.AddComponentParameter(42, "Size", Size.Small);
        builder.AddComponentParameter(43, "Disabled", deshabilitado);
        builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
        builder.AddComponentParameter(45, "Title", titulo);
        builder.CloseComponent();
    }
}
