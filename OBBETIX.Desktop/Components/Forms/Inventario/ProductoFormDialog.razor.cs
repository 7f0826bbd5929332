/*
 * Shows a modal form that creates or edits a product, its sale presentations and its images, with
 * MudBlazor components built in a hand-written render tree. OnInitializedAsync loads the default
 * margin formula and the categories, copies the incoming presentations and images into working
 * lists, and generates or refreshes the product code. The category picker, the generation switch
 * and the code field all end in ActualizarCodigosPresentaciones, which rebuilds every presentation
 * barcode from the product code and its row position. Price and unit handlers scale purchase
 * prices from the base row at index 0 unless a row was priced by hand. Save validates in order and
 * closes the dialog with a ProductoFormSubmit, and persisting it is left to whoever opened the
 * dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OBBETIX.Desktop.Extensions;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.Desktop.Components.Common;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Services.Storage;
using OBBETIX.Desktop.Services.Inventario;
using OBBETIX.StoreLogic.Entities.Seguridad;
using ZenvaRa.Licensing.Servicios;
using ZenvaRa.UI.Shared.Components.Licensing;

namespace OBBETIX.Desktop.Components.Forms.Inventario
{
    /// <summary>
    /// Create/edit dialog for a product. It edits Model directly, and works on copies of the
    /// presentations and images until Save returns them in a ProductoFormSubmit.
    /// </summary>
    public class ProductoFormDialog : ComponentBase
    {
        /// <summary>
        /// Read only in Save, where its EsSoloLectura flag blocks the submit.
        /// </summary>
        [Inject] private ILicenciaStateService LicenciaState { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        /// <summary>
        /// Used only to read TipoFormulaMargenDefault during initialisation, for new rows and for
        /// copied rows that have no formula.
        /// </summary>
        [Inject] private IPrinterConfigurationService PrinterConfigurationService { get; set; } = null!;
        [Inject] private IFileStorageService FileStorageService { get; set; } = null!;
        /// <summary>
        /// Supplies the category list and the full product list. The product list is fetched again
        /// each time a code is generated and each time Save runs its duplicate checks.
        /// </summary>
        [Inject] private IInventarioCrudService InventarioCrudService { get; set; } = null!;

        /// <summary>
        /// Cascaded by the dialog host, so the dialog must be opened through IDialogService for
        /// Save and Cancel to close it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

        /// <summary>
        /// Handlers write straight into this instance, so code, name, description, category and
        /// state edits stay on the caller's object even if the dialog is cancelled.
        /// </summary>
        [Parameter, EditorRequired] public Producto Model { get; set; } = null!;
        /// <summary>
        /// If this arrives empty, initialisation loads the list from the service. Creating a
        /// category replaces it with a fresh load.
        /// </summary>
        [Parameter, EditorRequired] public List<Categoria> Categorias { get; set; } = new();
        /// <summary>
        /// Read once during initialisation into _presentaciones, and not looked at again after
        /// that.
        /// </summary>
        [Parameter] public List<PresentacionProducto> Presentaciones { get; set; } = new();
        /// <summary>
        /// Read once during initialisation. Only IdImagen, IdProducto and RutaArchivo are carried
        /// into the working list.
        /// </summary>
        [Parameter] public List<ImagenProducto> Imagenes { get; set; } = new();

        /// <summary>
        /// Mirrors the generation switch and also disables the code field. It starts from the
        /// static preference, not from this initial value.
        /// </summary>
        private bool _generarCodigos = true;
        /// <summary>
        /// The last code generated in this dialog. The toggle compares it with Model.Codigo to
        /// decide whether switching generation off should clear the code.
        /// </summary>
        private string _codigoAutogenerado = string.Empty;
        /// <summary>
        /// Value shown by the autocomplete. OnCategoriaSeleccionadaChangedAsync keeps
        /// Model.IdCategoria in step with it.
        /// </summary>
        private Categoria? _categoriaSeleccionada;
        /// <summary>
        /// Working presentation rows. Index 0 is the base unit, and this same list is returned by
        /// Save.
        /// </summary>
        private List<PresentacionProducto> _presentaciones = new();
        /// <summary>
        /// Images that will be returned by Save. Entries added in this dialog have IdImagen 0.
        /// </summary>
        private List<ImagenProducto> _imagenesTrabajo = new();
        /// <summary>
        /// Stored images removed in this dialog. It only grows, and is returned by Save as
        /// ImagenesEliminadas.
        /// </summary>
        private List<ImagenProducto> _imagenesEliminadas = new();
        /// <summary>
        /// True right after a generation, and set back to false by typing in the code field or by
        /// switching generation off.
        /// </summary>
        private bool _isCodigoAutogenerado;
        /// <summary>
        /// Stays 1 if the configuration can't be read or gives 0 or less.
        /// </summary>
        private int _tipoFormulaMargenDefault = 1;

        /// <summary>
        /// Static, so the last toggle choice is shared by every instance of this dialog in the
        /// process. It is not kept per product or per user.
        /// </summary>
        private static bool _generarCodigosPreference = true;

        /// <summary>
        /// Because this method awaits, Blazor can render the dialog before it finishes. Until
        /// _presentaciones is filled, the table area shows the "at least one presentation" alert.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The preference must be restored before any generation below, or a new product would
            // always get a code.
            _generarCodigos = _generarCodigosPreference;
            // Only the configuration read is guarded. The category and product loads further down
            // are outside this try.
            try
            {
                // A configuration failure is ignored and the default stays 1. A configured value
                // of 0 or less also falls back to 1.
                var config = await PrinterConfigurationService.GetConfiguracionAsync();
                _tipoFormulaMargenDefault = config.TipoFormulaMargenDefault > 0 ? config.TipoFormulaMargenDefault : 1;
            }
            catch { }
            // Only an empty list triggers the load. A non-empty list from the caller is used as
            // given, even if it is out of date.
            if (Categorias.Count == 0)
            {
                Categorias = await InventarioCrudService.GetCategoriasAsync();
            }
            
            // An IdCategoria of 0 or less leaves the picker empty. If the id is set but not in the
            // list, the picker also stays empty while Model keeps the id, so Save's category check
            // still passes.
            if (Model.IdCategoria > 0)
            {
                _categoriaSeleccionada = Categorias.FirstOrDefault(c => c.IdCategoria == Model.IdCategoria);
            }

            // Works on copies so edits don't reach the caller's list before Save. Units of 0 or
            // less become 1. A missing margin formula takes the configured default.
            // PrecioModificadoManualmente is not copied, so every row starts as not priced by hand
            // when the dialog opens.
            _presentaciones = Presentaciones
                .Select(p => new PresentacionProducto
                {
                    IdPresentacion = p.IdPresentacion,
                    IdProducto = p.IdProducto,
                    Descripcion = p.Descripcion,
                    CodigoBarras = p.CodigoBarras,
                    Unidades = p.Unidades <= 0 ? 1 : p.Unidades,
                    PrecioCompra = p.PrecioCompra,
                    EsPrecioPorcentaje = p.EsPrecioPorcentaje,
                    TipoFormulaMargen = p.TipoFormulaMargen > 0 ? p.TipoFormulaMargen : _tipoFormulaMargenDefault,
                    PorcentajeGanancia = p.PorcentajeGanancia,
                    PrecioVentaFijo = p.PrecioVentaFijo,
                    Estado = p.Estado
                })
                .ToList();

            // A product with no presentations gets a single base row with no id, price 0 and the
            // default formula. Its barcode is set later, once a code exists.
            if (_presentaciones.Count == 0)
            {
                _presentaciones.Add(new PresentacionProducto
                {
                    Descripcion = "UND",
                    Unidades = 1,
                    TipoFormulaMargen = _tipoFormulaMargenDefault,
                    Estado = true
                });
            }
            else
            {
                // The first row is always the base unit. It is forced to 1 unit and named "UND"
                // when blank. The rest of the dialog treats index 0 as the base.
                _presentaciones[0].Unidades = 1;
                if (string.IsNullOrWhiteSpace(_presentaciones[0].Descripcion))
                {
                    _presentaciones[0].Descripcion = "UND";
                }
            }

            // New ImagenProducto objects are built so that removing images here never changes the
            // caller's list or items.
            _imagenesTrabajo = Imagenes
                .Select(i => new ImagenProducto
                {
                    IdImagen = i.IdImagen,
                    IdProducto = i.IdProducto,
                    RutaArchivo = i.RutaArchivo
                })
                .ToList();

            // A new product with no code gets one generated, if a category is already set. A
            // product that has a code only has its barcodes rebuilt. An existing product with no
            // code is left alone.
            if (Model.IdProducto == 0 && string.IsNullOrWhiteSpace(Model.Codigo))
            {
                // With no category yet, this returns without a code, and the code stays empty
                // until a category is chosen.
                await GenerarCodigosSiCorrespondeAsync();
            }
            else if (!string.IsNullOrWhiteSpace(Model.Codigo))
            {
                // Any CodigoBarras loaded with the presentations is overwritten here with code
                // plus position. For example, a code "AL-00004" makes the rows "AL-000041",
                // "AL-000042" and so on.
                ActualizarCodigosPresentaciones();
            }
        }

        /// <summary>
        /// Bound to the switch. The new value is written to both the instance field and the static
        /// preference, so the next dialog opens with the same choice.
        /// </summary>
        private async Task OnGenerarCodigosToggleAsync(bool value)
        {
            _generarCodigos = value;
            _generarCodigosPreference = value;
            if (!value)
            {
                // Si se desactiva el autogenerado, limpiar solo si el codigo actual es el autogenerado
                if (_isCodigoAutogenerado || string.Equals(Model.Codigo, _codigoAutogenerado, StringComparison.OrdinalIgnoreCase))
                {
                    // The code is cleared only when it still equals the generated one. A code
                    // typed by hand survives switching generation off.
                    Model.Codigo = string.Empty;
                    // Clearing both tracking values means a later toggle-off will not clear a code
                    // typed after this.
                    _codigoAutogenerado = string.Empty;
                    _isCodigoAutogenerado = false;
                    // Model.Codigo is now empty, so every presentation barcode becomes empty as
                    // well.
                    ActualizarCodigosPresentaciones();
                }
            }
            else
            {
                // Turning generation on replaces the current code whenever a category is selected,
                // including a code typed by hand or one already saved.
                await GenerarCodigosSiCorrespondeAsync();
            }
        }

        /// <summary>
        /// Matches the SearchFunc signature that MudAutocomplete expects. It works synchronously on
        /// the in-memory list and does not use the cancellation token.
        /// </summary>
        private Task<IEnumerable<Categoria>> BuscarCategoriasAsync(string? value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                // Only active categories are offered, with or without search text.
                return Task.FromResult(Categorias.Where(c => c.Estado).AsEnumerable());
            }
            // The match is a substring match that ignores case. For example, "beb" finds
            // "Bebidas", and so does "IDAS".
            return Task.FromResult(Categorias.Where(c => c.Estado && c.Descripcion.Contains(value, StringComparison.OrdinalIgnoreCase)).AsEnumerable());
        }

        /// <summary>
        /// Called from the autocomplete, from category creation, and with null when the picker is
        /// cleared or its text is emptied.
        /// </summary>
        private async Task OnCategoriaSeleccionadaChangedAsync(Categoria? nuevaCat)
        {
            _categoriaSeleccionada = nuevaCat;
            // Clearing the category sets IdCategoria to 0. Generation then returns early and Save
            // reports the category as missing.
            Model.IdCategoria = nuevaCat?.IdCategoria ?? 0;
            // With generation off, changing the category leaves the current code and barcodes
            // untouched.
            if (_generarCodigos)
            {
                await GenerarCodigosSiCorrespondeAsync();
            }
        }

        /// <summary>
        /// Opens the category form as a nested dialog and, on success, selects the new category
        /// here.
        /// </summary>
        private async Task PromptCrearCategoriaAsync()
        {
            // New categories start active, so they pass the active-only filter of
            // BuscarCategoriasAsync.
            var nuevaCat = new Categoria { Estado = true };
            var parameters = new DialogParameters<CategoriaFormDialog>
            {
                { x => x.Model, nuevaCat },
                { x => x.DialogTitle, "Nueva Categoría" }
            };

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                FullWidth = true,
                MaxWidth = MaxWidth.Large
            };

            // The title is passed both as the dialog caption and as the form's DialogTitle
            // parameter.
            var dialog = await DialogService.ShowAsync<CategoriaFormDialog>("Nueva Categoría", parameters, options);
            // Awaits until the nested dialog closes, whether it was saved or cancelled.
            var result = await dialog.Result;

            // Cancelling or escaping the nested dialog leaves the current selection and code as
            // they were.
            if (result is not null && !result.Canceled)
            {
                // Only a Categoria payload is acted on. Any other Data value is ignored.
                if (result.Data is Categoria catCreada)
                {
                    // Reloads so the new category is in the list. It matches by id or by
                    // description, ignoring case, and falls back to the returned instance if
                    // neither is found.
                    Categorias = await InventarioCrudService.GetCategoriasAsync();
                    var cat = Categorias.FirstOrDefault(c => c.IdCategoria == catCreada.IdCategoria || c.Descripcion.Equals(catCreada.Descripcion, StringComparison.OrdinalIgnoreCase))
                              ?? catCreada;
                    
                    // Going through the normal change handler means the code is regenerated for
                    // the new category when generation is on.
                    await OnCategoriaSeleccionadaChangedAsync(cat);
                    // Forces a render so the refreshed list and the new selection appear at once.
                    StateHasChanged();
                }
            }
        }

        private void OnNombreChanged(string value)
        {
            // Stored untrimmed. Save trims only its local copy, for the required and duplicate
            // checks.
            Model.NombreProducto = value;
        }

        /// <summary>
        /// Called when the code field commits a value, which only happens while generation is off.
        /// </summary>
        private void OnCodigoInput(string value)
        {
            Model.Codigo = value;
            // Typed input marks the code as manual. The code field is disabled while generation is
            // on, so this only runs with generation off.
            _isCodigoAutogenerado = false;
            // Barcodes follow the typed code at once. A blank code clears every barcode.
            ActualizarCodigosPresentaciones();
        }

        /// <summary>
        /// Builds the code as prefix, a hyphen and a five-digit sequence. The prefix is the first
        /// two letters of the category description, uppercased, with digits and symbols dropped.
        /// "1A Limpieza" gives "AL", a one-letter description gives that letter plus "X", and no
        /// letters gives "PR". The sequence is the count of other products in the category plus
        /// one, so "Bebidas" with 12 others gives "BE-00013". It is a count, not a maximum, so
        /// Save's duplicate check is what rejects a code that already exists.
        /// </summary>
        private async Task GenerarCodigosSiCorrespondeAsync()
        {
            // Generation needs both the toggle on and a category chosen. Otherwise the current
            // code, including an earlier generated one, stays as it is.
            if (!_generarCodigos || Model.IdCategoria <= 0)
                return;

            // The category must be in the loaded list. An id that isn't in it leaves the current
            // code unchanged.
            var cat = Categorias.FirstOrDefault(c => c.IdCategoria == Model.IdCategoria);
            if (cat == null)
                return;

            // Tomar solo letras de la descripción de la categoría para evitar prefijos numéricos
            var letrasDescripcion = new string((cat.Descripcion ?? "").Trim().Where(char.IsLetter).ToArray()).ToUpperInvariant();
            // Fallback prefix for a description with no letters at all, including a null or blank
            // one.
            var prefix = "PR";
            if (letrasDescripcion.Length >= 2)
            {
                prefix = letrasDescripcion.Substring(0, 2);
            }
            else if (letrasDescripcion.Length == 1)
            {
                prefix = letrasDescripcion + "X";
            }

            // The whole product list is fetched and counted in memory on every generation.
            var productosExistentes = await InventarioCrudService.GetProductosAsync();
            // The product being edited is excluded, so regenerating an existing product doesn't
            // count it. A new product has IdProducto 0, so no saved product is excluded for it.
            var siguiente = productosExistentes.Count(p => p.IdCategoria == Model.IdCategoria && p.IdProducto != Model.IdProducto) + 1;
            // D5 pads to at least five digits. From 100000 on, the number simply grows longer.
            var codigo = $"{prefix}-{siguiente:D5}";

            // Recording the generated value lets the toggle tell it apart from a code typed by
            // hand.
            _codigoAutogenerado = codigo;
            _isCodigoAutogenerado = true;
            Model.Codigo = codigo;

            // Generation always ends by rebuilding the barcodes, so they never lag behind a new
            // code.
            ActualizarCodigosPresentaciones();
        }

        /// <summary>
        /// Each presentation's barcode is the trimmed product code followed by its 1-based
        /// position. For example, code "BE-00013" gives "BE-000131" for the base row and
        /// "BE-000132" for the second. Removing a row renumbers every row after it. A blank code
        /// clears all barcodes.
        /// </summary>
        private void ActualizarCodigosPresentaciones()
        {
            // Null is treated as empty, and the trim keeps surrounding spaces out of every
            // barcode.
            var baseCodigo = (Model.Codigo ?? string.Empty).Trim();
            for (var i = 0; i < _presentaciones.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(baseCodigo))
                {
                    // The position is appended with no separator. For example, the tenth row of
                    // "BE-00013" gets "BE-0001310".
                    _presentaciones[i].CodigoBarras = $"{baseCodigo}{i + 1}";
                }
                else
                {
                    _presentaciones[i].CodigoBarras = string.Empty;
                }
            }
        }

        /// <summary>
        /// Index 0 is the base unit. A new price on it, or on any other 1-unit row, is multiplied
        /// out to every multi-unit row not priced by hand. A new price on a multi-unit row marks
        /// that row as manual. After that, base-price and unit changes no longer overwrite it.
        /// Nothing in this dialog clears the flag again.
        /// </summary>
        private void OnPrecioCompraChanged(PresentacionProducto presentacion, decimal nuevoPrecio)
        {
            // The new price is stored before any propagation, so a base-row change also uses this
            // value.
            presentacion.PrecioCompra = nuevoPrecio;

            // IndexOf gives the row's position in the working list, and 0 marks the base row.
            if (_presentaciones.IndexOf(presentacion) == 0 || presentacion.Unidades == 1)
            {
                // The value passed is this row's price. So a non-base 1-unit row also becomes the
                // base for the propagation.
                RecalcularPreciosCompraDesdeBase(nuevoPrecio);
            }
            else
            {
                // Only rows with more than one unit are flagged. From now on,
                // RecalcularPreciosCompraDesdeBase and OnUnidadesChanged skip this row.
                presentacion.PrecioModificadoManualmente = true;
            }
        }

        /// <summary>
        /// Recomputes only rows not priced by hand, and only once the base has a price. For
        /// example, base 1.20 at 6 units gives 7.20. With a base price of 0, the row keeps its old
        /// price.
        /// </summary>
        private void OnUnidadesChanged(PresentacionProducto presentacion, int nuevasUnidades)
        {
            // Units are stored even on manually priced rows. Only the price recalculation is
            // skipped for them.
            presentacion.Unidades = nuevasUnidades;
            // After initialisation the list always has a base row, so the count test is only a
            // guard.
            if (!presentacion.PrecioModificadoManualmente && _presentaciones.Count > 0)
            {
                var baseProd = _presentaciones[0];
                if (baseProd.PrecioCompra > 0)
                {
                    // Math.Round on a decimal with two places rounds half to even. For example, a
                    // base of 0.0125 at 2 units gives 0.025, stored as 0.02.
                    presentacion.PrecioCompra = Math.Round(baseProd.PrecioCompra * nuevasUnidades, 2);
                }
            }
        }

        /// <summary>
        /// The price passed in can come from a 1-unit row that isn't the base, so the scaled rows
        /// follow whichever 1-unit row was edited last.
        /// </summary>
        private void RecalcularPreciosCompraDesdeBase(decimal precioBase)
        {
            for (var i = 0; i < _presentaciones.Count; i++)
            {
                var p = _presentaciones[i];
                // The base row and 1-unit rows are never scaled. They carry their own price.
                if (i == 0 || p.Unidades == 1)
                    continue;

                if (!p.PrecioModificadoManualmente)
                {
                    // For example, a price of 2.50 on a 12-unit row that isn't flagged gives
                    // 30.00. Rows flagged as manual keep their own price.
                    p.PrecioCompra = Math.Round(precioBase * p.Unidades, 2);
                }
            }
        }

        /// <summary>
        /// The product code is required because barcodes are derived from it. New rows start at 2
        /// units, named by position, with the base price doubled. For example, a base of 3.40 gives
        /// 6.80.
        /// </summary>
        private void AddPresentacion()
        {
            if (string.IsNullOrWhiteSpace(Model.Codigo))
            {
                Snackbar.Add("Debe ingresar o generar un código para el producto antes de crear presentaciones.", Severity.Warning);
                return;
            }

            // The name uses the position the row will take. For example, with 2 rows the new one
            // is "Presentación 3". Names are not renumbered after a removal, unlike barcodes.
            var siguiente = _presentaciones.Count + 1;
            // With a base price of 0, the new row also starts at 0.
            var precioBase = _presentaciones.Count > 0 ? _presentaciones[0].PrecioCompra : 0m;
            var unidades = 2;

            // The new row is not flagged as manual, so later base-price changes keep scaling it.
            _presentaciones.Add(new PresentacionProducto
            {
                Descripcion = $"Presentación {siguiente}",
                Unidades = unidades,
                PrecioCompra = Math.Round(precioBase * unidades, 2),
                TipoFormulaMargen = _tipoFormulaMargenDefault,
                PrecioModificadoManualmente = false,
                Estado = true
            });

            // Gives the new row its barcode. For example, the third row of "BE-00013" becomes
            // "BE-000133".
            ActualizarCodigosPresentaciones();
        }

        /// <summary>
        /// Bound to each row's delete button. The base row's button is disabled in the render tree
        /// as well.
        /// </summary>
        private void RemovePresentacion(PresentacionProducto presentacion)
        {
            // The base row can never be removed, so at least one row always remains.
            if (_presentaciones.Count <= 1 || _presentaciones.IndexOf(presentacion) == 0)
                return;

            // List.Remove takes out the first matching entry, and its barcode position is freed
            // for the rows after it.
            _presentaciones.Remove(presentacion);
            // Later rows move up one position. For example, removing row 2 of 3 turns "…3" into
            // "…2".
            ActualizarCodigosPresentaciones();
        }

        /// <summary>
        /// A new list is built on every access, including each render.
        /// </summary>
        private List<string> _imagenesTrabajoRutas => _imagenesTrabajo.Select(i => i.RutaArchivo).ToList();

        /// <summary>
        /// Called by the image picker with the path it stored. New entries have no id, so removing
        /// them later does not report a deletion.
        /// </summary>
        private void HandleImagenAdded(string rutaRelativa)
        {
            // Paths are compared ignoring case, so the same file is never listed twice.
            if (!_imagenesTrabajo.Any(i => i.RutaArchivo.Equals(rutaRelativa, StringComparison.OrdinalIgnoreCase)))
            {
                _imagenesTrabajo.Add(new ImagenProducto { RutaArchivo = rutaRelativa });
            }
        }

        /// <summary>
        /// Removing and then adding the same stored path keeps the old entry in _imagenesEliminadas
        /// and adds a new entry with IdImagen 0.
        /// </summary>
        private void HandleImagenRemoved(string rutaRelativa)
        {
            // The same case-insensitive comparison as in HandleImagenAdded, so the path that was
            // added is the one found.
            var item = _imagenesTrabajo.FirstOrDefault(i => i.RutaArchivo.Equals(rutaRelativa, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                _imagenesTrabajo.Remove(item);
                // Only images already stored (IdImagen greater than 0) are reported as deleted.
                // Images added in this session just drop out of the list.
                if (item.IdImagen > 0)
                {
                    _imagenesEliminadas.Add(item);
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order. First the read-only licence, then the required fields, then
        /// duplicates, then the presentations. The dialog does not save anything itself. It closes
        /// with a ProductoFormSubmit for the caller to persist.
        /// </summary>
        private async Task Save()
        {
            // Stops before any validation or service call, so nothing is fetched in read-only
            // mode.
            if (LicenciaState.EsSoloLectura)
            {
                Snackbar.Add("Operación no permitida: El software se encuentra en Modo Solo Lectura. Renueva tu membresía.", Severity.Error);
                return;
            }

            // Whitespace-only code or name counts as missing. A category id of 0 comes from
            // clearing the picker.
            if (string.IsNullOrWhiteSpace(Model.Codigo) || string.IsNullOrWhiteSpace(Model.NombreProducto) || Model.IdCategoria <= 0)
            {
                Snackbar.Add("Código, nombre y categoría son obligatorios.", Severity.Warning);
                return;
            }

            // The trimmed values are only used for comparison below. The Null checks above
            // guarantee both are non-empty here.
            var codigoLimpio = Model.Codigo.Trim();
            var nombreLimpio = Model.NombreProducto.Trim();
            try
            {
                // One fetch serves both duplicate checks. Exceptions from it are caught below and
                // let the save go ahead.
                var productosExistentes = await InventarioCrudService.GetProductosAsync();
                
                // Validar código duplicado en otros productos
                if (productosExistentes.Any(p => p.IdProducto != Model.IdProducto && p.Codigo != null && p.Codigo.Trim().Equals(codigoLimpio, StringComparison.OrdinalIgnoreCase)))
                {
                    // The code check runs first, so when both code and name are duplicates only
                    // the code is reported.
                    Snackbar.Add($"Ya existe otro producto registrado con el código '{codigoLimpio}'. Por favor ingrese un código diferente.", Severity.Error);
                    return;
                }

                // Validar nombre duplicado en otros productos
                if (productosExistentes.Any(p => p.IdProducto != Model.IdProducto && p.NombreProducto != null && p.NombreProducto.Trim().Equals(nombreLimpio, StringComparison.OrdinalIgnoreCase)))
                {
                    // Names are compared trimmed and ignoring case. For example, " coca cola "
                    // matches "Coca Cola".
                    Snackbar.Add($"Ya existe otro producto registrado con el nombre '{nombreLimpio}'. Por favor ingrese un nombre diferente.", Severity.Error);
                    return;
                }
            }
            catch (Exception)
            {
                // Si hay error de conexión al validar duplicados, proceder de manera optimista
            }

            // This runs after the duplicate checks, so a duplicate is reported first. Every row
            // needs units above 0 and a non-blank description.
            if (_presentaciones.Count == 0 || _presentaciones.Any(p => p.Unidades <= 0 || string.IsNullOrWhiteSpace(p.Descripcion)))
            {
                // Since rows are never removed down to zero, in practice this fires on a blank
                // description or units of 0 or less.
                Snackbar.Add("Las presentaciones deben tener descripción y unidades válidas.", Severity.Warning);
                return;
            }

            // Model is the same instance the caller passed in and holds any edits made here. Code
            // and name are returned as typed. The trimmed copies were used only for comparison.
            // The lists are this dialog's working copies.
            MudDialog.Close(DialogResult.Ok(new ProductoFormSubmit
            {
                Producto = Model,
                Presentaciones = _presentaciones,
                Imagenes = _imagenesTrabajo,
                ImagenesEliminadas = _imagenesEliminadas
            }));
        }

        /// <summary>
        /// History needs a saved product id. A row not yet stored is sent as a null presentation
        /// id.
        /// </summary>
        private async Task OpenHistorialPreciosAsync(PresentacionProducto presentacion)
        {
            // A new product (IdProducto 0) has no purchase history yet, so only a notice is shown.
            if (Model.IdProducto <= 0)
            {
                Snackbar.Add("El historial de compras estará disponible luego de guardar el producto por primera vez.", Severity.Info);
                return;
            }

            // PrecioActual lets the history dialog compare against the row's current purchase
            // price.
            var parameters = new DialogParameters<HistorialPreciosCompraDialog>
            {
                { x => x.IdProducto, Model.IdProducto },
                { x => x.IdPresentacion, presentacion.IdPresentacion > 0 ? presentacion.IdPresentacion : null },
                { x => x.NombreProducto, Model.NombreProducto },
                { x => x.DescripcionPresentacion, presentacion.Descripcion },
                { x => x.PrecioActual, presentacion.PrecioCompra }
            };

            var dialog = await DialogService.ShowAsync<HistorialPreciosCompraDialog>("Historial de Precios de Compra", parameters);
            // Awaits until the history dialog closes. A cancelled result, or one with no data,
            // leaves the price unchanged.
            var result = await dialog.Result;

            if (result != null && !result.Canceled && result.Data != null)
            {
                // The returned price goes through OnPrecioCompraChanged, so the same propagation
                // and manual-flag rules apply as with typing.
                var newPrice = Convert.ToDecimal(result.Data);
                OnPrecioCompraChanged(presentacion, newPrice);
                // Shown only after the price and its propagation have been applied.
                Snackbar.Add($"Precio de compra actualizado a {newPrice.ToBaseCurrencyFormat()}.", Severity.Success);
                // Re-renders so that rows changed by propagation show their new prices.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Cancelling returns no submit. Edits already written to Model are not undone.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders.
        /// Keep each one unique and constant when adding or moving elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The root is the MudDialog shell, with a DialogContent fragment for the form and a
            // DialogActions fragment for the buttons.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "app-producto-form-dialog");
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudStack>(3);
                content.AddComponentParameter(4, "Spacing", 2);
                content.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
                {
                    // The switch is bound by hand through Value and ValueChanged rather than
                    // two-way binding, so every change goes through OnGenerarCodigosToggleAsync.
                    stack.OpenComponent<MudSwitch<bool>>(6);
                    stack.AddComponentParameter(7, "Label", "Generar código automáticamente");
                    stack.AddComponentParameter(8, "Color", Color.Primary);
                    stack.AddComponentParameter(9, "Value", _generarCodigos);
                    // Creating the callback with this as receiver makes Blazor re-render this
                    // component after the handler completes, so the code field and barcodes
                    // refresh.
                    stack.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnGenerarCodigosToggleAsync));
                    stack.CloseComponent();

                    // Numbers may skip values, as 11 does here. Only uniqueness and stability
                    // across renders matter.
                    stack.OpenComponent<MudGrid>(12);
                    stack.AddComponentParameter(13, "Spacing", 2);
                    stack.AddAttribute(14, "ChildContent", (RenderFragment)(grid =>
                    {
                        grid.OpenComponent<MudItem>(15);
                        grid.AddComponentParameter(16, "xs", 12);
                        grid.AddComponentParameter(17, "md", 4);
                        grid.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(19);
                            item.AddComponentParameter(20, "Label", "Código Producto");
                            // Value is read from Model on each render, so generated codes appear
                            // without any further binding.
                            item.AddComponentParameter(21, "Value", Model.Codigo);
                            item.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCodigoInput));
                            item.AddComponentParameter(23, "Required", true);
                            // The code cannot be edited while generation is on. It changes only
                            // through category selection and the toggle.
                            item.AddComponentParameter(24, "Disabled", _generarCodigos);
                            item.AddComponentParameter(25, "Margin", Margin.Dense);
                            item.AddComponentParameter(26, "Variant", Variant.Outlined);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(28);
                        grid.AddComponentParameter(29, "xs", 12);
                        grid.AddComponentParameter(30, "md", 8);
                        grid.AddAttribute(31, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(32);
                            item.AddComponentParameter(33, "Label", "Nombre del Producto");
                            item.AddComponentParameter(34, "Value", Model.NombreProducto);
                            item.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, OnNombreChanged));
                            item.AddComponentParameter(36, "Required", true);
                            // Immediate is set only on the name field, so the name reaches Model
                            // as it is typed.
                            item.AddComponentParameter(37, "Immediate", true);
                            item.AddComponentParameter(38, "Margin", Margin.Dense);
                            item.AddComponentParameter(39, "Variant", Variant.Outlined);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(41);
                        grid.AddComponentParameter(42, "xs", 12);
                        grid.AddAttribute(43, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<string>>(44);
                            item.AddComponentParameter(45, "Label", "Descripción");
                            item.AddComponentParameter(46, "Lines", 2);
                            item.AddComponentParameter(47, "Margin", Margin.Dense);
                            item.AddComponentParameter(48, "Variant", Variant.Outlined);
                            item.AddComponentParameter(49, "Value", Model.Descripcion);
                            // Writes straight to Model with no other side effects. The description
                            // is not validated by Save.
                            item.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Descripcion = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(52);
                        grid.AddComponentParameter(53, "xs", 12);
                        grid.AddComponentParameter(54, "md", 4);
                        grid.AddAttribute(55, "ChildContent", (RenderFragment)(item =>
                        {
                            // Typed as Categoria so the picker's value is the entity itself. The
                            // handler copies its id into Model.
                            item.OpenComponent<MudAutocomplete<Categoria>>(56);
                            item.AddComponentParameter(57, "Label", "Categoría");
                            item.AddComponentParameter(58, "Value", _categoriaSeleccionada);
                            item.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<Categoria?>(this, OnCategoriaSeleccionadaChangedAsync));
                            // Every search goes through BuscarCategoriasAsync, so inactive
                            // categories are filtered out of the results.
                            item.AddComponentParameter(60, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<Categoria>>>(BuscarCategoriasAsync));
                            // Display text for the chosen value and for typed search matching. A
                            // null category shows as empty.
                            item.AddComponentParameter(61, "ToStringFunc", new Func<Categoria?, string>(c => c == null ? string.Empty : c.Descripcion));
                            item.AddComponentParameter(62, "Placeholder", "Escriba para buscar categoría...");
                            item.AddComponentParameter(63, "Margin", Margin.Dense);
                            item.AddComponentParameter(64, "Variant", Variant.Outlined);
                            item.AddComponentParameter(65, "Clearable", true);
                            item.AddComponentParameter(66, "Dense", true);
                            // Emptying the text sets the value to null. That calls the change
                            // handler with null, which clears IdCategoria.
                            item.AddComponentParameter(67, "ResetValueOnEmptyText", true);
                            item.AddComponentParameter(68, "CoerceText", false);
                            item.AddComponentParameter(69, "CoerceValue", false);
                            // Required and RequiredError only drive the field's own validation
                            // display. Save checks Model.IdCategoria on its own.
                            item.AddComponentParameter(70, "Required", true);
                            item.AddComponentParameter(71, "RequiredError", "La categoría es obligatoria");
                            // Each option shows the description in bold, and adds an "Inactivo"
                            // chip when the category's Estado is false.
                            item.AddAttribute(72, "ItemTemplate", (RenderFragment<Categoria>)(categoria => template =>
                            {
                                template.OpenElement(73, "div");
                                template.AddAttribute(74, "class", "d-flex align-center justify-space-between gap-2");
                                template.OpenElement(75, "span");
                                template.AddAttribute(76, "class", "app-text-bold");
                                template.AddContent(77, categoria.Descripcion);
                                template.CloseElement();
                                if (!categoria.Estado)
                                {
                                    template.OpenComponent<MudChip<string>>(78);
                                    template.AddComponentParameter(79, "Size", (Size?)Size.Small);
                                    template.AddComponentParameter(80, "Color", (Color?)Color.Default);
                                    template.AddComponentParameter(81, "Variant", (Variant?)Variant.Text);
                                    template.AddAttribute(82, "ChildContent", (RenderFragment)(chip => chip.AddContent(83, "Inactivo")));
                                    template.CloseComponent();
                                }
                                template.CloseElement();
                            }));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(85);
                        grid.AddComponentParameter(86, "xs", 12);
                        grid.AddComponentParameter(87, "md", 8);
                        grid.AddAttribute(88, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenElement(89, "div");
                            item.AddAttribute(90, "class", "d-flex align-center gap-3");
                            item.AddAttribute(91, "style", "margin-top: 6px; height: 40px;");
                            item.OpenComponent<MudIconButton>(92);
                            item.AddComponentParameter(93, "Icon", Icons.Material.Filled.Add);
                            item.AddComponentParameter(94, "Color", Color.Primary);
                            item.AddComponentParameter(95, "Variant", Variant.Filled);
                            item.AddComponentParameter(96, "Size", Size.Medium);
                            // Opens the nested category form. The new category is then selected
                            // through the normal change handler.
                            item.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptCrearCategoriaAsync));
                            item.AddComponentParameter(98, "Title", "Registrar nueva categoría");
                            item.AddComponentParameter(99, "Style", "height: 40px; width: 40px;");
                            item.CloseComponent();
                            item.OpenComponent<MudSwitch<bool>>(101);
                            item.AddComponentParameter(102, "Label", "Estado Activo");
                            item.AddComponentParameter(103, "Color", Color.Success);
                            item.AddComponentParameter(104, "Value", Model.Estado);
                            // Writes Model.Estado directly. It takes no part in validation or code
                            // generation.
                            item.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.Estado = value));
                            item.CloseComponent();
                            item.CloseElement();
                        }));
                        grid.CloseComponent();
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<MudDivider>(107);
                    stack.AddComponentParameter(108, "Class", "my-2");
                    stack.CloseComponent();

                    stack.OpenComponent<MudStack>(110);
                    stack.AddComponentParameter(111, "Row", true);
                    stack.AddComponentParameter(112, "Justify", (Justify?)Justify.SpaceBetween);
                    stack.AddComponentParameter(113, "AlignItems", (AlignItems?)AlignItems.Center);
                    stack.AddAttribute(114, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(115);
                        header.AddComponentParameter(116, "Typo", Typo.subtitle1);
                        header.AddComponentParameter(117, "Class", "font-weight-bold");
                        header.AddAttribute(118, "ChildContent", (RenderFragment)(text => text.AddContent(119, "Presentaciones del Producto")));
                        header.CloseComponent();
                        header.OpenComponent<MudButton>(121);
                        header.AddComponentParameter(122, "Variant", Variant.Outlined);
                        header.AddComponentParameter(123, "Color", Color.Primary);
                        header.AddComponentParameter(124, "StartIcon", Icons.Material.Filled.Add);
                        header.AddComponentParameter(125, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPresentacion));
                        header.AddAttribute(126, "ChildContent", (RenderFragment)(text => text.AddContent(127, "Agregar Presentación")));
                        header.CloseComponent();
                    }));
                    stack.CloseComponent();

                    // RemovePresentacion never empties the list, so this alert can only appear
                    // before initialisation has filled it.
                    if (_presentaciones.Count == 0)
                    {
                        stack.OpenComponent<MudAlert>(128);
                        stack.AddComponentParameter(129, "Severity", Severity.Warning);
                        stack.AddComponentParameter(130, "Dense", true);
                        stack.AddAttribute(131, "ChildContent", (RenderFragment)(alert => alert.AddContent(132, "Debe existir al menos una presentación.")));
                        stack.CloseComponent();
                    }
                    else
                    {
                        // Items is the working list itself, so edits in row cells change the
                        // objects Save returns.
                        stack.OpenComponent<MudTable<PresentacionProducto>>(133);
                        stack.AddComponentParameter(134, "Items", _presentaciones);
                        stack.AddComponentParameter(135, "Dense", true);
                        stack.AddComponentParameter(136, "Hover", true);
                        stack.AddComponentParameter(137, "Bordered", true);
                        // Header cells must stay in the same order as the RowTemplate cells below,
                        // or columns will misalign.
                        stack.AddAttribute(138, "HeaderContent", (RenderFragment)(head =>
                        {
                            head.OpenComponent<MudTh>(139);
                            head.AddComponentParameter(140, "Style", "min-width: 170px;");
                            head.AddAttribute(141, "ChildContent", (RenderFragment)(th => th.AddContent(142, "Descripción")));
                            head.CloseComponent();

                            head.OpenComponent<MudTh>(144);
                            head.AddComponentParameter(145, "Style", "min-width: 180px;");
                            head.AddAttribute(146, "ChildContent", (RenderFragment)(th => th.AddContent(147, "Código Presentación")));
                            head.CloseComponent();

                            head.OpenComponent<MudTh>(149);
                            head.AddComponentParameter(150, "Class", "app-col-units");
                            head.AddComponentParameter(151, "Style", "min-width: 95px; width: 95px;");
                            head.AddAttribute(152, "ChildContent", (RenderFragment)(th => th.AddContent(153, "Unidades")));
                            head.CloseComponent();

                            head.OpenComponent<MudTh>(155);
                            head.AddComponentParameter(156, "Style", "min-width: 190px;");
                            head.AddAttribute(157, "ChildContent", (RenderFragment)(th => th.AddContent(158, "Precio Compra")));
                            head.CloseComponent();

                            head.OpenComponent<MudTh>(160);
                            head.AddComponentParameter(161, "Style", "min-width: 130px; width: 130px;");
                            head.AddAttribute(162, "ChildContent", (RenderFragment)(th => th.AddContent(163, "Estrategia")));
                            head.CloseComponent();

                            head.OpenComponent<MudTh>(165);
                            head.AddComponentParameter(166, "Style", "min-width: 190px;");
                            head.AddAttribute(167, "ChildContent", (RenderFragment)(th => th.AddContent(168, "Valor Ganancia / Precio")));
                            head.CloseComponent();

                            head.OpenComponent<MudTh>(170);
                            head.AddComponentParameter(171, "Style", "min-width: 130px;");
                            head.AddAttribute(172, "ChildContent", (RenderFragment)(th => th.AddContent(173, "Precio Final")));
                            head.CloseComponent();

                            head.OpenComponent<MudTh>(175);
                            head.AddComponentParameter(176, "Style", "min-width: 130px;");
                            head.AddAttribute(177, "ChildContent", (RenderFragment)(th => th.AddContent(178, "Ganancia Bruta")));
                            head.CloseComponent();

                            head.OpenComponent<MudTh>(180);
                            head.AddComponentParameter(181, "Class", "app-col-icon");
                            head.AddComponentParameter(182, "Style", "width: 50px;");
                            head.CloseComponent();
                        }));
                        // Runs per row on each render, so the derived values below always reflect
                        // the row's current fields.
                        stack.AddAttribute(183, "RowTemplate", (RenderFragment<PresentacionProducto>)(context => row =>
                        {
                            // The base row (index 0) shows its description and units locked, and
                            // its delete button is disabled.
                            var isDefault = _presentaciones.IndexOf(context) == 0;
                            var ganancia = context.GananciaBruta;
                            // The margin percentage is gross profit over purchase price. For
                            // example, buying at 10.00 with 2.50 profit shows "(+25.0%)". With a
                            // purchase price of 0, it is 0 and not shown.
                            var margenPorc = context.PrecioCompra > 0 ? ganancia / context.PrecioCompra * 100m : 0m;
                            // Green for a profit, red for a loss and default for zero. Both the
                            // amount and the percentage use this colour.
                            var colorGanancia = ganancia > 0 ? Color.Success : ganancia < 0 ? Color.Error : Color.Default;

                            row.OpenComponent<MudTd>(184);
                            row.AddComponentParameter(185, "DataLabel", "Descripción");
                            row.AddComponentParameter(186, "Style", "min-width: 170px;");
                            row.AddAttribute(187, "ChildContent", (RenderFragment)(cell =>
                            {
                                if (isDefault)
                                {
                                    // The base row's description is read-only here and has no
                                    // ValueChanged. It can only be set through initialisation.
                                    cell.OpenComponent<MudTextField<string>>(188);
                                    cell.AddComponentParameter(189, "Value", context.Descripcion);
                                    cell.AddComponentParameter(190, "Disabled", true);
                                    cell.AddComponentParameter(191, "Margin", Margin.Dense);
                                    cell.AddComponentParameter(192, "Variant", Variant.Outlined);
                                    cell.CloseComponent();
                                    return;
                                }
                                cell.OpenComponent<MudTextField<string>>(193);
                                cell.AddComponentParameter(194, "Margin", Margin.Dense);
                                cell.AddComponentParameter(195, "Variant", Variant.Outlined);
                                cell.AddComponentParameter(196, "Value", context.Descripcion);
                                // Other rows write their description directly, with no other side
                                // effects.
                                cell.AddComponentParameter(197, "ValueChanged", EventCallback.Factory.Create<string>(this, value => context.Descripcion = value));
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(199);
                            row.AddComponentParameter(200, "DataLabel", "Código Presentación");
                            row.AddComponentParameter(201, "Style", "min-width: 180px;");
                            row.AddAttribute(202, "ChildContent", (RenderFragment)(cell =>
                            {
                                // Read-only display. Barcodes change only through
                                // ActualizarCodigosPresentaciones.
                                cell.OpenComponent<MudTextField<string>>(203);
                                cell.AddComponentParameter(204, "Value", context.CodigoBarras);
                                cell.AddComponentParameter(205, "Disabled", true);
                                cell.AddComponentParameter(206, "Margin", Margin.Dense);
                                cell.AddComponentParameter(207, "Variant", Variant.Outlined);
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(209);
                            row.AddComponentParameter(210, "DataLabel", "Unidades");
                            row.AddComponentParameter(211, "Style", "min-width: 95px; width: 95px;");
                            row.AddAttribute(212, "ChildContent", (RenderFragment)(cell =>
                            {
                                if (isDefault)
                                {
                                    cell.OpenComponent<MudNumericField<int>>(213);
                                    // The base row always displays 1, matching the value forced
                                    // during initialisation.
                                    cell.AddComponentParameter(214, "Value", 1);
                                    cell.AddComponentParameter(215, "Disabled", true);
                                    cell.AddComponentParameter(216, "Margin", Margin.Dense);
                                    cell.AddComponentParameter(217, "Variant", Variant.Outlined);
                                    cell.CloseComponent();
                                    return;
                                }
                                cell.OpenComponent<MudNumericField<int>>(218);
                                cell.AddComponentParameter(219, "Value", context.Unidades);
                                // Goes through OnUnidadesChanged, so a row that isn't manual is
                                // repriced from the base at once.
                                cell.AddComponentParameter(220, "ValueChanged", EventCallback.Factory.Create<int>(this, value => OnUnidadesChanged(context, value)));
                                // Rows other than the base are limited to 2 units or more in this
                                // field.
                                cell.AddComponentParameter(221, "Min", 2);
                                cell.AddComponentParameter(222, "Margin", Margin.Dense);
                                cell.AddComponentParameter(223, "Variant", Variant.Outlined);
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(225);
                            row.AddComponentParameter(226, "DataLabel", "Precio Compra");
                            row.AddComponentParameter(227, "Style", "min-width: 190px;");
                            row.AddAttribute(228, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenElement(229, "div");
                                cell.AddAttribute(230, "class", "d-flex align-center gap-1");
                                cell.OpenComponent<MudNumericField<decimal>>(231);
                                cell.AddComponentParameter(232, "Value", context.PrecioCompra);
                                // Goes through OnPrecioCompraChanged, so base and 1-unit edits
                                // propagate and multi-unit edits mark the row as manual.
                                cell.AddComponentParameter(233, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => OnPrecioCompraChanged(context, value)));
                                // Keeps typed purchase prices from going below 0. A price from the
                                // history dialog doesn't pass through this field.
                                cell.AddComponentParameter(234, "Min", 0m);
                                cell.AddComponentParameter(235, "Format", "F2");
                                cell.AddComponentParameter(236, "Margin", Margin.Dense);
                                cell.AddComponentParameter(237, "Variant", Variant.Outlined);
                                cell.CloseComponent();
                                cell.OpenComponent<MudTooltip>(239);
                                cell.AddComponentParameter(240, "Text", "Historial y Análisis de Precios de Compra");
                                cell.AddAttribute(241, "ChildContent", (RenderFragment)(tooltip =>
                                {
                                    tooltip.OpenComponent<MudIconButton>(242);
                                    tooltip.AddComponentParameter(243, "Icon", Icons.Material.Filled.ShowChart);
                                    tooltip.AddComponentParameter(244, "Size", Size.Small);
                                    tooltip.AddComponentParameter(245, "Color", Color.Info);
                                    // Captures this row's object, so the history result is applied
                                    // to the same row even if rows move.
                                    tooltip.AddComponentParameter(246, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenHistorialPreciosAsync(context)));
                                    tooltip.CloseComponent();
                                }));
                                cell.CloseComponent();
                                cell.CloseElement();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(248);
                            row.AddComponentParameter(249, "DataLabel", "Estrategia");
                            row.AddComponentParameter(250, "Style", "min-width: 140px; width: 140px;");
                            row.AddAttribute(251, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudSwitch<bool>>(252);
                                cell.AddComponentParameter(253, "Color", Color.Primary);
                                // The label shows the current strategy, "Porcentaje" when true and
                                // "Fijo" when false.
                                cell.AddComponentParameter(254, "Label", context.EsPrecioPorcentaje ? "Porcentaje" : "Fijo");
                                cell.AddComponentParameter(255, "Value", context.EsPrecioPorcentaje);
                                // Switching strategy only flips the flag. PorcentajeGanancia and
                                // PrecioVentaFijo both keep their values, so switching back
                                // restores the earlier figure.
                                cell.AddComponentParameter(256, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => context.EsPrecioPorcentaje = value));
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(258);
                            row.AddComponentParameter(259, "DataLabel", "Valor");
                            row.AddComponentParameter(260, "Style", "min-width: 190px;");
                            row.AddAttribute(261, "ChildContent", (RenderFragment)(cell =>
                            {
                                // Only the input for the active strategy is rendered. The other
                                // value is kept on the row but hidden.
                                if (context.EsPrecioPorcentaje)
                                {
                                    cell.OpenComponent<MudNumericField<decimal>>(262);
                                    cell.AddComponentParameter(263, "Min", 0m);
                                    cell.AddComponentParameter(264, "Format", "F2");
                                    cell.AddComponentParameter(265, "Margin", Margin.Dense);
                                    cell.AddComponentParameter(266, "Variant", Variant.Outlined);
                                    cell.AddComponentParameter(267, "Adornment", Adornment.End);
                                    cell.AddComponentParameter(268, "AdornmentText", "%");
                                    cell.AddComponentParameter(269, "Value", context.PorcentajeGanancia);
                                    // Writes the percentage directly. The final price and profit
                                    // cells read from the row on the next render.
                                    cell.AddComponentParameter(270, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => context.PorcentajeGanancia = value));
                                    cell.CloseComponent();
                                    return;
                                }
                                cell.OpenComponent<MudNumericField<decimal>>(271);
                                cell.AddComponentParameter(272, "Min", 0m);
                                cell.AddComponentParameter(273, "Format", "F2");
                                cell.AddComponentParameter(274, "Margin", Margin.Dense);
                                cell.AddComponentParameter(275, "Variant", Variant.Outlined);
                                cell.AddComponentParameter(276, "Adornment", Adornment.Start);
                                // The currency symbol comes from CurrencyFormatExtensions, the
                                // same source used to format the final price.
                                cell.AddComponentParameter(277, "AdornmentText", CurrencyFormatExtensions.SimboloBase);
                                cell.AddComponentParameter(278, "Value", context.PrecioVentaFijo);
                                cell.AddComponentParameter(279, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => context.PrecioVentaFijo = value));
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(281);
                            row.AddComponentParameter(282, "DataLabel", "Precio Final");
                            row.AddComponentParameter(283, "Style", "min-width: 130px;");
                            row.AddAttribute(284, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudText>(285);
                                cell.AddComponentParameter(286, "Typo", Typo.body2);
                                cell.AddComponentParameter(287, "Color", Color.Primary);
                                cell.AddComponentParameter(288, "Class", "font-weight-bold");
                                // PrecioVentaFinal comes from the row entity, so it follows the
                                // strategy, percentage, fixed price and purchase price set here.
                                cell.AddAttribute(289, "ChildContent", (RenderFragment)(text => text.AddContent(290, context.PrecioVentaFinal.ToBaseCurrencyFormat())));
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(292);
                            row.AddComponentParameter(293, "DataLabel", "Ganancia Bruta");
                            row.AddComponentParameter(294, "Style", "min-width: 130px;");
                            row.AddAttribute(295, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenElement(296, "div");
                                cell.AddAttribute(297, "class", "d-flex flex-column");
                                cell.OpenComponent<MudText>(298);
                                cell.AddComponentParameter(299, "Typo", Typo.body2);
                                cell.AddComponentParameter(300, "Color", colorGanancia);
                                cell.AddComponentParameter(301, "Style", "font-weight: 700;");
                                cell.AddAttribute(302, "ChildContent", (RenderFragment)(text => text.AddContent(303, ganancia.ToBaseCurrencyFormat())));
                                cell.CloseComponent();
                                // Matches margenPorc, which is only meaningful with a purchase
                                // price above 0.
                                if (context.PrecioCompra > 0)
                                {
                                    cell.OpenComponent<MudText>(304);
                                    cell.AddComponentParameter(305, "Typo", Typo.button);
                                    cell.AddComponentParameter(306, "Color", colorGanancia);
                                    cell.AddAttribute(307, "ChildContent", (RenderFragment)(text =>
                                    {
                                        text.AddContent(308, "(");
                                        // A "+" is added only for zero or above, because N1
                                        // already writes the minus sign. For example, -12.34 shows
                                        // "(-12.3%)" and 0 shows "(+0.0%)".
                                        text.AddContent(309, margenPorc >= 0 ? "+" : "");
                                        text.AddContent(310, margenPorc.ToString("N1"));
                                        text.AddContent(311, "%)");
                                    }));
                                    cell.CloseComponent();
                                }
                                cell.CloseElement();
                            }));
                            row.CloseComponent();

                            row.OpenComponent<MudTd>(313);
                            row.AddComponentParameter(314, "DataLabel", "Acciones");
                            row.AddComponentParameter(315, "Style", "width: 50px;");
                            row.AddAttribute(316, "ChildContent", (RenderFragment)(cell =>
                            {
                                cell.OpenComponent<MudIconButton>(317);
                                cell.AddComponentParameter(318, "Icon", Icons.Material.Filled.Delete);
                                cell.AddComponentParameter(319, "Color", Color.Error);
                                cell.AddComponentParameter(320, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemovePresentacion(context)));
                                // Disabling the button here matches the index-0 guard in
                                // RemovePresentacion.
                                cell.AddComponentParameter(321, "Disabled", isDefault);
                                cell.CloseComponent();
                            }));
                            row.CloseComponent();
                        }));
                        stack.CloseComponent();
                    }

                    stack.OpenComponent<MudDivider>(322);
                    stack.AddComponentParameter(323, "Class", "my-2");
                    stack.CloseComponent();

                    // The picker reports adds and removals through the two callbacks. This dialog
                    // keeps the working list the picker displays.
                    stack.OpenComponent<GlobalImagePicker>(325);
                    stack.AddComponentParameter(326, "AllowMultipleSelection", true);
                    // Rebuilt from _imagenesTrabajo on each render, so the picker always shows the
                    // working list after the callbacks run.
                    stack.AddComponentParameter(327, "ImagePaths", _imagenesTrabajoRutas);
                    stack.AddComponentParameter(328, "OnImageAdded", EventCallback.Factory.Create<string>(this, HandleImagenAdded));
                    stack.AddComponentParameter(329, "OnImageRemoved", EventCallback.Factory.Create<string>(this, HandleImagenRemoved));
                    // Folder name handed to the picker. It does not affect any path logic in this
                    // dialog.
                    stack.AddComponentParameter(330, "FolderName", "Productos");
                    stack.AddComponentParameter(331, "Title", "Imágenes del Producto");
                    stack.AddComponentParameter(332, "Subtitle", "Formatos admitidos: JPG, PNG, WEBP (hasta 5 MB)");
                    stack.CloseComponent();
                }));
                content.CloseComponent();
            }));
            // The action bar holds Cancel and Save. Save sits inside the licence action guard
            // wrapper.
            builder.AddAttribute(333, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(334);
                actions.AddComponentParameter(335, "Variant", Variant.Text);
                // Cancel is outside the guard, so it works in any licence state.
                actions.AddComponentParameter(336, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(337, "ChildContent", (RenderFragment)(text => text.AddContent(338, "Cancelar")));
                actions.CloseComponent();

                // Save also checks the read-only licence itself, whatever this wrapper does.
                actions.OpenComponent<ZenvaRaActionGuard>(340);
                actions.AddAttribute(341, "ChildContent", (RenderFragment)(guard =>
                {
                    guard.OpenComponent<MudButton>(342);
                    guard.AddComponentParameter(343, "Variant", Variant.Filled);
                    guard.AddComponentParameter(344, "Color", Color.Primary);
                    // Async Save runs through an EventCallback, so the dialog re-renders after
                    // each failed validation and its snackbar.
                    guard.AddComponentParameter(345, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                    guard.AddAttribute(346, "ChildContent", (RenderFragment)(text => text.AddContent(347, "Guardar Producto")));
                    guard.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Result passed to the caller on Save. ImagenesEliminadas holds only images that already
        /// had an id.
        /// </summary>
        public sealed class ProductoFormSubmit
        {
            /// <summary>
            /// Save sets all four properties, so these defaults only apply to instances built
            /// elsewhere.
            /// </summary>
            public Producto Producto { get; set; } = new();
            /// <summary>
            /// The same list object as the dialog's _presentaciones, with base row first and
            /// barcodes already derived.
            /// </summary>
            public List<PresentacionProducto> Presentaciones { get; set; } = new();
            /// <summary>
            /// Entries with IdImagen 0 were added in this dialog. Entries with an id were already
            /// stored and kept.
            /// </summary>
            public List<ImagenProducto> Imagenes { get; set; } = new();
            /// <summary>
            /// The same list as _imagenesEliminadas. Every entry has an IdImagen greater than 0.
            /// </summary>
            public List<ImagenProducto> ImagenesEliminadas { get; set; } = new();
        }
    }
}
