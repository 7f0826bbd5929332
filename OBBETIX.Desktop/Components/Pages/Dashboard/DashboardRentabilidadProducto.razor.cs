/*
 * Renders one dashboard section from the Data parameter. When Data is null it renders nothing;
 * otherwise it renders a two-item MudGrid whose items get their content from RenderTopProductos
 * and RenderColumnaLateral. Each helper builds a card by hand with RenderTreeBuilder calls,
 * reading rows from the DTO's TopProductosPorUtilidad, TopCategorias and TopClientes collections
 * and formatting every amount with ToBaseCurrencyFormat. The component keeps no state besides the
 * parameter, so each render shows whatever Data holds at that moment.
 */
namespace OBBETIX.Desktop.Components.Pages.Dashboard
{
    using OBBETIX.Desktop.Extensions;
    using OBBETIX.StoreLogic.DTOs.Reportes.Dashboard;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using MudBlazor;
    using System.Linq;

    /// <summary>
    /// Sección C: Rentabilidad por producto, categorías y clientes del dashboard comercial.
    /// Layout: tabla de ranking de productos (lg:8) + columna lateral con categorías y clientes (lg:4).
    /// </summary>
    public class DashboardRentabilidadProducto : ComponentBase
    {
        /// <summary>
        /// Raw SVG path markup passed as the Icon parameter of the clients header MudIcon, in place
        /// of the Icons.Material constants that the other two headers use.
        /// </summary>
        private const string IconoClientes =
            "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 5.9c1.16 0 2.1.94 2.1 2.1s-.94 2.1-2.1 2.1S9.9 9.16 9.9 8s.94-2.1 2.1-2.1m0 9c2.97 0 6.1 1.46 6.1 2.1v1.1H5.9V17c0-.64 3.13-2.1 6.1-2.1M12 4C9.79 4 8 5.79 8 8s1.79 4 4 4 4-1.79 4-4-1.79-4-4-4zm0 9c-2.67 0-8 1.34-8 4v3h16v-3c0-2.66-5.33-4-8-4z\"/>";

        /// <summary>
        /// Inserted verbatim with AddMarkupContent. It declares seven columns, and each row in
        /// RenderTopProductos opens exactly seven td elements in the same order, so adding or
        /// removing a column means changing both places.
        /// </summary>
        private const string EncabezadoTablaProductos =
            "<thead><tr><th>#</th>\n" +
            "<th>Producto</th>\n" +
            "<th class=\"text-right\">Unidades</th>\n" +
            "<th class=\"text-right\">Ingreso</th>\n" +
            "<th class=\"text-right\">CMV</th>\n" +
            "<th class=\"text-right\">Utilidad $</th>\n" +
            "<th class=\"text-right\">Margen %</th></tr></thead>\n";

        /// <summary>
        /// ViewModel de rentabilidad de productos, categorías y clientes del período seleccionado.
        /// </summary>
        [Parameter]
        public DashboardRentabilidadProductoDTO? Data { get; set; }

        /// <summary>
        /// Only positions 1 to 3 get a highlight modifier. Any other position, including 0 or
        /// negative, gets an empty string, so the cell keeps only the base obbetix-ranking-pos
        /// class.
        /// </summary>
        private static string GetPosClass(int pos) => pos switch
        {
            1 => "obbetix-ranking-pos--1",
            2 => "obbetix-ranking-pos--2",
            3 => "obbetix-ranking-pos--3",
            _ => ""
        };

