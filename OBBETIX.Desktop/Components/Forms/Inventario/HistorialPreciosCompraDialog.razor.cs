/*
 * Loads a product's purchase price history once, turns it into summary figures, a chart and a
 * table, and lets the user pick a past final price to hand back to whoever opened the dialog.
 * OnInitializedAsync fills _historial, the four decimal metric fields, _series and _xAxisLabels,
 * then clears _loading. The render methods only read that state. BuildRenderTree builds the tree
 * by hand and gives MudDialog title, content and actions fragments, and small static helpers wrap
 * each MudBlazor component in its own region. Choosing a row closes the dialog with
 * DialogResult.Ok carrying that row's PrecioFinal, while the Cerrar button cancels it.
 */
using OBBETIX.Desktop.Extensions;
using OBBETIX.StoreLogic.DTOs.Abastecimiento;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.Desktop.Services.Abastecimiento;

namespace OBBETIX.Desktop.Components.Forms.Inventario
{
    public class HistorialPreciosCompraDialog : ComponentBase
    {
        /// <summary>
        /// The enclosing MudBlazor dialog host supplies this. SeleccionarPrecio and Cerrar use it
        /// to end the dialog, so the component must be opened through the dialog service.
        /// </summary>
        [CascadingParameter]
        public MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;

        [Inject]
        ISnackbar Snackbar { get; set; } = null!;

        [Inject]
        IAbastecimientoCrudService AbastecimientoCrudService { get; set; } = null!;

        [Parameter]
        public int IdProducto { get; set; }

        /// <summary>
        /// Passed unchanged to the history query together with IdProducto; null is accepted and
        /// forwarded as is.
        /// </summary>
        [Parameter]
        public int? IdPresentacion { get; set; }

        [Parameter]
        public decimal PrecioActual { get; set; }

        [Parameter]
        public string NombreProducto { get; set; } = string.Empty;

        [Parameter]
        public string DescripcionPresentacion { get; set; } = string.Empty;

        /// <summary>
        /// Starts true so the first render, before the history request completes, takes the spinner
        /// branch of RenderContenido.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Starts as an empty list rather than null, so RenderTitulo and RenderContenido can call
        /// Any() before loading ends or after a failed load.
        /// </summary>
        private List<HistorialPrecioCompraDTO> _historial = new();

        /// <summary>
        /// Both series come from the same ascending list as _xAxisLabels, so point i of each series
        /// lines up with label i.
        /// </summary>
        private List<ChartSeries<double>> _series = new();
        private string[] _xAxisLabels = Array.Empty<string>();

        /// <summary>
        /// Recomputed on every read, so each render of RenderDetalle sorts and copies the list
        /// again. The table shows the newest purchase first, while the chart runs from oldest to
        /// newest.
        /// </summary>
        private List<HistorialPrecioCompraDTO> _historialOrdenadoDescendente =>
            _historial.OrderByDescending(h => h.FechaCompra).ToList();

        /// <summary>
        /// These four are set only when the history is non-empty and are read only in the data
        /// branch of RenderContenido, so their zero defaults never reach the screen.
        /// </summary>
        private decimal _ultimoPrecioFinal;
        private decimal _precioMinimo;
        private decimal _precioMaximo;
        private decimal _precioPromedio;

