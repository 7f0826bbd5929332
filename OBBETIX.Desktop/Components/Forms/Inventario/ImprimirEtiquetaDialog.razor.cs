/*
 * Builds, in C# rather than markup, a MudBlazor dialog that prints one product label as either a
 * barcode or a QR code. OnInitialized picks a printer from the service's installed list and the
 * last printer used, fills the presentation list, and chooses a default presentation.
 * ActualizarSeleccionCodigo then derives the code, subtitle, price and both preview images from
 * that choice, and runs again whenever the user switches presentation. ImprimirDirectoAsync packs
 * those derived fields, the chosen printer and the copy count into a BarcodePrintTicketRequest for
 * the printing service. The render methods read the same private fields, and _isPrinting locks the
 * controls while a job is being sent.
 */
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Models.Printing;
using OBBETIX.Desktop.Services.Printing;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Inventario;
using System.Collections.Generic;

namespace OBBETIX.Desktop.Components.Forms.Inventario;

/// <summary>
/// Dialog body hosted by MudBlazor's dialog service; it closes itself with DialogResult.Ok(true)
/// only after the service reports a successful print.
/// </summary>
public class ImprimirEtiquetaDialog : ComponentBase
{
    /// <summary>
    /// Inline SVG markup passed as the MudIcon Icon value on the barcode card; IconoQr plays the
    /// same role on the QR card.
    /// </summary>
    private const string IconoBarras = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M5.33,20H4c-1.1,0-2-0.9-2-2V6c0-1.1,0.9-2,2-2h1.33c1.1,0,2,0.9,2,2v12C7.33,19.1,6.44,20,5.33,20z M22,18V6 c0-1.1-0.9-2-2-2h-1.33c-1.1,0-2,0.9-2,2v12c0,1.1,0.9,2,2,2H20C21.11,20,22,19.1,22,18z M14.67,18V6c0-1.1-0.9-2-2-2h-1.33 c-1.1,0-2,0.9-2,2v12c0,1.1,0.9,2,2,2h1.33C13.77,20,14.67,19.1,14.67,18z\"/>";

    private const string IconoQr = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M15,21h-2v-2h2V21z M13,14h-2v5h2V14z M21,12h-2v4h2V12z M19,10h-2v2h2V10z M7,12H5v2h2V12z M5,10H3v2h2V10z M12,5h2V3h-2V5 z M4.5,4.5v3h3v-3H4.5z M9,9H3V3h6V9z M4.5,16.5v3h3v-3H4.5z M9,21H3v-6h6V21z M16.5,4.5v3h3v-3H16.5z M21,9h-6V3h6V9z M19,19v-3 l-4,0v2h2v3h4v-2H19z M17,12l-4,0v2h4V12z M13,10H7v2h2v2h2v-2h2V10z M14,9V7h-2V5h-2v4L14,9z M6.75,5.25h-1.5v1.5h1.5V5.25z M6.75,17.25h-1.5v1.5h1.5V17.25z M18.75,5.25h-1.5v1.5h1.5V5.25z\"/>";

    /// <summary>
    /// Cascaded by the enclosing dialog; Close and Cancel on it end the dialog, so the component
    /// has to be shown through the dialog service for those calls to work.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// Supplies the printer list and preview images, and holds SelectedLabelPrinter, which carries
    /// the last printer used from one opening of the dialog to the next.
    /// </summary>
    [Inject] private IBarcodePrintingService BarcodePrintingService { get; set; } = null!;

    /// <summary>
    /// Either Producto or CodigoBarras identifies what to print; when only CodigoBarras is given,
    /// OnInitialized builds a minimal Producto from it.
    /// </summary>
    [Parameter] public Producto? Producto { get; set; }
    [Parameter] public string? CodigoBarras { get; set; }
    [Parameter] public string? NombreProducto { get; set; }
    [Parameter] public string? DescripcionPresentacion { get; set; }
    /// <summary>
    /// Optional preferred presentation; any value above zero overrides barcode matching in
    /// OnInitialized, even if no presentation has that id.
    /// </summary>
    [Parameter] public int? IdPresentacion { get; set; }
    /// <summary>
    /// DescripcionPresentacion, CantidadPresentacion and Precio are the fallback subtitle and price
    /// when no presentation is available.
    /// </summary>
    [Parameter] public int? CantidadPresentacion { get; set; }
    [Parameter] public decimal? Precio { get; set; }
    /// <summary>
    /// May be left empty by the caller; OnInitialized then copies Producto.Presentaciones into it.
    /// </summary>
    [Parameter] public List<PresentacionProducto> Presentaciones { get; set; } = new List<PresentacionProducto>();

