/*
 * Builds, by hand in BuildRenderTree, a MudBlazor dialog that creates or edits a Producto. Its
 * fields write straight into the Producto parameter. On start it loads the categories and the base
 * currency, then shows a live price projection for two pricing formulas, computed by the price
 * calculator service. The margin is held as a percentage in _margenPorcentual and stored on
 * Producto.Margen as a fraction; CalcularPreciosEnVivo and GuardarAsync both write that conversion
 * back. For new products, choosing a category brings in that category's suggested margin. Saving
 * checks the name and category, calls the catalog service and closes the dialog with Ok(true);
 * Cancelar cancels it instead.
 */
using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Enums;
using RENMETIA.Logic.Services.Catalogo;
using RENMETIA.Logic.Services.Precios;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;

namespace RENMETIA.Desktop.Components.Modals
{
    /// <summary>
    /// Edits the Producto instance it is given in place, because every ValueChanged callback
    /// assigns to its properties. If the caller passed its own object, cancelling does not undo
    /// what the user typed.
    /// </summary>
    public class ProductoFormModal : ComponentBase
    {
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private IConversorMoneda ConversorMoneda { get; set; } = null!;
        [Inject] private ICalculadoraPreciosService CalculadoraService { get; set; } = null!;
        [Inject] private ICatalogoCrudService CatalogoService { get; set; } = null!;

        /// <summary>
        /// An IdProducto of 0 is treated throughout as a new product. It picks the title and icon,
        /// and it lets a category's suggested margin overwrite Margen.
        /// </summary>
        [Parameter] public Producto Producto { get; set; } = new();
        /// <summary>
        /// The hosting dialog instance, supplied by MudBlazor; GuardarAsync closes it with a result
        /// and Cancelar cancels it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

        private List<Categoria> _categorias = new();
        /// <summary>
        /// Percentage form of the margin, so 30 here stands for 0.30 in Producto.Margen. The
        /// initial 30 is replaced in OnInitializedAsync by Producto.Margen * 100.
        /// </summary>
        private decimal _margenPorcentual = 30;
        /// <summary>
        /// Sale price and profit for the two formulas. Only CalcularPreciosEnVivo sets them, and
        /// RenderProyeccion displays them.
        /// </summary>
        private decimal _pvNormal, _benNormal, _pvContable, _benContable;

        /// <summary>
        /// Shown in labels and the projection header until OnInitializedAsync replaces them with
        /// the base currency's code and symbol.
        /// </summary>
        private string _monedaBaseCodigo = "USD";
        private string _monedaBaseSimbolo = "$";

        /// <summary>
        /// Fills the dialog's three slots (title, content, actions) with render fragments built by
        /// the methods below.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitulo);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderContenido);
            builder.AddAttribute(3, "DialogActions", (RenderFragment)RenderAcciones);
            builder.CloseComponent();
        }

        private void RenderTitulo(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "d-flex align-center gap-2");

            b.OpenComponent<MudIcon>(2);
            // The new or edit state decides the icon; the title text below follows the same test.
            b.AddComponentParameter(3, "Icon", Producto.IdProducto == 0 ? Icons.Material.Filled.AddCircle : Icons.Material.Filled.Edit);
            b.AddComponentParameter(4, "Color", MudBlazor.Color.Primary);
            b.CloseComponent();

            b.OpenComponent<MudText>(5);
            b.AddComponentParameter(6, "Typo", Typo.h6);
            b.AddComponentParameter(7, "Class", "font-weight-bold");
            b.AddAttribute(8, "ChildContent", (RenderFragment)(t => t.AddContent(0, Producto.IdProducto == 0 ? "Nuevo Producto" : "Editar Producto")));
            b.CloseComponent();

