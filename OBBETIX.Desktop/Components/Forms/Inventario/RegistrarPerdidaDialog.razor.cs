/*
 * Implements a MudBlazor dialog, built by hand with RenderTreeBuilder, that records a stock loss:
 * a header with date, responsible user and general reason, plus a list of affected products. On
 * initialization it reads the session user and loads active products once. The autocomplete then
 * filters that cached list, a product pick fills the presentation choices, and AgregarItem turns
 * the current inputs into a DetallePerdidaItemUi row with base units and an estimated cost. All
 * render methods read the same private fields, and callbacks created with this as receiver write
 * them back, so each change re-renders the form. Submit validates, maps the rows to
 * DetallePerdidaProducto entities, sends header and details to RegistrarPerdidaAsync, and closes
 * the dialog with the returned number as its result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.Desktop.Services.Inventario;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.Desktop.Extensions;
using ZenvaRa.UI.Shared.Components.Licensing;

namespace OBBETIX.Desktop.Components.Forms.Inventario
{
    /// <summary>
    /// Renders entirely through BuildRenderTree. The literal sequence numbers are grouped by region
    /// (title 4–20, content 22–316, actions 318–339), so edits should pick numbers inside the
    /// region's gap, keep them ascending in source order, and never reuse one for a different call
    /// site.
    /// </summary>
    public class RegistrarPerdidaDialog : ComponentBase
    {
        /// <summary>
        /// Supplied by the enclosing dialog host; Cancel ends the dialog without data and Submit
        /// closes it passing the saved loss number as the result.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IUserSessionService UserSession { get; set; } = null!;
        [Inject] private IInventarioCrudService InventarioService { get; set; } = null!;

        /// <summary>
        /// Filled by the reference capture in RenderContenido when the form renders; Submit calls
        /// Validate on it before reading _isValid.
        /// </summary>
        private MudForm _form = null!;
        /// <summary>
        /// Mirrors MudForm's IsValid through the IsValidChanged callback; it reflects only the
        /// fields marked Required (date and general reason), not the item list, which Submit checks
        /// separately.
        /// </summary>
        private bool _isValid;
        /// <summary>
        /// True only while Submit is running the save; it disables both action buttons and swaps
        /// the save label for a spinner, and the finally block resets it whether the save succeeds
        /// or throws.
        /// </summary>
        private bool _isSaving;

        /// <summary>
        /// Starts as today; clearing the picker makes it null and Submit then falls back to
        /// DateTime.Today.
        /// </summary>
        private DateTime? _fechaReporte = DateTime.Today;
        /// <summary>
        /// Defaults kept when no session user is available in OnInitializedAsync; in that case id 1
        /// and the generic label are what the dialog shows and what Submit saves as IdUsuario.
        /// </summary>
        private int _idUsuarioResponsable = 1;
        private string _nombreUsuarioResponsable = "Usuario del Sistema";
        private string _motivoGeneral = string.Empty;

        /// <summary>
        /// Active products loaded once in OnInitializedAsync; every autocomplete search filters
        /// this in-memory list, so the stock shown in suggestions is as of dialog opening.
        /// </summary>
        private List<Producto> _productosCatalogo = new();
        /// <summary>
        /// Input state for the next row: chosen product, its active presentations, chosen
        /// presentation id, quantity in presentation units and a note. AgregarItem reads all of
        /// them and then resets them.
        /// </summary>
        private Producto? _productoSeleccionado;
        private List<PresentacionProducto> _presentacionesDisponibles = new();
        private int? _presentacionIdSeleccionada;
        private int _cantidadInput = 1;
        private string _observacionItemInput = string.Empty;

        /// <summary>
        /// Rows pending registration; the table, totals, Save button state and the details sent by
        /// Submit all derive from this list.
        /// </summary>
        private List<DetallePerdidaItemUi> _itemsMerma = new();

        /// <summary>
        /// Sums base units, not presentation counts: 3 boxes of 12 plus 5 single units gives 41.
        /// </summary>
        private int TotalArticulosSum => _itemsMerma.Sum(i => i.Cantidad);
        /// <summary>
        /// Sums the per-row subtotals computed in AgregarItem, so each row's cost is fixed at the
        /// moment it was added.
        /// </summary>
        private decimal CostoTotalSum => _itemsMerma.Sum(i => i.SubtotalCosto);

        /// <summary>
        /// Runs once when the dialog is created. The user label combines full name and role
        /// description, using 'Usuario' when the role is null. Only products whose Estado flag is
        /// true are kept for searching.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var currentUser = UserSession.CurrentUser;
            if (currentUser != null)
            {
                _idUsuarioResponsable = currentUser.IdUsuario;
                _nombreUsuarioResponsable = $"{currentUser.NombreCompleto} ({currentUser.Rol?.Descripcion ?? "Usuario"})";
            }

            var listaProductos = await InventarioService.GetProductosAsync();
            _productosCatalogo = listaProductos.Where(p => p.Estado).ToList();
        }

        /// <summary>
        /// Serves the autocomplete by wrapping a LINQ query over the cached catalog in a completed
        /// task, with no service call per keystroke. Blank input returns the first 15 products so
        /// the dropdown is not empty. Otherwise a product matches when its name, its code or any
        /// presentation's barcode contains the text, ignoring case, and at most 20 are returned.
        /// </summary>
        private Task<IEnumerable<Producto>> BuscarProductosAsync(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Task.FromResult<IEnumerable<Producto>>(_productosCatalogo.Take(15));
            }

            // Presentations with a null barcode are skipped by the null check; the barcode match
            // lets a scanned code find its product even though the suggestion text only shows code
            // and name.
            return Task.FromResult<IEnumerable<Producto>>(_productosCatalogo
                .Where(p => p.NombreProducto.Contains(value, StringComparison.OrdinalIgnoreCase) || 
                            p.Codigo.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                            p.Presentaciones.Any(pr => pr.CodigoBarras != null && pr.CodigoBarras.Contains(value, StringComparison.OrdinalIgnoreCase)))
                .Take(20));
        }

        /// <summary>
        /// Called by the autocomplete's ValueChanged, including with null when the field is
        /// cleared. Only active presentations are offered, and a null product or null presentation
        /// list yields an empty list. The first offered presentation is preselected, and quantity
        /// and note go back to 1 and empty for the new product.
        /// </summary>
        private void OnProductoSeleccionadoChanged(Producto? p)
        {
            _productoSeleccionado = p;
            _presentacionesDisponibles = p?.Presentaciones?.Where(pr => pr.Estado).ToList() ?? new List<PresentacionProducto>();
            
            _presentacionIdSeleccionada = _presentacionesDisponibles.FirstOrDefault()?.IdPresentacion;
            _cantidadInput = 1;
            _observacionItemInput = string.Empty;
        }

        /// <summary>
        /// Stores only the id; the matching presentation object is looked up in AgregarItem when
        /// the row is built.
        /// </summary>
        private void OnPresentacionChanged(int? idPres)
        {
            _presentacionIdSeleccionada = idPres;
        }

        /// <summary>
        /// Builds one DetallePerdidaItemUi from the current inputs. It does nothing without a
        /// product or with a quantity below 1, the same rule that disables the Agregar button. Each
        /// call appends a new row, so adding the same product and presentation twice gives two rows
        /// rather than a merged one.
        /// </summary>
        private void AgregarItem()
        {
            if (_productoSeleccionado == null || _cantidadInput <= 0) return;

            // Uses the chosen presentation; if the id is null or not in the list it falls back to
            // the first active one, and if the product has none, seleccion is null and the row
            // gets 'UND', factor 1 and zero cost.
            PresentacionProducto? seleccion = _presentacionesDisponibles.FirstOrDefault(pr => pr.IdPresentacion == _presentacionIdSeleccionada) 
                                              ?? _presentacionesDisponibles.FirstOrDefault();

            // Converts presentation units to base units; a presentation with Unidades of 0 or less
            // counts as 1. Example: 3 of a 12-unit box gives 36.
            int factor = seleccion != null && seleccion.Unidades > 0 ? seleccion.Unidades : 1;
            int totalUnidadesBase = _cantidadInput * factor;

            // Calcular el costo unitario base proporcional
            decimal costoCompraPres = seleccion?.PrecioCompra ?? 0m;
            // Cost per base unit: purchase price divided by units when a purchase price exists,
            // else 70% of the final sale price divided by units, else 0. With PrecioCompra 24 for
            // 12 units it is 2.00; with PrecioCompra 0 and PrecioVentaFinal 10 for 1 unit it is
            // 7.00. The seleccion! dereference is reached only when costoCompraPres is above zero,
            // which needs seleccion non-null.
            decimal costoUnitarioBase = costoCompraPres > 0 
                ? (costoCompraPres / (seleccion!.Unidades > 0 ? seleccion.Unidades : 1)) 
                : (seleccion?.PrecioVentaFinal > 0 ? seleccion.PrecioVentaFinal * 0.7m / (seleccion.Unidades > 0 ? seleccion.Unidades : 1) : 0m);

            // Continuing the first example, 36 units × 2.00 = 72.00, the same as 3 boxes at 24.
            decimal subtotalCosto = totalUnidadesBase * costoUnitarioBase;

            // Keeps both the presentation count and the derived base units so the table and the
            // saved detail carry each; the note is trimmed here and becomes null at save time if
            // blank.
            _itemsMerma.Add(new DetallePerdidaItemUi
            {
                Producto = _productoSeleccionado,
                Presentacion = seleccion,
                IdPresentacion = seleccion?.IdPresentacion,
                DescripcionPresentacion = seleccion?.Descripcion ?? "UND",
                CantidadPresentacion = _cantidadInput,
                Cantidad = totalUnidadesBase,
                CostoUnitario = costoUnitarioBase,
                SubtotalCosto = subtotalCosto,
                Observacion = _observacionItemInput.Trim()
            });

            // Resetear UI de agregado
            _productoSeleccionado = null;
            // Emptying the list together with nulling the product disables the presentation,
            // quantity, note and Agregar controls until another product is picked.
            _presentacionesDisponibles.Clear();
            _presentacionIdSeleccionada = null;
            _cantidadInput = 1;
            _observacionItemInput = string.Empty;
        }

        /// <summary>
        /// List.Remove matches by reference because DetallePerdidaItemUi does not override
        /// equality, so only the clicked row is removed even when two rows hold identical values.
        /// </summary>
        private void RemoverItem(DetallePerdidaItemUi item)
        {
            _itemsMerma.Remove(item);
        }

        /// <summary>
        /// Nothing has been persisted at this point; rows exist only in _itemsMerma until Submit
        /// succeeds.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Validation runs first so required-field errors appear on screen. The save proceeds only
        /// when the form is valid, the reason is not blank or whitespace, and at least one row
        /// exists; otherwise a warning snackbar is shown and the dialog stays open.
        /// </summary>
        private async Task Submit()
        {
            await _form.Validate();
            if (!_isValid || string.IsNullOrWhiteSpace(_motivoGeneral) || !_itemsMerma.Any())
            {
                Snackbar.Add("Complete los campos obligatorios y agregue al menos un producto a la merma", Severity.Warning);
                return;
            }

            try
            {
                // Set before the service call so the buttons disable and the spinner shows while
                // the save is pending.
                _isSaving = true;

                // Header entity: the date falls back to today if cleared, the reason is trimmed,
                // and each new loss is created with the state string 'REGISTRADA'.
                var cabecera = new PerdidaProducto
                {
                    IdUsuario = _idUsuarioResponsable,
                    FechaRegistro = _fechaReporte ?? DateTime.Today,
                    Motivo = _motivoGeneral.Trim(),
                    Estado = "REGISTRADA"
                };

                // Each UI row maps field for field to a detail entity. Producto! holds because
                // AgregarItem only appends rows while a product is selected, and blank notes are
                // saved as null rather than empty text.
                var detalles = _itemsMerma.Select(i => new DetallePerdidaProducto
                {
                    IdProducto = i.Producto!.IdProducto,
                    IdPresentacion = i.IdPresentacion,
                    DescripcionPresentacion = i.DescripcionPresentacion,
                    CantidadPresentacion = i.CantidadPresentacion,
                    Cantidad = i.Cantidad,
                    CostoUnitario = i.CostoUnitario,
                    SubtotalCosto = i.SubtotalCosto,
                    Observacion = string.IsNullOrWhiteSpace(i.Observacion) ? null : i.Observacion
                }).ToList();

                // The service returns an integer number for the registered loss, used in the
                // success message and as the dialog result.
                int correlativo = await InventarioService.RegistrarPerdidaAsync(cabecera, detalles);

                Snackbar.Add($"Pérdida/Merma N° {correlativo} registrada exitosamente. Se actualizaron los inventarios.", Severity.Success);
                // The caller that opened the dialog reads the number from DialogResult.Ok. If the
                // service throws, this line is skipped, the error message is shown, and the rows
                // remain so the user can retry.
                MudDialog.Close(DialogResult.Ok(correlativo));
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al registrar la pérdida: {ex.Message}", Severity.Error);
            }
            finally
            {
                _isSaving = false;
            }
        }

        /// <summary>
        /// Root of the hand-built markup: a MudDialog whose title, content and actions slots are
        /// filled by separate RenderFragment methods. The sequences 3, 21 and 317 sit just before
        /// the ranges those methods use.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "c-dialog-form");
            builder.AddComponentParameter(2, "Style", "width: 90vw; max-width: 950px;");
            builder.AddAttribute(3, "TitleContent", (RenderFragment)RenderTitulo);
            builder.AddAttribute(21, "DialogContent", (RenderFragment)RenderContenido);
            builder.AddAttribute(317, "DialogActions", (RenderFragment)RenderAcciones);
            builder.CloseComponent();
        }

        /// <summary>
        /// Title slot: an error-colored icon beside a heading and a muted caption describing the
        /// action.
        /// </summary>
        private void RenderTitulo(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex align-center gap-2");

            builder.OpenComponent<MudIcon>(6);
            builder.AddComponentParameter(7, "Icon", Icons.Material.Filled.RemoveShoppingCart);
            builder.AddComponentParameter(8, "Color", Color.Error);
            builder.CloseComponent();

            builder.OpenElement(10, "div");

            builder.OpenComponent<MudText>(11);
            builder.AddComponentParameter(12, "Typo", Typo.h6);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(text =>
                text.AddContent(14, "Registrar Merma / Pérdida de Productos")));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(16);
            builder.AddComponentParameter(17, "Typo", Typo.caption);
            builder.AddComponentParameter(18, "Class", "u-text-muted");
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(text =>
                text.AddContent(20, "Descuenta inmediatamente del inventario los productos dañados, vencidos o averiados.")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the form body in a MudForm with IsValid bound two-way, so _isValid follows field
        /// validation, and captures the instance into _form for Submit. The capture uses sequence
        /// 316, after the form body's range.
        /// </summary>
        private void RenderContenido(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(22);
            builder.AddComponentParameter(23, "IsValid", _isValid);
            builder.AddComponentParameter(24, "IsValidChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _isValid = value));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)RenderFormulario);
            builder.AddComponentReferenceCapture(316, value => _form = (MudForm)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out three blocks: general data (date, read-only user, reason), the entry row for a
        /// new item, and the item table with totals. Each input pairs a Value read from a field
        /// with a ValueChanged callback that writes the field back, the hand-written form of
        /// two-way binding.
        /// </summary>
        private void RenderFormulario(RenderTreeBuilder builder)
        {
            // Datos generales
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "app-card-container pa-3 mb-3");
            builder.AddAttribute(28, "style", "background: var(--app-surface-variant); border-radius: var(--app-radius-md);");
            builder.OpenComponent<MudGrid>(29);
            builder.AddComponentParameter(30, "Spacing", 2);
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(32);
                grid.AddComponentParameter(33, "xs", 12);
                grid.AddComponentParameter(34, "sm", 4);
                grid.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
                {
                    // Required makes an empty date fail form validation, which Submit sees through
                    // _isValid.
                    item.OpenComponent<MudDatePicker>(36);
                    item.AddComponentParameter(37, "Label", "Fecha del Reporte *");
                    item.AddComponentParameter(38, "Margin", Margin.Dense);
                    item.AddComponentParameter(39, "Variant", Variant.Outlined);
                    item.AddComponentParameter(40, "DateFormat", "dd/MM/yyyy");
                    item.AddComponentParameter(41, "Class", "app-datepicker");
                    item.AddComponentParameter(42, "Required", true);
                    item.AddComponentParameter(43, "Date", _fechaReporte);
                    item.AddComponentParameter(44, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => _fechaReporte = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(46);
                grid.AddComponentParameter(47, "xs", 12);
                grid.AddComponentParameter(48, "sm", 8);
                grid.AddAttribute(49, "ChildContent", (RenderFragment)(item =>
                {
                    // Read-only display of the label built in OnInitializedAsync; the saved user
                    // id comes from _idUsuarioResponsable, not from this text.
                    item.OpenComponent<MudTextField<string>>(50);
                    item.AddComponentParameter(51, "Label", "Usuario Responsable");
                    item.AddComponentParameter(52, "Value", _nombreUsuarioResponsable);
                    item.AddComponentParameter(53, "ReadOnly", true);
                    item.AddComponentParameter(54, "Margin", Margin.Dense);
                    item.AddComponentParameter(55, "Variant", Variant.Outlined);
                    item.AddComponentParameter(56, "Adornment", Adornment.Start);
                    item.AddComponentParameter(57, "AdornmentIcon", Icons.Material.Filled.AccountCircle);
                    item.AddComponentParameter(58, "AdornmentColor", Color.Primary);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(60);
                grid.AddComponentParameter(61, "xs", 12);
                grid.AddAttribute(62, "ChildContent", (RenderFragment)(item =>
                {
                    // Required and MaxLength 500 apply to the general reason in the form; Submit
                    // additionally rejects whitespace-only text.
                    item.OpenComponent<MudTextField<string>>(63);
                    item.AddComponentParameter(64, "Label", "Motivo / Razón General de la Pérdida *");
                    item.AddComponentParameter(65, "Required", true);
                    item.AddComponentParameter(66, "RequiredError", "Debe especificar el motivo general de la pérdida o merma");
                    item.AddComponentParameter(67, "Lines", 2);
                    item.AddComponentParameter(68, "MaxLength", 500);
                    item.AddComponentParameter(69, "Margin", Margin.Dense);
                    item.AddComponentParameter(70, "Variant", Variant.Outlined);
                    item.AddComponentParameter(71, "Placeholder", "Ej. Lote vencido, mercancía dañada por humedad en almacén, rotura accidental...");
                    item.AddComponentParameter(72, "Value", _motivoGeneral);
                    item.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _motivoGeneral = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Agregar producto
            builder.OpenComponent<MudText>(75);
            builder.AddComponentParameter(76, "Typo", Typo.subtitle2);
            builder.AddComponentParameter(77, "Class", "app-text-bold mb-1");
            builder.AddAttribute(78, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenComponent<MudIcon>(79);
                text.AddComponentParameter(80, "Icon", Icons.Material.Filled.AddBox);
                text.AddComponentParameter(81, "Size", Size.Small);
                text.AddComponentParameter(82, "Class", "mr-1");
                text.CloseComponent();
                text.AddContent(83, " Agregar Producto Afectado");
            }));
            builder.CloseComponent();

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "app-card-container pa-3 mb-3");
            builder.AddAttribute(87, "style", "border: 1px dashed var(--app-border-color); border-radius: var(--app-radius-md);");
            builder.OpenComponent<MudGrid>(88);
            builder.AddComponentParameter(89, "Spacing", 2);
            builder.AddComponentParameter(90, "AlignItems", "AlignItems.Center");
            builder.AddAttribute(91, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(92);
                grid.AddComponentParameter(93, "xs", 12);
                grid.AddComponentParameter(94, "sm", 5);
                grid.AddAttribute(95, "ChildContent", (RenderFragment)(item =>
                {
                    // Searches through BuscarProductosAsync and reports picks to
                    // OnProductoSeleccionadoChanged. With ResetValueOnEmptyText, erasing the text
                    // sets the value back to null, which clears the presentation list through the
                    // same handler.
                    item.OpenComponent<MudAutocomplete<Producto>>(96);
                    item.AddComponentParameter(97, "Label", "Buscar Producto *");
                    item.AddComponentParameter(98, "Value", _productoSeleccionado);
                    item.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<Producto?>(this, OnProductoSeleccionadoChanged));
                    item.AddComponentParameter(100, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<Producto>>>(BuscarProductosAsync));
                    // Suggestion and selected text show code, name and stock taken from the
                    // catalog loaded at startup.
                    item.AddComponentParameter(101, "ToStringFunc", new Func<Producto?, string>(p =>
                        p == null ? string.Empty : $"{p.Codigo} - {p.NombreProducto} (Stock: {p.StockActual})"));
                    item.AddComponentParameter(102, "Placeholder", "Escriba código o nombre...");
                    item.AddComponentParameter(103, "Margin", Margin.Dense);
                    item.AddComponentParameter(104, "Variant", Variant.Outlined);
                    item.AddComponentParameter(105, "Clearable", true);
                    item.AddComponentParameter(106, "Dense", true);
                    item.AddComponentParameter(107, "ResetValueOnEmptyText", true);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(109);
                grid.AddComponentParameter(110, "xs", 6);
                grid.AddComponentParameter(111, "sm", 3);
                grid.AddAttribute(112, "ChildContent", (RenderFragment)(item =>
                {
                    // Typed as int? so the value can be null while no product is chosen; it stays
                    // disabled until the chosen product has at least one active presentation.
                    item.OpenComponent<MudSelect<int?>>(113);
                    item.AddComponentParameter(114, "Label", "Presentación *");
                    item.AddComponentParameter(115, "Value", _presentacionIdSeleccionada);
                    item.AddComponentParameter(116, "ValueChanged", EventCallback.Factory.Create<int?>(this, OnPresentacionChanged));
                    item.AddComponentParameter(117, "Margin", Margin.Dense);
                    item.AddComponentParameter(118, "Variant", Variant.Outlined);
                    item.AddComponentParameter(119, "Dense", true);
                    item.AddComponentParameter(120, "Disabled", _productoSeleccionado == null || !_presentacionesDisponibles.Any());
                    item.AddAttribute(121, "ChildContent", (RenderFragment)(opciones =>
                    {
                        // One option per active presentation; the loop reuses sequences 122–128 on
                        // every pass, the usual pattern for repeated content. Each option reads
                        // like 'CAJA (12 un.)'.
                        foreach (var pres in _presentacionesDisponibles)
                        {
                            opciones.OpenComponent<MudSelectItem<int?>>(122);
                            opciones.AddComponentParameter(123, "Value", (int?)pres.IdPresentacion);
                            opciones.AddAttribute(124, "ChildContent", (RenderFragment)(texto =>
                            {
                                texto.AddContent(125, pres.Descripcion);
                                texto.AddContent(126, " (");
                                texto.AddContent(127, pres.Unidades);
                                texto.AddContent(128, " un.)");
                            }));
                            opciones.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(130);
                grid.AddComponentParameter(131, "xs", 6);
                grid.AddComponentParameter(132, "sm", 2);
                grid.AddAttribute(133, "ChildContent", (RenderFragment)(item =>
                {
                    // Quantity is in presentation units; Min 1 matches AgregarItem's rejection of
                    // values below 1.
                    item.OpenComponent<MudNumericField<int>>(134);
                    item.AddComponentParameter(135, "Label", "Cantidad *");
                    item.AddComponentParameter(136, "Min", 1);
                    item.AddComponentParameter(137, "Margin", Margin.Dense);
                    item.AddComponentParameter(138, "Variant", Variant.Outlined);
                    item.AddComponentParameter(139, "Disabled", _productoSeleccionado == null);
                    item.AddComponentParameter(140, "Value", _cantidadInput);
                    item.AddComponentParameter(141, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => _cantidadInput = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(143);
                grid.AddComponentParameter(144, "xs", 12);
                grid.AddComponentParameter(145, "sm", 2);
                grid.AddComponentParameter(146, "Class", "d-flex align-center justify-center");
                grid.AddAttribute(147, "ChildContent", (RenderFragment)(item =>
                {
                    // Disabled under the same condition AgregarItem checks, so a click does not
                    // reach its early return.
                    item.OpenComponent<MudButton>(148);
                    item.AddComponentParameter(149, "Variant", Variant.Filled);
                    item.AddComponentParameter(150, "Color", Color.Primary);
                    item.AddComponentParameter(151, "StartIcon", Icons.Material.Filled.Add);
                    item.AddComponentParameter(152, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarItem));
                    item.AddComponentParameter(153, "Class", "mud-width-full");
                    item.AddComponentParameter(154, "Disabled", _productoSeleccionado == null || !(_cantidadInput > 0));
                    item.AddAttribute(155, "ChildContent", (RenderFragment)(texto => texto.AddContent(156, "Agregar")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(158);
                grid.AddComponentParameter(159, "xs", 12);
                grid.AddAttribute(160, "ChildContent", (RenderFragment)(item =>
                {
                    // Per-row note capped at 250 characters; it is copied into the row when
                    // Agregar is pressed and cleared afterward.
                    item.OpenComponent<MudTextField<string>>(161);
                    item.AddComponentParameter(162, "Label", "Observación puntual del producto (Opcional)");
                    item.AddComponentParameter(163, "MaxLength", 250);
                    item.AddComponentParameter(164, "Margin", Margin.Dense);
                    item.AddComponentParameter(165, "Variant", Variant.Outlined);
                    item.AddComponentParameter(166, "Placeholder", "Ej. Empaque roto, 2 unidades rotas de la caja...");
                    item.AddComponentParameter(167, "Disabled", _productoSeleccionado == null);
                    item.AddComponentParameter(168, "Value", _observacionItemInput);
                    item.AddComponentParameter(169, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _observacionItemInput = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Detalle de productos
            builder.OpenComponent<MudText>(171);
            builder.AddComponentParameter(172, "Typo", Typo.subtitle2);
            builder.AddComponentParameter(173, "Class", "app-text-bold mb-1");
            builder.AddAttribute(174, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(175, "Detalle de Productos a Dar de Baja (");
                text.AddContent(176, _itemsMerma.Count);
                text.AddContent(177, ")");
            }));
            builder.CloseComponent();

            // Bound directly to _itemsMerma; AgregarItem and RemoverItem mutate that list inside
            // event handlers, and the re-render that follows makes the table show the change.
            builder.OpenComponent<MudTable<DetallePerdidaItemUi>>(179);
            builder.AddComponentParameter(180, "Items", _itemsMerma);
            builder.AddComponentParameter(181, "Dense", true);
            builder.AddComponentParameter(182, "Hover", true);
            builder.AddComponentParameter(183, "Elevation", 0);
            builder.AddComponentParameter(184, "FixedHeader", true);
            builder.AddComponentParameter(185, "Height", "220px");
            builder.AddComponentParameter(186, "Striped", true);
            builder.AddComponentParameter(187, "HeaderContent", (RenderFragment)RenderEncabezadoTabla);
            // RowTemplate is a RenderFragment<T>: for each row the outer lambda receives the item
            // and returns a fragment that draws its cells through RenderFilaTabla, whose sequences
            // 228–290 sit between the header's range and the empty-state's.
            builder.AddComponentParameter(227, "RowTemplate", (RenderFragment<DetallePerdidaItemUi>)(context => fila => RenderFilaTabla(fila, context)));
            builder.AddComponentParameter(291, "NoRecordsContent", (RenderFragment)(vacio =>
            {
                vacio.OpenComponent<MudText>(292);
                vacio.AddComponentParameter(293, "Typo", Typo.body2);
                vacio.AddComponentParameter(294, "Class", "pa-4 text-center u-text-muted");
                vacio.AddAttribute(295, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(296, "No ha agregado productos a la lista de pérdida todavía.")));
                vacio.CloseComponent();
            }));
            builder.CloseComponent();

            // Totales
            builder.OpenElement(298, "div");
            // Totals bar reading the computed sums on every render, so it follows rows as they are
            // added or removed.
            builder.AddAttribute(299, "class", "d-flex justify-space-between align-center pa-3 mt-2");
            builder.AddAttribute(300, "style", "background: var(--app-surface-variant); border-radius: var(--app-radius-md);");

            builder.OpenComponent<MudText>(301);
            builder.AddComponentParameter(302, "Typo", Typo.body2);
            builder.AddAttribute(303, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(304, "Total Artículos Afectados: ");
                text.OpenElement(305, "strong");
                text.AddContent(306, TotalArticulosSum);
                text.AddContent(307, " unidades");
                text.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(309);
            builder.AddComponentParameter(310, "Typo", Typo.h6);
            builder.AddComponentParameter(311, "Color", Color.Error);
            builder.AddComponentParameter(312, "Class", "app-text-bold");
            builder.AddAttribute(313, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(314, "Costo Total Estimado: ");
                // The cost is an estimate because a row's unit cost may come from the 70%
                // sale-price fallback, or be zero when a presentation has no prices or is missing.
                text.AddContent(315, CostoTotalSum.ToBaseCurrencyFormat());
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Column headers in the same order as the cells in RenderFilaTabla; the last, untitled
        /// header belongs to the delete button column. Starting sequences step by at least 4
        /// because AgregarEncabezado uses sequence through sequence+3.
        /// </summary>
        private void RenderEncabezadoTabla(RenderTreeBuilder builder)
        {
            AgregarEncabezado(builder, 188, "Código", null);
            AgregarEncabezado(builder, 192, "Producto", null);
            AgregarEncabezado(builder, 196, "Presentación", null);
            AgregarEncabezado(builder, 200, "Cant. Pres.", "text-center");
            AgregarEncabezado(builder, 205, "Total Unidades", "text-center");
            AgregarEncabezado(builder, 210, "Costo Unit.", "text-right");
            AgregarEncabezado(builder, 215, "Subtotal Costo", "text-right");
            AgregarEncabezado(builder, 220, "Observación", null);

            builder.OpenComponent<MudTh>(224);
            builder.AddComponentParameter(225, "Class", "text-center");
            builder.AddComponentParameter(226, "Style", "width: 50px;");
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one MudTh; the Class parameter is added only when a class is given, leaving
        /// sequence+1 unused otherwise, which is allowed because each number still stays fixed to
        /// its call site.
        /// </summary>
        private static void AgregarEncabezado(RenderTreeBuilder builder, int sequence, string titulo, string? clase)
        {
            builder.OpenComponent<MudTh>(sequence);
            if (clase != null)
            {
                builder.AddComponentParameter(sequence + 1, "Class", clase);
            }
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 3, titulo)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Draws the cells of one row; Producto is dereferenced with ! because every row comes from
        /// AgregarItem with a product set.
        /// </summary>
        private void RenderFilaTabla(RenderTreeBuilder builder, DetallePerdidaItemUi context)
        {
            builder.OpenComponent<MudTd>(228);
            builder.AddComponentParameter(229, "DataLabel", "Código");
            builder.AddAttribute(230, "ChildContent", (RenderFragment)(celda =>
            {
                celda.OpenElement(231, "strong");
                celda.AddContent(232, context.Producto!.Codigo);
                celda.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(234);
            builder.AddComponentParameter(235, "DataLabel", "Producto");
            builder.AddAttribute(236, "ChildContent", (RenderFragment)(celda => celda.AddContent(237, context.Producto!.NombreProducto)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(239);
            builder.AddComponentParameter(240, "DataLabel", "Presentación");
            builder.AddAttribute(241, "ChildContent", (RenderFragment)(celda => celda.AddContent(242, context.DescripcionPresentacion)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(244);
            builder.AddComponentParameter(245, "DataLabel", "Cant. Pres.");
            builder.AddComponentParameter(246, "Class", "text-center");
            builder.AddAttribute(247, "ChildContent", (RenderFragment)(celda => celda.AddContent(248, context.CantidadPresentacion)));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(250);
            builder.AddComponentParameter(251, "DataLabel", "Total Unidades");
            builder.AddComponentParameter(252, "Class", "text-center");
            builder.AddAttribute(253, "ChildContent", (RenderFragment)(celda =>
            {
                // Base units are shown with a leading minus, e.g. '-36 un.'.
                celda.OpenComponent<MudChip<string>>(254);
                celda.AddComponentParameter(255, "Size", (Size?)Size.Small);
                celda.AddComponentParameter(256, "Color", (Color?)Color.Error);
                celda.AddComponentParameter(257, "Variant", (Variant?)Variant.Outlined);
                celda.AddAttribute(258, "ChildContent", (RenderFragment)(chip =>
                {
                    chip.AddContent(259, "-");
                    chip.AddContent(260, context.Cantidad);
                    chip.AddContent(261, " un.");
                }));
                celda.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(263);
            builder.AddComponentParameter(264, "DataLabel", "Costo Unit.");
            builder.AddComponentParameter(265, "Class", "text-right");
            builder.AddAttribute(266, "ChildContent", (RenderFragment)(celda => celda.AddContent(267, context.CostoUnitario.ToBaseCurrencyFormat())));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(269);
            builder.AddComponentParameter(270, "DataLabel", "Subtotal Costo");
            builder.AddComponentParameter(271, "Class", "text-right");
            builder.AddAttribute(272, "ChildContent", (RenderFragment)(celda =>
            {
                celda.OpenElement(273, "strong");
                celda.AddContent(274, context.SubtotalCosto.ToBaseCurrencyFormat());
                celda.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(276);
            builder.AddComponentParameter(277, "DataLabel", "Observación");
            builder.AddAttribute(278, "ChildContent", (RenderFragment)(celda =>
            {
                celda.OpenElement(279, "span");
                celda.AddAttribute(280, "class", "u-text-muted");
                celda.AddContent(281, string.IsNullOrWhiteSpace(context.Observacion) ? "-" : context.Observacion);
                celda.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTd>(283);
            builder.AddComponentParameter(284, "Class", "text-center");
            builder.AddAttribute(285, "ChildContent", (RenderFragment)(celda =>
            {
                celda.OpenComponent<MudIconButton>(286);
                celda.AddComponentParameter(287, "Icon", Icons.Material.Filled.Delete);
                celda.AddComponentParameter(288, "Color", Color.Error);
                celda.AddComponentParameter(289, "Size", Size.Small);
                // The lambda captures this row's context, so each delete button removes its own
                // item.
                celda.AddComponentParameter(290, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoverItem(context)));
                celda.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Cancel and Save are both disabled while _isSaving is true, so neither can be clicked
        /// during the service call.
        /// </summary>
        private void RenderAcciones(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(318);
            builder.AddComponentParameter(319, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddComponentParameter(320, "Disabled", _isSaving);
            builder.AddAttribute(321, "ChildContent", (RenderFragment)(text => text.AddContent(322, "Cancelar")));
            builder.CloseComponent();

            builder.OpenComponent<ZenvaRaActionGuard>(324);
            builder.AddAttribute(325, "ChildContent", (RenderFragment)(guard =>
            {
                guard.OpenComponent<MudButton>(326);
                guard.AddComponentParameter(327, "Color", Color.Error);
                guard.AddComponentParameter(328, "Variant", Variant.Filled);
                guard.AddComponentParameter(329, "StartIcon", Icons.Material.Filled.Save);
                guard.AddComponentParameter(330, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                // An empty list keeps Save disabled; Submit still re-checks the list along with
                // the header fields.
                guard.AddComponentParameter(331, "Disabled", !_itemsMerma.Any() || _isSaving);
                guard.AddAttribute(332, "ChildContent", (RenderFragment)(contenido =>
                {
                    // While saving, an indeterminate spinner and 'Procesando merma...' replace the
                    // label, and the early return skips the normal text.
                    if (_isSaving)
                    {
                        contenido.OpenComponent<MudProgressCircular>(333);
                        contenido.AddComponentParameter(334, "Class", "ms-n1");
                        contenido.AddComponentParameter(335, "Size", Size.Small);
                        contenido.AddComponentParameter(336, "Indeterminate", true);
                        contenido.CloseComponent();
                        contenido.AddMarkupContent(338, "<span class=\"ms-2\">Procesando merma...</span>");
                        return;
                    }
                    contenido.AddMarkupContent(339, "<span>Registrar Pérdida</span>");
                }));
                guard.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Row model kept in _itemsMerma for the table; Submit copies it into
        /// DetallePerdidaProducto using IdPresentacion and DescripcionPresentacion rather than the
        /// Presentacion object.
        /// </summary>
        public class DetallePerdidaItemUi
        {
            public Producto? Producto { get; set; }
            public PresentacionProducto? Presentacion { get; set; }
            public int? IdPresentacion { get; set; }
            /// <summary>
            /// AgregarItem always overwrites this default, using the presentation's Descripcion or
            /// 'UND'.
            /// </summary>
            public string DescripcionPresentacion { get; set; } = "Unidad Base";
            public int CantidadPresentacion { get; set; } = 1;
            /// <summary>
            /// Quantity in base units (presentation count times Unidades), with CostoUnitario per
            /// base unit, so for rows built by AgregarItem SubtotalCosto equals Cantidad ×
            /// CostoUnitario.
            /// </summary>
            public int Cantidad { get; set; }
            public decimal CostoUnitario { get; set; }
            public decimal SubtotalCosto { get; set; }
            public string Observacion { get; set; } = string.Empty;
        }
    }
}
