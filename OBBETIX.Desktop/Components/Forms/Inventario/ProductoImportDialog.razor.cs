/*
 * Shows a dialog for picking a local .xlsx file and sending it to the inventory service for
 * product import, then shows the returned summary. The render tree is built by hand in C#, and
 * three private fields drive every branch of it: the chosen path, the in-progress flag and the
 * import result. Picking a file enables Import. Import calls the service, stores the result and
 * turns it into a summary with an error table. The footer then switches from Cancelar to Cerrar,
 * which closes the dialog and hands the result to whoever opened it.
 */
using OBBETIX.Desktop.Services.Inventario;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace OBBETIX.Desktop.Components.Forms.Inventario;

/// <summary>
/// Builds its markup in BuildRenderTree instead of a .razor template, so every layout change has to
/// be made through the builder calls below.
/// </summary>
public class ProductoImportDialog : ComponentBase
{
    /// <summary>
    /// SVG path markup passed as the StartIcon of the two file buttons in RenderBotonesArchivo.
    /// </summary>
    private const string IconoCarpeta = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 6h-8l-2-2H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm0 12H4V8h16v10z\"/>";
    private const string IconoImportar = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>";

    /// <summary>
    /// Supplied by the surrounding dialog host. Cancelar and CerrarConResultado both go through it
    /// to end the dialog.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;
    [Inject]
    private IInventarioCrudService InventarioCrudService { get; set; } = null!;

    /// <summary>
    /// Empty until a valid .xlsx is picked. While it is blank, the Import button is disabled and
    /// ImportarAsync refuses to run.
    /// </summary>
    private string _filePath = string.Empty;
    /// <summary>
    /// True only for the duration of ImportarAsync. It disables both file buttons and shows the
    /// loading state on Import.
    /// </summary>
    private bool _importando;
    /// <summary>
    /// Null until an import call returns. A non-null value makes the summary render and swaps the
    /// footer button.
    /// </summary>
    private OBBETIX.Desktop.Models.Inventario.ProductoImportResult? _resultado;