    /// <summary>
    /// Stays empty when the service reports no printers; the footer then shows a generic label and
    /// the request carries an empty printer name.
    /// </summary>
    private string _impresoraSeleccionada = string.Empty;
    private int _cantidadCopias = 1;
    private List<string> _impresorasDisponibles = new();

    /// <summary>
    /// Zero means no presentation is selected, which sends ActualizarSeleccionCodigo down its
    /// fallback branch.
    /// </summary>
    private int _selectedPresentacionId = 0;
    /// <summary>
    /// _codigoActual, _subtituloActual, _precioActual and the two preview URIs are derived state,
    /// rewritten together by ActualizarSeleccionCodigo and read by both printing and rendering.
    /// </summary>
    private string _codigoActual = string.Empty;
    private string _subtituloActual = string.Empty;

    private string _barcodePreviewUri = string.Empty;
    private string _qrPreviewUri = string.Empty;
    private decimal _precioActual = 0m;

    protected override void OnInitialized()
    {
        _impresorasDisponibles = BarcodePrintingService.GetInstalledPrinters();

        if (_impresorasDisponibles.Any())
        {
            // A remembered printer name wins over the first installed one, but only if it still
            // appears in the list; the check below ignores case, so a name differing only in case
            // is kept as stored.
            _impresoraSeleccionada = string.IsNullOrWhiteSpace(BarcodePrintingService.SelectedLabelPrinter)
                ? _impresorasDisponibles.First()
                : BarcodePrintingService.SelectedLabelPrinter;

            if (!_impresorasDisponibles.Contains(_impresoraSeleccionada, StringComparer.OrdinalIgnoreCase))
            {
                _impresoraSeleccionada = _impresorasDisponibles.First();
            }
        }

        // Explicit Presentaciones take priority; the product's own collection is copied into a
        // list only when none were passed.
        if (!Presentaciones.Any() && Producto?.Presentaciones != null && Producto.Presentaciones.Any())
        {
            Presentaciones = Producto.Presentaciones.ToList();
        }

        // Lets the dialog open with just a code and a name: the minimal Producto gives the later
        // code and title lookups something to read, with "Producto" as the title when no name is
        // given.
        if (Producto == null && !string.IsNullOrWhiteSpace(CodigoBarras))
        {
            Producto = new Producto
            {
                Codigo = CodigoBarras,
                NombreProducto = NombreProducto ?? "Producto"
            };
        }

        if (Precio.HasValue)
        {
            _precioActual = Precio.Value;
        }

        // Seleccionar la presentación por defecto
        if (IdPresentacion.HasValue && IdPresentacion.Value > 0)
        {
            _selectedPresentacionId = IdPresentacion.Value;
        }
        else if (Presentaciones.Any())
        {
            // Without an explicit id, a presentation whose barcode equals CodigoBarras exactly
            // (case-sensitive) is preferred. If none matches, the single-unit presentation is
            // taken, then the first. Example: with A (1 unit) and B (12 units, code X),
            // CodigoBarras X gives B and CodigoBarras Y gives A.
            var default_ = !string.IsNullOrWhiteSpace(CodigoBarras)
                ? Presentaciones.FirstOrDefault(p => p.CodigoBarras == CodigoBarras)
                : null;

            if (default_ != null)
            {
                _selectedPresentacionId = default_.IdPresentacion;
            }
            else
            {
                var unidad1 = Presentaciones.FirstOrDefault(p => p.Unidades == 1) ?? Presentaciones.First();
                _selectedPresentacionId = unidad1.IdPresentacion;
            }
        }

        // Must run last, after the printer, presentation list, Producto and selected id are
        // settled, because it derives everything shown and printed from them.
        ActualizarSeleccionCodigo();
    }

