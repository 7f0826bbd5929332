/*
 * Shows a MudBlazor dialog, built in code rather than markup, where the user picks between a
 * detailed and a public price list and then exports the products passed in to an Excel file. On
 * initialization the first settings row preselects the detail level; the radio group then keeps
 * `_detallado` in sync with the user's choice. `ExportarAsync` checks for products, marks the
 * dialog as busy, passes the products, settings and choice to the export service, reports the
 * returned path and tries to open the file. On success the dialog closes with that path as its
 * result. On any error it shows the message and stays open.
 */
namespace RENMETIA.Desktop.Components.Modals;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using RENMETIA.Logic.Data;
using RENMETIA.Logic.DTOs;
using RENMETIA.Desktop.Services.Export;

/// <summary>
/// Dialog that lets the user choose between the detailed internal price list and the public one,
/// then writes an .xlsx through IRenmetiaExportService and opens it.
/// </summary>
public class ExportarModal : ComponentBase
{
    /// <summary>
    /// Inline SVG markup passed as the `Icon` parameter of the title's `MudIcon`.
    /// </summary>
    private const string IconoDescargaTitulo =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";

    /// <summary>
    /// Inline SVG markup used as the export button's `StartIcon`.
    /// </summary>
    private const string IconoDescargaBoton =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 9h-4V3H9v6H5l7 7 7-7zM5 18v2h14v-2H5z\"/>";

    /// <summary>
    /// Nullable, so `Close` and `Cancel` are called through `?.` and do nothing when the component
    /// is rendered without a surrounding dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private RenmetiaDbContext DbContext { get; set; } = null!;
    [Inject] private IRenmetiaExportService ExportService { get; set; } = null!;

    /// <summary>
    /// Lista de productos a exportar.
    /// </summary>
    [Parameter] public List<ProductoPreciosMultimonedaDto> Productos { get; set; } = new();

    /// <summary>
    /// `true` selects the detailed internal list and `false` the public one. It starts as `true`
    /// until `OnInitializedAsync` replaces it with the saved setting, and the radio group writes it
    /// afterwards.
    /// </summary>
    private bool _detallado = true;
    /// <summary>
    /// Set while an export is running; the export button reads it to disable itself and show a
    /// spinner instead of its label.
    /// </summary>
    private bool _exportando = false;

