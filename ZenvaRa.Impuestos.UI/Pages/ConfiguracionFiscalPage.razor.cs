/*
 * Backs a fiscal settings page: fields start with built-in sample values, are overwritten on
 * initialization by the tax service's stored configuration for a fixed company id, and on save are
 * packed into a request sent back to that service. Failures in either call show as snackbar errors
 * rather than propagating.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Impuestos.UI.Pages;

public partial class ConfiguracionFiscalPage
{
    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IImpuestosService ImpuestosService { get; set; } = null!;

    // Valores predeterminados para la demostración
    private Guid _idEmpresa = Guid.Parse("11111111-1111-1111-1111-111111111111");
    private string _rif = "J-12345678-9";
    private string _razonSocial = "Mi Empresa Principal, C.A.";
    private string _direccion = "Av. Principal, Edificio Torre Corporativa, Piso 5";

    private TipoContribuyente _tipoContribuyente = TipoContribuyente.Especial;
    private CalendarioRetenciones _calendario = CalendarioRetenciones.Quincenal;
    private bool _esAgenteRetencion = true;
    private decimal _porcentajeRetencion = 75m;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            var config = await ImpuestosService.ObtenerConfiguracionFiscalAsync(_idEmpresa);
            // When the service returns null, the built-in sample values stay on the page.
            if (config != null)
            {
                _rif = config.RIF_NIT_Fiscal;
                _razonSocial = config.RazonSocial;
                _direccion = config.DireccionFiscal;
                _tipoContribuyente = config.TipoContribuyente;
                _calendario = config.CalendarioRetenciones;
                _esAgenteRetencion = config.EsAgenteRetencion;
                _porcentajeRetencion = config.PorcentajeRetencionIvaDefecto;
            }
        }
        catch (Exception ex)
        {
            // A load error leaves the sample values in place and only shows a message.
            Snackbar.Add($"Error al cargar configuración: {ex.Message}", Severity.Error);
        }
    }

    private MudForm _form = null!;
    /// <summary>
    /// Only read here; GuardarAsync sends nothing while it is false.
    /// </summary>
    private bool _isValid;
    private bool _isSaving = false;

    private async Task GuardarAsync()
    {
        if (!_isValid) return;

        // Set before the call and cleared in finally, so it returns to false whether saving
        // succeeds or throws.
        _isSaving = true;
        try
        {
            // Argument order must match the request's positional parameters; the company id is the
            // same fixed value used when loading.
            var request = new GuardarConfiguracionFiscalRequest(
                _idEmpresa,
                _tipoContribuyente,
                _esAgenteRetencion,
                _porcentajeRetencion,
                _calendario,
                _rif,
                _razonSocial,
                _direccion,
                1L // Enterprise de prueba
            );

            await ImpuestosService.GuardarConfiguracionFiscalAsync(request);
            Snackbar.Add("Configuración fiscal guardada exitosamente.", Severity.Success);
        }
        catch (Exception ex)
        {
            // Only the exception message is shown; unlike the load path, no prefix is added.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            _isSaving = false;
        }
    }
}
