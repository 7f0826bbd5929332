/*
 * Loads the _idEmpresa rate list when the page initializes and lets the user create or edit rates
 * through one shared modal form. After a dialog closes without being cancelled, the list is
 * fetched again. The _loading flag brackets each fetch.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Ports;
using ZenvaRa.Impuestos.UI.Components;

namespace ZenvaRa.Impuestos.UI.Pages
{
    public partial class TasasImpositivasPage : ComponentBase
    {
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private IImpuestosService ImpuestosService { get; set; } = null!;

        /// <summary>
        /// This one fixed value is sent to the list query and to both dialogs, so every operation
        /// here targets the same _idEmpresa.
        /// </summary>
        private readonly Guid _idEmpresa = Guid.Parse("11111111-1111-1111-1111-111111111111");
        private List<TasaImpositivaDto> _tasas = new();
        private bool _loading = true;

        protected override async Task OnInitializedAsync()
        {
            await CargarTasasAsync();
        }

        private async Task CargarTasasAsync()
        {
            // The finally block clears the flag even if the call throws, so a failed load does not
            // leave the page stuck loading.
            _loading = true;
            try
            {
                // soloActivas: false asks for inactive rates as well. If the call throws, _tasas
                // keeps its previous contents and the error is shown in a snackbar.
                _tasas = await ImpuestosService.ObtenerTasasAsync(_idEmpresa, soloActivas: false);
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al cargar tasas: {ex.Message}", Severity.Error);
            }
            finally
            {
                _loading = false;
            }
        }

        private async Task AbrirModalNuevaTasaAsync()
        {
            var parameters = new DialogParameters
            {
                { "IdEmpresa", _idEmpresa }
            };

            var dialog = await DialogService.ShowAsync<ModalTasaImpositivaForm>("Crear Nueva Tasa Impositiva", parameters, new DialogOptions 
            { 
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            });
            
            var result = await dialog.Result;
            // A null result or a cancelled dialog skips the reload. Only a confirmed close
            // refreshes the list.
            if (result is not null && !result.Canceled)
            {
                await CargarTasasAsync();
            }
        }

        private async Task AbrirModalEditarTasaAsync(TasaImpositivaDto tasa)
        {
            // This builds the same form as creation, plus TasaExistente carrying the row the user
            // selected.
            var parameters = new DialogParameters
            {
                { "IdEmpresa", _idEmpresa },
                { "TasaExistente", tasa }
            };

            var dialog = await DialogService.ShowAsync<ModalTasaImpositivaForm>("Editar Tasa Impositiva", parameters, new DialogOptions 
            { 
                MaxWidth = MaxWidth.Small,
                FullWidth = true
            });
            
            var result = await dialog.Result;
            if (result is not null && !result.Canceled)
            {
                await CargarTasasAsync();
            }
        }
    }
}
