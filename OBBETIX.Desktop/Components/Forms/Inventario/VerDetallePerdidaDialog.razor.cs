/*
 * Dialog component that loads one loss record by the id passed as a parameter when it initializes,
 * and shows an error snackbar if that load throws. The loading flag is cleared either way so the
 * view can stop waiting, and closing goes through the cascading dialog instance.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.Desktop.Extensions;

namespace OBBETIX.Desktop.Components.Forms.Inventario
{
    public partial class VerDetallePerdidaDialog : ComponentBase
    {
        [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = null!;

        [Parameter] public int IdPerdida { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private global::OBBETIX.Desktop.Services.Inventario.IInventarioCrudService InventarioService { get; set; } = null!;

        private PerdidaProducto? _perdida;
        private bool _cargando = true;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // If this call throws, _perdida stays null, so the view must handle a missing
                // record.
                _perdida = await InventarioService.GetPerdidaByIdAsync(IdPerdida);
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al cargar detalle: {ex.Message}", Severity.Error);
            }
            finally
            {
                // Cleared in finally so loading ends after both success and failure.
                _cargando = false;
            }
        }

        /// <summary>
        /// Closes with no result data.
        /// </summary>
        private void Cerrar() => MudDialog.Close();
    }
}