    /// <summary>
    /// Bound to the presentation select's ValueChanged; recomputing here keeps the summary,
    /// previews and print request in step with the new choice.
    /// </summary>
    private void OnPresentacionSelected(int id)
    {
        _selectedPresentacionId = id;
        ActualizarSeleccionCodigo();
    }

    private void ActualizarSeleccionCodigo()
    {
        if (Presentaciones.Any() && _selectedPresentacionId > 0)
        {
            // An id that is not in the list falls back to the first presentation rather than to
            // the fallback branch.
            var selected = Presentaciones.FirstOrDefault(p => p.IdPresentacion == _selectedPresentacionId)
                           ?? Presentaciones.First();

            // The presentation's own barcode is used when not blank, else Producto.Codigo, else
            // CodigoBarras, else an empty string.
            _codigoActual = !string.IsNullOrWhiteSpace(selected.CodigoBarras)
                ? selected.CodigoBarras!
                : Producto?.Codigo ?? CodigoBarras ?? string.Empty;

            // Example: Descripcion "Caja" with Unidades 12 gives "Caja - 12 UND"; the summary and
            // print request later wrap it as "(Caja - 12 UND)".
            _subtituloActual = $"{selected.Descripcion} - {selected.Unidades} UND";
            _precioActual = selected.PrecioVentaFinal;
        }
        else
        {
            // Fallback branch: here CodigoBarras wins over Producto.Codigo, the reverse of the
            // order used above.
            _codigoActual = string.IsNullOrWhiteSpace(CodigoBarras)
                ? Producto?.Codigo ?? string.Empty
                : CodigoBarras;

            // Even with no selected id, a presentation may still match: first by the current code,
            // then by one unit, then the first in the list; with an empty list all three yield
            // null.
            var selected = Presentaciones.FirstOrDefault(p => p.CodigoBarras == _codigoActual)
                           ?? Presentaciones.FirstOrDefault(p => p.Unidades == 1)
                           ?? Presentaciones.FirstOrDefault();

            if (selected != null)
            {
                _subtituloActual = $"{selected.Descripcion} - {selected.Unidades} UND";
                _precioActual = selected.PrecioVentaFinal;
            }
            else
            {
                // With no presentation at all, the caller's description and count are used,
                // defaulting to "Unidad" and 1. For example, both unset gives "Unidad - 1 UND",
                // with Precio, or zero, as the price.
                int unidadesActuales = CantidadPresentacion.HasValue && CantidadPresentacion.Value > 0
                    ? CantidadPresentacion.Value 
                    : 1;
                string descActual = !string.IsNullOrWhiteSpace(DescripcionPresentacion)
                    ? DescripcionPresentacion!
                    : "Unidad";

                _subtituloActual = $"{descActual} - {unidadesActuales} UND";
                _precioActual = Precio ?? 0m;
            }
        }

        // Both previews are rebuilt from the same code on each call, so the two option cards
        // always show the current selection.
        _barcodePreviewUri = BarcodePrintingService.GenerateCodePreviewDataUri(_codigoActual, false);
        _qrPreviewUri = BarcodePrintingService.GenerateCodePreviewDataUri(_codigoActual, true);
    }

    /// <summary>
    /// Set while PrintLabelAsync is awaited; it disables the print buttons, printer select and copy
    /// field, and makes repeat calls return early.
    /// </summary>
    private bool _isPrinting = false;

