/*
 * Blazor page that loads category summaries from the inventory service and filters them in memory
 * by state and description text. It opens a form dialog for creating or editing a category. After
 * a dialog returns a Categoria, or after a delete attempt that does not throw, it reloads the
 * whole list from the service. The filtered view is recomputed from CategoriasListado each time it
 * is read, so changing either filter field needs no reload.
 */
using System.Linq;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.Desktop.Components.Forms.Inventario;
using OBBETIX.Desktop.Models.Inventario;
using OBBETIX.Desktop.Services.Inventario;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Pages.Inventario
{
    public partial class Categorias : ComponentBase
    {
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IInventarioCrudService InventarioCrudService { get; set; } = null!;

        private bool _kpiBannerExpandido = true;
        private List<CategoriaResumenDto> CategoriasListado = new();
        private bool? FiltroEstado = null;
        private string FiltroCategorias = string.Empty;

        /// <summary>
        /// A null FiltroEstado keeps every state, and blank or whitespace text skips the
        /// description filter. Text matching is a case-insensitive substring test, so "beb" matches
        /// "Bebidas".
        /// </summary>
        private IEnumerable<CategoriaResumenDto> CategoriasFiltradas => CategoriasListado
            .Where(c => !FiltroEstado.HasValue || c.Categoria.Estado == FiltroEstado.Value)
            .Where(c => string.IsNullOrWhiteSpace(FiltroCategorias) ||
                        c.Categoria.Descripcion.Contains(FiltroCategorias, StringComparison.OrdinalIgnoreCase));
        protected override async Task OnInitializedAsync()
        {
            await LoadCategoriasAsync();
        }

        private async Task LoadCategoriasAsync()
        {
            CategoriasListado = await InventarioCrudService.GetCategoriasConResumenAsync();
        }

        private async Task OpenCreateDialogAsync()
        {
            await OpenCategoriaDialogAsync(NewModel(), "Nueva categoría");
        }

        private async Task OpenEditDialogAsync(Categoria categoria)
        {
            // The dialog gets a field-by-field copy rather than the instance held in the list, so
            // edits made in the dialog do not reach the listed row before a reload.
            var model = new Categoria
            {
                IdCategoria = categoria.IdCategoria,
                Descripcion = categoria.Descripcion,
                Estado = categoria.Estado,
                FechaRegistro = categoria.FechaRegistro
            };

            await OpenCategoriaDialogAsync(model, "Editar categoría");
        }

        private async Task OpenCategoriaDialogAsync(Categoria model, string title)
        {
            var parameters = new DialogParameters<CategoriaFormDialog>
            {
                { x => x.Model, model },
                { x => x.DialogTitle, title }
            };

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                FullWidth = true,
                MaxWidth = MaxWidth.Small
            };

            var dialogRef = await DialogService.ShowAsync<CategoriaFormDialog>(title, parameters, options);
            var result = await dialogRef.Result;

            // The list is reloaded only when the dialog closes with a Categoria as its data. A
            // null result, a cancel, or any other data leaves the list unchanged.
            if (result is null || result.Canceled || result.Data is not Categoria)
            {
                return;
            }

            await LoadCategoriasAsync();
        }

        private async Task DeleteCategoriaAsync(int idCategoria)
        {
            try
            {
                var deleted = await InventarioCrudService.DeleteCategoriaAsync(idCategoria);
                // A false result means the id was not found and is shown as a warning. The list is
                // reloaded in both cases.
                Snackbar.Add(deleted ? "Categoría eliminada." : "No se encontró la categoría.", deleted ? Severity.Success : Severity.Warning);
                await LoadCategoriasAsync();
            }
            catch
            {
                // Any exception from the delete or the reload is reported with this message, and
                // the list is not refreshed.
                Snackbar.Add("No se puede eliminar la categoría porque tiene registros asociados.", Severity.Error);
            }
        }

        private static Categoria NewModel()
        {
            // New categories start with Estado true and default values for the other fields.
            return new Categoria { Estado = true };
        }
    }
}
