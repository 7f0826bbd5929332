/*
 * Code-behind for a Razor component that loads suggested additional-cost concepts once at
 * initialization and filters them for search. The concept, category and amount being entered use
 * parameter/Changed callback pairs for two-way binding, and the parent handles adding and removing
 * entries through the two action callbacks.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MudBlazor;
using OBBETIX.Desktop.Services.State;
using OBBETIX.Desktop.Services.Abastecimiento;

namespace OBBETIX.Desktop.Components.Compras;

public partial class CompraCostosAdicionales : ComponentBase
{
    [Parameter] public List<CompraCostoAdicionalState> CostosAdicionalesList { get; set; } = new();
    
    [Parameter] public string NuevoConcepto { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> NuevoConceptoChanged { get; set; }

    [Parameter] public string NuevaCategoria { get; set; } = "ORIGEN";
    [Parameter] public EventCallback<string> NuevaCategoriaChanged { get; set; }

    [Parameter] public decimal NuevoMonto { get; set; }
    [Parameter] public EventCallback<decimal> NuevoMontoChanged { get; set; }

    [Parameter] public EventCallback OnAgregarCostoAdicional { get; set; }
    [Parameter] public EventCallback<CompraCostoAdicionalState> OnRemoverCostoAdicional { get; set; }

    private List<string> _conceptosHistoricos = new();
    [Inject] private IAbastecimientoCrudService AbastecimientoCrudService { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            _conceptosHistoricos = await AbastecimientoCrudService.GetConceptosCostosSugeridosAsync();
        }
        catch 
        { 
            _conceptosHistoricos = new List<string> { "Flete Proveedor", "Embalaje Fábrica", "Carga en Origen", "Seguro Proveedor" };
        }
    }

    private Task<IEnumerable<string>> BuscarConceptosSugeridosAsync(string value, CancellationToken cancellationToken)
    {
        // Blank or whitespace-only input returns the full suggestion list unfiltered.
        if (string.IsNullOrWhiteSpace(value)) return Task.FromResult<IEnumerable<string>>(_conceptosHistoricos);
        // Case-insensitive substring match, so "flete" matches "Flete Proveedor".
        return Task.FromResult<IEnumerable<string>>(_conceptosHistoricos.Where(c => c.Contains(value, StringComparison.OrdinalIgnoreCase)));
    }
}
