/*
 * Renders a MudBlazor dialog for creating or editing a product presentation, built by hand in
 * BuildRenderTree. On startup it reads the default margin formula from the printer configuration
 * service and decides whether the product selector is locked. For a new presentation it can build
 * a code from the product's code plus a running number. Every field's ValueChanged callback writes
 * straight into the shared Model, and computed properties turn Model's prices into the summary
 * panel. Save checks the input against the product's existing presentations and then closes the
 * dialog with the same Model, while the history button can replace the purchase cost.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Services.Inventario;
using ZenvaRa.UI.Shared.Components.Licensing;

namespace OBBETIX.Desktop.Components.Forms.Inventario;

public class PresentacionFormDialog : ComponentBase
{
    /// <summary>
    /// Passed unchanged as the Icon parameter of the price-history button in RenderCampos.
    /// </summary>
    private const string IconoHistorial = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3.5 18.49l6-6.01 4 4L22 6.92l-1.41-1.41-7.09 7.97-4-4L2 16.99z\"/>";

    /// <summary>
    /// Set once in OnInitializedAsync when Model arrives with a product already chosen, and used as
    /// one of the conditions that disable the product select.
    /// </summary>
    private bool _productoBloqueado;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPrinterConfigurationService PrinterConfigurationService { get; set; } = default!;
    [Inject] private IInventarioCrudService InventarioCrudService { get; set; } = default!;
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// The dialog edits this instance in place and returns the same reference on Save. An
    /// IdPresentacion of 0 is treated everywhere as a new presentation.
    /// </summary>
    [Parameter][EditorRequired] public PresentacionProducto Model { get; set; } = default!;
    /// <summary>
    /// Supplies the select options and the first lookup for product code and name.
    /// GenerarCodigoAutomaticoAsync asks the service only when a product is missing here.
    /// </summary>
    [Parameter][EditorRequired] public List<Producto> Productos { get; set; } = new();

    /// <summary>
    /// The fallback 1 stays when the configuration can't be read or reports a non-positive value.
    /// For example, a configured 0 gives 1 and a configured 3 gives 3.
    /// </summary>
    private int _tipoFormulaMargenDefault = 1;

    /// <summary>
    /// The order matters here. The default formula is loaded before being copied into Model, and
    /// the lock flag is taken from the incoming IdProducto before any code generation runs.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Any exception from the configuration service is discarded, so the dialog still opens
        // with the default of 1.
        try
        {
            var cfg = await PrinterConfigurationService.GetConfiguracionAsync();
            _tipoFormulaMargenDefault = cfg.TipoFormulaMargenDefault > 0 ? cfg.TipoFormulaMargenDefault : 1;
        }
        catch { }

        // This overwrites the formula type Model arrived with, for edits as well as new
        // presentations.
        Model.TipoFormulaMargen = _tipoFormulaMargenDefault;
        _productoBloqueado = Model.IdProducto > 0;

        // A code is generated only for a new presentation that comes with a product and no code,
        // so a preloaded code is kept.
        if (Model.IdPresentacion == 0 && Model.IdProducto > 0 && string.IsNullOrWhiteSpace(Model.CodigoBarras))
        {
            await GenerarCodigoAutomaticoAsync(Model.IdProducto);
        }
    }

    /// <summary>
    /// Turning percentage pricing on re-applies the default formula, and turning it off leaves the
    /// formula type alone. The same flag decides which price field RenderCampos shows.
    /// </summary>
    private void OnEsPrecioPorcentajeChanged(bool value)
    {
        Model.EsPrecioPorcentaje = value;
        if (value)
        {
            Model.TipoFormulaMargen = _tipoFormulaMargenDefault;
        }
    }
    /// <summary>
    /// True while CodigoBarras holds a value produced by GenerarCodigoAutomaticoAsync. A product
    /// change may replace such a code but not one the user typed.
    /// </summary>
    private bool _isCodigoAutogenerado = false;

    /// <summary>
    /// Any user edit, even retyping the generated value, marks the code as manual, so later product
    /// changes keep it.
    /// </summary>
    private void OnCodigoBarrasChanged(string valor)
    {
        Model.CodigoBarras = valor;
        _isCodigoAutogenerado = false;
    }

    private async Task OnProductoChangedAsync(int nuevoIdProducto)
    {
        Model.IdProducto = nuevoIdProducto;
        if (Model.IdPresentacion == 0)
        {
            if (_isCodigoAutogenerado || string.IsNullOrWhiteSpace(Model.CodigoBarras))
            {
                await GenerarCodigoAutomaticoAsync(nuevoIdProducto);
            }
        }
    }

    /// <summary>
    /// Joins the trimmed product code and a running number. For example, product code "ABC" with
    /// two presentations gives "ABC3". If one of them already has "abc3" (compared ignoring case),
    /// the loop moves on to "ABC4". It may also suggest 2 units.
    /// </summary>
    private async Task GenerarCodigoAutomaticoAsync(int idProducto)
    {
        // Ids of zero or below mean no product is chosen; the select's placeholder option has
        // value 0.
        if (idProducto <= 0) return;

        // 1. Obtener código del producto base
        var prod = Productos.FirstOrDefault(p => p.IdProducto == idProducto);
        // Falls back to the service's full product list. A failure there is swallowed, and the
        // method then returns without a code.
        if (prod == null)
        {
            try
            {
                var prods = await InventarioCrudService.GetProductosAsync();
                prod = prods.FirstOrDefault(p => p.IdProducto == idProducto);
            }
            catch { }
        }

        if (prod == null || string.IsNullOrWhiteSpace(prod.Codigo)) return;

        var baseCode = prod.Codigo.Trim();

        // 2. Obtener presentaciones existentes en este producto
        var presentaciones = await InventarioCrudService.GetPresentacionesByProductoAsync(idProducto);

        // The running number starts one past the count of existing presentations, so a product
        // with none gets "ABC1".
        var correlativo = presentaciones.Count + 1;
        var nuevoCodigo = $"{baseCode}{correlativo}";

        // 3. Evitar duplicidades de correlativo
        while (presentaciones.Any(p => string.Equals(p.CodigoBarras, nuevoCodigo, StringComparison.OrdinalIgnoreCase)))
        {
            correlativo++;
            nuevoCodigo = $"{baseCode}{correlativo}";
        }

        // The flag is set only once a code is assigned, so later product changes may replace this
        // code.
        Model.CodigoBarras = nuevoCodigo;
        _isCodigoAutogenerado = true;

        // Unidades por defecto es 2 si el valor está vacío (0 o 1) y ya existe el caso base
        if (Model.Unidades <= 1)
        {
            // The units suggestion applies only when units are 0 or 1 and a 1-unit presentation
            // already exists, matching Save's rule that units must be unique per product. Values
            // above 1 are never changed.
            if (presentaciones.Any(p => p.Unidades == 1))
            {
                Model.Unidades = 2; // Sugerimos 2 unidades si la base ya existe, para evitar colisionar
            }
        }
    }

    /// <summary>
    /// The dialog computes no sale price itself. It shows whatever Model.PrecioVentaFinal returns,
    /// both in the summary and in the percentage helper text.
    /// </summary>
    private decimal PrecioVentaCalculado => Model.PrecioVentaFinal;
    private decimal GananciaBrutaCalculada => PrecioVentaCalculado - Model.PrecioCompra;
    /// <summary>
    /// The margin is profit over cost, not over price. For example, cost 80 and final price 100
    /// give profit 20 and margin 25%. A cost of 0 yields 0, and RenderGanancia then hides the
    /// percentage.
    /// </summary>
    private decimal MargenCalculado => Model.PrecioCompra > 0
        ? (GananciaBrutaCalculada / Model.PrecioCompra) * 100m
        : 0m;

    /// <summary>
    /// The checks run in order, and the first one that fails shows a warning and returns, leaving
    /// the dialog open with the user's input.
    /// </summary>
    private async Task Save()
    {
        if (Model.IdProducto <= 0)
        {
            Snackbar?.Add("Debe seleccionar un producto.", Severity.Warning);
            return;
        }

        if (string.IsNullOrWhiteSpace(Model.Descripcion))
        {
            Snackbar?.Add("La descripción de la presentación es obligatoria.", Severity.Warning);
            return;
        }

        if (Model.Unidades <= 0)
        {
            Snackbar?.Add("Las unidades base deben ser mayores a 0.", Severity.Warning);
            return;
        }

        // NEGOCIO: Validación de unidades duplicadas para el mismo producto
        if (Model.IdProducto > 0)
        {
            // Presentations are read again from the service on every save. Excluding the same
            // IdPresentacion lets an edit keep its own units. For example, saving a new
            // presentation with 12 units clashes with an existing 12-unit one with id 5, but
            // re-saving id 5 with 12 units does not.
            var presentaciones = await InventarioCrudService.GetPresentacionesByProductoAsync(Model.IdProducto);
            var conflicto = presentaciones.FirstOrDefault(p => p.Unidades == Model.Unidades && p.IdPresentacion != Model.IdPresentacion);
            if (conflicto != null)
            {
                // A clash at 1 unit gets its own message because the 1-unit presentation acts as
                // the product's base.
                if (Model.Unidades == 1)
                    Snackbar?.Add("Ya existe una presentación base de 1 unidad para este producto. Las presentaciones adicionales deben especificar más de 1 unidad.", Severity.Warning);
                else
                    Snackbar?.Add($"Ya existe la presentación '{conflicto.Descripcion}' con {Model.Unidades} unidades base para este producto.", Severity.Warning);
                return;
            }
        }

        // A code is generated only if it is still blank. If the product has no code, the
        // presentation is returned with a blank code.
        if (string.IsNullOrWhiteSpace(Model.CodigoBarras) && Model.IdProducto > 0)
        {
            await GenerarCodigoAutomaticoAsync(Model.IdProducto);
        }
        
        // Siempre forzar el tipado al valor por defecto en sistema, para talonario y configuración
        Model.TipoFormulaMargen = _tipoFormulaMargenDefault;

        // Nothing is persisted here; the caller receives Model through the dialog result.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    [Inject] private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    /// For a new presentation, null is passed as IdPresentacion, and the name falls back to
    /// "Producto" when the product is not in Productos. Only a decimal result from a dialog that
    /// was not cancelled replaces PrecioCompra. StateHasChanged then redraws the cost field and the
    /// summary.
    /// </summary>
    private async Task OpenHistorialPreciosAsync()
    {
        if (Model.IdProducto <= 0)
        {
            Snackbar?.Add("Seleccione primero un producto para ver su historial de precios.", Severity.Info);
            return;
        }

        var productoNombre = Productos.FirstOrDefault(p => p.IdProducto == Model.IdProducto)?.NombreProducto ?? "Producto";
        var parameters = new DialogParameters<HistorialPreciosCompraDialog>
        {
            { x => x.IdProducto, Model.IdProducto },
            { x => x.IdPresentacion, Model.IdPresentacion > 0 ? Model.IdPresentacion : null },
            { x => x.NombreProducto, productoNombre },
            { x => x.DescripcionPresentacion, Model.Descripcion },
            { x => x.PrecioActual, Model.PrecioCompra }
        };

        var dialog = await DialogService.ShowAsync<HistorialPreciosCompraDialog>("Historial de Precios de Compra", parameters);
        var result = await dialog.Result;

        if (result != null && !result.Canceled && result.Data is decimal nuevoPrecio)
        {
            Model.PrecioCompra = nuevoPrecio;
            Snackbar?.Add($"Precio de compra actualizado a {nuevoPrecio.ToBaseCurrencyFormat()}.", Severity.Success);
            StateHasChanged();
        }
    }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Content and actions are handed to MudDialog as RenderFragment delegates. Each builder method
    /// uses fixed sequence numbers so Blazor's diffing can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContenido);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderCampos);
        builder.CloseComponent();
    }

    private void RenderCampos(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<int>>(0);
        builder.AddComponentParameter(1, "Label", "Producto");
        builder.AddComponentParameter(2, "Value", Model.IdProducto);
        // The async handler runs through an EventCallback bound to this component, so the
        // component re-renders after it completes and a newly generated code shows up in the code
        // field.
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int>(this, OnProductoChangedAsync));
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "Required", true);
        // The product cannot be changed when editing, when it was preset, or when there is at most
        // one product to choose from and a product is already selected.
        builder.AddComponentParameter(7, "Disabled", (Productos.Count <= 1 && Model.IdProducto > 0) || _productoBloqueado || Model.IdPresentacion > 0);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderOpcionesProducto);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(10);
        builder.AddComponentParameter(11, "Label", "Descripción (Ej. Caja x12, Display x24)");
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "Required", true);
        builder.AddComponentParameter(14, "Margin", Margin.Dense);
        builder.AddComponentParameter(15, "Value", Model.Descripcion);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => { Model.Descripcion = valor; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(20);
        builder.AddComponentParameter(21, "Label", "Código de la Presentación");
        builder.AddComponentParameter(22, "Value", Model.CodigoBarras);
        builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCodigoBarrasChanged));
        builder.AddComponentParameter(24, "Variant", Variant.Outlined);
        builder.AddComponentParameter(25, "Margin", Margin.Dense);
        // The helper text describes auto-generation only for new presentations, the same case in
        // which GenerarCodigoAutomaticoAsync fills the field.
        builder.AddComponentParameter(26, "HelperText", Model.IdPresentacion == 0
            ? "Código autogenerado a partir del producto y correlativo."
            : "Código identificador de la presentación.");
        builder.CloseComponent();

        builder.OpenComponent<MudNumericField<int>>(30);
        builder.AddComponentParameter(31, "Label", "Unidades base");
        // Min limits the field input, but Save still rejects zero or negative units on its own.
        builder.AddComponentParameter(32, "Min", 1);
        builder.AddComponentParameter(33, "Variant", Variant.Outlined);
        builder.AddComponentParameter(34, "Margin", Margin.Dense);
        builder.AddComponentParameter(35, "HelperText", "Cantidad de unidades contenidas en esta presentación.");
        builder.AddComponentParameter(36, "Value", Model.Unidades);
        builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<int>(this, valor => { Model.Unidades = valor; }));
        builder.CloseComponent();

        // A flex row places the cost field and the history button side by side, with the field
        // growing to fill the space.
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "d-flex align-center gap-1");
        builder.OpenComponent<MudNumericField<decimal>>(42);
        builder.AddComponentParameter(43, "Label", "Precio de compra / costo base");
        builder.AddComponentParameter(44, "Min", 0m);
        builder.AddComponentParameter(45, "Format", "F2");
        builder.AddComponentParameter(46, "Variant", Variant.Outlined);
        builder.AddComponentParameter(47, "Margin", Margin.Dense);
        builder.AddComponentParameter(48, "Adornment", Adornment.Start);
        builder.AddComponentParameter(49, "AdornmentText", CurrencyFormatExtensions.SimboloBase);
        builder.AddComponentParameter(50, "Class", "flex-grow-1");
        builder.AddComponentParameter(51, "Value", Model.PrecioCompra);
        builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => { Model.PrecioCompra = valor; }));
        builder.CloseComponent();
        builder.OpenComponent<MudTooltip>(53);
        builder.AddComponentParameter(54, "Text", "Historial y Análisis de Precios de Compra");
        builder.AddAttribute(55, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(0);
            tooltip.AddComponentParameter(1, "Icon", IconoHistorial);
            tooltip.AddComponentParameter(2, "Size", Size.Medium);
            tooltip.AddComponentParameter(3, "Color", Color.Info);
            tooltip.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenHistorialPreciosAsync));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudDivider>(60);
        builder.AddComponentParameter(61, "Class", "my-1");
        builder.CloseComponent();

        builder.OpenComponent<MudText>(62);
        builder.AddComponentParameter(63, "Typo", Typo.caption);
        builder.AddComponentParameter(64, "Color", Color.Secondary);
        builder.AddAttribute(65, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Estrategia de precio de venta")));
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(70);
        builder.AddComponentParameter(71, "Value", Model.EsPrecioPorcentaje);
        builder.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnEsPrecioPorcentajeChanged));
        builder.AddComponentParameter(73, "Color", Color.Primary);
        builder.AddComponentParameter(74, "Label", Model.EsPrecioPorcentaje
            ? "Cobrar por porcentaje de ganancia sobre costo"
            : "Precio de venta fijo");
        builder.CloseComponent();

        // Only one pricing field is rendered at a time, and the hidden one's value stays in Model.
        // Each branch uses its own sequence-number range, so switching replaces the component
        // instead of reusing it.
        if (Model.EsPrecioPorcentaje)
        {
            builder.OpenComponent<MudNumericField<decimal>>(80);
            builder.AddComponentParameter(81, "Label", "Porcentaje de ganancia (%)");
            builder.AddComponentParameter(82, "Min", 0m);
            builder.AddComponentParameter(83, "Max", 10000m);
            builder.AddComponentParameter(84, "Format", "F2");
            builder.AddComponentParameter(85, "Variant", Variant.Outlined);
            builder.AddComponentParameter(86, "Margin", Margin.Dense);
            builder.AddComponentParameter(87, "Adornment", Adornment.End);
            builder.AddComponentParameter(88, "AdornmentText", "%");
            // The helper text is rebuilt on every render, so it follows the percentage after each
            // change re-renders the dialog.
            builder.AddComponentParameter(89, "HelperText", "Precio venta calculado: " + PrecioVentaCalculado.ToBaseCurrencyFormat());
            builder.AddComponentParameter(90, "Value", Model.PorcentajeGanancia);
            builder.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => { Model.PorcentajeGanancia = valor; }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudNumericField<decimal>>(100);
            builder.AddComponentParameter(101, "Label", "Precio de venta fijo");
            builder.AddComponentParameter(102, "Min", 0m);
            builder.AddComponentParameter(103, "Format", "F2");
            builder.AddComponentParameter(104, "Variant", Variant.Outlined);
            builder.AddComponentParameter(105, "Margin", Margin.Dense);
            builder.AddComponentParameter(106, "Adornment", Adornment.Start);
            builder.AddComponentParameter(107, "AdornmentText", CurrencyFormatExtensions.SimboloBase);
            builder.AddComponentParameter(108, "Value", Model.PrecioVentaFijo);
            builder.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => { Model.PrecioVentaFijo = valor; }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudPaper>(110);
        builder.AddComponentParameter(111, "Class", "pa-3 app-paper-subtle border rounded");
        builder.AddComponentParameter(112, "Elevation", 0);
        builder.AddAttribute(113, "ChildContent", (RenderFragment)RenderResumen);
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(120);
        builder.AddComponentParameter(121, "Color", Color.Success);
        builder.AddComponentParameter(122, "Label", "Presentación activa");
        builder.AddComponentParameter(123, "Value", Model.Estado);
        builder.AddComponentParameter(124, "ValueChanged", EventCallback.Factory.Create<bool>(this, valor => { Model.Estado = valor; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The placeholder's value 0 is what the "no product" checks (IdProducto &lt;= 0) test for.
    /// Every loop pass reuses sequence numbers 3 to 5, as Blazor expects inside loops.
    /// </summary>
    private void RenderOpcionesProducto(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelectItem<int>>(0);
        builder.AddComponentParameter(1, "Value", 0);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, "Seleccione un producto")));
        builder.CloseComponent();

        foreach (var producto in Productos)
        {
            builder.OpenComponent<MudSelectItem<int>>(3);
            builder.AddComponentParameter(4, "Value", producto.IdProducto);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                item.AddContent(0, producto.NombreProducto);
                item.AddContent(1, " (");
                item.AddContent(2, producto.Codigo);
                item.AddContent(3, ")");
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The summary shows the final sale price on the left and the gross unit profit on the right.
    /// </summary>
    private void RenderResumen(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "Justify", (Justify?)Justify.SpaceBetween);
        builder.AddComponentParameter(3, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenElement(0, "div");
            fila.OpenComponent<MudText>(1);
            fila.AddComponentParameter(2, "Typo", Typo.caption);
            fila.AddComponentParameter(3, "Color", Color.Secondary);
            fila.AddAttribute(4, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Precio venta final")));
            fila.CloseComponent();
            fila.OpenComponent<MudText>(5);
            fila.AddComponentParameter(6, "Typo", Typo.h6);
            fila.AddComponentParameter(7, "Color", Color.Primary);
            fila.AddComponentParameter(8, "Class", "app-text-bold");
            fila.AddAttribute(9, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, PrecioVentaCalculado.ToBaseCurrencyFormat())));
            fila.CloseComponent();
            fila.CloseElement();

            fila.OpenElement(10, "div");
            fila.AddAttribute(11, "class", "text-right");
            fila.OpenComponent<MudText>(12);
            fila.AddComponentParameter(13, "Typo", Typo.caption);
            fila.AddComponentParameter(14, "Color", Color.Secondary);
            fila.AddAttribute(15, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Ganancia Bruta Unit.")));
            fila.CloseComponent();
            fila.OpenComponent<MudText>(16);
            fila.AddComponentParameter(17, "Typo", Typo.subtitle1);
            // The profit text is green when profit is zero or positive and red when it is
            // negative.
            fila.AddComponentParameter(18, "Color", GananciaBrutaCalculada >= 0 ? Color.Success : Color.Error);
            fila.AddComponentParameter(19, "Class", "font-weight-bold");
            fila.AddAttribute(20, "ChildContent", (RenderFragment)RenderGanancia);
            fila.CloseComponent();
            fila.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderGanancia(RenderTreeBuilder builder)
    {
        builder.AddContent(0, GananciaBrutaCalculada.ToBaseCurrencyFormat());
        // The percentage suffix appears only when cost is positive. A margin of 25 renders "
        // (+25.0%)", while -10 renders " (-10.0%)", with the minus sign coming from ToString. N1
        // formats using the current culture.
        if (Model.PrecioCompra > 0)
        {
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "class", "text-caption");
            builder.AddContent(3, " (");
            builder.AddContent(4, MargenCalculado >= 0 ? "+" : "");
            builder.AddContent(5, MargenCalculado.ToString("N1"));
            builder.AddContent(6, "%)");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Cancel closes the dialog as cancelled with no data. The Save button is rendered as the child
    /// content of ZenvaRaActionGuard.
    /// </summary>
    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(boton => boton.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<ZenvaRaActionGuard>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(guardia =>
        {
            guardia.OpenComponent<MudButton>(0);
            guardia.AddComponentParameter(1, "Variant", Variant.Filled);
            guardia.AddComponentParameter(2, "Color", Color.Primary);
            guardia.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            guardia.AddAttribute(4, "ChildContent", (RenderFragment)(boton => boton.AddContent(0, "Guardar Presentación")));
            guardia.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
