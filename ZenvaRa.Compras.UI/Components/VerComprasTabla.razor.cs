/*
 * Renders a table of purchases with a pagination footer, building the whole render tree in code.
 * The parent supplies the rows, the total count, a loading flag and a filter object that holds the
 * page, page size and sort state. This component never sorts, slices or reloads the rows itself.
 * Sorting, page changes and page-size changes are raised as callbacks, and the parent is expected
 * to reload and pass in new values. A row click stores the selected purchase locally and reports
 * it through CompraSeleccionadaChanged, which supports two-way binding of the selection. The
 * helpers AgregarEncabezado, AgregarCelda and AgregarBotonPagina add fixed offsets to a base
 * sequence number, so callers space their bases ten apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.UI.Components
{
    public class VerComprasTabla : ComponentBase
    {
        // ==========================================
        // PARÁMETROS
        // ==========================================
        [Parameter] public List<CompraItemDTO> Compras { get; set; } = new();
        /// <summary>
        /// Read for Pagina, RegistrosPorPagina, OrdenarPor and OrdenDescendente but never assigned
        /// here. Requested changes leave only through the event callbacks.
        /// </summary>
        [Parameter] public FiltroComprasDTO Filtro { get; set; } = new();

        // --- Estado y Paginación ---
        [Parameter] public CompraItemDTO? CompraSeleccionada { get; set; }
        [Parameter] public EventCallback<CompraItemDTO> CompraSeleccionadaChanged { get; set; }
        /// <summary>
        /// Count across all pages, not Compras.Count. It feeds TotalPaginas and the footer text.
        /// </summary>
        [Parameter] public int TotalRegistros { get; set; }
        /// <summary>
        /// Forwarded to the table's Loading flag and also disables all four page buttons.
        /// </summary>
        [Parameter] public bool IsLoading { get; set; } = false;

        // Eventos
        [Parameter] public EventCallback<string> OnOrdenar { get; set; }
        /// <summary>
        /// Raised with a 1-based page number, and only after CambiarPagina's range and no-change
        /// checks pass.
        /// </summary>
        [Parameter] public EventCallback<int> OnPaginaCambiada { get; set; }
        /// <summary>
        /// Raised only when the chosen size differs from Filtro.RegistrosPorPagina.
        /// </summary>
        [Parameter] public EventCallback<int> OnTamanoPaginaCambiado { get; set; }

        // ==========================================
        // VARIABLES Y FORMATOS
        // ==========================================
        private const string IconoFlechaAbajo = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 12l-1.41-1.41L13 16.17V4h-2v12.17l-5.58-5.59L4 12l8 8 8-8z\"/>";
        private const string IconoFlechaArriba = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 12l1.41 1.41L11 7.83V20h2V7.83l5.58 5.59L20 12l-8-8-8 8z\"/>";
        private const string IconoSinRegistros = "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>";
        /// <summary>
        /// The four page-navigation icons, used in footer order: first, previous, next, last.
        /// </summary>
        private const string IconoPrimeraPagina = "<path d=\"M18.41 16.59L13.82 12l4.59-4.59L17 6l-6 6 6 6zM6 6h2v12H6z\"/><path d=\"M24 24H0V0h24v24z\" fill=\"none\"/>";
        private const string IconoPaginaAnterior = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
        private const string IconoPaginaSiguiente = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";
        private const string IconoUltimaPagina = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M5.59 7.41L10.18 12l-4.59 4.59L7 18l6-6-6-6zM16 6h2v12h-2z\"/>";

        /// <summary>
        /// The sizes offered in the rows-per-page select, in display order.
        /// </summary>
        private static readonly int[] TamanosPagina = { 10, 25, 50, 100 };

        /// <summary>
        /// Rounds up so a partial last page counts. For example, 53 records at 25 per page gives
        /// 2.12, so 3 pages. With 0 records the ceiling is 0 and Math.Max raises it to 1. A page
        /// size of zero or less skips the division and yields 1.
        /// </summary>
        private int TotalPaginas => Filtro.RegistrosPorPagina > 0
            ? Math.Max(1, (int)Math.Ceiling((double)TotalRegistros / Filtro.RegistrosPorPagina))
            : 1;

        /// <summary>
        /// Prefixes the amount with the purchase's own MonedaBase and formats it with two decimals
        /// and group separators from the current culture. The purchase is used only for its
        /// currency.
        /// </summary>
        private static string Fmt(decimal monto, CompraItemDTO compra)
        {
            return $"{compra.MonedaBase} {monto:N2}";
        }

        // Función para resaltar la fila si está seleccionada
        private string GetRowClass(CompraItemDTO item, int rowNumber)
        {
            // Every row gets the clickable class; the selected class is appended to it.
            var cls = "obbetix-compras-row-clickable";
            // Matches by IdCompra rather than by reference. The highlight therefore survives when
            // the parent reloads the list with new object instances.
            if (CompraSeleccionada != null && CompraSeleccionada.IdCompra == item.IdCompra)
            {
                cls += " obbetix-compras-row-selected";
            }
            return cls;
        }

        // ==========================================
        // MANEJADORES DE EVENTOS (UI)
        // ==========================================
        private async Task HandleRowClick(TableRowClickEventArgs<CompraItemDTO> args)
        {
            if (args.Item != null)
            {
                // Set before notifying the parent so the highlight can render even if the parent
                // does nothing with the callback.
                CompraSeleccionada = args.Item;
                await CompraSeleccionadaChanged.InvokeAsync(args.Item);
            }
        }

        private async Task SortBy(string columna)
        {
            await OnOrdenar.InvokeAsync(columna);
        }

        private async Task CambiarPagina(int nuevaPagina)
        {
            // Rejects pages below 1, pages past TotalPaginas and the current page. For example, on
            // page 3 of 3 the next button would ask for page 4, which is dropped. Those buttons
            // are also disabled at the edges.
            if (nuevaPagina >= 1 && nuevaPagina <= TotalPaginas && nuevaPagina != Filtro.Pagina)
            {
                await OnPaginaCambiada.InvokeAsync(nuevaPagina);
            }
        }

        private async Task HandleTamanoPaginaCambiado(int nuevoTamano)
        {
            // Suppresses the callback when the select reports the size that is already active.
            if (nuevoTamano != Filtro.RegistrosPorPagina)
            {
                await OnTamanoPaginaCambiado.InvokeAsync(nuevoTamano);
            }
        }

        /// <summary>
        /// Maps each purchase type to a chip colour; any other enum value falls back to Default.
        /// </summary>
        private static Color GetColorTipo(TipoCompra tipo) => tipo switch
        {
            TipoCompra.MERCANCIA => Color.Primary,
            TipoCompra.SERVICIO => Color.Info,
            TipoCompra.MATERIA_PRIMA => Color.Secondary,
            TipoCompra.ACTIVO_FIJO => Color.Tertiary,
            _ => Color.Default
        };

        // ==========================================
        // RENDERIZADO
        // ==========================================
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers here are fixed literals per position, which Blazor's diffing relies
            // on. The footer buttons later use bases 40 to 74, above the last literal, 33.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "compra-table-container");

            builder.OpenComponent<MudTable<CompraItemDTO>>(2);
            builder.AddComponentParameter(3, "Items", Compras);
            builder.AddComponentParameter(4, "Dense", true);
            builder.AddComponentParameter(5, "Hover", true);
            builder.AddComponentParameter(6, "Striped", true);
            builder.AddComponentParameter(7, "Elevation", 0);
            builder.AddComponentParameter(8, "FixedHeader", true);
            builder.AddComponentParameter(9, "Height", "100%");
            builder.AddComponentParameter(10, "Loading", IsLoading);
            // MudTable calls this for each row to get its CSS classes.
            builder.AddComponentParameter(11, "RowClassFunc", new Func<CompraItemDTO, int, string>(GetRowClass));
            // Created with this component as receiver, so this component re-renders after the
            // click is handled.
            builder.AddComponentParameter(12, "OnRowClick",
                EventCallback.Factory.Create<TableRowClickEventArgs<CompraItemDTO>>(this, HandleRowClick));
            builder.AddComponentParameter(13, "Class", "v2-table-header");
            // Render fragments are passed with AddAttribute because they are content parameters of
            // the table.
            builder.AddAttribute(14, "HeaderContent", (RenderFragment)RenderEncabezados);
            // For each item, the table gets a fragment that calls RenderFila with the row's
            // builder and that purchase.
            builder.AddAttribute(15, "RowTemplate",
                (RenderFragment<CompraItemDTO>)(compra => fila => RenderFila(fila, compra)));
            // Shown by the table when Items has no rows.
            builder.AddAttribute(16, "NoRecordsContent", (RenderFragment)RenderSinRegistros);
            builder.CloseComponent();

            // Pie de paginación
            builder.OpenElement(17, "div");
            // Footer row: the page-size select on the left and the page position and navigation
            // buttons on the right.
            builder.AddAttribute(18, "class", "d-flex align-center justify-space-between pa-2 bg-surface border-t");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "d-flex align-center gap-2");
            builder.AddMarkupContent(21, "<span class=\"text-caption u-text-muted\">Filas por página:</span>");
            builder.OpenComponent<MudSelect<int>>(22);
            // Value is always taken from Filtro, so the displayed size changes only after the
            // parent updates the filter.
            builder.AddComponentParameter(23, "Value", Filtro.RegistrosPorPagina);
            builder.AddComponentParameter(24, "ValueChanged",
                EventCallback.Factory.Create<int>(this, HandleTamanoPaginaCambiado));
            builder.AddComponentParameter(25, "Dense", true);
            builder.AddComponentParameter(26, "Margin", Margin.Dense);
            builder.AddComponentParameter(27, "Variant", Variant.Outlined);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)RenderOpcionesTamano);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "d-flex align-center gap-1");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "text-caption u-text-muted mr-3");
            // Because TotalPaginas has a floor of 1, an empty result reads "Página 1 de 1 (0
            // compras)".
            builder.AddContent(33, $"Página {Filtro.Pagina} de {TotalPaginas} ({TotalRegistros} compras)");
            builder.CloseElement();

            // Each flag disables two buttons: enPrimera for first and previous, enUltima for next
            // and last. Loading disables all four.
            var enPrimera = Filtro.Pagina <= 1 || IsLoading;
            var enUltima = Filtro.Pagina >= TotalPaginas || IsLoading;
            AgregarBotonPagina(builder, 40, IconoPrimeraPagina, enPrimera, () => CambiarPagina(1));
            // The lambdas read Filtro.Pagina when clicked, not when rendered.
            AgregarBotonPagina(builder, 50, IconoPaginaAnterior, enPrimera, () => CambiarPagina(Filtro.Pagina - 1));
            AgregarBotonPagina(builder, 60, IconoPaginaSiguiente, enUltima, () => CambiarPagina(Filtro.Pagina + 1));
            AgregarBotonPagina(builder, 70, IconoUltimaPagina, enUltima, () => CambiarPagina(TotalPaginas));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Ten header cells with bases ten apart. Their order must match the cells in RenderFila.
        /// Four are sortable; the sort key for the "Total" column is "TotalLanded".
        /// </summary>
        private void RenderEncabezados(RenderTreeBuilder builder)
        {
            AgregarEncabezado(builder, 0, null, Texto("N° Compra"));
            AgregarEncabezado(builder, 10, null, EncabezadoOrdenable("Fecha", "Fecha", "d-flex align-center cursor-pointer"));
            AgregarEncabezado(builder, 20, null, EncabezadoOrdenable("Proveedor", "Proveedor", "d-flex align-center cursor-pointer"));
            AgregarEncabezado(builder, 30, null, Texto("Tipo Compra"));
            AgregarEncabezado(builder, 40, "text-right", Texto("SubTotal"));
            AgregarEncabezado(builder, 50, "text-right", Texto("Costos Adicionales"));
            AgregarEncabezado(builder, 60, "text-right", EncabezadoOrdenable("TotalLanded", "Total", "d-flex align-center justify-end cursor-pointer"));
            AgregarEncabezado(builder, 70, "text-right", Texto("Pagado"));
            AgregarEncabezado(builder, 80, "text-right", EncabezadoOrdenable("Pendiente", "Pendiente", "d-flex align-center justify-end cursor-pointer"));
            AgregarEncabezado(builder, 90, null, Texto("Estado"));
        }

        /// <summary>
        /// Sequence secuencia+1 is reserved even when no class is given, so the content's sequence
        /// stays the same whether or not a class is set.
        /// </summary>
        private static void AgregarEncabezado(RenderTreeBuilder builder, int secuencia, string? clase, RenderFragment contenido)
        {
            builder.OpenComponent<MudTh>(secuencia);
            if (clase != null)
            {
                builder.AddComponentParameter(secuencia + 1, "Class", clase);
            }
            builder.AddAttribute(secuencia + 2, "ChildContent", contenido);
            builder.CloseComponent();
        }

        /// <summary>
        /// The whole header container is the click target, and each click only forwards the column
        /// key.
        /// </summary>
        private RenderFragment EncabezadoOrdenable(string columna, string titulo, string claseContenedor) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", claseContenedor);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortBy(columna)));
            builder.OpenElement(3, "span");
            builder.AddContent(4, titulo);
            builder.CloseElement();
            // An exact string comparison, so the arrow appears only when OrdenarPor equals the key
            // passed here.
            if (Filtro.OrdenarPor == columna)
            {
                builder.OpenComponent<MudIcon>(5);
                builder.AddComponentParameter(6, "Icon", Filtro.OrdenDescendente ? IconoFlechaAbajo : IconoFlechaArriba);
                builder.AddComponentParameter(7, "Size", Size.Small);
                builder.AddComponentParameter(8, "Class", "ml-1");
                builder.CloseComponent();
            }
            builder.CloseElement();
        };

        /// <summary>
        /// Each cell's content is a separate fragment, so sequence numbers inside it start again at
        /// 0.
        /// </summary>
        private void RenderFila(RenderTreeBuilder builder, CompraItemDTO compra)
        {
            AgregarCelda(builder, 0, "N° Compra", null, celda =>
            {
                celda.OpenComponent<MudTooltip>(0);
                // If NumeroFacturaProveedor is null, string concatenation treats it as empty and
                // the tooltip shows only the prefix.
                celda.AddComponentParameter(1, "Text", "Factura proveedor: " + compra.NumeroFacturaProveedor);
                celda.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
                {
                    contenido.OpenElement(0, "strong");
                    contenido.AddAttribute(1, "class", "color-primary");
                    contenido.AddContent(2, compra.NumeroCompra);
                    contenido.CloseElement();
                }));
                celda.CloseComponent();
            });

            AgregarCelda(builder, 10, "Fecha", null, celda =>
            {
                celda.OpenElement(0, "span");
                // Renders the date with a fixed day, month, year pattern rather than the culture's
                // default format.
                celda.AddContent(1, compra.FechaEmision.ToString("dd/MM/yyyy"));
                celda.CloseElement();
            });

            AgregarCelda(builder, 20, "Proveedor", null, celda =>
            {
                celda.OpenComponent<MudTooltip>(0);
                celda.AddComponentParameter(1, "Text", compra.ProveedorNombre);
                celda.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
                {
                    contenido.OpenElement(0, "span");
                    contenido.AddAttribute(1, "class", "font-weight-bold d-inline-block text-truncate app-filter-input");
                    contenido.AddContent(2, compra.ProveedorNombre);
                    contenido.CloseElement();
                }));
                celda.CloseComponent();
            });

            AgregarCelda(builder, 30, "Tipo Compra", null, celda =>
            {
                celda.OpenComponent<MudChip<string>>(0);
                celda.AddComponentParameter(1, "Size", Size.Small);
                celda.AddComponentParameter(2, "Variant", Variant.Outlined);
                celda.AddComponentParameter(3, "Color", GetColorTipo(compra.TipoCompra));
                // Shows the enum name with underscores turned into spaces, e.g. MATERIA_PRIMA
                // becomes "MATERIA PRIMA".
                celda.AddAttribute(4, "ChildContent", Texto(compra.TipoCompra.ToString().Replace('_', ' ')));
                celda.CloseComponent();
            });

            // The SubTotal column shows MontoTotalFactura.
            AgregarCelda(builder, 40, "SubTotal", "text-right", Texto(Fmt(compra.MontoTotalFactura, compra)));

            AgregarCelda(builder, 50, "Costos Adicionales", "text-right", celda =>
            {
                // Only a positive amount is shown, with a leading "+". Zero or a negative amount
                // shows a muted dash instead.
                if (compra.TotalCostosAdicionales > 0)
                {
                    celda.OpenElement(0, "span");
                    celda.AddAttribute(1, "class", "text-warning font-weight-bold");
                    celda.AddContent(2, "+");
                    celda.AddContent(3, Fmt(compra.TotalCostosAdicionales, compra));
                    celda.CloseElement();
                }
                else
                {
                    // Uses sequence 4 so this branch never shares a sequence number with the other
                    // branch's 0 to 3.
                    celda.AddMarkupContent(4, "<span class=\"text-caption u-text-muted\">—</span>");
                }
            });

            AgregarCelda(builder, 60, "Total", "text-right", celda =>
            {
                celda.OpenComponent<MudText>(0);
                celda.AddComponentParameter(1, "Typo", Typo.body2);
                celda.AddComponentParameter(2, "Class", "app-text-bold color-primary");
                // The Total column shows GranTotalLanded, matching the "TotalLanded" sort key.
                celda.AddAttribute(3, "ChildContent", Texto(Fmt(compra.GranTotalLanded, compra)));
                celda.CloseComponent();
            });

            AgregarCelda(builder, 70, "Pagado", "text-right text-success font-weight-bold", Texto(Fmt(compra.MontoPagado, compra)));

            AgregarCelda(builder, 80, "Pendiente", "text-right", celda =>
            {
                celda.OpenComponent<MudText>(0);
                celda.AddComponentParameter(1, "Typo", Typo.body2);
                // Any positive pending amount is drawn in the error colour; zero or less uses the
                // default colour.
                celda.AddComponentParameter(2, "Color", compra.MontoPendiente > 0 ? Color.Error : Color.Default);
                celda.AddComponentParameter(3, "Class", "app-text-bold");
                celda.AddAttribute(4, "ChildContent", Texto(Fmt(compra.MontoPendiente, compra)));
                celda.CloseComponent();
            });

            AgregarCelda(builder, 90, "Estado", null, ChipEstado(compra.EstadoCompra));
        }

        /// <summary>
        /// Offsets +0 to +3 from the base, so bases must be at least four apart. DataLabel is the
        /// column label that MudTable shows beside the value in its stacked layout on small
        /// screens.
        /// </summary>
        private static void AgregarCelda(RenderTreeBuilder builder, int secuencia, string etiqueta, string? clase, RenderFragment contenido)
        {
            builder.OpenComponent<MudTd>(secuencia);
            builder.AddComponentParameter(secuencia + 1, "DataLabel", etiqueta);
            if (clase != null)
            {
                builder.AddComponentParameter(secuencia + 2, "Class", clase);
            }
            builder.AddAttribute(secuencia + 3, "ChildContent", contenido);
            builder.CloseComponent();
        }

        /// <summary>
        /// Matches the exact status strings, including case and the accent. Null or any other value
        /// becomes a Warning chip reading "Pendiente".
        /// </summary>
        private static RenderFragment ChipEstado(string? estado) => builder =>
        {
            var (color, texto) = estado switch
            {
                "COMPLETA" => (Color.Success, "Completa"),
                "EN TRÁNSITO" => (Color.Info, "En tránsito"),
                "ANULADA" => (Color.Dark, "Anulada"),
                _ => (Color.Warning, "Pendiente")
            };

            builder.OpenComponent<MudChip<string>>(0);
            builder.AddComponentParameter(1, "Size", Size.Small);
            builder.AddComponentParameter(2, "Color", color);
            builder.AddComponentParameter(3, "Variant", Variant.Filled);
            builder.AddAttribute(4, "ChildContent", Texto(texto));
            builder.CloseComponent();
        };

        /// <summary>
        /// Icon, title and hint shown inside the table when there are no rows.
        /// </summary>
        private void RenderSinRegistros(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "obbetix-compras-empty-state");

            builder.OpenComponent<MudIcon>(2);
            builder.AddComponentParameter(3, "Icon", IconoSinRegistros);
            builder.AddComponentParameter(4, "Size", Size.Large);
            builder.AddComponentParameter(5, "Class", "mb-2 u-text-muted");
            builder.CloseComponent();

            builder.OpenComponent<MudText>(6);
            builder.AddComponentParameter(7, "Typo", Typo.subtitle1);
            builder.AddComponentParameter(8, "Class", "app-text-bold");
            builder.AddAttribute(9, "ChildContent", Texto("No se encontraron compras"));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(10);
            builder.AddComponentParameter(11, "Typo", Typo.caption);
            builder.AddComponentParameter(12, "Class", "u-text-muted");
            builder.AddAttribute(13, "ChildContent", Texto("Ajuste los filtros de búsqueda o registre una nueva compra."));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private static void RenderOpcionesTamano(RenderTreeBuilder builder)
        {
            // Each iteration reuses sequences 0 to 2, as loops do in Blazor. No keys are set, so
            // items are matched by position.
            foreach (var tamano in TamanosPagina)
            {
                builder.OpenComponent<MudSelectItem<int>>(0);
                builder.AddComponentParameter(1, "Value", tamano);
                builder.AddAttribute(2, "ChildContent", Texto(tamano.ToString()));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Uses offsets +0 to +4 from the base. Callers space their bases ten apart.
        /// </summary>
        private void AgregarBotonPagina(RenderTreeBuilder builder, int secuencia, string icono, bool deshabilitado, Func<Task> accion)
        {
            builder.OpenComponent<MudIconButton>(secuencia);
            builder.AddComponentParameter(secuencia + 1, "Icon", icono);
            builder.AddComponentParameter(secuencia + 2, "Size", Size.Small);
            builder.AddComponentParameter(secuencia + 3, "Disabled", deshabilitado);
            // Created with this component as receiver, so it re-renders after the page action
            // completes.
            builder.AddComponentParameter(secuencia + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps plain text in a single-frame fragment so it can be passed as ChildContent.
        /// </summary>
        private static RenderFragment Texto(string texto) => builder => builder.AddContent(0, texto);
    }
}
