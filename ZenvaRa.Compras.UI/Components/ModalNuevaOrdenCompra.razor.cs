/*
 * Dialog that collects a supplier and order lines, creates the purchase order through the
 * purchasing service and closes with the new order id. Suppliers and products are loaded once when
 * it opens, and product search filters that in-memory list. PuedeGuardar holds the conditions for
 * saving; a failed save shows the error and keeps the dialog open with its data.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Catalogo.Shared.DTOs;
using ZenvaRa.Catalogo.Shared.Services;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Services;
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Services;

namespace ZenvaRa.Compras.UI.Components
{
    /// <summary>
    /// Captures a purchase order and creates it through IComprasService; closes with the new order id.
    /// </summary>
    public partial class ModalNuevaOrdenCompra : ComponentBase
    {
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
        [Inject] private IComprasService ComprasService { get; set; } = default!;
        [Inject] private ITercerosService TercerosService { get; set; } = default!;
        [Inject] private ICatalogoService CatalogoService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;

        /// <summary>
        /// Starts with one line of quantity 1, so the form never opens without a line.
        /// </summary>
        private readonly RegistrarOrdenCompraDTO _orden = new() { Detalles = { new RegistrarDetalleOrdenDTO { CantidadPedida = 1 } } };
        private List<ProveedorDto> _proveedores = new();
        private List<ProductoDto> _productos = new();
        private bool _guardando;

        /// <summary>
        /// Both lists are loaded with empty filters; until they arrive the lists are empty and
        /// product search returns nothing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _proveedores = await TercerosService.ObtenerProveedoresAsync(new TercerosFiltroDto());
            _productos = await CatalogoService.ObtenerProductosAsync(new CatalogoFiltroDto());
        }

        /// <summary>
        /// Null when the line has no product or its product is not in the loaded list.
        /// </summary>
        private ProductoDto? ProductoDe(RegistrarDetalleOrdenDTO linea) => _productos.FirstOrDefault(p => p.IdProducto == linea.IdProducto);

        /// <summary>
        /// Blank text returns the first 30 products; otherwise products whose code or name contains
        /// the text, ignoring case, also capped at 30.
        /// </summary>
        private Task<IEnumerable<ProductoDto>> BuscarProductos(string texto, CancellationToken token) =>
            Task.FromResult(_productos.Where(p => string.IsNullOrWhiteSpace(texto)
                                               || p.Codigo.Contains(texto, StringComparison.OrdinalIgnoreCase)
                                               || p.Nombre.Contains(texto, StringComparison.OrdinalIgnoreCase)).Take(30));

        /// <summary>
        /// Clearing the choice clears the product and presentation ids but keeps the description,
        /// so the line stays as free text; the first presentation is taken, or null when the
        /// product has none.
        /// </summary>
        private void ElegirProducto(RegistrarDetalleOrdenDTO linea, ProductoDto? producto)
        {
            linea.IdProducto = producto?.IdProducto;
            linea.IdPresentacion = producto?.Presentaciones.FirstOrDefault()?.IdPresentacion;
            if (producto != null) linea.DescripcionItem = producto.Nombre;
        }

        /// <summary>
        /// Needs a supplier id above 0, at least one line, and a non-blank description with a
        /// positive quantity on every line; a line with no product passes when it has a
        /// description.
        /// </summary>
        private bool PuedeGuardar =>
            !_guardando
            && _orden.IdProveedor > 0
            && _orden.Detalles.Count > 0
            && _orden.Detalles.All(d => !string.IsNullOrWhiteSpace(d.DescripcionItem) && d.CantidadPedida > 0);

        private void AgregarLinea() => _orden.Detalles.Add(new RegistrarDetalleOrdenDTO { CantidadPedida = 1 });

        private void Cancelar() => MudDialog.Cancel();

        private async Task GuardarAsync()
        {
            // While the request runs, _guardando makes PuedeGuardar false, and finally resets it
            // whether the save succeeded or failed.
            _guardando = true;
            try
            {
                var idOrden = await ComprasService.CrearOrdenCompraAsync(_orden);
                MudDialog.Close(DialogResult.Ok(idOrden));
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al crear la orden: {ex.Message}", Severity.Error);
            }
            finally
            {
                _guardando = false;
            }
        }
    }
}
