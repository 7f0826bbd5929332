/*
 * Code-behind for a routed Blazor page that loads orders from IComprasRepository into _ordenes and
 * lets the user create an order through a MudBlazor dialog, approve one, or move to another page
 * to receive it. Each change reloads the full list through CargarOrdenesAsync, which is the only
 * method that writes _ordenes and the _loading flag. Load and save errors are shown as snackbar
 * messages instead of being rethrown.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;
using ZenvaRa.Compras.Shared.Ports;
using ZenvaRa.Compras.UI.Components;

namespace ZenvaRa.Compras.UI.Pages;

[Route("/compras/ordenes")]
public partial class OrdenesCompraPage : ComponentBase
{
    [Inject] private IComprasRepository ComprasRepository { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;

    private List<OrdenCompra> _ordenes = new();
    private bool _loading = false;

    protected override async Task OnInitializedAsync()
    {
        await CargarOrdenesAsync();
    }

    private async Task CargarOrdenesAsync()
    {
        _loading = true;
        try
        {
            // If this call fails, _ordenes keeps its previous contents, so the page still shows
            // the last successful load.
            _ordenes = await ComprasRepository.ObtenerOrdenesAsync(1);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar órdenes: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Placed in finally so the loading flag is cleared even when the repository throws.
            _loading = false;
        }
    }

    private async Task NuevaOrden()
    {
        var dialog = await DialogService.ShowAsync<ModalNuevaOrdenCompra>("Nueva Orden de Compra",
            new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        var resultado = await dialog.Result;
        // The pattern is false for a null result as well as a cancelled dialog, so only a dialog
        // closed without cancelling shows the message and reloads.
        if (resultado is { Canceled: false })
        {
            Snackbar.Add("Orden de compra creada.", Severity.Success);
            await CargarOrdenesAsync();
        }
    }

    private async Task AprobarOrdenAsync(OrdenCompra orden)
    {
        // The row object is changed before saving; the reload that follows, also after a failed
        // save, replaces the whole list with what the repository returns.
        orden.Estado = EstadoOrdenCompra.APROBADA;
        try
        {
            await ComprasRepository.ActualizarOrdenAsync(orden);
            Snackbar.Add($"Orden {orden.NumeroOrden} aprobada.", Severity.Success);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al aprobar la orden: {ex.Message}", Severity.Error);
        }
        await CargarOrdenesAsync();
    }

    private void RecibirYFacturar(OrdenCompra orden)
    {
        // Only navigates to /compras/nueva with the order id in the query string; nothing is saved
        // or changed here.
        Navigation.NavigateTo($"/compras/nueva?idOrden={orden.IdOrdenCompra}");
    }

    private Color GetColorEstado(EstadoOrdenCompra estado)
    {
        // Any state not listed falls to Color.Error; for example, RECIBIDA_PARCIAL maps to
        // Color.Secondary.
        return estado switch
        {
            EstadoOrdenCompra.BORRADOR => Color.Default,
            EstadoOrdenCompra.APROBADA => Color.Info,
            EstadoOrdenCompra.EN_TRANSITO => Color.Warning,
            EstadoOrdenCompra.RECIBIDA_PARCIAL => Color.Secondary,
            EstadoOrdenCompra.COMPLETADA => Color.Success,
            _ => Color.Error
        };
    }
}