    /// <summary>
    /// Each `RenderFragment` fills one named slot of `MudDialog`. Sequence numbers are fixed
    /// literals so the renderer can match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitulo);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderContenido);
        builder.AddAttribute(3, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    /// <summary>
    /// Title row with an icon and bold heading, laid out horizontally by the flex classes.
    /// </summary>
    private void RenderTitulo(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center gap-2");

        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", IconoDescargaTitulo);
        builder.AddComponentParameter(4, "Color", Color.Success);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.h6);
        builder.AddComponentParameter(7, "Class", "font-weight-bold");
        // Sequence numbers start again at 0 inside a nested fragment, because each fragment gets
        // its own builder.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Exportar Lista de Precios")));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddComponentParameter(2, "Class", "py-2");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudText>(0);
            stack.AddComponentParameter(1, "Typo", Typo.body2);
            stack.AddComponentParameter(2, "Class", "bradanex-text-muted");
            stack.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
                b.AddMarkupContent(0, "Seleccione el nivel de detalle que desea incluir en el archivo Excel generado:")));
            stack.CloseComponent();

            // Manual two-way binding: `Value` pushes `_detallado` down and `ValueChanged` writes
            // it back. Creating the callback with `this` as receiver makes this component
            // re-render after the lambda runs.
            stack.OpenComponent<MudRadioGroup<bool>>(4);
            stack.AddComponentParameter(5, "Class", "d-flex flex-column gap-2");
            stack.AddComponentParameter(6, "Value", _detallado);
            stack.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<bool>(this, valor => _detallado = valor));
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(grupo =>
            {
                grupo.OpenComponent<MudRadio<bool>>(0);
                // The value `true` ties this option to `_detallado == true`, the detailed export.
                grupo.AddComponentParameter(1, "Value", true);
                grupo.AddComponentParameter(2, "Color", Color.Primary);
                grupo.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
                    b.AddMarkupContent(0,
                        "<div><div class=\"font-weight-bold\">Lista Interna Detallada</div>" +
                        "<div class=\"bradanex-caption\">Incluye costo de adquisición, margen de ganancia, precio de venta y beneficios en todas las divisas.</div></div>")));
                grupo.CloseComponent();

                grupo.OpenComponent<MudRadio<bool>>(4);
                // The value `false` selects the public list, which the caption describes as hiding
                // costs and profits.
                grupo.AddComponentParameter(5, "Value", false);
                grupo.AddComponentParameter(6, "Color", Color.Success);
                grupo.AddAttribute(7, "ChildContent", (RenderFragment)(b =>
                    b.AddMarkupContent(0,
                        "<div><div class=\"font-weight-bold\">Lista Pública de Precios</div>" +
                        "<div class=\"bradanex-caption\">Oculta costos y ganancias. Muestra únicamente productos y sus precios de venta finales.</div></div>")));
                grupo.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        // Cancel only dismisses the dialog; nothing is exported or saved.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
        builder.AddComponentParameter(2, "Variant", Variant.Text);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        // `Disabled` follows `_exportando`, so once `ExportarAsync` has re-rendered, a second
        // click cannot start another export.
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportarAsync));
        builder.AddComponentParameter(6, "Variant", Variant.Filled);
        builder.AddComponentParameter(7, "Color", Color.Success);
        builder.AddComponentParameter(8, "StartIcon", IconoDescargaBoton);
        builder.AddComponentParameter(9, "Disabled", _exportando);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b =>
        {
            // The two branches use different sequence numbers, so the renderer treats the spinner
            // content and the plain label as different content.
            if (_exportando)
            {
                b.OpenComponent<MudProgressCircular>(0);
                b.AddComponentParameter(1, "Size", Size.Small);
                b.AddComponentParameter(2, "Indeterminate", true);
                b.AddComponentParameter(3, "Class", "mr-2");
                b.CloseComponent();
                b.AddMarkupContent(4, "<span>Generando...</span>");
            }
            else
            {
                b.AddMarkupContent(5, "<span>Descargar Excel (.xlsx)</span>");
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Preselects the radio from the first settings row; with no row the default `true` stays. The
    /// user's later choice is never written back.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var c = await DbContext.Configuracion.FirstOrDefaultAsync();
        if (c is not null)
        {
            _detallado = c.ExportarDetallado;
        }
    }

    private async Task ExportarAsync()
    {
        // An empty list only shows a warning. The busy state is not set and the dialog stays open.
        if (!Productos.Any())
        {
            Snackbar.Add("No hay productos disponibles para exportar.", Severity.Warning);
            return;
        }

        // Set and rendered before the first await, so the spinner and disabled button appear for
        // the whole export.
        _exportando = true;
        StateHasChanged();

        try
        {
            // Settings are read again rather than reusing the value from initialization; if no row
            // exists, a default ConfiguracionRenmetia is passed so the export service never receives
            // null. Only the user's radio choice, not the saved ExportarDetallado, decides the
            // detail level here.
            var c = await DbContext.Configuracion.FirstOrDefaultAsync() ?? new Logic.Entities.Configuracion.ConfiguracionRenmetia();
            // The service returns the path of the written file, which is shown, opened and
            // returned as the dialog result.
            string filePath = await ExportService.ExportarExcelAsync(Productos, c, _detallado);

            Snackbar.Add($"Archivo generado exitosamente en: {filePath}", Severity.Success);

            // Intentar abrir el archivo en Windows
            try
            {
                // `UseShellExecute = true` asks the operating system to open the file with its
                // associated application instead of running it as a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            catch
            {
                // Ignorar si falla al abrir
            }

            // Reached only after a successful export; `DialogResult.Ok` hands the file path to
            // whoever opened the dialog.
            MudDialog?.Close(DialogResult.Ok(filePath));
        }
        catch (Exception ex)
        {
            // Only the exception message is shown, and the dialog stays open so the user can
            // retry.
            Snackbar.Add($"Error al generar archivo: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs on success as well, after the dialog has been closed, and on failure, where it
            // re-enables the button.
            _exportando = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Cancelling gives the caller a canceled dialog result rather than a file path.
    /// </summary>
    private void Cancelar() => MudDialog?.Cancel();
}
