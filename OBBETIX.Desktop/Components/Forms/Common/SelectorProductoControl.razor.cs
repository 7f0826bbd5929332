/*
 * Provides a product picker for a sale: a code field, a searchable product list, a packaging
 * choice with available stock, price and quantity fields, an image carousel and an add button.
 * Every way of picking a product (autocomplete, typed or scanned code, catalog dialog) goes
 * through OnProductoSelected, which loads images and picks the first active presentation.
 * OnPresentacionSelected then sets the price and works out stock in presentation units from the
 * base stock minus units already in the cart. AgregarAlCarrito checks the selection and raises
 * OnProductoAgregado, then resets all private selection fields. A quick-quote dialog is filled
 * from ProductosList and CarritoActual, and its accepted lines are turned back into
 * ProductoSeleccionadoResult values for the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Inventario;
using ZenvaRa.Moneda.Shared.Ports;
using OBBETIX.Desktop.Services.State;
using OBBETIX.Desktop.Services.Storage;
using System.IO;
using OBBETIX.Desktop.Services.Inventario;
using OBBETIX.Desktop.Components.Common;
using OBBETIX.Desktop.Components.Forms.Ventas;

namespace OBBETIX.Desktop.Components.Forms.Common;

/// <summary>
/// The UI is built in code in BuildRenderTree rather than in markup, and every render reads the
/// private fields declared below, so any change to them shows on the next render.
/// </summary>
public class SelectorProductoControl : ComponentBase
{
    /// <summary>
    /// Used only to read the base currency code and symbol for the quick-quote dialog.
    /// </summary>
    [Inject] private IConversorMoneda Conversor { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    /// <summary>
    /// Turns stored relative image paths into absolute disk paths, both when building previews and
    /// when opening an image in the system viewer.
    /// </summary>
    [Inject] private IFileStorageService FileStorageService { get; set; } = null!;
    /// <summary>
    /// Supplies the image records of a product each time a product is selected.
    /// </summary>
    [Inject] private IInventarioCrudService InventarioCrudService { get; set; } = null!;

    /// <summary>
    /// The catalog behind every lookup in this component; an id or code that is not in this list
    /// gives no selection.
    /// </summary>
    [Parameter] public List<Producto> ProductosList { get; set; } = new();
    /// <summary>
    /// Raised with a single line from AgregarAlCarrito, and once per line from the quick quote when
    /// no handler is bound to OnCotizacionSincronizada.
    /// </summary>
    [Parameter] public EventCallback<ProductoSeleccionadoResult> OnProductoAgregado { get; set; }
    /// <summary>
    /// When bound, receives all lines accepted in the quick quote in one call instead of one
    /// OnProductoAgregado call per line.
    /// </summary>
    [Parameter] public EventCallback<List<ProductoSeleccionadoResult>> OnCotizacionSincronizada { get; set; }
    /// <summary>
    /// Called with a product id and expected to return how many base units of that product the cart
    /// already holds; if it is not set, the count is taken as zero.
    /// </summary>
    [Parameter] public Func<int, int>? ObtenerUnidadesEnCarrito { get; set; }
    /// <summary>
    /// Used only to preselect quote lines, matched by the "productId_presentationId" key the quote
    /// items use.
    /// </summary>
    [Parameter] public IReadOnlyList<VentaCartLineItemState>? CarritoActual { get; set; }

    /// <summary>
    /// Returns the base units still free to sell: StockActual minus the units already in the cart,
    /// never below zero. With 25 in stock and 5 in the cart it returns 20; with 10 in stock and 12
    /// in the cart it returns 0.
    /// </summary>
    public int ObtenerStockDisponibleBase(Producto prod)
    {
        if (prod == null) return 0;
        var unidadesEnCarrito = ObtenerUnidadesEnCarrito?.Invoke(prod.IdProducto) ?? 0;
        return Math.Max(0, prod.StockActual - unidadesEnCarrito);
    }

    /// <summary>
    /// Public so the parent can refresh stock after the cart changes. It uses the same formula as
    /// OnPresentacionSelected. When nothing is selected it keeps the previous value and only
    /// re-renders.
    /// </summary>
    public void RecalcularStock()
    {
        if (_selectedProducto != null && _selectedPresentacion != null)
        {
            // A unit count of zero or less is treated as 1 so the division cannot fail. Integer
            // division rounds down: 20 free base units in packs of 6 give 3.
            int unidades = _selectedPresentacion.Unidades > 0 ? _selectedPresentacion.Unidades : 1;
            int stockDispBase = ObtenerStockDisponibleBase(_selectedProducto);
            StockDisponibleCalculado = Math.Max(0, stockDispBase / unidades);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Text shown in the code field; a successful scan empties it so the next scan can start.
    /// </summary>
    private string _codigoInput = string.Empty;
    private int _selectedProductoId;
    private Producto? _selectedProducto;
    /// <summary>
    /// Only the active (Estado) presentations of the selected product; the select options and every
    /// lookup by presentation id read this list.
    /// </summary>
    private List<PresentacionProducto> _presentacionesProducto = new();
    private int _selectedPresentacionId;
    private PresentacionProducto? _selectedPresentacion;
    /// <summary>
    /// Image records of the selected product; used to find the file to open when a preview is
    /// clicked.
    /// </summary>
    private List<ImagenProducto> _selectedProductoImagenes = new();
    /// <summary>
    /// Data URIs built only from image files that exist and could be read, shown by the carousel.
    /// </summary>
    private List<string> _selectedProductoImagenesPreview = new();
    
    /// <summary>
    /// Seeded from the presentation's PrecioVentaFinal but can be edited by hand; AgregarAlCarrito
    /// sends whatever value it holds.
    /// </summary>
    private decimal PrecioUnitario;
    /// <summary>
    /// Starts at 1 and is set back to 1 by LimpiarSeleccion after each add.
    /// </summary>
    private int Cantidad = 1;
    /// <summary>
    /// Stock in units of the selected presentation; the add button is enabled only while it is
    /// above zero.
    /// </summary>
    private int StockDisponibleCalculado;

    /// <summary>
    /// Lays out three blocks side by side: the grid of fields, a 250px image carousel and a 160px
    /// add button. The integer arguments are Blazor sequence numbers that the renderer uses to diff
    /// output, so each must stay a fixed literal unique to its position in the code.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-selector-v4-card d-flex align-center gap-2 flex-wrap flex-md-nowrap");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex flex-column flex-grow-1");
        builder.AddAttribute(4, "style", "min-width: 0;");
        builder.OpenComponent<MudGrid>(5);
        builder.AddComponentParameter(6, "Spacing", 1);
        builder.AddComponentParameter(7, "AlignItems", "AlignItems.Center");
        // The ChildContent lambdas run again on every render, so they always read the current
        // field values.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(9);
            grid.AddComponentParameter(10, "xs", 12);
            grid.AddComponentParameter(11, "sm", 3);
            grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(13);
                item.AddComponentParameter(14, "Label", "CÓDIGO / BARCODE:");
                item.AddComponentParameter(15, "Value", _codigoInput);
                // A committed code value goes to OnCodigoInputChangedAsync, which may add the
                // product to the cart straight away.
                item.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCodigoInputChangedAsync));
                item.AddComponentParameter(17, "Margin", Margin.Dense);
                item.AddComponentParameter(18, "Variant", Variant.Outlined);
                item.AddComponentParameter(19, "Adornment", Adornment.End);
                item.AddComponentParameter(20, "AdornmentIcon", Icons.Material.Filled.Search);
                item.AddComponentParameter(21, "AdornmentColor", Color.Primary);
                // The search icon opens the catalog dialog instead of matching the typed text.
                item.AddComponentParameter(22, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenBuscarProductoModalAsync));
                item.AddComponentParameter(23, "AdornmentAriaLabel", "Buscar producto en catálogo");
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(25);
            grid.AddComponentParameter(26, "xs", 12);
            grid.AddComponentParameter(27, "sm", 5);
            grid.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudAutocomplete<Producto>>(29);
                item.AddComponentParameter(30, "Label", "DESCRIPCIÓN / PRODUCTO BASE:");
                item.AddComponentParameter(31, "Value", _selectedProducto);
                item.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<Producto>(this, OnProductoBaseChangedAsync));
                // Filtering runs against ProductosList in memory; the display text is "name
                // (code)", and a null item shows as empty.
                item.AddComponentParameter(33, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<Producto>>>(BuscarProductosBaseAsync));
                item.AddComponentParameter(34, "ToStringFunc", new Func<Producto, string>(p => p == null ? string.Empty : $"{p.NombreProducto} ({p.Codigo})"));
                item.AddComponentParameter(35, "Placeholder", "Buscar por nombre o código...");
                item.AddComponentParameter(36, "Margin", Margin.Dense);
                item.AddComponentParameter(37, "Variant", Variant.Outlined);
                item.AddComponentParameter(38, "Clearable", true);
                item.AddComponentParameter(39, "Dense", true);
                // Emptying the text resets the value to null, and OnProductoBaseChangedAsync
                // clears the whole selection on null.
                item.AddComponentParameter(40, "ResetValueOnEmptyText", true);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(42);
            grid.AddComponentParameter(43, "xs", 12);
            grid.AddComponentParameter(44, "sm", 4);
            grid.AddAttribute(45, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSelect<int>>(46);
                item.AddComponentParameter(47, "Label", "PRESENTACIÓN:");
                item.AddComponentParameter(48, "Value", _selectedPresentacionId);
                item.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPresentacionSelected));
                item.AddComponentParameter(50, "Margin", Margin.Dense);
                item.AddComponentParameter(51, "Variant", Variant.Outlined);
                // Stays disabled until a product with at least one active presentation is
                // selected.
                item.AddComponentParameter(52, "Disabled", _selectedProducto == null || !_presentacionesProducto.Any());
                item.AddComponentParameter(53, "AnchorOrigin", Origin.BottomLeft);
                item.AddComponentParameter(54, "TransformOrigin", Origin.TopLeft);
                item.AddAttribute(55, "ChildContent", (RenderFragment)(opciones =>
                {
                    // A disabled placeholder with value 0 matches the default
                    // _selectedPresentacionId of 0, so the select shows the prompt instead of a
                    // blank.
                    if (!_presentacionesProducto.Any())
                    {
                        opciones.OpenComponent<MudSelectItem<int>>(56);
                        opciones.AddComponentParameter(57, "Value", 0);
                        opciones.AddComponentParameter(58, "Disabled", true);
                        opciones.AddAttribute(59, "ChildContent", (RenderFragment)(texto =>
                        {
                            texto.AddContent(60, "Seleccione un producto");
                        }));
                        opciones.CloseComponent();
                    }

                    foreach (var pres in _presentacionesProducto)
                    {
                        // Each option shows its own stock using the same formula, for example "Box
                        // (6 un.) - Disp: 3" when 20 base units are free.
                        int unidades = pres.Unidades > 0 ? pres.Unidades : 1;
                        // The null-forgiving operator holds because _presentacionesProducto is
                        // filled only while a product is selected, so this loop never runs without
                        // one.
                        int stockBase = ObtenerStockDisponibleBase(_selectedProducto!);
                        int stockEnPres = Math.Max(0, stockBase / unidades);

                        opciones.OpenComponent<MudSelectItem<int>>(61);
                        opciones.AddComponentParameter(62, "Value", pres.IdPresentacion);
                        opciones.AddAttribute(63, "ChildContent", (RenderFragment)(texto =>
                        {
                            texto.AddContent(64, pres.Descripcion);
                            texto.AddContent(65, " (");
                            texto.AddContent(66, unidades);
                            texto.AddContent(67, " un.) - Disp: ");
                            texto.AddContent(68, stockEnPres);
                        }));
                        opciones.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(70);
            grid.AddComponentParameter(71, "xs", 6);
            grid.AddComponentParameter(72, "sm", 3);
            grid.AddAttribute(73, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNumericField<int>>(74);
                item.AddComponentParameter(75, "Label", "STOCK DISP:");
                // Read-only display of the calculated stock; it cannot be typed over.
                item.AddComponentParameter(76, "Value", StockDisponibleCalculado);
                item.AddComponentParameter(77, "Margin", Margin.Dense);
                item.AddComponentParameter(78, "Variant", Variant.Outlined);
                item.AddComponentParameter(79, "ReadOnly", true);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(81);
            grid.AddComponentParameter(82, "xs", 6);
            grid.AddComponentParameter(83, "sm", 3);
            grid.AddAttribute(84, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNumericField<decimal>>(85);
                item.AddComponentParameter(86, "Label", "PRECIO VENTA:");
                item.AddComponentParameter(87, "Format", "N2");
                item.AddComponentParameter(88, "Margin", Margin.Dense);
                item.AddComponentParameter(89, "Variant", Variant.Outlined);
                item.AddComponentParameter(90, "Value", PrecioUnitario);
                // The typed price goes straight into the field with no checking here.
                item.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => PrecioUnitario = valor));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(93);
            grid.AddComponentParameter(94, "xs", 6);
            grid.AddComponentParameter(95, "sm", 3);
            grid.AddAttribute(96, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNumericField<int>>(97);
                item.AddComponentParameter(98, "Label", "CANTIDAD:");
                item.AddComponentParameter(99, "Min", 1);
                item.AddComponentParameter(100, "Margin", Margin.Dense);
                item.AddComponentParameter(101, "Variant", Variant.Outlined);
                item.AddComponentParameter(102, "Value", Cantidad);
                // The quantity goes straight into the field; AgregarAlCarrito rejects values of
                // zero or less.
                item.AddComponentParameter(103, "ValueChanged", EventCallback.Factory.Create<int>(this, valor => Cantidad = valor));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(105);
            grid.AddComponentParameter(106, "xs", 6);
            grid.AddComponentParameter(107, "sm", 3);
            grid.AddComponentParameter(108, "Class", "d-flex align-center justify-space-between");
            grid.AddAttribute(109, "ChildContent", (RenderFragment)(item =>
            {
                if (_selectedPresentacion != null)
                {
                    item.OpenElement(110, "span");
                    item.AddAttribute(111, "class", "compra-impact-chip");
                    item.AddMarkupContent(112, "Impacto: ");
                    item.OpenElement(113, "strong");
                    // Shows how many base units the line will use: quantity times units per
                    // presentation, for example 2 × 6 = 12.
                    item.AddContent(114, Cantidad * (_selectedPresentacion.Unidades > 0 ? _selectedPresentacion.Unidades : 1));
                    item.CloseElement();
                    item.AddMarkupContent(115, " un.");
                    item.CloseElement();
                }

                item.OpenElement(116, "div");
                item.AddAttribute(117, "class", "d-flex align-center gap-1 ms-auto");

                item.OpenComponent<MudTooltip>(118);
                item.AddComponentParameter(119, "Text", "Cotizador Rápido de Presupuesto");
                item.AddAttribute(120, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(121);
                    tooltip.AddComponentParameter(122, "Icon", Icons.Material.Filled.Calculate);
                    tooltip.AddComponentParameter(123, "Color", Color.Primary);
                    tooltip.AddComponentParameter(124, "Size", Size.Small);
                    // Opens the quick-quote dialog built from the whole catalog.
                    tooltip.AddComponentParameter(125, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirCotizadorRapidoAsync));
                    tooltip.CloseComponent();
                }));
                item.CloseComponent();

                item.OpenComponent<MudTooltip>(127);
                item.AddComponentParameter(128, "Text", "Limpiar Selección");
                item.AddAttribute(129, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(130);
                    tooltip.AddComponentParameter(131, "Icon", Icons.Material.Filled.Refresh);
                    tooltip.AddComponentParameter(132, "Color", Color.Default);
                    tooltip.AddComponentParameter(133, "Size", Size.Small);
                    // Clears the whole selection, including the code field and images.
                    tooltip.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarSeleccion));
                    tooltip.CloseComponent();
                }));
                item.CloseComponent();

                item.CloseElement();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "style", "width: 250px; min-width: 250px; max-width: 250px; flex-shrink: 0;");
        builder.AddAttribute(138, "class", "d-flex align-center justify-center");
        builder.OpenComponent<AppImageCarousel>(139);
        builder.AddComponentParameter(140, "Images", _selectedProductoImagenesPreview);
        builder.AddComponentParameter(141, "Height", "160px");
        // The click handler finds the clicked source's position in the preview list and opens the
        // image record at that position. The task is discarded because
        // AbrirImagenConVisorNativoAsync shows its own errors in a snackbar.
        builder.AddComponentParameter(142, "OnImageClick", EventCallback.Factory.Create<string>(this, src =>
        {
            int indice = _selectedProductoImagenesPreview.IndexOf(src);
            if (indice >= 0 && indice < _selectedProductoImagenes.Count)
            {
                _ = AbrirImagenConVisorNativoAsync(_selectedProductoImagenes[indice].RutaArchivo);
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "style", "width: 160px; min-width: 160px; max-width: 160px; height: 160px; flex-shrink: 0;");
        builder.AddAttribute(146, "class", "d-flex align-center justify-center");
        builder.OpenComponent<MudButton>(147);
        builder.AddComponentParameter(148, "Variant", Variant.Filled);
        builder.AddComponentParameter(149, "Color", Color.Success);
        builder.AddComponentParameter(150, "Class", "app-selector-v4-hero-btn");
        // Blocks adding when there is no presentation or no stock; AgregarAlCarrito repeats these
        // checks for calls that do not come from this button.
        builder.AddComponentParameter(151, "Disabled", _selectedPresentacion == null || !(StockDisponibleCalculado > 0));
        builder.AddComponentParameter(152, "Title", "Agregar Producto al Carrito");
        builder.AddComponentParameter(153, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarAlCarrito));
        builder.AddAttribute(154, "ChildContent", (RenderFragment)(boton =>
        {
            // Raw markup, so the plus sign is rendered as an HTML span and not as escaped text.
            boton.AddMarkupContent(155, "<span class=\"app-selector-v4-plus-icon\">+</span>");
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Whitespace or empty input returns the first 15 products. Otherwise the input is trimmed and
    /// matched case-insensitively as a substring of the name, the code or a non-null description,
    /// and the first 25 matches are returned. The work is synchronous and the cancellation token is
    /// not used.
    /// </summary>
    private Task<IEnumerable<Producto>> BuscarProductosBaseAsync(string value, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(value))
            return Task.FromResult(ProductosList.Take(15));

        var query = value.Trim();
        var resultados = ProductosList.Where(p =>
            p.NombreProducto.Contains(query, StringComparison.OrdinalIgnoreCase) ||
            p.Codigo.Contains(query, StringComparison.OrdinalIgnoreCase) ||
            (p.Descripcion != null && p.Descripcion.Contains(query, StringComparison.OrdinalIgnoreCase)))
            .Take(25);
        return Task.FromResult<IEnumerable<Producto>>(resultados);
    }

    /// <summary>
    /// A null value, as sent when the field is cleared, wipes the selection. Otherwise the product
    /// is looked up again by id in ProductosList.
    /// </summary>
    private async Task OnProductoBaseChangedAsync(Producto? prod)
    {
        if (prod != null)
        {
            await OnProductoSelected(prod.IdProducto);
        }
        else
        {
            LimpiarSeleccion();
        }
    }

    /// <summary>
    /// Matching is exact and case-insensitive. It tries the trimmed input and a form with
    /// apostrophes turned into hyphens. Active presentation barcodes are tried first, in list
    /// order, and the first product that matches wins and is added to the cart with the current
    /// quantity. Only if no barcode matches is the product code tried, and a match there just
    /// selects the product. Whitespace input empties the field but keeps the current selection.
    /// </summary>
    public async Task OnCodigoInputChangedAsync(string codigo)
    {
        if (string.IsNullOrWhiteSpace(codigo))
        {
            _codigoInput = string.Empty;
            return;
        }

        var codigoLimpio = codigo.Trim();
        // Para escaneos de EAN-13 con apóstrofes, transformamos el ' en - para la consulta de coincidencia
        var codigoSanitizado = codigoLimpio.Replace('\'', '-');
        // The field shows the cleaned form until a match resets it.
        _codigoInput = codigoSanitizado; // Mostrar amigablemente en el campo limpio

        // Buscar en presentaciones activas por código de barras exactamente (normal o sanitizado)
        foreach (var prod in ProductosList)
        {
            // Inactive presentations and presentations with no barcode are never matched.
            var pres = prod.Presentaciones.FirstOrDefault(p => 
                p.Estado && 
                p.CodigoBarras != null && 
                (p.CodigoBarras.Equals(codigoLimpio, StringComparison.OrdinalIgnoreCase) || 
                 p.CodigoBarras.Equals(codigoSanitizado, StringComparison.OrdinalIgnoreCase)));
            
            if (pres != null)
            {
                await OnProductoSelected(prod.IdProducto);
                // Runs after product selection so _presentacionesProducto already holds this
                // product's active presentations, which OnPresentacionSelected searches.
                await OnPresentacionSelected(pres.IdPresentacion);
                
                // With no stock it warns and returns, leaving the product selected but not added.
                if (StockDisponibleCalculado <= 0)
                {
                    Snackbar.Add($"El producto {prod.NombreProducto} no tiene stock disponible.", Severity.Warning);
                    _codigoInput = string.Empty;
                    return;
                }
                
                // AgregarAlCarrito raises OnProductoAgregado and then resets the selection.
                AgregarAlCarrito();
                _codigoInput = string.Empty; // Limpiar para siguiente escaneo
                return;
            }
        }
        
        // Si no es presentación, buscar si el código coincide exactamente con el Código del Producto Base
        var prodBase = ProductosList.FirstOrDefault(p => 
            p.Codigo.Equals(codigoLimpio, StringComparison.OrdinalIgnoreCase) ||
            p.Codigo.Equals(codigoSanitizado, StringComparison.OrdinalIgnoreCase));

        if (prodBase != null)
        {
            await OnProductoSelected(prodBase.IdProducto);
        }
    }

    /// <summary>
    /// Uses the same matching order as OnCodigoInputChangedAsync but never adds to the cart or
    /// warns about stock. After a barcode match the code field is emptied while the product stays
    /// selected. After a product code match the field keeps the code that OnProductoSelected wrote
    /// into it.
    /// </summary>
    public async Task BuscarYSeleccionarAsync(string codigo)
    {
        if (string.IsNullOrWhiteSpace(codigo)) { _codigoInput = string.Empty; return; }
        var codigoLimpio = codigo.Trim();
        var codigoSanitizado = codigoLimpio.Replace('\'', '-');
        _codigoInput = codigoSanitizado;

        // Buscar en presentaciones activas por código de barras exactamente (normal o sanitizado)
        foreach (var prod in ProductosList)
        {
            var pres = prod.Presentaciones.FirstOrDefault(p =>
                p.Estado &&
                p.CodigoBarras != null &&
                (p.CodigoBarras.Equals(codigoLimpio, StringComparison.OrdinalIgnoreCase) ||
                 p.CodigoBarras.Equals(codigoSanitizado, StringComparison.OrdinalIgnoreCase)));

            if (pres != null)
            {
                await OnProductoSelected(prod.IdProducto);
                await OnPresentacionSelected(pres.IdPresentacion);
                _codigoInput = string.Empty;
                return;
            }
        }

        // Si no es presentación, buscar si el código coincide exactamente con el Código del Producto Base
        var prodBase = ProductosList.FirstOrDefault(p =>
            p.Codigo.Equals(codigoLimpio, StringComparison.OrdinalIgnoreCase) ||
            p.Codigo.Equals(codigoSanitizado, StringComparison.OrdinalIgnoreCase));

        if (prodBase != null)
        {
            await OnProductoSelected(prodBase.IdProducto);
        }
    }

    /// <summary>
    /// Every way of selecting a product ends here. It writes the product code into the code field,
    /// keeps only active presentations, loads preview images and auto-selects the first
    /// presentation, which sets the price and stock. An id that is not in ProductosList resets the
    /// presentation, price and stock but leaves the code field as it was.
    /// </summary>
    public async Task OnProductoSelected(int idProducto)
    {
        _selectedProductoId = idProducto;
        _selectedProducto = ProductosList.FirstOrDefault(p => p.IdProducto == idProducto);
        // Cleared before anything else so images from the previous product never remain, whatever
        // branch follows.
        _selectedProductoImagenesPreview.Clear();
        
        if (_selectedProducto != null)
        {
            _codigoInput = _selectedProducto.Codigo;
            _presentacionesProducto = _selectedProducto.Presentaciones.Where(pr => pr.Estado).ToList();

            // Replaces the image list; the previews below are built from these records in order.
            _selectedProductoImagenes = await InventarioCrudService.GetImagenesByProductoAsync(_selectedProducto.IdProducto);
            foreach (var img in _selectedProductoImagenes)
            {
                var rutaAbsoluta = FileStorageService.ObtenerRutaAbsoluta(img.RutaArchivo);
                // Records whose path cannot be resolved or whose file is missing get no preview.
                if (!string.IsNullOrWhiteSpace(rutaAbsoluta) && File.Exists(rutaAbsoluta))
                {
                    try
                    {
                        var bytes = await File.ReadAllBytesAsync(rutaAbsoluta);
                        var ext = Path.GetExtension(rutaAbsoluta).ToLowerInvariant();
                        // The MIME type comes from the extension, and any unknown extension falls
                        // back to JPEG. The bytes are embedded as a base64 data URI so the
                        // carousel can show them without reading the file itself.
                        var mime = ext switch
                        {
                            ".jpg" or ".jpeg" => "image/jpeg",
                            ".png" => "image/png",
                            ".webp" => "image/webp",
                            _ => "image/jpeg"
                        };
                        _selectedProductoImagenesPreview.Add($"data:{mime};base64,{Convert.ToBase64String(bytes)}");
                    }
                    catch { /* Ignore read issues for previews */ }
                }
            }

            if (_presentacionesProducto.Any())
            {
                // The first active presentation, in the product's own order, becomes the default.
                await OnPresentacionSelected(_presentacionesProducto.First().IdPresentacion);
            }
            else
            {
                // A product with no active presentation leaves the select empty with zero price
                // and stock, which keeps the add button disabled.
                _selectedPresentacionId = 0;
                _selectedPresentacion = null;
                StockDisponibleCalculado = 0;
                PrecioUnitario = 0;
            }
        }
        else
        {
            _presentacionesProducto.Clear();
            _selectedPresentacionId = 0;
            _selectedPresentacion = null;
            _selectedProductoImagenes.Clear();
            StockDisponibleCalculado = 0;
            PrecioUnitario = 0;
        }
    }

    /// <summary>
    /// Synchronous but returns a completed Task so it works both as the select's EventCallback and
    /// in awaited calls. It replaces any price typed by hand with PrecioVentaFinal. An id that is
    /// not among the active presentations sets price and stock to zero.
    /// </summary>
    private Task OnPresentacionSelected(int idPresentacion)
    {
        _selectedPresentacionId = idPresentacion;
        _selectedPresentacion = _presentacionesProducto.FirstOrDefault(p => p.IdPresentacion == idPresentacion);
        
        if (_selectedProducto != null && _selectedPresentacion != null)
        {
            PrecioUnitario = _selectedPresentacion.PrecioVentaFinal;
            
            int unidades = _selectedPresentacion.Unidades > 0 ? _selectedPresentacion.Unidades : 1;
            int stockDispBase = ObtenerStockDisponibleBase(_selectedProducto);
            // Same calculation as in RecalcularStock: with 20 free base units and 6 units per
            // presentation the result is 3.
            StockDisponibleCalculado = Math.Max(0, stockDispBase / unidades);
        }
        else
        {
            StockDisponibleCalculado = 0;
            PrecioUnitario = 0;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only a confirmed result whose Data is a Producto changes the selection; a cancel or any
    /// other data is ignored.
    /// </summary>
    private async Task OpenBuscarProductoModalAsync()
    {
        var dialog = await DialogService.ShowAsync<BuscarProductoDialog>("Buscar Producto");
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            if (result.Data is Producto producto)
            {
                await OnProductoSelected(producto.IdProducto);
            }
        }
    }

    /// <summary>
    /// Opens the file with the operating system's default handler through UseShellExecute. A
    /// missing file gives a warning, and any exception from Process.Start is shown as an error
    /// instead of being thrown.
    /// </summary>
    private async Task AbrirImagenConVisorNativoAsync(string rutaRelativa)
    {
        var rutaAbsoluta = FileStorageService.ObtenerRutaAbsoluta(rutaRelativa);
        if (string.IsNullOrWhiteSpace(rutaAbsoluta) || !File.Exists(rutaAbsoluta))
        {
            Snackbar.Add("No se encontró el archivo de imagen en el disco.", Severity.Warning);
            return;
        }

        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = rutaAbsoluta,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }
        catch (Exception ex)
        {
            Snackbar.Add("No se pudo abrir la imagen: " + ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Resets every selection field and sets the quantity back to 1. It does not call
    /// StateHasChanged itself; when it runs from an event callback, Blazor re-renders afterwards.
    /// </summary>
    public void LimpiarSeleccion()
    {
        _codigoInput = string.Empty;
        _selectedProductoId = 0;
        _selectedProducto = null;
        _selectedPresentacionId = 0;
        _selectedPresentacion = null;
        _presentacionesProducto.Clear();
        _selectedProductoImagenes.Clear();
        _selectedProductoImagenesPreview.Clear();
        Cantidad = 1;
        PrecioUnitario = 0;
        StockDisponibleCalculado = 0;
    }


    /// <summary>
    /// Checks run in this order: a presentation is chosen, a product can be found, the quantity is
    /// positive, stock is positive, and the quantity does not exceed stock. For example, stock 3
    /// with quantity 4 gives the "Stock insuficiente" warning. The line carries the current price,
    /// which may have been edited by hand.
    /// </summary>
    private void AgregarAlCarrito()
    {
        if (_selectedPresentacion == null)
        {
            Snackbar.Add("Seleccione una presentación válida", Severity.Warning);
            return;
        }

        // Recuperar producto a la fuerza por precaución
        if (_selectedProducto == null)
        {
            // Searches every presentation in the catalog, inactive ones included, for the selected
            // presentation's id.
            _selectedProducto = ProductosList.FirstOrDefault(p => p.Presentaciones.Any(pr => pr.IdPresentacion == _selectedPresentacion.IdPresentacion));
        }

        if (_selectedProducto == null)
        {
            Snackbar.Add("No se encontró el producto asociado", Severity.Warning);
            return;
        }

        if (Cantidad <= 0) 
        { 
            Snackbar.Add("La cantidad debe ser mayor a cero", Severity.Warning); 
            return; 
        }

        if (StockDisponibleCalculado <= 0)
        {
            Snackbar.Add("No hay stock disponible para esta presentación", Severity.Warning);
            return;
        }

        if (Cantidad > StockDisponibleCalculado)
        {
            Snackbar.Add($"Stock insuficiente. Solo hay {StockDisponibleCalculado} disponibles.", Severity.Warning);
            return;
        }

        // The result holds the same Producto and PresentacionProducto objects that ProductosList
        // holds.
        var result = new ProductoSeleccionadoResult(_selectedProducto, _selectedPresentacion, PrecioUnitario, Cantidad);

        // The returned task is not awaited, so the reset below runs as soon as the handler yields.
        OnProductoAgregado.InvokeAsync(result);
        
        // Reset
        LimpiarSeleccion();
    }

    /// <summary>
    /// Builds one quote item per active presentation, or one per product that has no presentations.
    /// It preselects the current cart lines, opens the quote dialog in the base currency, and turns
    /// the accepted lines back into ProductoSeleccionadoResult values for the parent.
    /// </summary>
    public async Task AbrirCotizadorRapidoAsync()
    {
        var itemsCotizables = new List<ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.ItemCotizable>();
        
        foreach (var prod in ProductosList)
        {
            if (prod.Presentaciones != null && prod.Presentaciones.Any())
            {
                // Item ids have the form "productId_presentationId", for example "7_3"; the result
                // handling below splits them on '_' to get both ids back.
                foreach (var pres in prod.Presentaciones.Where(p => p.Estado))
                {
                    // The presentation description is appended only when the product has more than
                    // one presentation, inactive ones counted.
                    var desc = prod.Presentaciones.Count > 1 ? $"{prod.NombreProducto} ({pres.Descripcion})" : prod.NombreProducto;
                    // Uses the presentation barcode when it has one, otherwise the product code.
                    var cod = !string.IsNullOrWhiteSpace(pres.CodigoBarras) ? pres.CodigoBarras : prod.Codigo;
                    
                    int unidades = pres.Unidades > 0 ? pres.Unidades : 1;
                    // Stock here comes from StockActual alone, without subtracting cart units as
                    // ObtenerStockDisponibleBase does: 25 in stock with 6 units per presentation
                    // gives 4.
                    int stockPres = Math.Max(0, prod.StockActual / unidades);

                    itemsCotizables.Add(new ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.ItemCotizable
                    {
                        Id = $"{prod.IdProducto}_{pres.IdPresentacion}",
                        Codigo = cod!,
                        Descripcion = desc,
                        PrecioUnitario = pres.PrecioVentaFinal,
                        Tipo = ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.TipoItemCotizable.Producto,
                        Categoria = prod.Categoria?.Descripcion,
                        StockDisponible = stockPres
                    });
                }
            }
            else
            {
                // A product with no presentations gets the id suffix "_0" and a price of 0.
                itemsCotizables.Add(new ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.ItemCotizable
                {
                    Id = $"{prod.IdProducto}_0",
                    Codigo = prod.Codigo,
                    Descripcion = prod.NombreProducto,
                    PrecioUnitario = 0m,
                    Tipo = ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.TipoItemCotizable.Producto,
                    Categoria = prod.Categoria?.Descripcion,
                    StockDisponible = Math.Max(0, prod.StockActual)
                });
            }
        }

        var preseleccionados = new List<ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.LineaCotizacion>();
        // Cart lines are matched by the same "productId_presentationId" key; a line with no
        // matching quote item is not preselected.
        if (CarritoActual != null && CarritoActual.Any())
        {
            foreach (var item in CarritoActual)
            {
                var itemId = $"{item.Producto.IdProducto}_{item.Presentacion.IdPresentacion}";
                var itemCotizable = itemsCotizables.FirstOrDefault(i => i.Id == itemId);
                if (itemCotizable != null)
                {
                    preseleccionados.Add(new ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.LineaCotizacion
                    {
                        Item = itemCotizable,
                        Cantidad = item.Cantidad
                    });
                }
            }
        }

        var monedaBase = await Conversor.ObtenerMonedaBaseAsync();

        // Strongly typed parameters, so the property names are checked at compile time against the
        // dialog's members.
        var parameters = new DialogParameters<ZenvaRa.UI.Shared.Widgets.Cotizacion.CotizadorRapidoDialog>
        {
            { x => x.ItemsDisponibles, itemsCotizables },
            { x => x.ItemsPreseleccionados, preseleccionados },
            { x => x.Moneda, monedaBase.Codigo },
            { x => x.SimboloMoneda, monedaBase.Simbolo },
            { x => x.Titulo, "OBBETIX — Cotizador Rápido para Venta" },
            { x => x.ModoAccion, ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.ModoAccionCotizador.SincronizarVenta }
        };

        var options = new DialogOptions 
        { 
            MaxWidth = MaxWidth.Large, 
            FullWidth = true,
            CloseButton = true
        };

        var dialog = await DialogService.ShowAsync<ZenvaRa.UI.Shared.Widgets.Cotizacion.CotizadorRapidoDialog>("Cotizador Rápido", parameters, options);
        var result = await dialog.Result;

        // Only a confirmed CotizacionTemporal is processed; cancelling or any other data leaves
        // the cart alone.
        if (result != null && !result.Canceled && result.Data is ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs.CotizacionTemporal cotizacion)
        {
            var itemsResultados = new List<ProductoSeleccionadoResult>();
            foreach (var itCot in cotizacion.ItemsSeleccionados)
            {
                // "7_3" gives product 7 and presentation 3; ids that do not split into two
                // integers are skipped.
                var ids = itCot.Item.Id.Split('_');
                if (ids.Length == 2 && int.TryParse(ids[0], out int idProd) && int.TryParse(ids[1], out int idPres))
                {
                    var producto = ProductosList.FirstOrDefault(p => p.IdProducto == idProd);
                    if (producto != null)
                    {
                        // Falls back to the product's first presentation when the id is not found,
                        // which is what happens with "_0" items. A product with no presentations
                        // at all is skipped.
                        var presentacion = producto.Presentaciones.FirstOrDefault(p => p.IdPresentacion == idPres) ?? producto.Presentaciones.FirstOrDefault();
                        if (presentacion != null)
                        {
                            // Uses the quote price when it is positive, otherwise the
                            // presentation's PrecioVentaFinal.
                            var precioFinal = itCot.Item.PrecioUnitario > 0 ? itCot.Item.PrecioUnitario : presentacion.PrecioVentaFinal;
                            itemsResultados.Add(new ProductoSeleccionadoResult(
                                producto,
                                presentacion,
                                precioFinal,
                                (int)Math.Max(1, itCot.Cantidad)
                            ));
                        }
                    }
                }
            }

            // A bound sync handler gets all lines in one call; otherwise each line is raised
            // through OnProductoAgregado one at a time, in order, awaiting each.
            if (OnCotizacionSincronizada.HasDelegate)
            {
                await OnCotizacionSincronizada.InvokeAsync(itemsResultados);
            }
            else
            {
                foreach (var res in itemsResultados)
                {
                    await OnProductoAgregado.InvokeAsync(res);
                }
            }

            // The success message appears only when at least one line was mapped.
            if (itemsResultados.Count > 0)
            {
                Snackbar.Add($"Se procesaron {itemsResultados.Count} producto(s) de la cotización en la venta.", Severity.Success);
            }
        }
    }

    /// <summary>
    /// One chosen line: the product, the presentation, the unit price and the quantity in
    /// presentation units.
    /// </summary>
    public record ProductoSeleccionadoResult(
        Producto Producto, 
        PresentacionProducto Presentacion, 
        decimal PrecioUnitario, 
        int Cantidad);
}