    private async Task ImprimirDirectoAsync(bool esQr)
    {
        // Checked before the busy flag, so a blank code always produces the warning and never
        // reaches the service.
        if (string.IsNullOrWhiteSpace(_codigoActual))
        {
            Snackbar.Add("No hay un código válido para imprimir", Severity.Warning);
            return;
        }

        // Both the card and its button start a print; because the flag is set before the first
        // await, any second call made while a job is in flight returns here.
        if (_isPrinting) return;

        _isPrinting = true;
        try
        {
            // Stored on the service before printing, so the next time the dialog opens
            // OnInitialized preselects this printer, even if this job fails.
            BarcodePrintingService.SelectedLabelPrinter = _impresoraSeleccionada;

            // The title falls back from the product name to the NombreProducto parameter to
            // "Producto", the same chain the summary displays.
            var request = new BarcodePrintTicketRequest
            {
                NombreImpresora = _impresoraSeleccionada,
                Titulo = Producto?.NombreProducto ?? NombreProducto ?? "Producto",
                Subtitulo = "(" + _subtituloActual + ")",
                Codigo = _codigoActual,
                EsCodigoQr = esQr,
                Precio = _precioActual,
                CantidadCopias = _cantidadCopias
            };

            // A false result keeps the dialog open so the user can pick another printer or retry;
            // an exception is not caught here, but the finally block still clears the busy flag.
            var success = await BarcodePrintingService.PrintLabelAsync(request);

            if (success)
            {
                var tipo = esQr ? "Código QR" : "Código de Barras";
                Snackbar.Add($"Imprimiendo {tipo} ({_cantidadCopias} copia/s) en '{_impresoraSeleccionada}'", Severity.Success);
                // Closing with Ok(true) tells the caller that a job was sent; Cancel reports a
                // cancelled result instead.
                MudDialog.Close(DialogResult.Ok(true));
            }
            else
            {
                Snackbar.Add("No se pudo enviar el trabajo a la impresora. Verifique la conexión.", Severity.Error);
            }
        }
        finally
        {
            _isPrinting = false;
        }
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    /// <summary>
    /// Renders the MudDialog shell and fills its title and content slots from the two methods
    /// below.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "MaxWidth", "MaxWidth.Small");
        builder.AddAttribute(2, "FullWidth", "true");
        builder.AddAttribute(3, "TitleContent", (RenderFragment)RenderTitulo);
        builder.AddAttribute(4, "DialogContent", (RenderFragment)RenderContenido);
        builder.CloseComponent();
    }