        /// <summary>
        /// Blazor uses the literal sequence numbers given to each builder call to match frames
        /// between renders, so they must stay fixed constants; new calls need new numbers rather
        /// than a renumbering of existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // While Data is null nothing is emitted, not even an empty grid, so the section simply
            // disappears until the DTO arrives.
            if (Data != null)
            {
                __builder.OpenComponent<MudGrid>(0);
                __builder.AddComponentParameter(1, "Spacing", 2);
                __builder.AddComponentParameter(2, "Class", "mb-3");
                // The grid content is a lambda fragment that MudGrid invokes when it renders its
                // children, not during this method's own pass.
                __builder.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
                {
                    // ── Top Productos por Utilidad ──
                    grid.OpenComponent<MudItem>(4);
                    // xs=12 gives each item the full row on narrow screens, so the products table
                    // and the side column stack vertically below the lg breakpoint.
                    grid.AddComponentParameter(5, "xs", 12);
                    grid.AddComponentParameter(6, "lg", 8);
                    // The method group becomes a RenderFragment that MudItem calls with its own
                    // builder, which is why both helpers start their sequence numbers again at 0.
                    grid.AddAttribute(7, "ChildContent", (RenderFragment)RenderTopProductos);
                    grid.CloseComponent();
                    grid.AddMarkupContent(8, "\n");

                    // ── Columna lateral: Categorías + Clientes ──
                    grid.OpenComponent<MudItem>(9);
                    grid.AddComponentParameter(10, "xs", 12);
                    grid.AddComponentParameter(11, "lg", 4);
                    grid.AddAttribute(12, "ChildContent", (RenderFragment)RenderColumnaLateral);
                    grid.CloseComponent();
                }));
                __builder.CloseComponent();
            }
        }

        private void RenderTopProductos(RenderTreeBuilder builder)
        {
            // The null-forgiving operator relies on this method being handed out only inside the
            // Data != null branch of BuildRenderTree.
            var data = Data!;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "obbetix-panel-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "obbetix-panel-header");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "obbetix-panel-title");
            builder.OpenComponent<MudIcon>(6);
            builder.AddComponentParameter(7, "Icon", Icons.Material.Filled.TrendingUp);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            builder.AddComponentParameter(9, "Size", Size.Small);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\n");
            builder.AddMarkupContent(11, "<span>Top Productos por Utilidad Bruta Real</span>");
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n");
            builder.AddMarkupContent(13, "<span class=\"u-text-muted font-size-xs\">Ordenado por Ganancia Neta $</span>");
            builder.CloseElement();

            // The panel header above is always shown; only the body switches between the table and
            // the empty-state block.
            if (data.TopProductosPorUtilidad.Any())
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "table-responsive");
                builder.OpenElement(16, "table");
                builder.AddAttribute(17, "class", "obbetix-ranking-table");
                builder.AddMarkupContent(18, EncabezadoTablaProductos);
                builder.OpenElement(19, "tbody");
                // Every product in the list gets a row with no cap, unlike categories and clients.
                // Rows carry no key, so Blazor matches them by position across renders.
                foreach (var p in data.TopProductosPorUtilidad)
                {
                    builder.OpenElement(20, "tr");

                    builder.OpenElement(21, "td");
                    builder.OpenElement(22, "span");
                    // For example, Posicion 2 gives "obbetix-ranking-pos obbetix-ranking-pos--2".
                    // The displayed number is the DTO's Posicion, not the loop index, so both
                    // order and numbering come from the data.
                    builder.AddAttribute(23, "class", "obbetix-ranking-pos " + GetPosClass(p.Posicion));
                    builder.AddContent(24, p.Posicion);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(25, "td");
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "font-weight-bold");
                    // AddContent writes values as encoded text, unlike the AddMarkupContent calls
                    // that insert raw HTML, so a name containing angle brackets displays
                    // literally.
                    builder.AddContent(28, p.ProductoNombre);
                    builder.CloseElement();
                    builder.AddMarkupContent(29, "\n");
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "u-text-muted font-size-xs");
                    builder.AddContent(32, p.Categoria);
                    // Category and code share one muted line, e.g. a category "Bebidas" and code
                    // "A-100" render as "Bebidas • SKU: A-100".
                    builder.AddContent(33, " • SKU: ");
                    builder.AddContent(34, p.Codigo);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(35, "td");
                    builder.AddAttribute(36, "class", "text-right");
                    builder.AddContent(37, p.UnidadesVendidas);
                    builder.AddContent(38, " un.");
                    builder.CloseElement();

                    builder.OpenElement(39, "td");
                    builder.AddAttribute(40, "class", "text-right");
                    // Income, cost and profit columns all pass through the same
                    // ToBaseCurrencyFormat extension, so they display with one consistent format.
                    builder.AddContent(41, p.TotalIngreso.ToBaseCurrencyFormat());
                    builder.CloseElement();

                    builder.OpenElement(42, "td");
                    builder.AddAttribute(43, "class", "text-right text-warning");
                    builder.AddContent(44, p.TotalCMV.ToBaseCurrencyFormat());
                    builder.CloseElement();

                    builder.OpenElement(45, "td");
                    builder.AddAttribute(46, "class", "text-right font-weight-bold text-success");
                    builder.AddContent(47, p.UtilidadBruta.ToBaseCurrencyFormat());
                    builder.CloseElement();

                    builder.OpenElement(48, "td");
                    builder.AddAttribute(49, "class", "text-right");
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "obbetix-kpi-badge");
                    // F1 rounds to one decimal using the current culture: 23.456 becomes "23.5"
                    // and the next line appends "%", giving "23.5%"; cultures with a comma
                    // separator show "23,5%".
                    builder.AddContent(52, p.MargenBrutoPorcentaje.ToString("F1"));
                    builder.AddContent(53, "%");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                // Closes tbody, table and the table-responsive wrapper, in that order.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The empty branch uses its own sequence numbers, 54 to 65, so Blazor can tell it
                // apart from the table branch when the list switches between empty and non-empty.
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "app-chart-empty");
                builder.OpenComponent<MudIcon>(56);
                builder.AddComponentParameter(57, "Icon", Icons.Material.Filled.Inventory2);
                builder.AddComponentParameter(58, "Size", Size.Medium);
                builder.AddComponentParameter(59, "Class", "u-text-muted mb-1");
                builder.CloseComponent();
                builder.AddMarkupContent(60, "\n");
                builder.OpenComponent<MudText>(61);
                builder.AddComponentParameter(62, "Typo", Typo.caption);
                builder.AddComponentParameter(63, "Class", "u-text-muted");
                // A nested fragment for MudText's ChildContent, run by MudText with its own
                // builder.
                builder.AddAttribute(64, "ChildContent", (RenderFragment)(texto =>
                    texto.AddMarkupContent(65, "Sin ventas de productos registradas en este período")));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Closes the panel card opened at the top of the method, after whichever branch ran.
            builder.CloseElement();
        }

        private void RenderColumnaLateral(RenderTreeBuilder builder)
        {
            // Same reliance as in RenderTopProductos: this helper is only passed out when Data is
            // not null.
            var data = Data!;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "obbetix-panel-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "obbetix-panel-header");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "obbetix-panel-title");
            builder.OpenComponent<MudIcon>(6);
            builder.AddComponentParameter(7, "Icon", Icons.Material.Filled.Category);
            builder.AddComponentParameter(8, "Color", Color.Secondary);
            builder.AddComponentParameter(9, "Size", Size.Small);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\n");
            builder.AddMarkupContent(11, "<span>Top Categorías Rentables</span>");
            builder.CloseElement();
            builder.CloseElement();

            // With no categories nothing appears under this header; unlike the products and
            // clients blocks there is no empty message.
            if (data.TopCategorias.Any())
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "obbetix-legend-container mb-3");
                // Take(4) keeps at most the first four categories in the order the DTO supplies
                // them; with two entries both show, with ten only the first four.
                foreach (var cat in data.TopCategorias.Take(4))
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "obbetix-legend-item");
                    builder.OpenElement(16, "div");
                    builder.OpenElement(17, "span");
                    builder.AddAttribute(18, "class", "font-weight-bold");
                    builder.AddContent(19, cat.Categoria);
                    builder.CloseElement();
                    builder.AddMarkupContent(20, "\n");
                    builder.OpenElement(21, "span");
                    builder.AddAttribute(22, "class", "u-text-muted font-size-xs ml-1");
                    builder.AddContent(23, "(");
                    builder.AddContent(24, cat.UnidadesVendidas);
                    builder.AddContent(25, " un.)");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(26, "\n");
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "text-right");
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "font-weight-bold text-success");
                    builder.AddContent(31, cat.UtilidadEstimada.ToBaseCurrencyFormat());
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The clients header is emitted whether or not the categories list rendered, so both
            // headers always appear inside the same card.
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "obbetix-panel-header mt-2");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "obbetix-panel-title");
            builder.OpenComponent<MudIcon>(36);
            // Uses the SVG markup constant, since this header has no Icons.Material value.
            builder.AddComponentParameter(37, "Icon", IconoClientes);
            builder.AddComponentParameter(38, "Color", Color.Info);
            builder.AddComponentParameter(39, "Size", Size.Small);
            builder.CloseComponent();
            builder.AddMarkupContent(40, "\n");
            builder.AddMarkupContent(41, "<span>Mejores Clientes</span>");
            builder.CloseElement();
            builder.CloseElement();

            if (data.TopClientes.Any())
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "obbetix-legend-container");
                // Same four-item cap as the categories, taken in the order the DTO supplies.
                foreach (var cliente in data.TopClientes.Take(4))
                {
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "obbetix-legend-item");
                    builder.OpenElement(46, "span");
                    builder.AddAttribute(47, "class", "text-truncate font-weight-bold");
                    builder.AddContent(48, cliente.ClienteNombre);
                    builder.CloseElement();
                    builder.AddMarkupContent(49, "\n");
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "font-weight-bold");
                    builder.AddContent(52, cliente.TotalComprado.ToBaseCurrencyFormat());
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Raw markup placeholder shown only when TopClientes is empty.
                builder.AddMarkupContent(53,
                    "<div class=\"u-text-muted font-size-xs text-center py-2\">\n" +
                    "Sin compras con cliente identificado\n" +
                    "</div>");
            }

            // Closes the panel card opened at the start of the method, which wraps both the
            // categories and the clients blocks.
            builder.CloseElement();
        }
    }
}
