/*
 * Renders the sales filter panel as a grid of MudBlazor inputs built in code, and keeps the
 * parent-supplied Filtro object in step with what the user picks. Each input's change handler
 * writes straight into Filtro, so the criteria travel to the parent through that shared object
 * when Buscar raises OnBuscar or Limpiar raises OnLimpiar. Two private fields hold the date switch
 * and the picker range. OnParametersSet rebuilds them from Filtro's dates, and fills a blank sale
 * type or payment status, whenever parameters arrive. Searching resets the page number to 1 before
 * the parent is notified, and both buttons are disabled while IsLoading is true.
 */
using OBBETIX.StoreLogic.DTOs.Ventas;
using OBBETIX.StoreLogic.Entities.Comercial;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Components.Pages.Ventas
{
    /// <summary>
    /// Derives from plain ComponentBase with a hand-built render tree, so any change to the markup
    /// goes in BuildRenderTree and must keep every sequence number unique and constant.
    /// </summary>
    public class VerVentasFiltros : ComponentBase
    {
        /// <summary>
        /// Passed as StartIcon at render time: IconoBuscar to the Buscar button and IconoLimpiar to
        /// the Limpiar button.
        /// </summary>
        private const string IconoBuscar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        private const string IconoLimpiar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

        /// <summary>
        /// The shared criteria object: this component writes into it and the parent reads from it.
        /// The default instance only applies when the parent passes none.
        /// </summary>
        [Parameter] public VerVentasFiltroDTO Filtro { get; set; } = new VerVentasFiltroDTO();
        /// <summary>
        /// Feeds both client selects. Each entry becomes one option in each select after the
        /// leading "all" option, so an empty list leaves only that option.
        /// </summary>
        [Parameter] public List<Cliente> Clientes { get; set; } = new List<Cliente>();
        /// <summary>
        /// Both callbacks carry no data; the criteria reach the parent only through Filtro.
        /// </summary>
        [Parameter] public EventCallback OnBuscar { get; set; }
        [Parameter] public EventCallback OnLimpiar { get; set; }
        /// <summary>
        /// While true, both action buttons are disabled, so neither a search nor a clear can be
        /// started again.
        /// </summary>
        [Parameter] public bool IsLoading { get; set; }

        // Variables internas para el rango de fechas
        private DateRange _rangoFechas = new DateRange();
        /// <summary>
        /// True when the date range is in use. It enables the picker, picks the switch label, and
        /// decides in OnRangoFechasChanged whether picked dates reach Filtro.
        /// </summary>
        private bool _filtrarPorFecha;

        /// <summary>
        /// Runs whenever the parent supplies parameters, so the switch and picker always mirror
        /// Filtro's dates. For example, a Filtro with only FechaFin set turns the switch on with an
        /// open-start range.
        /// </summary>
        protected override void OnParametersSet()
        {
            _filtrarPorFecha = Filtro.FechaInicio.HasValue || Filtro.FechaFin.HasValue;
            _rangoFechas = new DateRange(Filtro.FechaInicio, Filtro.FechaFin);

            if (string.IsNullOrWhiteSpace(Filtro.TipoVenta))
                Filtro.TipoVenta = Filtro.SoloCreditos ? "CREDITO" : "TODOS";

            if (string.IsNullOrWhiteSpace(Filtro.EstadoPago))
                Filtro.EstadoPago = "TODOS";
        }

        /// <summary>
        /// Turning the switch off clears both the picker and Filtro's dates. Turning it on seeds
        /// the current month to date in both places.
        /// </summary>
        private void OnToggleFechaChanged(bool value)
        {
            _filtrarPorFecha = value;
            if (!value)
            {
                _rangoFechas = new DateRange(null, null);
                Filtro.FechaInicio = null;
                Filtro.FechaFin = null;
            }
            else
            {
                var hoy = System.DateTime.Today;
                // This is day 1 of the current month. For example, on the 15th the range runs from
                // the 1st to the 15th, and on the 1st itself start and end are the same day.
                var primerDiaMes = new System.DateTime(hoy.Year, hoy.Month, 1);
                _rangoFechas = new DateRange(primerDiaMes, hoy);
                Filtro.FechaInicio = primerDiaMes;
                Filtro.FechaFin = hoy;
            }
        }

        /// <summary>
        /// Always stores the range so the picker redraws it, but copies it into Filtro only while
        /// the switch is on. A null range yields null dates through the ?. operator.
        /// </summary>
        private void OnRangoFechasChanged(DateRange rango)
        {
            _rangoFechas = rango;
            if (_filtrarPorFecha)
            {
                Filtro.FechaInicio = rango?.Start;
                Filtro.FechaFin = rango?.End;
            }
            else
            {
                Filtro.FechaInicio = null;
                Filtro.FechaFin = null;
            }
        }

        private void OnTipoVentaChanged(string value)
        {
            Filtro.TipoVenta = value ?? "TODOS";
            Filtro.SoloCreditos = Filtro.TipoVenta == "CREDITO";
        }

        /// <summary>
        /// Shared by both client selects. Both bind Value to Filtro.IdCliente, so picking a client
        /// by document also shows that client by name. Clearing either select (null) removes the
        /// client filter from both.
        /// </summary>
        private void OnClienteChanged(int? idCliente)
        {
            Filtro.IdCliente = idCliente;
        }

        /// <summary>
        /// Wired to the invoice-number field, so pressing Enter there runs the same search as the
        /// Buscar button, page reset included. Other keys do nothing.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
                await HandleBuscarClick();
        }

        private async Task HandleBuscarClick()
        {
            // Changed criteria start from the first page instead of a page index left over from
            // earlier paging.
            Filtro.Pagina = 1;
            await OnBuscar.InvokeAsync();
        }

        private async Task HandleLimpiarClick()
        {
            _filtrarPorFecha = false;
            _rangoFechas = new DateRange(null, null);
            Filtro.FechaInicio = null;
            Filtro.FechaFin = null;
            Filtro.TipoVenta = "TODOS";
            Filtro.EstadoPago = "TODOS";
            Filtro.NumeroComprobante = null;
            Filtro.IdCliente = null;
            Filtro.SoloCreditos = false;
            await OnLimpiar.InvokeAsync();
        }

        /// <summary>
        /// Adds one MudSelectItem carrying the given value and text. Wrapping it in a region keyed
        /// by secuencia gives its inner sequence numbers 0 to 2 their own scope, so calls from
        /// loops or repeated calls cannot clash.
        /// </summary>
        private static void AgregarOpcion<T>(RenderTreeBuilder builder, int secuencia, T valor, string texto)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<MudSelectItem<T>>(0);
            builder.AddComponentParameter(1, "Value", valor);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(0, texto)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the cells in fixed order: document select, name select, date range, invoice
        /// number, payment status, sale type, then the action buttons. The literal sequence numbers
        /// let the renderer match frames between renders, so new frames need fresh numbers rather
        /// than renumbered old ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "obbetix-compras-filters-card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "obbetix-compras-filtros-grid");

            // Documento del cliente
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "obbetix-compras-filtros-celda");
            builder.OpenComponent<MudSelect<int?>>(6);
            builder.AddComponentParameter(7, "Label", "Doc. / Cédula");
            builder.AddComponentParameter(8, "Value", Filtro.IdCliente);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, OnClienteChanged));
            builder.AddComponentParameter(10, "Variant", Variant.Outlined);
            builder.AddComponentParameter(11, "Margin", Margin.Dense);
            builder.AddComponentParameter(12, "Dense", true);
            builder.AddComponentParameter(13, "Clearable", true);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(opciones =>
            {
                // The null option means "no client filter". A client with a blank Documento is
                // shown as "S/D" so it still has a visible entry. Reusing sequence 16 for every
                // client works because each call opens its own region.
                AgregarOpcion<int?>(opciones, 15, null, "TODAS LAS CÉDULAS");
                foreach (var cli in Clientes)
                    AgregarOpcion<int?>(opciones, 16, cli.IdCliente, string.IsNullOrWhiteSpace(cli.Documento) ? "S/D" : cli.Documento);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n\r\n        \r\n        ");

            // Nombre del cliente
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "obbetix-compras-filtros-celda");
            builder.OpenComponent<MudSelect<int?>>(20);
            builder.AddComponentParameter(21, "Label", "Cliente");
            builder.AddComponentParameter(22, "Value", Filtro.IdCliente);
            builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<int?>(this, OnClienteChanged));
            builder.AddComponentParameter(24, "Variant", Variant.Outlined);
            builder.AddComponentParameter(25, "Margin", Margin.Dense);
            builder.AddComponentParameter(26, "Dense", true);
            builder.AddComponentParameter(27, "Clearable", true);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(opciones =>
            {
                // Lists the same clients as the document select, labelled by NombreCompleto
                // instead.
                AgregarOpcion<int?>(opciones, 29, null, "TODOS LOS CLIENTES");
                foreach (var cli in Clientes)
                    AgregarOpcion<int?>(opciones, 30, cli.IdCliente, cli.NombreCompleto);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n\r\n        \r\n        ");

            // Rango de fechas
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "obbetix-compras-filtros-celda");
            // This cell spans two grid columns to fit the switch header and the picker.
            builder.AddAttribute(34, "style", "grid-column: span 2;");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "d-flex align-center justify-space-between");
            builder.AddAttribute(37, "style", "margin-bottom: 2px;");
            builder.AddMarkupContent(38, "<span style=\"font-size: 0.72rem; font-weight: 700; text-transform: uppercase; letter-spacing: 0.04em; color: var(--mud-palette-text-secondary);\">\r\n                    Rango Fechas\r\n                </span>\r\n                ");
            // The switch label follows _filtrarPorFecha, showing "Activo" when on and "Sin límite"
            // when off.
            builder.OpenComponent<MudSwitch<bool>>(39);
            builder.AddComponentParameter(40, "Value", _filtrarPorFecha);
            builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnToggleFechaChanged));
            builder.AddComponentParameter(42, "Color", Color.Primary);
            builder.AddComponentParameter(43, "Label", _filtrarPorFecha ? "Activo" : "Sin límite");
            builder.AddComponentParameter(44, "Dense", "true");
            builder.AddComponentParameter(45, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n            ");
            builder.OpenComponent<MudDateRangePicker>(47);
            builder.AddComponentParameter(48, "Margin", Margin.Dense);
            builder.AddComponentParameter(49, "Variant", Variant.Outlined);
            builder.AddComponentParameter(50, "DateFormat", "dd/MM/yyyy");
            builder.AddComponentParameter(51, "DateRange", _rangoFechas);
            builder.AddComponentParameter(52, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, OnRangoFechasChanged));
            builder.AddComponentParameter(53, "PlaceholderStart", "Desde");
            builder.AddComponentParameter(54, "PlaceholderEnd", "Hasta");
            builder.AddComponentParameter(55, "Clearable", true);
            // Disabled while the switch is off, so a range can only be picked after the switch has
            // seeded the current month.
            builder.AddComponentParameter(56, "Disabled", !_filtrarPorFecha);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(57, "\r\n\r\n        \r\n        ");

            // Número de factura
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "obbetix-compras-filtros-celda");
            builder.OpenComponent<MudTextField<string>>(60);
            builder.AddComponentParameter(61, "Label", "Nº Factura");
            builder.AddComponentParameter(62, "Placeholder", "0000001...");
            builder.AddComponentParameter(63, "Variant", Variant.Outlined);
            builder.AddComponentParameter(64, "Margin", Margin.Dense);
            builder.AddComponentParameter(65, "Clearable", true);
            // Lets Enter in this field trigger a search through HandleKeyDown.
            builder.AddComponentParameter(66, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddComponentParameter(67, "Value", Filtro.NumeroComprobante);
            builder.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => Filtro.NumeroComprobante = valor));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n\r\n        \r\n        ");

            // Estado de pago
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "obbetix-compras-filtros-celda");
            builder.OpenComponent<MudSelect<string>>(72);
            builder.AddComponentParameter(73, "Label", "Estado Pago");
            builder.AddComponentParameter(74, "Variant", Variant.Outlined);
            builder.AddComponentParameter(75, "Margin", Margin.Dense);
            builder.AddComponentParameter(76, "Dense", true);
            builder.AddComponentParameter(77, "Value", Filtro.EstadoPago);
            // The status strings listed below reach the parent unchanged in EstadoPago.
            builder.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => Filtro.EstadoPago = valor));
            builder.AddAttribute(79, "ChildContent", (RenderFragment)(opciones =>
            {
                AgregarOpcion(opciones, 80, "TODOS", "TODOS LOS ESTADOS");
                AgregarOpcion(opciones, 81, "PAGADO", "PAGADO");
                AgregarOpcion(opciones, 82, "PARCIAL", "PARCIAL");
                AgregarOpcion(opciones, 83, "PENDIENTE", "PENDIENTE");
                AgregarOpcion(opciones, 84, "ANULADA", "ANULADA");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(85, "\r\n\r\n        \r\n        ");

            // Tipo de venta
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "obbetix-compras-filtros-celda");
            builder.OpenComponent<MudSelect<string>>(88);
            builder.AddComponentParameter(89, "Label", "Tipo de Venta");
            builder.AddComponentParameter(90, "Value", Filtro.TipoVenta);
            // Routed through OnTipoVentaChanged rather than set directly, so SoloCreditos changes
            // together with the type.
            builder.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTipoVentaChanged));
            builder.AddComponentParameter(92, "Variant", Variant.Outlined);
            builder.AddComponentParameter(93, "Margin", Margin.Dense);
            builder.AddComponentParameter(94, "Dense", true);
            builder.AddAttribute(95, "ChildContent", (RenderFragment)(opciones =>
            {
                AgregarOpcion(opciones, 96, "TODOS", "TODOS LOS TIPOS");
                AgregarOpcion(opciones, 97, "CONTADO", "CONTADO");
                // The label has an accent but the value "CREDITO" does not, matching the
                // comparisons in OnTipoVentaChanged and OnParametersSet.
                AgregarOpcion(opciones, 98, "CREDITO", "CRÉDITO");
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(99, "\r\n\r\n        \r\n        ");

            // Acciones
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "obbetix-compras-filtros-acciones-bottom");
            builder.OpenComponent<MudButton>(102);
            builder.AddComponentParameter(103, "Variant", Variant.Filled);
            builder.AddComponentParameter(104, "Color", Color.Primary);
            builder.AddComponentParameter(105, "StartIcon", IconoBuscar);
            builder.AddComponentParameter(106, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBuscarClick));
            builder.AddComponentParameter(107, "Disabled", IsLoading);
            builder.AddComponentParameter(108, "Size", Size.Medium);
            builder.AddAttribute(109, "ChildContent", (RenderFragment)(contenido => contenido.AddMarkupContent(0, "\r\n                Buscar\r\n            ")));
            builder.CloseComponent();
            builder.AddMarkupContent(110, "\r\n\r\n            ");
            builder.OpenComponent<MudButton>(111);
            builder.AddComponentParameter(112, "Variant", Variant.Outlined);
            builder.AddComponentParameter(113, "Color", Color.Default);
            builder.AddComponentParameter(114, "StartIcon", IconoLimpiar);
            builder.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLimpiarClick));
            builder.AddComponentParameter(116, "Disabled", IsLoading);
            builder.AddComponentParameter(117, "Size", Size.Medium);
            builder.AddAttribute(118, "ChildContent", (RenderFragment)(contenido => contenido.AddMarkupContent(0, "\r\n                Limpiar\r\n            ")));
            builder.CloseComponent();
            builder.CloseElement();

            // These close the grid and card divs opened at the start of the method.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
