/*
 * Runs a modal dialog where the user picks an Excel workbook, passes its path to the catalog
 * service for a batched product import, and reports the outcome. Picking a file stores its path
 * and clears any earlier result. Running the import checks that the file still exists, sets the
 * busy flag around the service call and stores the returned result. It then shows a snackbar and
 * writes a log entry for success, for zero insertions or for an exception. Closing returns
 * Ok(true) only when at least one product was inserted, and cancels otherwise.
 */
using RENMETIA.Logic.DTOs;
using RENMETIA.Logic.Services.Catalogo;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Networking.Services;

namespace RENMETIA.Desktop.Components.Modals;

public partial class ProductoImportDialog
{
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IZenvaRaLogInspectorService LogInspector { get; set; } = default!;
    [Inject] private ICatalogoCrudService CatalogoService { get; set; } = default!;

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Set while the import runs and reset in finally, so it clears even when the service throws.
    /// </summary>
    private bool _importando = false;
    private string _filePath = string.Empty;
    /// <summary>
    /// Stays null until an import returns; Cerrar reads it to choose the dialog result.
    /// </summary>
    private ProductoImportResult? _resultado;

    private async Task SeleccionarArchivoAsync()
    {
        try
        {
            // Extensions are registered only for the WinUI platform.
            var options = new PickOptions
            {
                PickerTitle = "Seleccionar catálogo de productos Excel (.xlsx)",
                FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.WinUI, new[] { ".xlsx", ".xls" } }
                })
            };

            var result = await Microsoft.Maui.Storage.FilePicker.Default.PickAsync(options);
            // A null result means the picker was dismissed, so the previous path and result are
            // kept.
            if (result != null)
            {
                _filePath = result.FullPath;
                _resultado = null; // Limpiar resultados previos
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al abrir el explorador de archivos: {ex.Message}", Severity.Error);
        }
    }

    private async Task EjecutarImportacionAsync()
    {
        // Checked again here because the file may have been moved or deleted after it was picked.
        if (string.IsNullOrWhiteSpace(_filePath) || !File.Exists(_filePath))
        {
            Snackbar.Add("Debe seleccionar un archivo válido existente.", Severity.Warning);
            return;
        }

        _importando = true;
        // Re-render before the await so the busy state shows while the import runs.
        StateHasChanged();

        try
        {
            LogInspector.RegistrarNotificacion("Catalogo.ImportExcel", $"Iniciando importación masiva desde: {Path.GetFileName(_filePath)}", true);

            var request = new ProductoImportRequest
            {
                FilePath = _filePath,
                BatchSize = 250
            };

            var resultado = await CatalogoService.ImportarDesdeExcelAsync(request);
            _resultado = resultado;

            // Any insert counts as success even if Errores is not empty; zero inserts logs with
            // the success flag false.
            if (_resultado.ProductosInsertados > 0)
            {
                Snackbar.Add($"Importación completada: {_resultado.ProductosInsertados} productos insertados.", Severity.Success);
                LogInspector.RegistrarNotificacion("Catalogo.ImportExcel", $"Importación completada exitosamente: {_resultado.ProductosInsertados} productos insertados, {_resultado.CategoriasCreadas} categorías, {_resultado.Errores.Count} errores.", true);
            }
            else
            {
                Snackbar.Add("No se insertó ningún producto. Revise los errores en el resumen.", Severity.Warning);
                LogInspector.RegistrarNotificacion("Catalogo.ImportExcel", $"Importación finalizada sin inserciones: {_resultado.Errores.Count} errores reportados.", false);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Fallo durante la importación: {ex.Message}", Severity.Error);
            LogInspector.RegistrarError("Catalogo.ImportExcel", ex.Message, ex.ToString());
        }
        finally
        {
            _importando = false;
            StateHasChanged();
        }
    }

    private void Cerrar()
    {
        // A null result compares as false, so closing before any import, or after a failed one,
        // cancels.
        if (_resultado?.ProductosInsertados > 0)
        {
            MudDialog.Close(DialogResult.Ok(true));
        }
        else
        {
            MudDialog.Cancel();
        }
    }
}
