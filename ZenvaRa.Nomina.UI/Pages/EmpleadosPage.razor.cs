/*
 * Loads all employees, active and inactive, through INominaService when the page initializes. A
 * computed property then filters that list in memory by an active-only flag and a case-insensitive
 * text search. The two dialog methods open a form and reload the full list only when the dialog
 * closes without being cancelled.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Nomina.UI.Components;

namespace ZenvaRa.Nomina.UI.Pages;

public partial class EmpleadosPage : ComponentBase
{
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private INominaService NominaService { get; set; } = null!;

    private List<EmpleadoDto> _empleados = new();
    private bool _loading = true;
    
    // Filtros
    private string _filtro = string.Empty;
    private bool _soloActivos = true;

    /// <summary>
    /// Re-evaluated on every access, so changing _filtro or _soloActivos shows at the next render
    /// without a reload. A blank filter keeps everyone; for example, "ana" with _soloActivos true
    /// keeps active employees whose name, document or job title contains "ana" in any case.
    /// </summary>
    private IEnumerable<EmpleadoDto> EmpleadosFiltrados => _empleados.Where(e =>
        (!_soloActivos || e.EstadoActivo) &&
        (string.IsNullOrWhiteSpace(_filtro) || 
         e.NombreCompleto.Contains(_filtro, StringComparison.OrdinalIgnoreCase) ||
         e.DocumentoIdentidad.Contains(_filtro, StringComparison.OrdinalIgnoreCase) ||
         e.Cargo.Contains(_filtro, StringComparison.OrdinalIgnoreCase)));

    protected override async Task OnInitializedAsync()
    {
        await CargarEmpleadosAsync();
    }

    private async Task CargarEmpleadosAsync()
    {
        // Set before the call so the grid shows loading during reloads too. On an exception the
        // previous list is kept, and finally always clears the flag.
        _loading = true;
        try
        {
            // Traemos todos para tener los inactivos en la grilla y filtrar en el cliente
            _empleados = await NominaService.ObtenerEmpleadosAsync(false); 
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar empleados: {ex.Message}", Severity.Error);
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task AbrirModalNuevoEmpleadoAsync()
    {
        var options = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true };
        var dialog = await DialogService.ShowAsync<ModalEmpleadoForm>("Registrar Nuevo Empleado", options);
        var result = await dialog.Result;
        
        // The property pattern also rejects a null result, so only a dialog closed without
        // cancelling triggers a reload.
        if (result is { Canceled: false })
        {
            await CargarEmpleadosAsync();
        }
    }

    private async Task AbrirModalAjustarSalarioAsync(EmpleadoDto emp)
    {
        // The key "Empleado" must match the parameter name ModalAjustarSalario expects.
        var parameters = new DialogParameters { { "Empleado", emp } };
        var options = new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true };
        var dialog = await DialogService.ShowAsync<ModalAjustarSalario>("Ajustar Salario Base", parameters, options);
        var result = await dialog.Result;
        
        if (result is { Canceled: false })
        {
            await CargarEmpleadosAsync();
        }
    }
}
