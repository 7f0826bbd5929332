/*
 * Renders a cash-flow summary as two side-by-side panels: income split by payment method and
 * expenses split by category. OnParametersSet projects the DTO's two lists into value and label
 * arrays held in fields, and BuildRenderTree emits a grid whose two items come from the shared
 * RenderPanel helper. Each panel shows a title, a chip with the formatted total, and then either a
 * donut chart of its arrays or an empty-state message. Nothing is rendered while Data is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using ZenvaRa.UI.Shared.Components.Charts;
using OBBETIX.StoreLogic.DTOs.Reportes.Dashboard;
using OBBETIX.Desktop.Extensions;

namespace OBBETIX.Desktop.Components.Pages.Dashboard;

public class DashboardFlujoCaja : ComponentBase
{
    /// <summary>
    /// Inline SVG markup passed to MudIcon's Icon parameter. Two are used for the panel headers and
    /// one for the empty state.
    /// </summary>
    private const string IngresosIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";
    private const string EgresosIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 2v20c-5.07-.5-9-4.79-9-10s3.93-9.5 9-10zm2.03 0v8.99H22c-.47-4.74-4.24-8.52-8.97-8.99zm0 11.01V22c4.74-.47 8.5-4.25 8.97-8.99h-8.97z\"/>";
    private const string EmptyChartIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g enable-background=\"new\"><g><path d=\"M12,2C6.5,2,2,6.5,2,12s4.5,10,10,10s10-4.5,10-10S17.5,2,12,2z M13,4.07c3.61,0.45,6.48,3.33,6.93,6.93H13V4.07z M4,12 c0-4.06,3.07-7.44,7-7.93v15.87C7.07,19.44,4,16.06,4,12z M13,19.93V13h6.93C19.48,16.61,16.61,19.48,13,19.93z\"/></g></g></g>";

    [Parameter] public DashboardFlujoCajaDTO? Data { get; set; }

    /// <summary>
    /// Paired arrays where index i of a data array matches index i of its labels array, because
    /// both come from the same list in the same order. They start empty, so RenderPanel never
    /// receives null arrays.
    /// </summary>
    private double[] _ingresosData = Array.Empty<double>();
    private string[] _ingresosLabels = Array.Empty<string>();
    private double[] _egresosData = Array.Empty<double>();
    private string[] _egresosLabels = Array.Empty<string>();

    protected override void OnParametersSet()
    {
        // If Data goes back to null, the arrays keep their previous contents. That has no visible
        // effect because BuildRenderTree then renders nothing.
        if (Data != null)
        {
            // Amounts are cast to double because the chart receives its values as a double array.
            _ingresosData = Data.IngresosPorFormaPago.Select(x => (double)x.Monto).ToArray();
            _ingresosLabels = Data.IngresosPorFormaPago.Select(x => x.FormaPago).ToArray();

            _egresosData = Data.EgresosPorCategoria.Select(x => (double)x.Monto).ToArray();
            _egresosLabels = Data.EgresosPorCategoria.Select(x => x.Categoria).ToArray();
        }
    }

    /// <summary>
    /// The tree is built by hand, so each sequence number must stay fixed for its position.
    /// Blazor's diff uses these numbers to match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Data == null)
        {
            return;
        }

        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddComponentParameter(2, "Class", "mb-3");
        // Each RenderFragment lambda gets its own builder, and sequence numbers restart inside it.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
        {
            // RenderPanel uses sequence through sequence+3. Starting the panels at 4 and 8 gives
            // ranges 4–7 and 8–11, which do not overlap.
            RenderPanel(grid, 4, IngresosIcon, Color.Success, "Ingresos por Forma de Pago",
                Data.TotalIngresos.ToBaseCurrencyFormat(), _ingresosData, _ingresosLabels,
                "Sin ingresos registrados en el período");

            RenderPanel(grid, 8, EgresosIcon, Color.Warning, "Egresos por Categoría",
                Data.TotalEgresos.ToBaseCurrencyFormat(), _egresosData, _egresosLabels,
                "Sin egresos registrados en el período");
        }));
        builder.CloseComponent();
    }

    private static void RenderPanel(RenderTreeBuilder builder, int sequence, string icon, Color color,
        string title, string total, double[] chartData, string[] chartLabels, string emptyText)
    {
        builder.OpenComponent<MudItem>(sequence);
        // Each item spans all 12 columns on extra-small screens and 6 columns from medium up. On
        // wider screens this puts the two panels in one row.
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddComponentParameter(sequence + 2, "md", 6);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenElement(0, "div");
            item.AddAttribute(1, "class", "obbetix-panel-card");

            item.OpenElement(2, "div");
            item.AddAttribute(3, "class", "obbetix-panel-header");

            item.OpenElement(4, "div");
            item.AddAttribute(5, "class", "obbetix-panel-title");
            item.OpenComponent<MudIcon>(6);
            item.AddComponentParameter(7, "Icon", icon);
            item.AddComponentParameter(8, "Color", color);
            item.AddComponentParameter(9, "Size", Size.Small);
            item.CloseComponent();
            // Inserts a space between the icon and the title text.
            item.AddMarkupContent(10, " ");
            item.OpenElement(11, "span");
            item.AddContent(12, title);
            item.CloseElement();
            item.CloseElement();

            item.OpenComponent<MudChip<string>>(13);
            item.AddComponentParameter(14, "Size", (Size?)Size.Small);
            item.AddComponentParameter(15, "Variant", (Variant?)Variant.Text);
            item.AddComponentParameter(16, "Color", (Color?)color);
            item.AddComponentParameter(17, "Class", "ma-0");
            item.AddAttribute(18, "ChildContent", (RenderFragment)(chip =>
            {
                // The chip shows the already formatted total string after a fixed prefix.
                chip.AddMarkupContent(0, "Total: ");
                chip.AddContent(1, total);
            }));
            item.CloseComponent();

            item.CloseElement();

            // The chart appears only when the values add up to more than zero. For example, [0, 0]
            // or an empty array shows the empty state, while [-5, 10] sums to 5 and draws the
            // chart.
            if (chartData.Any() && chartData.Sum() > 0d)
            {
                // The chart branch uses sequences 19–27 and the empty branch uses 28–37. Because
                // they differ, switching branches replaces the content instead of patching one
                // into the other.
                item.OpenComponent<AppPieChart>(19);
                item.AddComponentParameter(20, "Data", chartData);
                item.AddComponentParameter(21, "Labels", chartLabels);
                item.AddComponentParameter(22, "IsDonut", true);
                item.AddComponentParameter(23, "ShowCard", false);
                item.AddComponentParameter(24, "Height", "170px");
                item.AddComponentParameter(25, "ShowLegend", true);
                item.AddComponentParameter(26, "ShowLegendValues", true);
                item.AddComponentParameter(27, "ShowLegendPercentage", true);
                item.CloseComponent();
            }
            else
            {
                item.OpenElement(28, "div");
                item.AddAttribute(29, "class", "app-chart-empty");
                item.OpenComponent<MudIcon>(30);
                item.AddComponentParameter(31, "Icon", EmptyChartIcon);
                item.AddComponentParameter(32, "Size", Size.Medium);
                item.AddComponentParameter(33, "Class", "u-text-muted mb-1");
                item.CloseComponent();
                item.OpenComponent<MudText>(34);
                item.AddComponentParameter(35, "Typo", Typo.caption);
                item.AddComponentParameter(36, "Class", "u-text-muted");
                item.AddAttribute(37, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(0, emptyText);
                }));
                item.CloseComponent();
                item.CloseElement();
            }

            // Closes the outer panel-card div opened at the start of this fragment.
            item.CloseElement();
        }));
        builder.CloseComponent();
    }
}