            b.CloseElement();
        }

        private void RenderContenido(RenderTreeBuilder b)
        {
            b.OpenComponent<MudStack>(0);
            b.AddComponentParameter(1, "Spacing", 3);
            b.AddComponentParameter(2, "Class", "py-1");
            b.AddAttribute(3, "ChildContent", (RenderFragment)RenderCampos);
            b.CloseComponent();
        }

        private void RenderCampos(RenderTreeBuilder b)
        {
            b.OpenComponent<MudTextField<string>>(0);
            b.AddComponentParameter(1, "Label", "Código de Barras / SKU");
            b.AddComponentParameter(2, "Placeholder", "Ej. 759123456789 o SKU-001");
            b.AddComponentParameter(3, "Variant", Variant.Outlined);
            b.AddComponentParameter(4, "Margin", Margin.Dense);
            b.AddComponentParameter(5, "HelperText", "Identificador único para el scanner");
            b.AddComponentParameter(6, "Value", Producto.Codigo);
            b.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Producto.Codigo = v));
            b.CloseComponent();

            b.OpenComponent<MudTextField<string>>(8);
            b.AddComponentParameter(9, "Label", "Nombre del Producto *");
            b.AddComponentParameter(10, "Required", true);
            b.AddComponentParameter(11, "RequiredError", "El nombre es obligatorio");
            b.AddComponentParameter(12, "Variant", Variant.Outlined);
            b.AddComponentParameter(13, "Margin", Margin.Dense);
            b.AddComponentParameter(14, "Value", Producto.Nombre);
            b.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Producto.Nombre = v));
            b.CloseComponent();

            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "d-flex align-center gap-1");

            b.OpenComponent<MudSelect<int>>(18);
            b.AddComponentParameter(19, "Label", "Categoría *");
            // The select has two callbacks: ValueChanged stores the id on Producto, while
            // SelectedValuesChanged runs OnCategoriaChanged to apply the category's suggested
            // margin.
            b.AddComponentParameter(20, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<int>>(this, OnCategoriaChanged));
            b.AddComponentParameter(21, "Variant", Variant.Outlined);
            b.AddComponentParameter(22, "Margin", Margin.Dense);
            b.AddComponentParameter(23, "Dense", true);
            b.AddComponentParameter(24, "Class", "flex-grow-1");
            b.AddComponentParameter(25, "Value", Producto.IdCategoria);
            b.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<int>(this, v => Producto.IdCategoria = v));
            b.AddAttribute(27, "ChildContent", (RenderFragment)(items =>
            {
                // The options are rebuilt from _categorias on each render, so a list reloaded
                // after a quick create shows up on the next render.
                foreach (var cat in _categorias)
                {
                    items.OpenComponent<MudSelectItem<int>>(0);
                    items.AddComponentParameter(1, "Value", cat.IdCategoria);
                    items.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, cat.Nombre)));
                    items.CloseComponent();
                }
            }));
            b.CloseComponent();

            b.OpenComponent<MudIconButton>(28);
            b.AddComponentParameter(29, "Icon", Icons.Material.Filled.Add);
            b.AddComponentParameter(30, "Color", MudBlazor.Color.Primary);
            b.AddComponentParameter(31, "Size", MudBlazor.Size.Small);
            b.AddComponentParameter(32, "Title", "Crear nueva categoría");
            // Opens a nested dialog to create a category without leaving this form.
            b.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearNuevaCategoriaRapidaAsync));
            b.CloseComponent();

            b.CloseElement();

            b.OpenComponent<MudTextField<string>>(34);
            b.AddComponentParameter(35, "Label", "Descripción (Opcional)");
            b.AddComponentParameter(36, "Lines", 2);
            b.AddComponentParameter(37, "Variant", Variant.Outlined);
            b.AddComponentParameter(38, "Margin", Margin.Dense);
            b.AddComponentParameter(39, "Value", Producto.Descripcion);
            b.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Producto.Descripcion = v));
            b.CloseComponent();

            b.OpenComponent<MudGrid>(41);
            b.AddComponentParameter(42, "Spacing", 2);
            b.AddAttribute(43, "ChildContent", (RenderFragment)RenderPrecios);
            b.CloseComponent();

            // Written into the same builder as the fields. RenderProyeccion wraps its output in a
            // region, so its own sequence numbers do not clash with the ones used here.
            RenderProyeccion(b);

            b.OpenComponent<MudSwitch<bool>>(44);
            b.AddComponentParameter(45, "Color", MudBlazor.Color.Success);
            b.AddComponentParameter(46, "Label", "Producto Activo");
            b.AddComponentParameter(47, "Value", Producto.Estado);
            b.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => Producto.Estado = v));
            b.CloseComponent();
        }

        private void RenderPrecios(RenderTreeBuilder b)
        {
            b.OpenComponent<MudItem>(0);
            b.AddComponentParameter(1, "xs", 6);
            b.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNumericField<decimal>>(0);
                item.AddComponentParameter(1, "Label", "Costo Base (" + _monedaBaseSimbolo + ")");
                item.AddComponentParameter(2, "Min", 0m);
                item.AddComponentParameter(3, "Format", "N2");
                item.AddComponentParameter(4, "Variant", Variant.Outlined);
                item.AddComponentParameter(5, "Margin", Margin.Dense);
                // Prices are recomputed when the field loses focus, not on each keystroke, so the
                // projection lags until blur.
                item.AddComponentParameter(6, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, CalcularPreciosEnVivo));
                item.AddComponentParameter(7, "Value", Producto.PrecioCompra);
                // Only updates the cost; the projection catches up on the blur handler above.
                item.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => Producto.PrecioCompra = v));
                item.CloseComponent();
            }));
            b.CloseComponent();

            b.OpenComponent<MudItem>(3);
            b.AddComponentParameter(4, "xs", 6);
            b.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNumericField<decimal>>(0);
                item.AddComponentParameter(1, "Label", "Margen %");
                item.AddComponentParameter(2, "Min", 0m);
                item.AddComponentParameter(3, "Max", 1000m);
                item.AddComponentParameter(4, "Format", "N1");
                item.AddComponentParameter(5, "Adornment", Adornment.End);
                item.AddComponentParameter(6, "AdornmentText", "%");
                item.AddComponentParameter(7, "Variant", Variant.Outlined);
                item.AddComponentParameter(8, "Margin", Margin.Dense);
                item.AddComponentParameter(9, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, CalcularPreciosEnVivo));
                item.AddComponentParameter(10, "Value", _margenPorcentual);
                // Only the percentage field changes here. Producto.Margen is synced later by
                // CalcularPreciosEnVivo on blur or by GuardarAsync.
                item.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => _margenPorcentual = v));
                item.CloseComponent();
            }));
            b.CloseComponent();
        }

        private void RenderProyeccion(RenderTreeBuilder b)
        {
            // The region gives this block its own sequence-number space, which lets it be called
            // from inside RenderCampos.
            b.OpenRegion(100);

            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "pa-3 rounded-lg bradanex-preview-box");

            b.OpenComponent<MudText>(2);
            b.AddComponentParameter(3, "Typo", Typo.caption);
            b.AddComponentParameter(4, "Class", "font-weight-bold d-block mb-1 bradanex-text-slate");
            b.AddAttribute(5, "ChildContent", (RenderFragment)(t =>
            {
                t.AddContent(0, "PROYECCIÓN DE PRECIOS (");
                t.AddContent(1, _monedaBaseCodigo);
                t.AddContent(2, ")");
            }));
            b.CloseComponent();

            b.OpenElement(6, "div");
            b.AddAttribute(7, "class", "d-flex justify-space-between align-center mb-1");
            // Static label text, so it is emitted as raw markup rather than as a component.
            b.AddMarkupContent(8, "<span class=\"bradanex-caption-md\">Fórmula Normal (Markup):</span>");
            b.OpenElement(9, "strong");
            b.AddAttribute(10, "class", "bradanex-text-success");
            b.AddContent(11, _monedaBaseSimbolo);
            b.AddContent(12, " ");
            b.AddContent(13, _pvNormal.ToString("N2"));
            b.AddContent(14, " ");
            b.OpenElement(15, "span");
            b.AddAttribute(16, "class", "bradanex-caption");
            b.AddContent(17, "(+");
            b.AddContent(18, _monedaBaseSimbolo);
            b.AddContent(19, " ");
            b.AddContent(20, _benNormal.ToString("N2"));
            b.AddContent(21, ")");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(22, "div");
            b.AddAttribute(23, "class", "d-flex justify-space-between align-center");
            b.AddMarkupContent(24, "<span class=\"bradanex-caption-md\">Fórmula Contable (Gross Margin):</span>");
            b.OpenElement(25, "strong");
            b.AddAttribute(26, "class", "bradanex-text-info");
            b.AddContent(27, _monedaBaseSimbolo);
            b.AddContent(28, " ");
            b.AddContent(29, _pvContable.ToString("N2"));
            b.AddContent(30, " ");
            b.OpenElement(31, "span");
            b.AddAttribute(32, "class", "bradanex-caption");
            b.AddContent(33, "(+");
            b.AddContent(34, _monedaBaseSimbolo);
            b.AddContent(35, " ");
            b.AddContent(36, _benContable.ToString("N2"));
            b.AddContent(37, ")");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            b.CloseElement();

            b.CloseRegion();
        }

        private void RenderAcciones(RenderTreeBuilder b)
        {
            b.OpenComponent<MudButton>(0);
            b.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
            b.AddComponentParameter(2, "Variant", Variant.Text);
            b.AddAttribute(3, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Cancelar")));
            b.CloseComponent();

            b.OpenComponent<MudButton>(4);
            b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarAsync));
            b.AddComponentParameter(6, "Variant", Variant.Filled);
            b.AddComponentParameter(7, "Color", MudBlazor.Color.Primary);
            b.AddComponentParameter(8, "StartIcon", Icons.Material.Filled.Save);
            b.AddAttribute(9, "ChildContent", (RenderFragment)(t => t.AddContent(0, "Guardar Producto")));
            b.CloseComponent();
        }

        /// <summary>
        /// Categories are loaded first so a new product can default to one. The margin percentage
        /// is read from Producto.Margen only after that default may have changed it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _categorias = await CatalogoService.ObtenerCategoriasAsync(soloActivas: false);

            Divisa monedaBase = await ConversorMoneda.ObtenerMonedaBaseAsync();
            _monedaBaseCodigo = monedaBase.Codigo;
            _monedaBaseSimbolo = monedaBase.Simbolo;

            // Only for new products with at least one category: the first category is selected and
            // its suggested margin, if it has one, is taken over.
            if (Producto.IdProducto == 0 && _categorias.Any())
            {
                Producto.IdCategoria = _categorias.First().IdCategoria;
                if (_categorias.First().MargenSugerido.HasValue)
                    Producto.Margen = _categorias.First().MargenSugerido!.Value;
            }

            // Converts the stored fraction to a percentage, e.g. Margen 0.25 gives 25. The call
            // below then writes 25 / 100 = 0.25 back and fills in the projection.
            _margenPorcentual = Producto.Margen * 100;
            CalcularPreciosEnVivo();
        }

        /// <summary>
        /// Re-applies a suggested margin only for new products, so editing an existing product
        /// keeps its stored margin when the category changes.
        /// </summary>
        private void OnCategoriaChanged(IEnumerable<int> selected)
        {
            // An empty selection gives 0. Then the lookup below normally finds no category and
            // nothing changes.
            int catId = selected.FirstOrDefault();
            var cat = _categorias.FirstOrDefault(c => c.IdCategoria == catId);
            if (cat != null && cat.MargenSugerido.HasValue && Producto.IdProducto == 0)
            {
                // MargenSugerido is a fraction, so a suggested 0.40 becomes 40 in the percentage
                // field and 0.40 on the product.
                _margenPorcentual = cat.MargenSugerido.Value * 100;
                Producto.Margen = cat.MargenSugerido.Value;
                CalcularPreciosEnVivo();
            }
        }

        /// <summary>
        /// Opens CategoriaFormModal with a fresh active Categoria and waits for it to close. Only a
        /// confirmed result carrying a Categoria changes this form.
        /// </summary>
        private async Task CrearNuevaCategoriaRapidaAsync()
        {
            var nueva = new Categoria { Estado = true, FechaRegistro = DateTime.Now };
            var parameters = new DialogParameters<CategoriaFormModal> { { x => x.Model, nueva } };
            var options = new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true };

            var dialog = await DialogService.ShowAsync<CategoriaFormModal>("Nueva Categoría", parameters, options);
            var result = await dialog.Result;

            // A null result, a cancel, or data of another type leaves the form untouched.
            if (result?.Canceled == false && result.Data is Categoria nuevaCat)
            {
                // Reloads the full list rather than adding the returned object, so the select
                // shows the categories as the service returns them, including the new one.
                _categorias = await CatalogoService.ObtenerCategoriasAsync(soloActivas: false);
                Producto.IdCategoria = nuevaCat.IdCategoria;
                // Same rule as OnCategoriaChanged: a suggested margin replaces the current one
                // only for new products.
                if (nuevaCat.MargenSugerido.HasValue && Producto.IdProducto == 0)
                {
                    _margenPorcentual = nuevaCat.MargenSugerido.Value * 100;
                    Producto.Margen = nuevaCat.MargenSugerido.Value;
                    CalcularPreciosEnVivo();
                }
                // Re-renders so the select picks up the reloaded options and the new selection.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Recomputes both projections from the current cost and margin. It first writes the
        /// percentage back as a fraction, e.g. 30 becomes 0.30, so that both formulas and Producto
        /// agree.
        /// </summary>
        private void CalcularPreciosEnVivo()
        {
            Producto.Margen = _margenPorcentual / 100m;

            // The normal formula is not guarded, so an exception from it propagates to the caller.
            _pvNormal = CalculadoraService.CalcularPrecioVenta(Producto.PrecioCompra, Producto.Margen, FormulaPrecioEnum.Normal);
            _benNormal = CalculadoraService.CalcularBeneficio(Producto.PrecioCompra, _pvNormal);

            // Any exception from the accounting formula zeroes both accounting values instead of
            // failing the form; the normal projection is still shown.
            try
            {
                _pvContable = CalculadoraService.CalcularPrecioVenta(Producto.PrecioCompra, Producto.Margen, FormulaPrecioEnum.Contabilidad);
                _benContable = CalculadoraService.CalcularBeneficio(Producto.PrecioCompra, _pvContable);
            }
            catch
            {
                _pvContable = 0; _benContable = 0;
            }

            // Needed because this runs from OnInitializedAsync and the blur handlers, and the new
            // values must reach the projection block.
            StateHasChanged();
        }

        /// <summary>
        /// Validates, syncs the margin, then saves through the catalog service. On success it
        /// closes the dialog with Ok(true); on failure it shows the exception message and leaves
        /// the dialog open so the user can try again.
        /// </summary>
        private async Task GuardarAsync()
        {
            if (string.IsNullOrWhiteSpace(Producto.Nombre))
            {
                Snackbar.Add("El nombre del producto es obligatorio.", Severity.Warning);
                return;
            }

            // Catches the default id of 0, for example when no categories existed to pick a
            // default from.
            if (Producto.IdCategoria <= 0)
            {
                Snackbar.Add("Debe seleccionar una categoría válida.", Severity.Warning);
                return;
            }

            // Required because the user can press save without leaving the margin field, in which
            // case only _margenPorcentual holds the new value.
            Producto.Margen = _margenPorcentual / 100m;

            try
            {
                await CatalogoService.GuardarProductoAsync(Producto, "Sistema");

                Snackbar.Add("Producto guardado correctamente.", Severity.Success);
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al guardar: {ex.Message}", Severity.Error);
            }
        }

        /// <summary>
        /// Closes the dialog as cancelled. Edits already written into Producto are not reverted.
        /// </summary>
        private void Cancelar() => MudDialog.Cancel();
    }
}
