/*
 * Runs the purchases list page around one filter object. Initialization loads suppliers and then
 * searches, and every sort, page or page-size handler edits that filter before searching again.
 * Each search replaces the result, picks the selected purchase again and reloads its payments and
 * returns, so the detail panel follows the selection. Pay, return and landed-cost actions open
 * MudBlazor dialogs and search again only on confirmation. Receive and annul write directly and
 * search again on success. Failures in search, detail loading, receive and annul end as snackbar
 * messages instead of exceptions.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Ports;
using ZenvaRa.Compras.Shared.Services;
using ZenvaRa.Compras.UI.Components;
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Entities;
using ZenvaRa.Terceros.Shared.Ports;

namespace ZenvaRa.Compras.UI.Pages;

/// <summary>
/// Listado de compras: filtros, tabla paginada y, de la compra seleccionada, sus pagos y devoluciones.
/// Desde la seleccion se paga, se devuelve, se ve la matriz de landed cost, se recibe o se anula.
/// </summary>
[Route("/compras")]
public partial class VerCompras : ComponentBase
{
    /// <summary>
    /// The service handles searching and annulling. The repository serves the per-purchase reads
    /// (payments, returns, products, costs, the entity) and the update done on receipt.
    /// </summary>
    [Inject] private IComprasService ComprasService { get; set; } = default!;
    [Inject] private IComprasRepository ComprasRepository { get; set; } = default!;
    [Inject] private ITercerosRepository TercerosRepository { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// The reference is readonly but its contents change: the sort and paging handlers edit its
    /// properties in place, and every search sends this same instance.
    /// </summary>
    private readonly FiltroComprasDTO _filtro = new();
    /// <summary>
    /// Starts as an empty result so the markup has something to bind to before the first search
    /// completes.
    /// </summary>
    private ResultadoPaginadoComprasDTO _resultado = new();
    private CompraItemDTO? _compraSeleccionada;
    /// <summary>
    /// Both detail lists are replaced by each detail load and cleared when nothing is selected.
    /// </summary>
    private List<VerComprasDetallePagoDTO> _pagos = new();
    private List<VerComprasDetalleDevolucionDTO> _devoluciones = new();
    private List<Proveedor> _proveedores = new();

    /// <summary>
    /// Starts true so the first render shows the loading state while initialization awaits the
    /// supplier and purchase queries.
    /// </summary>
    private bool _cargando = true;
    private bool _cargandoDetalles;

    protected override async Task OnInitializedAsync()
    {
        // A failure loading suppliers only warns; the search still runs with an empty supplier filter.
        try
        {
            _proveedores = await TercerosRepository.ObtenerProveedoresAsync(new TercerosFiltroDto());
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar proveedores: {ex.Message}", Severity.Warning);
        }
        // Runs after the supplier attempt whether it succeeded or not.
        await EjecutarBusquedaAsync();
    }

    private async Task EjecutarBusquedaAsync()
    {
        _cargando = true;
        // Rendering here lets the loading state appear before the awaited query yields.
        StateHasChanged();

        try
        {
            // Example: if purchase 7 was selected and the new page holds 12 and 15, the match
            // fails and 12 becomes selected. An empty page leaves the selection null.
            _resultado = await ComprasService.BuscarComprasAsync(_filtro);
            // The result holds new items, so the selection is matched again by IdCompra, or falls
            // back to the first row.
            _compraSeleccionada = _resultado.Items.FirstOrDefault(c => c.IdCompra == _compraSeleccionada?.IdCompra)
                                  ?? _resultado.Items.FirstOrDefault();
            // Details load before the finally clears _cargando, so the page leaves its loading
            // state only after payments and returns are in. With a null selection the detail lists
            // are just cleared.
            await CargarDetallesAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al consultar compras: {ex.Message}", Severity.Error);
        }
        finally
        {
            _cargando = false;
            // Renders again in the finally so the loading state clears even after a failed search.
            StateHasChanged();
        }
    }

    private async Task OnCompraSeleccionadaChangedAsync(CompraItemDTO compra)
    {
        // The selection is set before loading so the detail request uses the clicked purchase's
        // IdCompra.
        _compraSeleccionada = compra;
        await CargarDetallesAsync();
    }

    private async Task CargarDetallesAsync()
    {
        // With no selection, such as after an empty result, the panel is cleared without querying.
        if (_compraSeleccionada == null)
        {
            _pagos.Clear();
            _devoluciones.Clear();
            return;
        }

        _cargandoDetalles = true;
        try
        {
            // Payments and returns load one after the other, both keyed by the selected IdCompra.
            _pagos = await ComprasRepository.ObtenerPagosCompraAsync(_compraSeleccionada.IdCompra);
            _devoluciones = await ComprasRepository.ObtenerDevolucionesCompraAsync(_compraSeleccionada.IdCompra);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar detalles de la compra: {ex.Message}", Severity.Error);
        }
        finally
        {
            _cargandoDetalles = false;
        }
    }

    private async Task OnOrdenarAsync(string columna)
    {
        // The current column flips the direction; a new column starts ascending. Page 1 follows
        // because the rows on each page change.
        _filtro.OrdenDescendente = _filtro.OrdenarPor == columna && !_filtro.OrdenDescendente;
        _filtro.OrdenarPor = columna;
        _filtro.Pagina = 1;
        await EjecutarBusquedaAsync();
    }

    private async Task OnPaginaCambiadaAsync(int nuevaPagina)
    {
        _filtro.Pagina = nuevaPagina;
        await EjecutarBusquedaAsync();
    }

    private async Task OnTamanoPaginaCambiadoAsync(int nuevoTamano)
    {
        _filtro.TamanoPagina = nuevoTamano;
        // Page 1 avoids asking for a page past the end. At page 5 with 10 rows per page, switching
        // to 50 rows per page over 30 purchases leaves only one page.
        _filtro.Pagina = 1;
        await EjecutarBusquedaAsync();
    }

    /// <summary>
    /// The list is searched again only when the dialog closes confirmed.
    /// </summary>
    private async Task AbrirDialogoAsync<TDialogo>(string titulo, DialogParameters<TDialogo> parametros, MaxWidth ancho) where TDialogo : ComponentBase
    {
        // Every dialog opens full width up to the given maximum, with a close button.
        var dialogo = await DialogService.ShowAsync<TDialogo>(titulo, parametros, new DialogOptions { MaxWidth = ancho, FullWidth = true, CloseButton = true });
        var resultado = await dialogo.Result;
        // The pattern also treats a null result as not confirmed.
        if (resultado is { Canceled: false })
            await EjecutarBusquedaAsync();
    }

    /// <summary>
    /// Passes the pending balance and currency of the row as shown in the list, without reading
    /// them again from the repository.
    /// </summary>
    private Task PagarAsync(CompraItemDTO compra) => AbrirDialogoAsync("Registrar Pago a Proveedor", new DialogParameters<ModalPagarCompra>
    {
        { x => x.IdCompra, compra.IdCompra },
        { x => x.NumeroCompra, compra.NumeroCompra },
        { x => x.NumeroFactura, compra.NumeroFacturaProveedor },
        { x => x.SaldoPendiente, compra.MontoPendiente },
        { x => x.MonedaCodigo, compra.MonedaCodigo }
    }, MaxWidth.Medium);

    private async Task DevolverAsync(CompraItemDTO compra)
    {
        // Products are read before the dialog opens so it receives the purchase's current lines.
        var productos = await ComprasRepository.ObtenerDetalleProductosAsync(compra.IdCompra);
        await AbrirDialogoAsync("Registrar Devolución", new DialogParameters<ModalDevolucionCompra>
        {
            { x => x.IdCompra, compra.IdCompra },
            { x => x.NumeroCompra, compra.NumeroCompra },
            { x => x.NumeroFactura, compra.NumeroFacturaProveedor },
            { x => x.Productos, productos }
        }, MaxWidth.Large);
    }

    private async Task VerMatrizAsync(CompraItemDTO compra)
    {
        // Product lines and costs come from two sequential queries, and the dialog gets them
        // together with the list row.
        var detalles = await ComprasRepository.ObtenerDetalleProductosAsync(compra.IdCompra);
        var costos = await ComprasRepository.ObtenerCostosCompraAsync(compra.IdCompra);
        await AbrirDialogoAsync("Matriz de Landed Cost", new DialogParameters<ModalMatrizLandedCost>
        {
            { x => x.Compra, compra },
            { x => x.Detalles, detalles },
            { x => x.Costos, costos }
        }, MaxWidth.ExtraLarge);
    }

    private async Task RecibirAsync(CompraItemDTO compra)
    {
        try
        {
            // The reception is recorded with its date; the host's repository does the rest (in
            // OBBETIX, the stock entry and the final landed cost).
            var entidad = await ComprasRepository.ObtenerCompraPorIdAsync(compra.IdCompra)
                          ?? throw new InvalidOperationException($"No se encontró la compra {compra.NumeroCompra}.");
            // Local time from DateTime.Now is stored as the reception date.
            entidad.FechaRecepcion = DateTime.Now;
            await ComprasRepository.ActualizarCompraAsync(entidad);
            Snackbar.Add("Compra recibida; el stock fue actualizado.", Severity.Success);
            // Searching again refreshes the row after reception.
            await EjecutarBusquedaAsync();
        }
        catch (Exception ex)
        {
            // The exception message is shown as is, including the not-found text built above.
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    private async Task AnularAsync(CompraItemDTO compra)
    {
        // ShowMessageBoxAsync yields a nullable bool, which is null when the box is dismissed
        // without a choice.
        var confirmar = await DialogService.ShowMessageBoxAsync("Anular compra", $"¿Anular la compra {compra.NumeroCompra}?", yesText: "Anular", cancelText: "Cancelar");
        // Only an explicit yes continues; null or false returns.
        if (confirmar != true) return;

        try
        {
            // The annul reason sent is always this fixed text.
            await ComprasService.AnularCompraAsync(compra.IdCompra, "Anulada desde el listado de compras");
            Snackbar.Add("Compra anulada.", Severity.Success);
            await EjecutarBusquedaAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }
}
