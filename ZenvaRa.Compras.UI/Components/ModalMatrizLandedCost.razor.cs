/*
 * Code-behind for a dialog that takes a purchase with its product and cost lines as parameters,
 * and closes itself through the cascaded dialog instance.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Compras.Shared.DTOs;
using System.Collections.Generic;

namespace ZenvaRa.Compras.UI.Components
{
    public partial class ModalMatrizLandedCost : ComponentBase
    {
        [CascadingParameter] private MudBlazor.IMudDialogInstance? MudDialog { get; set; }

        [Parameter] public CompraItemDTO? Compra { get; set; }
        [Parameter] public List<VerComprasDetalleProductoDTO> Detalles { get; set; } = new();
        [Parameter] public List<VerComprasDetalleCostoDTO> Costos { get; set; } = new();

        private void Cerrar()
        {
            // Cancel closes with a canceled result and returns no data. If no dialog instance
            // cascades in, this does nothing.
            MudDialog?.Cancel();
        }
    }
}
