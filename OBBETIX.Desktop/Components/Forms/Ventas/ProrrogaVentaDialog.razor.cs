/*
 * Lets the user extend the due date of one sale. On initialization it proposes a new date and
 * loads the sale's earlier extensions through the commercial service. Saving checks the chosen
 * date, records an extension through the same service and closes the dialog with a true result;
 * cancelling closes it without one.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Services.Comercial;

namespace OBBETIX.Desktop.Components.Forms.Ventas;

public partial class ProrrogaVentaDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Parameter] public Venta Venta { get; set; } = default!;
    [Parameter] public int IdUsuarioActual { get; set; } = 1;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IComercialCrudService ComercialCrudService { get; set; } = default!;

    private DateTime? _nuevaFechaVencimiento;
    private string _observaciones = string.Empty;
    private bool _saving;
    private List<Prorroga> _prorrogasPrevias = new();

    protected override async Task OnInitializedAsync()
    {
        if (Venta != null)
        {
            // A due date later than the start of today is pushed 15 days further; a missing or
            // older one gives today plus 15. For example, a due date ten days ago proposes today
            // plus 15.
            _nuevaFechaVencimiento = Venta.FechaVencimiento.HasValue && Venta.FechaVencimiento.Value > DateTime.Today
                ? Venta.FechaVencimiento.Value.AddDays(15)
                : DateTime.Today.AddDays(15);

            // Cargar prórrogas previas
            _prorrogasPrevias = await ComercialCrudService.GetProrrogasVentaAsync(Venta.IdVenta);
        }
    }

    private async Task GuardarProrrogaAsync()
    {
        if (_nuevaFechaVencimiento == null)
        {
            Snackbar.Add("Seleccione la nueva fecha de vencimiento", Severity.Warning);
            return;
        }

        // Only the date part is compared, so choosing today itself passes.
        if (_nuevaFechaVencimiento.Value.Date < DateTime.Today)
        {
            Snackbar.Add("La nueva fecha de vencimiento no puede ser anterior a hoy", Severity.Warning);
            return;
        }

        _saving = true;
        try
        {
            var prorroga = new Prorroga
            {
                IdUsuario = IdUsuarioActual > 0 ? IdUsuarioActual : 1,
                ModuloOrigen = "VENTA",
                ReferenciaId = Venta.IdVenta,
                FechaInicio = DateOnly.FromDateTime(Venta.FechaVencimiento ?? DateTime.Today),
                FechaFinal = DateOnly.FromDateTime(_nuevaFechaVencimiento.Value),
                Estado = true
            };

            await ComercialCrudService.AplicarProrrogaVentaAsync(prorroga);
            Snackbar.Add("Prórroga aplicada correctamente. Fecha de vencimiento actualizada.", Severity.Success);
            // The dialog closes with a true result only when the service call returns without
            // throwing.
            MudDialog.Close(DialogResult.Ok(true));
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al aplicar prórroga: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Reset in finally so the flag clears after both success and failure.
            _saving = false;
        }
    }

    private void Cancelar()
    {
        MudDialog.Cancel();
    }
}