        protected override async Task OnInitializedAsync()
        {
            _loading = true;
            try
            {
                // If this call throws, _historial keeps its empty initial list, so the empty-state
                // alert appears after the error snackbar.
                _historial = await AbastecimientoCrudService.GetHistorialPreciosCompraAsync(IdProducto, IdPresentacion);

                if (_historial.Any())
                {
                    // OrderBy is stable, so purchases that share a FechaCompra keep the service's
                    // order, and the last of them becomes the latest price below.
                    var historialAscendente = _historial.OrderBy(h => h.FechaCompra).ToList();

                    // Calcular Métricas
                    _ultimoPrecioFinal = historialAscendente.Last().PrecioFinal;
                    // Min, max and average run over the unsorted list, since order does not change
                    // them.
                    _precioMinimo = _historial.Min(h => h.PrecioFinal);
                    _precioMaximo = _historial.Max(h => h.PrecioFinal);
                    // Math.Round with two digits uses banker's rounding by default: an average of
                    // 10.125 becomes 10.12, and 10.135 becomes 10.14.
                    _precioPromedio = Math.Round(_historial.Average(h => h.PrecioFinal), 2);

                    // Configurar Gráfico (Cronológico ascendente)
                    _xAxisLabels = historialAscendente.Select(h => h.FechaCompra.ToString("dd/MM/yy")).ToArray();
                    // Labels use a two-digit year, so several purchases on one day give repeated
                    // labels. Prices are cast from decimal to double because MudChart plots double
                    // data.
                    _series = new List<ChartSeries<double>>
                    {
                        new ChartSeries<double>
                        {
                            Name = "Precio Final (Landed Cost)",
                            Data = historialAscendente.Select(h => (double)h.PrecioFinal).ToArray()
                        },
                        new ChartSeries<double>
                        {
                            Name = "Precio Proveedor (Base)",
                            Data = historialAscendente.Select(h => (double)h.PrecioProveedor).ToArray()
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown in the snackbar, and the finally block still ends
                // the loading state.
                Snackbar.Add("Error al cargar el historial: " + ex.Message, Severity.Error);
            }
            finally
            {
                // Runs on both success and failure so the spinner cannot stay up. Blazor
                // re-renders once OnInitializedAsync finishes, which switches RenderContenido to
                // the empty branch or the data branch.
                _loading = false;
            }
        }

        /// <summary>
        /// Selecciona un precio histórico y cierra el diálogo retornando el valor
        /// </summary>
        private void SeleccionarPrecio(decimal precioFinal)
        {
            // Cerramos el modal devolviendo el precio final elegido
            MudDialog.Close(DialogResult.Ok(precioFinal));
        }

        /// <summary>
        /// Opens a row's ad link with the MAUI Launcher, which passes the URI to the operating
        /// system's default handler.
        /// </summary>
        private async Task AbrirEnlace(string url)
        {
            // Returns quietly for blank input, so no Uri is built and no snackbar is shown.
            if (string.IsNullOrWhiteSpace(url))
                return;

            try
            {
                if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    url = "https://" + url;
                }

                // new Uri throws UriFormatException for text that is still not a valid absolute
                // URI. That error, and any launcher failure, is caught below and shown as a
                // warning snackbar rather than an error.
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                Snackbar.Add("No se pudo abrir el enlace: " + ex.Message, Severity.Warning);
            }
        }

        /// <summary>
        /// Cancel gives the caller a canceled DialogResult, unlike the Ok result that
        /// SeleccionarPrecio returns.
        /// </summary>
        private void Cerrar()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// These constants hold raw SVG path markup. They are passed as the Icon parameter to
        /// MudIcon, MudIconButton and MudButton instead of MudBlazor's built-in icon constants.
        /// </summary>
        private const string IconoGrafico = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3.5 18.49l6-6.01 4 4L22 6.92l-1.41-1.41-7.09 7.97-4-4L2 16.99z\"/>";
        private const string IconoEtiqueta = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"m21.41 11.58-9-9C12.05 2.22 11.55 2 11 2H4c-1.1 0-2 .9-2 2v7c0 .55.22 1.05.59 1.42l9 9c.36.36.86.58 1.41.58.55 0 1.05-.22 1.41-.59l7-7c.37-.36.59-.86.59-1.41 0-.55-.23-1.06-.59-1.42zM5.5 7C4.67 7 4 6.33 4 5.5S4.67 4 5.5 4 7 4.67 7 5.5 6.33 7 5.5 7z\"/>";
        private const string IconoBaja = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 18l2.29-2.29-4.88-4.88-4 4L2 7.41 3.41 6l6 6 4-4 6.3 6.29L22 12v6z\"/>";
        private const string IconoAlza = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 6l2.29 2.29-4.88 4.88-4-4L2 16.59 3.41 18l6-6 4 4 6.3-6.29L22 12V6z\"/>";
        private const string IconoSumatoria = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 4H6v2l6.5 6L6 18v2h12v-3h-7l5-5-5-5h7z\"/>";
        private const string IconoTendencia = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M23,8c0,1.1-0.9,2-2,2c-0.18,0-0.35-0.02-0.51-0.07l-3.56,3.55C16.98,13.64,17,13.82,17,14c0,1.1-0.9,2-2,2s-2-0.9-2-2 c0-0.18,0.02-0.36,0.07-0.52l-2.55-2.55C10.36,10.98,10.18,11,10,11s-0.36-0.02-0.52-0.07l-4.55,4.56C4.98,15.65,5,15.82,5,16 c0,1.1-0.9,2-2,2s-2-0.9-2-2s0.9-2,2-2c0.18,0,0.35,0.02,0.51,0.07l4.56-4.55C8.02,9.36,8,9.18,8,9c0-1.1,0.9-2,2-2s2,0.9,2,2 c0,0.18-0.02,0.36-0.07,0.52l2.55,2.55C14.64,12.02,14.82,12,15,12s0.36,0.02,0.52,0.07l3.55-3.56C19.02,8.35,19,8.18,19,8 c0-1.1,0.9-2,2-2S23,6.9,23,8z\"/></g></g></g>";
        private const string IconoTabla = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M10 10.02h5V21h-5zM17 21h3c1.1 0 2-.9 2-2v-9h-5v11zm3-18H5c-1.1 0-2 .9-2 2v3h19V5c0-1.1-.9-2-2-2zM3 19c0 1.1.9 2 2 2h3V10H3v9z\"/>";
        private const string IconoEnlace = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";
        private const string IconoSeleccionar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";

        /// <summary>
        /// Stands in for Razor markup: MudDialog receives three RenderFragment parameters built
        /// from method groups. The fixed sequence numbers let Blazor's diff match frames from one
        /// render to the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "app-dialog-custom");
            builder.AddComponentParameter(2, "Style", "max-width: 1050px; width: 95vw;");
            builder.AddAttribute(3, "TitleContent", (RenderFragment)RenderTitulo);
            builder.AddAttribute(4, "DialogContent", (RenderFragment)RenderContenido);
            builder.AddAttribute(5, "DialogActions", (RenderFragment)RenderAcciones);
            builder.CloseComponent();
        }

        /// <summary>
        /// Title row: an icon, the heading and the product line on the left, and a purchase-count
        /// chip on the right once history exists.
        /// </summary>
        private void RenderTitulo(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-center justify-space-between gap-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex align-center gap-2");
            AgregarIcono(builder, 4, IconoGrafico, Size.Medium, Color.Primary);
            builder.OpenElement(5, "div");
            AgregarTexto(builder, 6, Typo.h6, "app-text-bold", Contenido("Historial y Análisis de Precios de Compra"));
            AgregarTexto(builder, 7, Typo.caption, "u-text-muted", b =>
            {
                b.AddContent(0, NombreProducto);
                b.AddContent(1, " ");
                // When DescripcionPresentacion is blank, an empty string is added, leaving just
                // the product name and a trailing space.
                b.AddContent(2, !string.IsNullOrWhiteSpace(DescripcionPresentacion) ? "• " + DescripcionPresentacion : "");
            });
            builder.CloseElement();
            builder.CloseElement();

            // The list is empty during loading and after an empty or failed load, so the chip
            // appears only after data arrives.
            if (_historial.Any())
            {
                AgregarChip(builder, 8, Color.Primary, Variant.Filled, null, b =>
                {
                    b.AddContent(0, _historial.Count);
                    b.AddContent(1, " ");
                    // Uses the singular wording only when exactly one purchase exists; for
                    // example, a count of 3 renders "3 Compras registradas".
                    b.AddContent(2, _historial.Count == 1 ? "Compra registrada" : "Compras registradas");
                });
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Chooses one of three exclusive states: a loading spinner, an empty-state alert, or a KPI
        /// banner followed by the chart and the table.
        /// </summary>
        private void RenderContenido(RenderTreeBuilder builder)
        {
            // Each branch uses its own range of sequence numbers (0–6, 7–11, 12–14). As a result,
            // the diff treats a switch between states as new content instead of patching frames
            // that don't match.
            if (_loading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex justify-center align-center pa-8");
                builder.OpenComponent<MudProgressCircular>(2);
                builder.AddComponentParameter(3, "Color", Color.Primary);
                builder.AddComponentParameter(4, "Indeterminate", true);
                builder.AddComponentParameter(5, "Size", Size.Medium);
                builder.CloseComponent();
                AgregarTexto(builder, 6, Typo.body2, "ml-3", Contenido("Cargando historial de compras..."));
                builder.CloseElement();
                return;
            }

            // Reached after loading ends when the query returned no rows or threw.
            if (!_historial.Any())
            {
                builder.OpenComponent<MudAlert>(7);
                builder.AddComponentParameter(8, "Severity", Severity.Info);
                builder.AddComponentParameter(9, "Variant", Variant.Outlined);
                builder.AddComponentParameter(10, "Class", "my-4");
                builder.AddAttribute(11, "ChildContent", (RenderFragment)(b =>
                {
                    b.AddContent(0, "No se encontraron compras anteriores registradas para ");
                    b.OpenElement(1, "strong");
                    b.AddContent(2, NombreProducto);
                    b.CloseElement();
                    b.AddContent(3, " ");
                    // Puts the presentation in parentheses when one is given; otherwise only the
                    // trailing period follows the name.
                    b.AddContent(4, !string.IsNullOrWhiteSpace(DescripcionPresentacion) ? "(" + DescripcionPresentacion + ")" : "");
                    b.AddContent(5, ".");
                }));
                builder.CloseComponent();
                return;
            }

            // The stack holds, in order, the KPI banner, the trend panel and the detail panel,
            // spaced at 3.
            builder.OpenComponent<MudStack>(12);
            builder.AddComponentParameter(13, "Spacing", 3);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "v2-kpi-banner");
                // Card order is fixed. COSTO PROMEDIO passes a null color, so its value keeps
                // MudText's default color.
                AgregarTarjetaKpi(b, 2, "ÚLTIMO PRECIO FINAL", _ultimoPrecioFinal, Color.Primary, IconoEtiqueta);
                AgregarTarjetaKpi(b, 3, "PRECIO MÍNIMO HISTÓRICO", _precioMinimo, Color.Success, IconoBaja);
                AgregarTarjetaKpi(b, 4, "PRECIO MÁXIMO HISTÓRICO", _precioMaximo, Color.Error, IconoAlza);
                AgregarTarjetaKpi(b, 5, "COSTO PROMEDIO", _precioPromedio, null, IconoSumatoria);
                b.CloseElement();

                b.OpenComponent<MudPaper>(6);
                b.AddComponentParameter(7, "Class", "pa-3");
                b.AddComponentParameter(8, "Elevation", 1);
                b.AddAttribute(9, "ChildContent", (RenderFragment)RenderTendencia);
                b.CloseComponent();

                b.OpenComponent<MudPaper>(10);
                b.AddComponentParameter(11, "Class", "pa-2");
                b.AddComponentParameter(12, "Elevation", 1);
                b.AddAttribute(13, "ChildContent", (RenderFragment)RenderDetalle);
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Draws a header with the title and an axis legend, then the line chart sized to fill its
        /// container.
        /// </summary>
        private void RenderTendencia(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-center justify-space-between mb-2");
            AgregarTexto(builder, 2, Typo.subtitle2, "app-text-bold", b =>
            {
                AgregarIcono(b, 0, IconoTendencia, Size.Small, clase: "mr-1");
                b.AddContent(1, " Tendencia de Precios de Compra (Cronología Ascendente)");
            });
            AgregarTexto(builder, 3, Typo.caption, "u-text-muted", Contenido("Eje X: Fechas de compra | Eje Y: Precio Final (Landed Cost con prorrateo)"));
            builder.CloseElement();

            // Guards against drawing a chart with no points. Both arrays are filled in the same
            // step of OnInitializedAsync, and this method is reached only from the data branch.
            if (_series.Any() && _xAxisLabels.Any())
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "style", "height: 240px; width: 100%;");
                // Height is set both on the wrapping div and as a chart parameter, so the two
                // values must match.
                builder.OpenComponent<MudChart<double>>(6);
                builder.AddComponentParameter(7, "ChartType", ChartType.Line);
                builder.AddComponentParameter(8, "ChartSeries", _series);
                builder.AddComponentParameter(9, "XAxisLabels", _xAxisLabels);
                builder.AddComponentParameter(10, "Width", "100%");
                builder.AddComponentParameter(11, "Height", "240px");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        private void RenderDetalle(RenderTreeBuilder builder)
        {
            AgregarTexto(builder, 0, Typo.subtitle2, "app-text-bold mb-2 px-2", b =>
            {
                AgregarIcono(b, 0, IconoTabla, Size.Small, clase: "mr-1");
                b.AddContent(1, " Detalle de Facturas y Proveedores");
            });

            // Items receives a newly sorted copy on each render, with the newest purchase first.
            builder.OpenComponent<MudTable<HistorialPrecioCompraDTO>>(1);
            builder.AddComponentParameter(2, "Items", _historialOrdenadoDescendente);
            builder.AddComponentParameter(3, "Dense", true);
            builder.AddComponentParameter(4, "Hover", true);
            builder.AddComponentParameter(5, "Striped", true);
            builder.AddComponentParameter(6, "Elevation", 0);
            // HeaderContent and RowTemplate must stay in step: RenderEncabezados emits eight
            // headers, and RenderFila emits eight cells in the same order.
            builder.AddAttribute(7, "HeaderContent", (RenderFragment)RenderEncabezados);
            builder.AddAttribute(8, "RowTemplate", (RenderFragment<HistorialPrecioCompraDTO>)RenderFila);
            builder.CloseComponent();
        }

        /// <summary>
        /// Static because the headers depend on no component state.
        /// </summary>
        private static void RenderEncabezados(RenderTreeBuilder builder)
        {
            AgregarEncabezado(builder, 0, "Fecha", null);
            AgregarEncabezado(builder, 1, "Tiempo", null);
            AgregarEncabezado(builder, 2, "Proveedor", null);
            AgregarEncabezado(builder, 3, "Precio Prov.", "text-right");
            AgregarEncabezado(builder, 4, "Precio Final", "text-right");
            AgregarEncabezado(builder, 5, "Dimensiones (cm/m)", "text-center");
            AgregarEncabezado(builder, 6, "Anuncio", "text-center");
            AgregarEncabezado(builder, 7, "Acción", "text-center");
        }

        /// <summary>
        /// Returns one fragment per row that captures item, so each row's buttons act on their own
        /// DTO.
        /// </summary>
        private RenderFragment RenderFila(HistorialPrecioCompraDTO item) => builder =>
        {
            AgregarCelda(builder, 0, "Fecha", null, b =>
            {
                b.OpenElement(0, "strong");
                b.AddContent(1, item.FechaCompra.ToString("dd/MM/yyyy"));
                b.CloseElement();
                // The invoice-number line is added below the date only when NumeroFactura has
                // text.
                if (!string.IsNullOrWhiteSpace(item.NumeroFactura))
                {
                    b.OpenElement(2, "span");
                    b.AddAttribute(3, "class", "d-block fs-11 u-text-muted");
                    b.AddContent(4, "Doc: ");
                    b.AddContent(5, item.NumeroFactura);
                    b.CloseElement();
                }
            });

            // TiempoTranscurrido is shown as the DTO provides it; no elapsed time is computed
            // here.
            AgregarCelda(builder, 1, "Tiempo", null, b =>
                AgregarChip(b, 0, Color.Default, Variant.Text, "ma-0 py-0 font-weight-bold", c => c.AddContent(0, item.TiempoTranscurrido)));

            AgregarCelda(builder, 2, "Proveedor", null, b => b.AddContent(0, item.Proveedor));

            // Both price columns use the ToBaseCurrencyFormat extension with a null argument, just
            // like the KPI cards, so table and cards format money the same way.
            AgregarCelda(builder, 3, "Precio Prov.", "text-right", b =>
                b.AddContent(0, item.PrecioProveedor.ToBaseCurrencyFormat(null)));

            AgregarCelda(builder, 4, "Precio Final", "text-right", b =>
                AgregarChip(b, 0, Color.Primary, Variant.Filled, "font-weight-bold ma-0", c => c.AddContent(0, item.PrecioFinal.ToBaseCurrencyFormat(null))));

            // This DataLabel reads "Dimensiones", while the header reads "Dimensiones (cm/m)".
            // DataLabel is the caption MudTable shows beside a value when rows stack on narrow
            // screens.
            AgregarCelda(builder, 5, "Dimensiones", "text-center", b =>
            {
                // Shown when at least one dimension is positive. For example, Alto 12.34 with
                // Ancho and Largo at 0 gives "12.3 x 0.0 x 0.0", with separators taken from the
                // current culture.
                if (item.Alto > 0 || item.Ancho > 0 || item.Largo > 0)
                {
                    b.OpenElement(0, "span");
                    b.AddContent(1, $"{item.Alto:N1} x {item.Ancho:N1} x {item.Largo:N1}");
                    b.CloseElement();
                }
                else
                {
                    // With all three dimensions at zero or below, a muted dash stands in for the
                    // text; it uses its own sequence number, separate from the branch above.
                    b.AddMarkupContent(2, "<span class=\"u-text-muted\">-</span>");
                }
            });

            AgregarCelda(builder, 6, "Anuncio", "text-center", b =>
            {
                // The link button is rendered only for rows whose LinkAnuncio has text; other rows
                // get a muted dash.
                if (!string.IsNullOrWhiteSpace(item.LinkAnuncio))
                {
                    b.OpenComponent<MudTooltip>(0);
                    b.AddComponentParameter(1, "Text", "Abrir enlace del producto");
                    b.AddAttribute(2, "ChildContent", (RenderFragment)(t =>
                    {
                        t.OpenComponent<MudIconButton>(0);
                        t.AddComponentParameter(1, "Icon", IconoEnlace);
                        t.AddComponentParameter(2, "Size", Size.Small);
                        t.AddComponentParameter(3, "Color", Color.Info);
                        // The callback is created with this as its receiver, so the component
                        // re-renders after the async open finishes, including after the warning
                        // snackbar.
                        t.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbrirEnlace(item.LinkAnuncio)));
                        t.CloseComponent();
                    }));
                    b.CloseComponent();
                }
                else
                {
                    b.AddMarkupContent(3, "<span class=\"u-text-muted\">-</span>");
                }
            });

            AgregarCelda(builder, 7, "Acción", "text-center", b =>
            {
                b.OpenComponent<MudButton>(0);
                b.AddComponentParameter(1, "Variant", Variant.Filled);
                b.AddComponentParameter(2, "Color", Color.Success);
                b.AddComponentParameter(3, "Size", Size.Small);
                b.AddComponentParameter(4, "StartIcon", IconoSeleccionar);
                // Clicking closes the dialog with this row's raw decimal PrecioFinal, not the
                // formatted text shown in the cell.
                b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SeleccionarPrecio(item.PrecioFinal)));
                b.AddAttribute(6, "ChildContent", Contenido("Seleccionar"));
                b.CloseComponent();
            });
        };