    /// <summary>
    /// Opens the platform file picker and stores the full path of the chosen workbook. Every
    /// failure is reported through a snackbar instead of being thrown.
    /// </summary>
    private async Task SeleccionarArchivoAsync()
    {
        try
        {
            // The file-type filter is given per platform: an extension on WinUI, a MIME type on
            // Android and a type identifier on iOS and MacCatalyst.
            var result = await Microsoft.Maui.Storage.FilePicker.Default.PickAsync(new Microsoft.Maui.Storage.PickOptions
            {
                PickerTitle = "Seleccionar archivo de productos",
                FileTypes = new Microsoft.Maui.Storage.FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>()
                {
                    { DevicePlatform.WinUI, new[] { ".xlsx" } },
                    { DevicePlatform.Android, new[] { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } },
                    { DevicePlatform.iOS, new[] { "org.openxmlformats.spreadsheetml.sheet" } },
                    { DevicePlatform.MacCatalyst, new[] { "org.openxmlformats.spreadsheetml.sheet" } }
                })
            });

            // A null result means the user dismissed the picker, so any previously chosen path is
            // kept.
            if (result is null)
                return;

            var ext = Path.GetExtension(result.FileName);
            // Rejects any name whose extension is not .xlsx, whatever the picker allowed. For
            // example, "datos.XLSX" passes because the comparison ignores case, "datos.xls" is
            // rejected, and a name with no extension yields an empty string and is rejected.
            if (!ext.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                Snackbar.Add("Solo se permiten archivos Excel .xlsx.", Severity.Warning);
                return;
            }

            // Only the path is stored here. The file itself is read later by the service during
            // the import.
            _filePath = result.FullPath;
        }
        catch (Exception ex)
        {
            // Picker or platform exceptions end up here, and _filePath stays at its previous
            // value.
            Snackbar.Add("No se pudo seleccionar el archivo: " + ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Sends the stored path to the inventory service and keeps the returned result for rendering.
    /// </summary>
    private async Task ImportarAsync()
    {
        // A guard for calls that bypass the disabled button. It returns before any state changes.
        if (string.IsNullOrWhiteSpace(_filePath))
        {
            Snackbar.Add("Debe seleccionar un archivo Excel.", Severity.Warning);
            return;
        }

        // Set before the awaited call. Because the handler is bound with this component as
        // receiver, the component re-renders while the task is pending, so the buttons show
        // disabled and loading during the import.
        _importando = true;
        try
        {
            // The batch size is fixed at 250 for every request. Its use is left to the service.
            var request = new OBBETIX.Desktop.Models.Inventario.ProductoImportRequest
            {
                FilePath = _filePath,
                BatchSize = 250
            };

            var result = await InventarioCrudService.ImportProductosDesdeExcelAsync(request);

            // Stored before the snackbar is chosen, so the summary and the Cerrar button appear
            // even when some rows failed.
            _resultado = result;

            // With no errors, the message reports success with the inserted count. Otherwise it is
            // a warning giving both counts, for example "Insertados: 40, errores: 3".
            if (_resultado.Errores.Count == 0)
            {
                Snackbar.Add($"Importación completada. Productos insertados: {_resultado.ProductosInsertados}.", Severity.Success);
            }
            else
            {
                Snackbar.Add($"Importación finalizada con observaciones. Insertados: {_resultado.ProductosInsertados}, errores: {_resultado.Errores.Count}.", Severity.Warning);
            }
        }
        catch (Exception ex)
        {
            // On an exception, _resultado keeps whatever it held before, so a failed retry leaves
            // the earlier summary visible.
            Snackbar.Add("Error al importar productos: " + ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on success and on failure alike, so the buttons are re-enabled in either case.
            _importando = false;
        }
    }

    /// <summary>
    /// Only reachable before any result exists, because RenderAcciones shows this button only while
    /// _resultado is null.
    /// </summary>
    private void Cancelar() => MudDialog.Cancel();

    private void CerrarConResultado()
    {
        // Returns the stored import result as the dialog's OK data to the code that opened the
        // dialog.
        MudDialog.Close(DialogResult.Ok(_resultado));
    }

    /// <summary>
    /// Blazor's diffing relies on the literal sequence numbers, so each number must stay fixed to
    /// its call site when code is edited.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        // The content and the actions are passed as fragments, so both are rebuilt from the
        // current fields on every render.
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContenido);
        builder.AddAttribute(105, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(2);
        builder.AddComponentParameter(3, "Spacing", 2);
        // Child content is rendered in order: the column hint, the read-only path field, the
        // button row and, once an import has returned, the summary.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudAlert>(5);
            stack.AddComponentParameter(6, "Severity", Severity.Info);
            stack.AddComponentParameter(7, "Dense", true);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(alerta =>
            {
                alerta.AddMarkupContent(9, "Columnas esperadas: ");
                alerta.AddMarkupContent(10, "<strong>Nombre</strong>, ");
                alerta.AddMarkupContent(11, "<strong>Categoría</strong>, ");
                alerta.AddMarkupContent(12, "<strong>Descripción</strong> (opcional), ");
                alerta.AddMarkupContent(13, "<strong>Código</strong> (opcional).");
            }));
            stack.CloseComponent();

            stack.OpenComponent<MudTextField<string>>(15);
            stack.AddComponentParameter(16, "Label", "Archivo Excel (.xlsx)");
            // Shows the stored path. The field is read-only, so the path can only change through
            // the picker.
            stack.AddComponentParameter(17, "Value", _filePath);
            stack.AddComponentParameter(18, "ReadOnly", true);
            stack.AddComponentParameter(19, "Variant", Variant.Outlined);
            stack.AddComponentParameter(20, "Margin", Margin.Dense);
            stack.CloseComponent();

            stack.OpenComponent<MudStack>(22);
            stack.AddComponentParameter(23, "Row", true);
            stack.AddComponentParameter(24, "Spacing", 1);
            stack.AddAttribute(25, "ChildContent", (RenderFragment)RenderBotonesArchivo);
            stack.CloseComponent();

            if (_resultado != null)
            {
                // Adds the summary into this same stack, after the buttons.
                RenderResumen(stack, _resultado);
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the Select and Import buttons side by side.
    /// </summary>
    private void RenderBotonesArchivo(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(26);
        builder.AddComponentParameter(27, "Variant", Variant.Outlined);
        builder.AddComponentParameter(28, "Color", Color.Primary);
        builder.AddComponentParameter(29, "StartIcon", IconoCarpeta);
        builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SeleccionarArchivoAsync));
        // Locks file selection while an import runs, so the path cannot change underneath it.
        builder.AddComponentParameter(31, "Disabled", _importando);
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(boton => boton.AddMarkupContent(33, "Seleccionar Excel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(35);
        builder.AddComponentParameter(36, "Variant", Variant.Filled);
        builder.AddComponentParameter(37, "Color", Color.Success);
        builder.AddComponentParameter(38, "StartIcon", IconoImportar);
        builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ImportarAsync));
        // Import is disabled while running or while no path is set. For example, an empty path
        // combined with _importando false still disables it.
        builder.AddComponentParameter(40, "Disabled", _importando || string.IsNullOrWhiteSpace(_filePath));
        builder.AddComponentParameter(41, "Loading", _importando);
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(boton => boton.AddMarkupContent(43, "Importar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static and driven only by the passed result, so it renders the same output for the same
    /// result object.
    /// </summary>
    private static void RenderResumen(RenderTreeBuilder builder, OBBETIX.Desktop.Models.Inventario.ProductoImportResult resultado)
    {
        builder.OpenComponent<MudDivider>(44);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(46);
        builder.AddComponentParameter(47, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(48, "Class", "app-text-bold");
        builder.AddAttribute(49, "ChildContent", (RenderFragment)(texto => texto.AddMarkupContent(50, "Resumen de importación")));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(51);
        builder.AddComponentParameter(52, "Row", true);
        builder.AddComponentParameter(53, "Spacing", 1);
        builder.AddAttribute(54, "ChildContent", (RenderFragment)(chips =>
        {
            chips.OpenComponent<MudChip<string>>(55);
            // The chips take nullable Color and Variant parameters, which is why the values are
            // cast.
            chips.AddComponentParameter(56, "Color", (Color?)Color.Info);
            chips.AddComponentParameter(57, "Variant", (Variant?)Variant.Text);
            chips.AddAttribute(58, "ChildContent", (RenderFragment)(chip =>
            {
                chip.AddMarkupContent(59, "Filas leídas: ");
                chip.AddContent(60, resultado.TotalRowsRead);
            }));
            chips.CloseComponent();

            chips.OpenComponent<MudChip<string>>(62);
            chips.AddComponentParameter(63, "Color", (Color?)Color.Success);
            chips.AddComponentParameter(64, "Variant", (Variant?)Variant.Text);
            chips.AddAttribute(65, "ChildContent", (RenderFragment)(chip =>
            {
                chip.AddMarkupContent(66, "Productos insertados: ");
                chip.AddContent(67, resultado.ProductosInsertados);
            }));
            chips.CloseComponent();

            chips.OpenComponent<MudChip<string>>(69);
            chips.AddComponentParameter(70, "Color", (Color?)Color.Primary);
            chips.AddComponentParameter(71, "Variant", (Variant?)Variant.Text);
            chips.AddAttribute(72, "ChildContent", (RenderFragment)(chip =>
            {
                chip.AddMarkupContent(73, "Categorías creadas: ");
                chip.AddContent(74, resultado.CategoriasCreadas);
            }));
            chips.CloseComponent();

            chips.OpenComponent<MudChip<string>>(76);
            // The error chip is shown in the warning color only when at least one error exists.
            // With zero errors it uses the success color.
            chips.AddComponentParameter(77, "Color", (Color?)(resultado.Errores.Count > 0 ? Color.Warning : Color.Success));
            chips.AddComponentParameter(78, "Variant", (Variant?)Variant.Text);
            chips.AddAttribute(79, "ChildContent", (RenderFragment)(chip =>
            {
                chip.AddMarkupContent(80, "Errores: ");
                chip.AddContent(81, resultado.Errores.Count);
            }));
            chips.CloseComponent();
        }));
        builder.CloseComponent();

        // The per-row error table is added only when errors exist. An empty list shows just the
        // chips.
        if (resultado.Errores.Count > 0)
        {
            builder.OpenComponent<MudTable<OBBETIX.Desktop.Models.Inventario.ProductoImportError>>(82);
            builder.AddComponentParameter(83, "Items", resultado.Errores);
            builder.AddComponentParameter(84, "Dense", true);
            builder.AddComponentParameter(85, "Hover", true);
            builder.AddComponentParameter(86, "Bordered", true);
            builder.AddAttribute(87, "HeaderContent", (RenderFragment)(encabezado =>
            {
                encabezado.OpenComponent<MudTh>(88);
                encabezado.AddAttribute(89, "ChildContent", (RenderFragment)(celda => celda.AddContent(90, "Fila")));
                encabezado.CloseComponent();

                encabezado.OpenComponent<MudTh>(92);
                encabezado.AddAttribute(93, "ChildContent", (RenderFragment)(celda => celda.AddContent(94, "Detalle")));
                encabezado.CloseComponent();
            }));
            // Each error becomes one row holding its reported row number and its message.
            builder.AddAttribute(95, "RowTemplate", (RenderFragment<OBBETIX.Desktop.Models.Inventario.ProductoImportError>)(error => fila =>
            {
                fila.OpenComponent<MudTd>(96);
                fila.AddComponentParameter(97, "DataLabel", "Fila");
                fila.AddAttribute(98, "ChildContent", (RenderFragment)(celda => celda.AddContent(99, error.RowNumber)));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(101);
                fila.AddComponentParameter(102, "DataLabel", "Detalle");
                fila.AddAttribute(103, "ChildContent", (RenderFragment)(celda => celda.AddContent(104, error.Message)));
                fila.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Before an import, only Cancelar is offered. Once a result exists, only Cerrar is offered, so
    /// a completed import is always closed with its result.
    /// </summary>
    private void RenderAcciones(RenderTreeBuilder builder)
    {
        if (_resultado == null)
        {
            builder.OpenComponent<MudButton>(106);
            builder.AddComponentParameter(107, "Variant", Variant.Text);
            builder.AddComponentParameter(108, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
            builder.AddAttribute(109, "ChildContent", (RenderFragment)(boton => boton.AddContent(110, "Cancelar")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudButton>(111);
        builder.AddComponentParameter(112, "Variant", Variant.Filled);
        builder.AddComponentParameter(113, "Color", Color.Primary);
        builder.AddComponentParameter(114, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CerrarConResultado));
        builder.AddAttribute(115, "ChildContent", (RenderFragment)(boton => boton.AddContent(116, "Cerrar")));
        builder.CloseComponent();
    }
}
