/*
 * Holds a working quote for a MudBlazor dialog. OnInitialized seeds it with copies of the
 * preselected lines, and Agregar and Quitar edit it as the user picks from the searchable item
 * list. Confirmar returns that same quote object as the Ok result, while Cancelar closes the
 * dialog with no data.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

namespace ZenvaRa.UI.Shared.Widgets.Cotizacion;

/// <summary>
/// Cotizador rápido: arma una <see cref="CotizacionTemporal"/> a partir de los ítems disponibles y la devuelve con Ok al confirmar.
/// </summary>
public partial class CotizadorRapidoDialog
{
    [CascadingParameter] public IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] public List<ItemCotizable> ItemsDisponibles { get; set; } = new();
    [Parameter] public List<LineaCotizacion> ItemsPreseleccionados { get; set; } = new();
    [Parameter] public string Moneda { get; set; } = string.Empty;
    [Parameter] public string SimboloMoneda { get; set; } = string.Empty;
    [Parameter] public string Titulo { get; set; } = "Cotizador Rápido";
    [Parameter] public ModoAccionCotizador ModoAccion { get; set; } = ModoAccionCotizador.SincronizarVenta;

    private readonly CotizacionTemporal _cotizacion = new();
    private string _busqueda = string.Empty;

    private string TextoAccion => ModoAccion switch
    {
        ModoAccionCotizador.SincronizarVenta => "Pasar a la Venta",
        _ => "Aceptar"
    };

    /// <summary>
    /// A blank or whitespace search shows every item. Otherwise an item matches when its code,
    /// description or category contains the text, ignoring case, and a null category never matches.
    /// </summary>
    private IEnumerable<ItemCotizable> ItemsFiltrados => string.IsNullOrWhiteSpace(_busqueda)
        ? ItemsDisponibles
        : ItemsDisponibles.Where(i =>
            i.Codigo.Contains(_busqueda, StringComparison.OrdinalIgnoreCase) ||
            i.Descripcion.Contains(_busqueda, StringComparison.OrdinalIgnoreCase) ||
            (i.Categoria?.Contains(_busqueda, StringComparison.OrdinalIgnoreCase) ?? false));

    protected override void OnInitialized()
    {
        // Copias de las líneas, para que cancelar no altere las del llamador.
        _cotizacion.ItemsSeleccionados = ItemsPreseleccionados
            .Select(l => new LineaCotizacion { Item = l.Item, Cantidad = l.Cantidad })
            .ToList();
    }

    private void Agregar(ItemCotizable item)
    {
        // Lines are matched by item Id, so the same item never gets two lines: adding an item
        // whose line already has quantity 2 raises it to 3.
        var linea = _cotizacion.ItemsSeleccionados.FirstOrDefault(l => l.Item.Id == item.Id);
        if (linea != null)
        {
            linea.Cantidad += 1;
        }
        else
        {
            _cotizacion.ItemsSeleccionados.Add(new LineaCotizacion { Item = item, Cantidad = 1 });
        }
    }

    /// <summary>
    /// List.Remove compares by reference here, so it must receive the very line object held in
    /// ItemsSeleccionados.
    /// </summary>
    private void Quitar(LineaCotizacion linea) => _cotizacion.ItemsSeleccionados.Remove(linea);

    private void Confirmar() => MudDialog.Close(DialogResult.Ok(_cotizacion));

    private void Cancelar() => MudDialog.Cancel();
}
