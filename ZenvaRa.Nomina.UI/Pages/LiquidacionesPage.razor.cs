/*
 * Code-behind for a Blazor page that lists liquidation and settlement records, lets the user
 * calculate new ones in a dialog, and pays existing ones. Every path that changes data ends in
 * CargarLiquidacionesAsync, which reloads the whole list from ILiquidacionesService and sets
 * _loading around the call. Failures from loading or paying are caught and shown as error
 * snackbars, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Nomina.UI.Components;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.UI.Pages
{
    public partial class LiquidacionesPage
    {
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private ILiquidacionesService LiquidacionesService { get; set; } = null!;

        private List<LiquidacionFiniquitoDto> _liquidaciones = new();
        /// <summary>
        /// Starts true so the page shows its loading state before the first fetch completes.
        /// </summary>
        private bool _loading = true;

        protected override async Task OnInitializedAsync()
        {
            await CargarLiquidacionesAsync();
        }

        private async Task CargarLiquidacionesAsync()
        {
            _loading = true;
            try
            {
                // If the call throws, this assignment is skipped and the previously loaded list
                // stays on screen.
                _liquidaciones = await LiquidacionesService.ObtenerLiquidacionesAsync();
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al cargar liquidaciones: {ex.Message}", Severity.Error);
            }
            finally
            {
                // Runs on success and on failure, so the loading state is always cleared.
                _loading = false;
            }
        }

        private async Task AbrirModalLiquidacionAsync()
        {
            var parameters = new DialogParameters();
            var options = new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true };
            
            var dialog = await DialogService.ShowAsync<ModalLiquidacionForm>("Calcular Liquidación / Finiquito", parameters, options);
            var result = await dialog.Result;
            
            // Only a confirmed dialog reloads the list; a null result or a cancel leaves it
            // unchanged.
            if (result != null && !result.Canceled)
            {
                await CargarLiquidacionesAsync();
            }
        }

        private async Task PagarLiquidacionAsync(LiquidacionFiniquitoDto liq)
        {
            try
            {
                // The bank and provision account ids are fixed here, so every payment uses the
                // same two accounts.
                var request = new PagarLiquidacionRequest(
                    IdLiquidacion: liq.IdLiquidacion,
                    IdCuentaBancariaTesoreria: 2,
                    IdCuentaPasivoProvisiones: 6
                );

                var res = await LiquidacionesService.PagarLiquidacionAsync(request);
                Snackbar.Add($"Liquidación de {res.NombreEmpleado} pagada exitosamente.", Severity.Success);
                // Reached only after the payment succeeds; if it throws, the list is not reloaded
                // and the raw exception message is shown.
                await CargarLiquidacionesAsync();
            }
            catch (Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }
        }
    }
}
