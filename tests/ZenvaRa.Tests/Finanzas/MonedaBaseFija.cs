using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.Tests.Finanzas;

/// <summary>Stand-in for the Moneda repository (not this module's): one base currency, USD.</summary>
public sealed class MonedaBaseFija : IMonedaRepository
{
    private static readonly Divisa Usd = new() { IdMoneda = 1, Codigo = "USD", Nombre = "Dólar", EsMonedaBase = true, TasaCambio = 1m };
    public Task<List<Divisa>> ObtenerTodasAsync(CancellationToken ct = default) => Task.FromResult(new List<Divisa> { Usd });
    public Task<List<Divisa>> ObtenerActivasAsync(CancellationToken ct = default) => Task.FromResult(new List<Divisa> { Usd });
    public Task<Divisa?> ObtenerPorIdAsync(int idMoneda, CancellationToken ct = default) => Task.FromResult<Divisa?>(idMoneda == 1 ? Usd : null);
    public Task<Divisa?> ObtenerPorCodigoAsync(string codigo, CancellationToken ct = default) => Task.FromResult<Divisa?>(codigo == "USD" ? Usd : null);
    public Task<Divisa?> ObtenerMonedaBaseAsync(CancellationToken ct = default) => Task.FromResult<Divisa?>(Usd);
    public Task<Divisa> CrearAsync(Divisa divisa, CancellationToken ct = default) => throw new NotSupportedException();
    public Task ActualizarAsync(Divisa divisa, CancellationToken ct = default) => throw new NotSupportedException();
    public Task EliminarAsync(int idMoneda, CancellationToken ct = default) => throw new NotSupportedException();
}