        /// <summary>
        /// The only footer action; it routes through Cerrar, so the caller sees a canceled result.
        /// </summary>
        private void RenderAcciones(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Variant", Variant.Text);
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cerrar));
            builder.AddAttribute(3, "ChildContent", Contenido("Cerrar"));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a plain string as a fragment for ChildContent parameters, writing it at sequence 0
        /// inside whatever component receives it.
        /// </summary>
        private static RenderFragment Contenido(string texto) => b => b.AddContent(0, texto);

        /// <summary>
        /// Opening a region with the caller's number gives this helper its own sequence space, so
        /// its inner numbers 0–4 repeat safely across calls. Color is added only when given;
        /// otherwise MudText keeps its default.
        /// </summary>
        private static void AgregarTexto(RenderTreeBuilder builder, int secuencia, Typo typo, string clase, RenderFragment contenido, Color? color = null)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", typo);
            builder.AddComponentParameter(2, "Class", clase);
            if (color.HasValue)
                builder.AddComponentParameter(3, "Color", color.Value);
            builder.AddAttribute(4, "ChildContent", contenido);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Follows the same region pattern. Size is always passed, while color and class are passed
        /// only when supplied.
        /// </summary>
        private static void AgregarIcono(RenderTreeBuilder builder, int secuencia, string icono, Size size, Color? color = null, string? clase = null)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<MudIcon>(0);
            builder.AddComponentParameter(1, "Icon", icono);
            if (color.HasValue)
                builder.AddComponentParameter(2, "Color", color.Value);
            builder.AddComponentParameter(3, "Size", size);
            if (clase != null)
                builder.AddComponentParameter(4, "Class", clase);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The chip size is fixed at small. The string type argument only fills MudChip's generic
        /// value type, which is never set here.
        /// </summary>
        private static void AgregarChip(RenderTreeBuilder builder, int secuencia, Color color, Variant variant, string? clase, RenderFragment contenido)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddComponentParameter(1, "Size", Size.Small);
            builder.AddComponentParameter(2, "Color", color);
            builder.AddComponentParameter(3, "Variant", variant);
            if (clase != null)
                builder.AddComponentParameter(4, "Class", clase);
            builder.AddAttribute(5, "ChildContent", contenido);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds one KPI card: a caption with the title, the value formatted as currency in the
        /// given color, and the icon in a side box. It nests AgregarTexto and AgregarIcono calls
        /// inside its own region.
        /// </summary>
        private static void AgregarTarjetaKpi(RenderTreeBuilder builder, int secuencia, string titulo, decimal valor, Color? color, string icono)
        {
            builder.OpenRegion(secuencia);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "v2-kpi-card");
            builder.OpenElement(2, "div");
            AgregarTexto(builder, 3, Typo.caption, "u-text-muted d-block", Contenido(titulo));
            AgregarTexto(builder, 4, Typo.h6, "app-text-bold", b => b.AddContent(0, valor.ToBaseCurrencyFormat(null)), color);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "v2-kpi-icon");
            AgregarIcono(builder, 7, icono, Size.Small);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds a header cell in its own region, passing Class only when clase is not null.
        /// </summary>
        private static void AgregarEncabezado(RenderTreeBuilder builder, int secuencia, string titulo, string? clase)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<MudTh>(0);
            if (clase != null)
                builder.AddComponentParameter(1, "Class", clase);
            builder.AddAttribute(2, "ChildContent", Contenido(titulo));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Adds a body cell whose DataLabel is etiqueta, passing Class only when clase is not null,
        /// with the content in ChildContent.
        /// </summary>
        private static void AgregarCelda(RenderTreeBuilder builder, int secuencia, string etiqueta, string? clase, RenderFragment contenido)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", etiqueta);
            if (clase != null)
                builder.AddComponentParameter(2, "Class", clase);
            builder.AddAttribute(3, "ChildContent", contenido);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
