/*
 * Dialog form that creates a currency or edits the one passed in Edicion. The fields start at
 * defaults or are copied from Edicion, and GuardarAsync calls CrearAsync or ActualizarAsync
 * depending on whether Edicion is null. On success it shows a snackbar and closes the dialog with
 * the saved MonedaDto as its result; on failure the dialog stays open and shows the error.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Services;

namespace ZenvaRa.Moneda.UI.Components.Modals;

public partial class MonedaFormModal : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Inject] private ISnackbar          Snackbar       { get; set; } = null!;
    [Inject] private IMonedaCrudService MonedasService { get; set; } = null!;

    /// <summary>
    /// Null opens the form for a new currency.
    /// </summary>
    [Parameter] public MonedaDto? Edicion { get; set; }

    private string _codigo = string.Empty;
    private string _nombre = string.Empty;
    private string _simbolo = "$";
    private int _decimales = 2;
    private int _ordenVisual = 1;
    private bool _esMonedaBase;
    /// <summary>
    /// The base flag and the rate are sent only on creation; the update payload has neither, so in
    /// edit mode they keep these defaults.
    /// </summary>
    private decimal _tasaCambio = 1m;
    private bool _estado = true;
    private bool _guardando;

    protected override void OnInitialized()
    {
        // For a new currency the defaults stay: symbol "$", 2 decimals, order 1, rate 1, active.
        if (Edicion is null) return;

        _codigo = Edicion.Codigo;
        _nombre = Edicion.Nombre;
        _simbolo = Edicion.Simbolo;
        _decimales = Edicion.Decimales;
        _ordenVisual = Edicion.OrdenVisual;
        _estado = Edicion.Estado;
    }

    private void Cancelar() => MudDialog.Cancel();

    private async Task GuardarAsync()
    {
        // True only while the request runs; finally resets it after success or error.
        _guardando = true;
        try
        {
            MonedaDto resultado;
            if (Edicion is null)
            {
                resultado = await MonedasService.CrearAsync(new CrearMonedaDto
                {
                    Codigo = _codigo,
                    Nombre = _nombre,
                    Simbolo = _simbolo,
                    EsMonedaBase = _esMonedaBase,
                    TasaCambio = _tasaCambio,
                    Decimales = _decimales,
                    OrdenVisual = _ordenVisual
                });
            }
            else
            {
                // The id comes from Edicion, not from the form, so editing Codigo changes that row
                // and does not pick another one. Estado is sent only here, never on creation.
                resultado = await MonedasService.ActualizarAsync(Edicion.IdMoneda, new ActualizarMonedaDto
                {
                    Codigo = _codigo,
                    Nombre = _nombre,
                    Simbolo = _simbolo,
                    Decimales = _decimales,
                    OrdenVisual = _ordenVisual,
                    Estado = _estado
                });
            }

            Snackbar.Add($"Moneda {resultado.Codigo} guardada.", Severity.Success);
            MudDialog.Close(DialogResult.Ok(resultado));
        }
        catch (Exception ex)
        {
            // Any exception from the service shows its message and leaves the dialog open, so the
            // user can retry without losing the input.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            _guardando = false;
        }
    }
}
