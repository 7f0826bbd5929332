/*
 * Lists expense categories in a MudBlazor dialog and lets the user create them or switch each one
 * between fixed and variable and between active and inactive. The list loads from the category
 * service on init. Each switch sends the category's full name, kind and state to
 * ActualizarCategoriaAsync, changing only the edited field. Creating reloads the whole list.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.StoreLogic.Entities.Finanzas;

namespace OBBETIX.Desktop.Components.Forms.Finanzas;

public partial class CategoriasGastoAdminDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ICategoriaGastoService CategoriaGastoService { get; set; } = default!;

    /// <summary>
    /// Starts true so the component shows as loading until the first fetch finishes.
    /// </summary>
    private bool _cargando = true;
    private List<CategoriaGasto> _categorias = new();

    protected override async Task OnInitializedAsync()
    {
        await CargarCategoriasAsync();
    }

    private async Task CargarCategoriasAsync()
    {
        _cargando = true;
        try
        {
            _categorias = await CategoriaGastoService.ObtenerCategoriasAsync(false);
        }
        finally
        {
            // Cleared in finally so a failed fetch doesn't leave it loading, though the exception
            // still propagates.
            _cargando = false;
        }
    }

    private async Task AbrirModalCrearAsync()
    {
        var o = new DialogOptions { MaxWidth = MaxWidth.ExtraSmall, FullWidth = true };
        // The inner await opens the dialog and the outer one waits for it to close; the list is
        // refetched only when it closed without being canceled.
        var r = await (await DialogService.ShowAsync<CategoriaGastoDialog>("Nueva Categoría", o)).Result;
        if (r != null && !r.Canceled)
        {
            await CargarCategoriasAsync();
        }
    }

    private async Task CambiarNaturalezaAsync(CategoriaGasto categoria, bool esFijo)
    {
        try
        {
            await CategoriaGastoService.ActualizarCategoriaAsync(categoria.IdCategoria, categoria.Nombre, esFijo, categoria.Estado);
            // The local object is changed only after the service call succeeds, so a failure
            // leaves the displayed value as it was.
            categoria.EsGastoFijo = esFijo;
            Snackbar.Add($"'{categoria.Nombre}' clasificado como {(esFijo ? "Gasto Fijo" : "Gasto Variable")}.", Severity.Success);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al actualizar: {ex.Message}", Severity.Error);
        }
    }

    private async Task CambiarEstadoAsync(CategoriaGasto categoria, bool activo)
    {
        try
        {
            await CategoriaGastoService.ActualizarCategoriaAsync(categoria.IdCategoria, categoria.Nombre, categoria.EsGastoFijo, activo);
            categoria.Estado = activo;
            Snackbar.Add($"'{categoria.Nombre}' {(activo ? "activado" : "desactivado")}.", Severity.Info);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al actualizar estado: {ex.Message}", Severity.Error);
        }
    }

    private void Cerrar() => MudDialog.Close();
}