    private void RenderTitulo(RenderTreeBuilder titulo)
    {
        titulo.OpenElement(0, "div");
        titulo.AddAttribute(1, "class", "d-flex align-center justify-space-between w-100");
        titulo.OpenElement(2, "div");
        titulo.AddAttribute(3, "class", "d-flex align-center gap-2");
        titulo.OpenComponent<MudIcon>(4);
        titulo.AddAttribute(5, "Icon", Icons.Material.Filled.Print);
        titulo.AddAttribute(6, "Color", MudBlazor.Color.Primary);
        titulo.CloseComponent();
        titulo.OpenComponent<MudText>(7);
        titulo.AddAttribute(8, "Typo", Typo.h6);
        titulo.AddAttribute(9, "Class", "font-weight-bold");
        titulo.AddAttribute(10, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Imprimir Código")));
        titulo.CloseComponent();
        titulo.CloseElement();
        titulo.OpenComponent<MudIconButton>(11);
        titulo.AddAttribute(12, "Icon", Icons.Material.Filled.Close);
        titulo.AddAttribute(13, "Size", MudBlazor.Size.Small);
        // The close icon takes the same Cancel path, so it returns a cancelled result.
        titulo.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        titulo.CloseComponent();
        titulo.CloseElement();
    }

    private void RenderContenido(RenderTreeBuilder contenido)
    {
        contenido.OpenComponent<MudStack>(0);
        contenido.AddAttribute(1, "Spacing", 3);
        contenido.AddAttribute(2, "Class", "py-1");
        // All sections share this one builder, so RenderResumen uses 10–43, the caption and grid
        // use 60–67 and RenderPie uses 70–102. These separate ascending ranges keep every call
        // site's sequence number distinct within the fragment.
        contenido.AddAttribute(3, "ChildContent", (RenderFragment)(pila =>
        {
            RenderResumen(pila);

            pila.OpenComponent<MudText>(60);
            pila.AddAttribute(61, "Typo", Typo.caption);
            pila.AddAttribute(62, "Class", "text-center u-text-muted d-block font-weight-bold text-uppercase");
            pila.AddAttribute(63, "Style", "letter-spacing: 0.05em;");
            pila.AddAttribute(64, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Seleccione el formato para imprimir automáticamente:")));
            pila.CloseComponent();

            pila.OpenComponent<MudGrid>(65);
            pila.AddAttribute(66, "Spacing", 2);
            pila.AddAttribute(67, "ChildContent", (RenderFragment)(grilla =>
            {
                // Barcode card first, QR card second; each captures its esQr value, which decides
                // the icon, preview and print format.
                RenderOpcion(grilla, false);
                RenderOpcion(grilla, true);
            }));
            pila.CloseComponent();

            RenderPie(pila);
        }));
        contenido.CloseComponent();
    }

    private void RenderResumen(RenderTreeBuilder resumen)
    {
        resumen.OpenElement(10, "div");
        resumen.AddAttribute(11, "class", "pa-2 px-3 rounded");
        resumen.AddAttribute(12, "style", "background: #f8fafc; border: 1px solid #e2e8f0;");
        resumen.OpenElement(13, "div");
        resumen.AddAttribute(14, "class", "d-flex align-center justify-space-between flex-wrap gap-1");
        resumen.OpenElement(15, "div");

        resumen.OpenComponent<MudText>(16);
        resumen.AddAttribute(17, "Typo", Typo.caption);
        resumen.AddAttribute(18, "Class", "u-text-muted d-block");
        resumen.AddAttribute(19, "ChildContent", (RenderFragment)(texto =>
        {
            texto.AddContent(0, "Código: ");
            texto.OpenElement(1, "strong");
            texto.AddContent(2, _codigoActual);
            texto.CloseElement();
        }));
        resumen.CloseComponent();

        resumen.OpenComponent<MudText>(20);
        resumen.AddAttribute(21, "Typo", Typo.subtitle2);
        resumen.AddAttribute(22, "Class", "font-weight-bold color-primary");
        resumen.AddAttribute(23, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, Producto?.NombreProducto ?? NombreProducto ?? "Producto")));
        resumen.CloseComponent();

        resumen.OpenComponent<MudText>(24);
        resumen.AddAttribute(25, "Typo", Typo.body2);
        resumen.AddAttribute(26, "Class", "font-weight-bold text-secondary");
        resumen.AddAttribute(27, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "(" + _subtituloActual + ")")));
        resumen.CloseComponent();

        resumen.CloseElement();

        // The price chip is hidden when the derived price is zero or below, which includes the
        // case where no price was found.
        if (_precioActual > 0m)
        {
            resumen.OpenComponent<MudChip<string>>(28);
            resumen.AddAttribute(29, "Color", MudBlazor.Color.Success);
            resumen.AddAttribute(30, "Size", MudBlazor.Size.Small);
            resumen.AddAttribute(31, "Variant", Variant.Filled);
            resumen.AddAttribute(32, "Class", "font-weight-bold");
            resumen.AddAttribute(33, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, CurrencyFormatExtensions.ToBaseCurrencyFormat(_precioActual, null))));
            resumen.CloseComponent();
        }

        resumen.CloseElement();

        // The presentation picker appears only with two or more presentations; with one there is
        // nothing to switch to.
        if (Presentaciones.Count > 1)
        {
            resumen.OpenElement(34, "div");
            resumen.AddAttribute(35, "class", "mt-2");
            resumen.OpenComponent<MudSelect<int>>(36);
            resumen.AddAttribute(37, "Label", "Cambiar Presentación");
            // Value plus ValueChanged is used here instead of binding, so OnPresentacionSelected
            // can recompute the derived fields on each change.
            resumen.AddAttribute(38, "Value", _selectedPresentacionId);
            resumen.AddAttribute(39, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPresentacionSelected));
            resumen.AddAttribute(40, "Margin", MudBlazor.Margin.Dense);
            resumen.AddAttribute(41, "Variant", Variant.Outlined);
            resumen.AddAttribute(42, "Dense", true);
            resumen.AddAttribute(43, "ChildContent", (RenderFragment)(opciones =>
            {
                foreach (var pres in Presentaciones)
                {
                    opciones.OpenComponent<MudSelectItem<int>>(0);
                    opciones.AddAttribute(1, "Value", pres.IdPresentacion);
                    opciones.AddAttribute(2, "ChildContent", (RenderFragment)(texto =>
                        texto.AddContent(0, $"{pres.Descripcion} ({pres.Unidades} UND) - [{pres.CodigoBarras}] - {CurrencyFormatExtensions.ToBaseCurrencyFormat(pres.PrecioVentaFinal, null)}")));
                    opciones.CloseComponent();
                }
            }));
            resumen.CloseComponent();
            resumen.CloseElement();
        }

        resumen.CloseElement();
    }

    private void RenderOpcion(RenderTreeBuilder grilla, bool esQr)
    {
        // Primary marks the barcode card and Secondary the QR card; the same value tints both the
        // icon and the button.
        var color = esQr ? MudBlazor.Color.Secondary : MudBlazor.Color.Primary;

        grilla.OpenComponent<MudItem>(0);
        grilla.AddAttribute(1, "xs", 12);
        grilla.AddAttribute(2, "sm", 6);
        grilla.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            item.AddAttribute(1, "Class", "pa-3 text-center print-option-card d-flex flex-column align-center justify-space-between h-100");
            item.AddAttribute(2, "Elevation", 1);
            item.AddAttribute(3, "Outlined", true);
            item.AddAttribute(4, "Style", "border: 2px solid #cbd5e1; cursor: pointer; transition: all 0.2s ease-in-out; border-radius: 8px;");
            // The whole card is clickable and prints directly; only the button inside shows a
            // disabled state, so the busy check in ImprimirDirectoAsync also guards this path.
            item.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ImprimirDirectoAsync(esQr)));
            item.AddAttribute(6, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenElement(0, "div");
                tarjeta.AddAttribute(1, "class", "d-flex align-center gap-2 mb-1");
                tarjeta.OpenComponent<MudIcon>(2);
                tarjeta.AddAttribute(3, "Icon", esQr ? IconoQr : IconoBarras);
                tarjeta.AddAttribute(4, "Color", color);
                tarjeta.AddAttribute(5, "Size", MudBlazor.Size.Medium);
                tarjeta.CloseComponent();
                tarjeta.OpenComponent<MudText>(6);
                tarjeta.AddAttribute(7, "Typo", Typo.subtitle1);
                tarjeta.AddAttribute(8, "Class", esQr ? "font-weight-bold text-secondary" : "font-weight-bold color-primary");
                tarjeta.AddAttribute(9, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, esQr ? "Código QR" : "Código de Barras")));
                tarjeta.CloseComponent();
                tarjeta.CloseElement();

                tarjeta.OpenComponent<MudText>(10);
                tarjeta.AddAttribute(11, "Typo", Typo.caption);
                tarjeta.AddAttribute(12, "Class", "u-text-muted mb-2");
                tarjeta.AddAttribute(13, "ChildContent", (RenderFragment)(texto =>
                    texto.AddContent(0, esQr ? "Matriz 2D para escáneres y cámaras" : "Formato 1D estándar (Code 39)")));
                tarjeta.CloseComponent();

                tarjeta.OpenElement(14, "div");
                tarjeta.AddAttribute(15, "class", "my-2 d-flex justify-center align-center");
                tarjeta.AddAttribute(16, "style", "min-height: 85px; width: 100%;");
                tarjeta.OpenElement(17, "img");
                // The preview data URIs come from the last ActualizarSeleccionCodigo call, not
                // from the render itself.
                tarjeta.AddAttribute(18, "src", esQr ? _qrPreviewUri : _barcodePreviewUri);
                tarjeta.AddAttribute(19, "alt", esQr ? "QR Preview" : "Barcode Preview");
                tarjeta.AddAttribute(20, "style", esQr
                    ? "max-height: 85px; max-width: 100%; object-fit: contain;"
                    : "max-height: 80px; max-width: 100%; object-fit: contain;");
                tarjeta.CloseElement();
                tarjeta.CloseElement();

                tarjeta.OpenComponent<MudButton>(21);
                tarjeta.AddAttribute(22, "Variant", Variant.Filled);
                tarjeta.AddAttribute(23, "Color", color);
                tarjeta.AddAttribute(24, "FullWidth", true);
                tarjeta.AddAttribute(25, "StartIcon", Icons.Material.Filled.Print);
                tarjeta.AddAttribute(26, "Disabled", _isPrinting);
                tarjeta.AddAttribute(27, "Class", "mt-2 font-weight-bold");
                tarjeta.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ImprimirDirectoAsync(esQr)));
                tarjeta.AddAttribute(29, "ChildContent", (RenderFragment)(texto =>
                    texto.AddContent(0, _isPrinting ? "Imprimiendo..." : esQr ? "Imprimir QR" : "Imprimir Barras")));
                tarjeta.CloseComponent();
            }));
            item.CloseComponent();
        }));
        grilla.CloseComponent();
    }

    private void RenderPie(RenderTreeBuilder pie)
    {
        pie.OpenElement(70, "div");
        pie.AddAttribute(71, "class", "d-flex align-center justify-space-between flex-wrap gap-2 pt-2 px-1");
        pie.AddAttribute(72, "style", "border-top: 1px solid #e2e8f0; font-size: 0.78rem;");
        pie.OpenElement(73, "div");
        pie.AddAttribute(74, "style", "flex: 1 1 180px;");

        // The printer select appears only with two or more printers. With one or none, a static
        // label shows the chosen name, or "Impresora del Sistema" when it is empty.
        if (_impresorasDisponibles.Count > 1)
        {
            pie.OpenComponent<MudSelect<string>>(75);
            pie.AddAttribute(76, "Label", "Impresora");
            pie.AddAttribute(77, "Margin", MudBlazor.Margin.Dense);
            pie.AddAttribute(78, "Variant", Variant.Outlined);
            pie.AddAttribute(79, "Dense", true);
            pie.AddAttribute(80, "Disabled", _isPrinting);
            pie.AddAttribute(81, "Value", _impresoraSeleccionada);
            // The choice is kept only locally here; it reaches the service's SelectedLabelPrinter
            // when a print starts.
            pie.AddAttribute(82, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _impresoraSeleccionada = valor));
            pie.AddAttribute(83, "ChildContent", (RenderFragment)(opciones =>
            {
                foreach (var impresora in _impresorasDisponibles)
                {
                    opciones.OpenComponent<MudSelectItem<string>>(0);
                    opciones.AddAttribute(1, "Value", impresora);
                    opciones.AddAttribute(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, impresora)));
                    opciones.CloseComponent();
                }
            }));
            pie.CloseComponent();
        }
        else
        {
            pie.OpenElement(84, "span");
            pie.AddAttribute(85, "class", "u-text-muted");
            pie.OpenComponent<MudIcon>(86);
            pie.AddAttribute(87, "Icon", Icons.Material.Filled.Print);
            pie.AddAttribute(88, "Size", MudBlazor.Size.Small);
            pie.AddAttribute(89, "Style", "vertical-align: middle;");
            pie.CloseComponent();
            pie.AddContent(90, " ");
            pie.AddContent(91, _impresoraSeleccionada.Length > 0 ? _impresoraSeleccionada : "Impresora del Sistema");
            pie.CloseElement();
        }

        pie.CloseElement();

        pie.OpenElement(92, "div");
        pie.AddAttribute(93, "style", "width: 90px;");
        pie.OpenComponent<MudNumericField<int>>(94);
        pie.AddAttribute(95, "Label", "Copias");
        // Min 1 and Max 50 limit what the field accepts; the value goes unchanged into
        // CantidadCopias and into the success message.
        pie.AddAttribute(96, "Min", 1);
        pie.AddAttribute(97, "Max", 50);
        pie.AddAttribute(98, "Margin", MudBlazor.Margin.Dense);
        pie.AddAttribute(99, "Variant", Variant.Outlined);
        pie.AddAttribute(100, "Disabled", _isPrinting);
        pie.AddAttribute(101, "Value", _cantidadCopias);
        pie.AddAttribute(102, "ValueChanged", EventCallback.Factory.Create<int>(this, valor => _cantidadCopias = valor));
        pie.CloseComponent();
        pie.CloseElement();

        pie.CloseElement();
    }
}
