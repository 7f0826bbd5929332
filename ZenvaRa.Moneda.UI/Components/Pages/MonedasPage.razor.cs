/*
 * Backs the /monedas page, which lists currencies from the injected service and lets the user add,
 * edit, delete, activate or deactivate and reorder them, set the base currency and update exchange
 * rates. Each action calls the service and reports success or the exception message in a snackbar.
 * Most actions then reload the whole list through CargarAsync, so the page shows what the service
 * holds. Dialogs gate the add, edit, base-change and delete actions, and a cancelled dialog leaves
 * the list as it is.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Services;
using ZenvaRa.Moneda.UI.Components.Modals;

namespace ZenvaRa.Moneda.UI.Components.Pages;

[Route("/monedas")]
public partial class MonedasPage : ComponentBase
{
    [Inject] private ISnackbar             Snackbar      { get; set; } = null!;
    [Inject] private IDialogService        DialogService { get; set; } = null!;
    [Inject] private IMonedaCrudService    MonedasService { get; set; } = null!;

    /// <summary>
    /// Starts true to match the load that OnInitializedAsync starts at once.
    /// </summary>
    private bool _cargando = true;
    private List<MonedaDto> _monedas = new();

    protected override async Task OnInitializedAsync()
    {
        await CargarAsync();
    }

    private async Task CargarAsync()
    {
        _cargando = true;
        // Forces a render before the await so the loading state is visible while the service call
        // runs.
        StateHasChanged();
        try
        {
            _monedas = await MonedasService.ObtenerAsync();
        }
        catch (Exception ex)
        {
            // On failure _monedas keeps its previous contents, and only the snackbar reports the
            // error.
            Snackbar.Add($"Error al cargar monedas: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs whether or not the load failed, so the loading flag is always cleared.
            _cargando = false;
            StateHasChanged();
        }
    }

    private async Task NuevaMoneda()
    {
        var dialog = await DialogService.ShowAsync<MonedaFormModal>("Nueva Moneda");
        var result = await dialog.Result;
        // Reloads only when the dialog closed with a result that is not cancelled.
        if (result != null && !result.Canceled)
        {
            await CargarAsync();
        }
    }

    private async Task EditarMoneda(MonedaDto moneda)
    {
        // Passes the selected DTO as the modal's Edicion parameter so the form opens on that
        // currency.
        var parameters = new DialogParameters<MonedaFormModal>
        {
            { x => x.Edicion, moneda }
        };
        var dialog = await DialogService.ShowAsync<MonedaFormModal>("Editar Moneda", parameters);
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            await CargarAsync();
        }
    }

    private async Task HacerBaseAsync(MonedaDto moneda)
    {
        var confirm = await DialogService.ShowMessageBoxAsync(
            "Cambio de Moneda Base",
            $"¿Desea establecer '{moneda.Codigo}' como la nueva Moneda Base?",
            yesText: "Sí, Cambiar",
            cancelText: "Cancelar"
        );
        // ShowMessageBoxAsync returns a bool?, so comparing with true treats both cancel (false)
        // and dismissal (null) as no.
        if (confirm == true)
        {
            try
            {
                await MonedasService.EstablecerMonedaBaseAsync(moneda.IdMoneda);
                Snackbar.Add($"'{moneda.Codigo}' es ahora la Moneda Base.", Severity.Success);
                await CargarAsync();
            }
            catch (Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }
        }
    }

    private async Task ActualizarTasaAsync(MonedaDto moneda, decimal nuevaTasa)
    {
        // Non-positive rates such as 0 or -1.5 return at once with no service call and no message.
        // Unlike the other actions, a successful update does not reload the list.
        if (nuevaTasa <= 0) return;
        try
        {
            await MonedasService.ActualizarTasaCambioAsync(moneda.IdMoneda, nuevaTasa);
            // N4 shows four decimals, so 1.5 appears as 1.5000.
            Snackbar.Add($"Tasa de {moneda.Codigo} actualizada a {nuevaTasa:N4}.", Severity.Success);
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    private async Task EliminarAsync(MonedaDto moneda)
    {
        var confirm = await DialogService.ShowMessageBoxAsync(
            "Eliminar Moneda",
            $"¿Desea eliminar la moneda '{moneda.Codigo}'?",
            yesText: "Eliminar",
            cancelText: "Cancelar"
        );
        if (confirm == true)
        {
            try
            {
                await MonedasService.EliminarAsync(moneda.IdMoneda);
                Snackbar.Add("Moneda eliminada.", Severity.Success);
                await CargarAsync();
            }
            catch (Exception ex)
            {
                Snackbar.Add(ex.Message, Severity.Error);
            }
        }
    }

    private async Task CambiarEstadoAsync(MonedaDto moneda, bool activo)
    {
        try
        {
            await MonedasService.CambiarEstadoAsync(moneda.IdMoneda, activo);
            Snackbar.Add($"Moneda {moneda.Codigo} {(activo ? "activada" : "desactivada")}.", Severity.Success);
            await CargarAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
            // Reloads on failure too, so the shown state is read again from the service after a
            // rejected change.
            await CargarAsync();
        }
    }

    private async Task MoverAsync(MonedaDto moneda, bool subir)
    {
        try
        {
            // Only a true result from the service triggers a reload. On false the method returns
            // with no message.
            if (!await MonedasService.MoverAsync(moneda.IdMoneda, subir)) return;
            await CargarAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }
}
