/*
 * Backs a page listing product loss records: on initialization it loads all losses from the
 * inventory service, and a computed property filters that list by the search text. Dialogs
 * register a new loss, show one loss's detail, or confirm voiding one. Registering a loss or
 * voiding one successfully reloads the whole list, while viewing detail does not. Failures while
 * loading or voiding are shown as snackbar messages instead of being rethrown.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Services.Inventario;
using OBBETIX.Desktop.Components.Forms.Inventario;
using OBBETIX.Desktop.Components.Forms.Common;

namespace OBBETIX.Desktop.Components.Pages.Inventario
{
    public partial class Perdidas : ComponentBase
    {
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private IInventarioCrudService InventarioService { get; set; } = null!;

        /// <summary>
        /// Replaced as a whole on each successful load; if a load throws, it keeps its previous
        /// contents.
        /// </summary>
        private List<PerdidaProducto> _perdidas = [];
        /// <summary>
        /// Starts true so the page reads as loading before the first fetch completes; the finally
        /// block in the loader resets it even when the fetch fails.
        /// </summary>
        private bool _loading = true;
        private string _searchQuery = string.Empty;

        private IEnumerable<PerdidaProducto> PerdidasFiltradas
        {
            get
            {
                // A blank or whitespace-only query returns the unfiltered list. Otherwise the
                // match is case-insensitive on the reason, the user's full name or any detail's
                // product name, skipping the user or product test when it is null. For example,
                // "ana" matches a loss recorded by user "Ana Ruiz". The Where is lazy, so each
                // read of the property filters again.
                if (!string.IsNullOrWhiteSpace(_searchQuery))
                {
                    return _perdidas.Where(p => p.Motivo.Contains(_searchQuery, StringComparison.OrdinalIgnoreCase) ||
                                               (p.Usuario != null && p.Usuario.NombreCompleto.Contains(_searchQuery, StringComparison.OrdinalIgnoreCase)) ||
                                               p.Detalles.Any(d => d.Producto != null && d.Producto.NombreProducto.Contains(_searchQuery, StringComparison.OrdinalIgnoreCase)));
                }
                return _perdidas;
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await CargarPerdidasAsync();
        }

        private async Task CargarPerdidasAsync()
        {
            try
            {
                _loading = true;
                _perdidas = await InventarioService.GetPerdidasAsync();
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al cargar pérdidas: {ex.Message}", Severity.Error);
            }
            finally
            {
                _loading = false;
            }
        }

        private async Task AbrirRegistrarPerdidaModalAsync()
        {
            var options = new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true, CloseButton = true };
            var dialog = await DialogService.ShowAsync<RegistrarPerdidaDialog>("Registrar Merma", options);
            var result = await dialog.Result;
            
            // A null or canceled result means nothing was registered, so the list is not reloaded.
            if (result is not null && !result.Canceled)
            {
                await CargarPerdidasAsync();
            }
        }

        private async Task VerDetallePerdidaAsync(int idPerdida)
        {
            var parameters = new DialogParameters<VerDetallePerdidaDialog>
            {
                { x => x.IdPerdida, idPerdida }
            };
            var options = new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true, CloseButton = true };
            // The dialog result is not awaited, because viewing a detail changes nothing that
            // needs a reload.
            await DialogService.ShowAsync<VerDetallePerdidaDialog>("Detalle de Merma", parameters, options);
        }

        private async Task AnularPerdidaAsync(PerdidaProducto perdida)
        {
            var parameters = new DialogParameters<ConfirmActionDialog>
            {
                { x => x.Message, $"¿Está seguro de que desea anular la merma #{perdida.IdPerdida}? Se revertirá el stock de los {perdida.TotalArticulosPerdidos} artículos al inventario." },
                { x => x.ConfirmText, "Sí, anular y revertir stock" },
                { x => x.CancelText, "Cancelar" }
            };
            
            var dialog = await DialogService.ShowAsync<ConfirmActionDialog>("Anular Merma", parameters);
            var result = await dialog.Result;

            // The service is called only after the user confirms in the dialog.
            if (result is not null && !result.Canceled)
            {
                try
                {
                    var exitosa = await InventarioService.AnularPerdidaAsync(perdida.IdPerdida);
                    // A false return shows a warning and leaves the list as it was, with no
                    // reload.
                    if (exitosa)
                    {
                        Snackbar.Add($"Merma #{perdida.IdPerdida} anulada. El stock fue revertido al catálogo.", Severity.Success);
                        await CargarPerdidasAsync();
                    }
                    else
                    {
                        Snackbar.Add("No se pudo anular la merma.", Severity.Warning);
                    }
                }
                catch (Exception ex)
                {
                    Snackbar.Add($"Error al anular: {ex.Message}", Severity.Error);
                }
            }
        }
    }
}
