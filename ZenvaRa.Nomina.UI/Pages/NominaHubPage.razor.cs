/*
 * Runs a payroll hub page with an employee section and a monthly payroll section, keeping all
 * loaded data in private fields that the markup reads. On start it resolves the base currency,
 * then loads every employee and the period and receipts for the selected month and year. The
 * create, edit, salary, pay and discount dialogs each return a result, and only a non-cancelled
 * result reloads the affected lists. Load and change operations show failures as error snackbars
 * and reset their busy flags in finally blocks.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Nomina.UI.Components;
using ZenvaRa.UI.Shared.Components.Common;

namespace ZenvaRa.Nomina.UI.Pages;

[Route("/nomina")]
public partial class NominaHubPage : ComponentBase
{
    /// <summary>
    /// Index of the selected tab, starting at the first one (0).
    /// </summary>
    private int _tabActiva = 0;

    /// <summary>
    /// Holds every employee, inactive ones included, so the active-only switch can filter locally
    /// without another service call.
    /// </summary>
    private List<EmpleadoDto> _empleados = new();
    /// <summary>
    /// Starts true so the first render shows loading before OnInitializedAsync finishes.
    /// </summary>
    private bool _loadingEmpleados = true;
    private string _filtroEmpleado = string.Empty;
    private bool _soloActivos = true;

    /// <summary>
    /// Defaults to today's month and year, so the first payroll load targets the current period.
    /// </summary>
    private int _mesSeleccionado = DateTime.Today.Month;
    private int _anioSeleccionado = DateTime.Today.Year;
    /// <summary>
    /// Null means no period exists for the selected month; the receipts list is then emptied.
    /// </summary>
    private PeriodoNominaDto? _periodoActual;
    private List<NominaEmpleadoMesDto> _recibosMes = new();
    private bool _loadingNomina = false;
    private bool _isOpeningPeriod = false;

    /// <summary>
    /// Fallback code and symbol, kept when the base currency lookup fails or returns null.
    /// </summary>
    private string _codigoMonedaBase = "USD";
    private string _simboloMonedaBase = "$";

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IConversorMoneda ConversorMoneda { get; set; } = default!;
    [Inject] private INominaService NominaService { get; set; } = default!;

    // Propiedades calculadas para KPIs
    private decimal MasaSalarialTotal =>
        _empleados.Where(e => e.EstadoActivo && e.Contrato != null).Sum(e => e.Contrato!.SalarioBaseActual);

    /// <summary>
    /// Combines the active-only switch with a text search; a blank filter matches everyone,
    /// otherwise a case-insensitive substring of name, identity document or job title must match,
    /// e.g. "ana" matches "Mariana" and "ANA".
    /// </summary>
    private IEnumerable<EmpleadoDto> EmpleadosFiltrados
    {
        get
        {
            return _empleados.Where(e =>
                (!_soloActivos || e.EstadoActivo) &&
                (string.IsNullOrWhiteSpace(_filtroEmpleado) ||
                 e.NombreCompleto.Contains(_filtroEmpleado, StringComparison.OrdinalIgnoreCase) ||
                 e.DocumentoIdentidad.Contains(_filtroEmpleado, StringComparison.OrdinalIgnoreCase) ||
                 e.Cargo.Contains(_filtroEmpleado, StringComparison.OrdinalIgnoreCase)));
        }
    }

    /// <summary>
    /// Any value outside 1 to 12 falls back to a generic label, e.g. 13 gives "Mes 13".
    /// </summary>
    private string NombreMesSeleccionado => _mesSeleccionado switch
    {
        1 => "Enero",
        2 => "Febrero",
        3 => "Marzo",
        4 => "Abril",
        5 => "Mayo",
        6 => "Junio",
        7 => "Julio",
        8 => "Agosto",
        9 => "Septiembre",
        10 => "Octubre",
        11 => "Noviembre",
        12 => "Diciembre",
        _ => $"Mes {_mesSeleccionado}"
    };

    protected override async Task OnInitializedAsync()
    {
        // Obtener Moneda Base
        try
        {
            // Any exception from this lookup is swallowed, so the page still loads with the USD
            // defaults.
            var monedaBase = await ConversorMoneda.ObtenerMonedaBaseAsync();
            if (monedaBase != null)
            {
                _codigoMonedaBase = monedaBase.Codigo;
                _simboloMonedaBase = monedaBase.Simbolo;
            }
        }
        catch { }

        // Employees load first, then the payroll for the selected month, one after the other.
        await CargarEmpleadosAsync();
        await CargarNominaMesAsync();
    }

    private async Task CargarEmpleadosAsync()
    {
        _loadingEmpleados = true;
        try
        {
            // Requests all employees regardless of status; active filtering happens in
            // EmpleadosFiltrados.
            _empleados = await NominaService.ObtenerEmpleadosAsync(soloActivos: false);
        }
        catch (Exception ex)
        {
            // On failure the previous list is kept.
            Snackbar.Add($"Error al cargar colaboradores: {ex.Message}", Severity.Error);
        }
        finally
        {
            _loadingEmpleados = false;
        }
    }

    private async Task OnMesAnoChanged()
    {
        await CargarNominaMesAsync();
    }

    private async Task CargarNominaMesAsync()
    {
        _loadingNomina = true;
        try
        {
            // The period is looked up first, and receipts are requested only when it exists.
            _periodoActual = await NominaService.ObtenerPeriodoPorMesAnoAsync(_anioSeleccionado, _mesSeleccionado);
            if (_periodoActual != null)
            {
                _recibosMes = await NominaService.ObtenerNominaMensualAsync(_anioSeleccionado, _mesSeleccionado);
            }
            else
            {
                _recibosMes = new();
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar nómina del mes: {ex.Message}", Severity.Error);
        }
        finally
        {
            _loadingNomina = false;
        }
    }

    private async Task AbrirNominaMesAsync()
    {
        // Marks the opening operation as in progress until the finally block clears it.
        _isOpeningPeriod = true;
        try
        {
            // If opening throws, the success message and the reload are both skipped.
            await NominaService.AbrirNominaMesAsync(_anioSeleccionado, _mesSeleccionado);
            Snackbar.Add($"Nómina de {NombreMesSeleccionado} {_anioSeleccionado} abierta exitosamente.", Severity.Success);
            // Reloads so the newly opened period and its receipts replace the empty state.
            await CargarNominaMesAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al abrir la nómina: {ex.Message}", Severity.Error);
        }
        finally
        {
            _isOpeningPeriod = false;
        }
    }

    private async Task AbrirModalNuevoEmpleadoAsync()
    {
        var dialog = await DialogService.ShowAsync<ModalEmpleadoForm>("Registrar Nuevo Colaborador", new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        });
        // A null or cancelled result leaves all data untouched.
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            await CargarEmpleadosAsync();
            // Payroll is reloaded only when a period is loaded, since without one there are no
            // receipts to refresh.
            if (_periodoActual != null)
            {
                await CargarNominaMesAsync();
            }
        }
    }

    private async Task AbrirModalEditarEmpleadoAsync(EmpleadoDto emp)
    {
        var parameters = new DialogParameters { { "Empleado", emp } };
        var dialog = await DialogService.ShowAsync<ModalEmpleadoForm>($"Editar Colaborador: {emp.NombreCompleto}", parameters, new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        });
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            // Editing refreshes only the employee list, not the month's receipts.
            await CargarEmpleadosAsync();
        }
    }

    private async Task AbrirModalAjustarSalarioAsync(EmpleadoDto emp)
    {
        var parameters = new DialogParameters { { "Empleado", emp } };
        var dialog = await DialogService.ShowAsync<ModalAjustarSalario>($"Ajustar Salario Base", parameters, new DialogOptions
        {
            MaxWidth = MaxWidth.Medium,
            FullWidth = true
        });
        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            await CargarEmpleadosAsync();
            if (_periodoActual != null)
            {
                await CargarNominaMesAsync();
            }
        }
    }

    private async Task ToggleEstadoEmpleadoAsync(EmpleadoDto emp)
    {
        try
        {
            // The returned employee supplies the new state for the message; the whole list is then
            // reloaded rather than patched.
            var actualizado = await NominaService.ToggleEstadoEmpleadoAsync(emp.IdEmpleado);
            var estadoTxt = actualizado.EstadoActivo ? "activado" : "inhabilitado";
            Snackbar.Add($"Colaborador {actualizado.NombreCompleto} {estadoTxt}.", Severity.Info);
            await CargarEmpleadosAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al actualizar estado: {ex.Message}", Severity.Error);
        }
    }

    private async Task AbrirModalPagarReciboAsync(NominaEmpleadoMesDto recibo)
    {
        var parameters = new DialogParameters { { "Recibo", recibo } };
        var dialog = await DialogService.ShowAsync<ModalPagarReciboEmpleado>($"Pagar Sueldo: {recibo.NombreEmpleado}", parameters, new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
            CloseButton = true
        });

        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            await CargarNominaMesAsync();
        }
    }

    private async Task AbrirModalDescuentoEmpleadoAsync(NominaEmpleadoMesDto recibo)
    {
        var parameters = new DialogParameters 
        { 
            { "IdEmpleado", recibo.IdEmpleado },
            { "NombreEmpleado", recibo.NombreEmpleado },
            { "IdPeriodo", _periodoActual?.IdPeriodo }
        };
        
        var dialog = await DialogService.ShowAsync<ModalDescuentoEmpleado>($"Descontar a: {recibo.NombreEmpleado}", parameters, new DialogOptions
        {
            MaxWidth = MaxWidth.Medium,
            FullWidth = true
        });

        var result = await dialog.Result;
        if (result != null && !result.Canceled)
        {
            // Reloads the month so the receipt reflects the discount just recorded.
            await CargarNominaMesAsync();
        }
    }

    /// <summary>
    /// Maps each period state to a display color; any unlisted state gets the default color.
    /// </summary>
    private Color ObtenerColorEstadoPeriodo(EstadoPeriodoNomina estado) => estado switch
    {
        EstadoPeriodoNomina.Borrador => Color.Info,
        EstadoPeriodoNomina.Calculado => Color.Primary,
        EstadoPeriodoNomina.Cerrado => Color.Warning,
        EstadoPeriodoNomina.Pagado => Color.Success,
        EstadoPeriodoNomina.Anulado => Color.Error,
        _ => Color.Default
    };
}
