/*
 * Looks up exchange rates and converts amounts with them. ConversorMoneda reads the catalog
 * through the repository, checks the stored currency, and then hands the arithmetic to the static
 * helper, which also serves callers that already hold a rate. A rate means units of a currency per
 * base unit, so converting to the base divides and converting from it multiplies. Both directions
 * reject a rate of zero or less and round half away from zero.
 */
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Moneda.Shared.Entities;

namespace ZenvaRa.Moneda.Shared.Services;

/// <summary>
/// Motor principal de consulta y conversión de divisas.
/// </summary>
public class ConversorMoneda : IConversorMoneda
{
    private readonly IMonedaRepository _repo;

    public ConversorMoneda(IMonedaRepository repo)
    {
        _repo = repo;
    }

    public decimal ConvertirConTasa(decimal monto, decimal tasaCambio) =>
        ConversorMonedaHelper.ConvertirConTasa(monto, tasaCambio);

    public decimal ConvertirDesdeMonedaBase(
        decimal montoBase,
        decimal tasaCambio,
        int decimales = 2) =>
        ConversorMonedaHelper.ConvertirDesdeMonedaBase(montoBase, tasaCambio, decimales);

    public async Task<Divisa> ObtenerMonedaBaseAsync(CancellationToken ct = default)
    {
        // A missing base is thrown as an error instead of returned as null, so every rate lookup
        // below fails fast when no base is configured.
        return await _repo.ObtenerMonedaBaseAsync(ct)
               ?? throw new InvalidOperationException("No hay una moneda base configurada.");
    }

    public async Task<List<Divisa>> ObtenerMonedasActivasAsync(CancellationToken ct = default)
    {
        return await _repo.ObtenerActivasAsync(ct);
    }

    public async Task<decimal> ObtenerTasaCambioAsync(string codigoMoneda, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(codigoMoneda))
            throw new ArgumentException("El código de divisa no puede ser nulo o vacío.", nameof(codigoMoneda));

        // The repository is queried with the trimmed, upper-cased code, so ' usd ' becomes 'USD'.
        var codigo = codigoMoneda.Trim().ToUpperInvariant();

        var monedaBase = await ObtenerMonedaBaseAsync(ct);
        // The base, matched by its code or by the literal BASE, returns 1 before the repository is
        // queried for the code.
        if (string.Equals(monedaBase.Codigo, codigo, StringComparison.OrdinalIgnoreCase) ||
            codigo == "BASE")
        {
            return 1m;
        }

        var divisa = await _repo.ObtenerPorCodigoAsync(codigo, ct)
                     ?? throw new KeyNotFoundException($"No existe la moneda '{codigo}'.");

        if (!divisa.Estado)
            throw new InvalidOperationException($"La moneda '{codigo}' está inactiva.");

        // Checks the rate before it reaches the helper's division, so the error message names the
        // currency code.
        if (divisa.TasaCambio <= 0)
            throw new InvalidOperationException(
                $"La moneda '{codigo}' tiene una tasa de cambio inválida ({divisa.TasaCambio}).");

        return divisa.TasaCambio;
    }

    public async Task<decimal> ConvertirAMonedaBaseAsync(
        decimal monto,
        string codigoMoneda,
        CancellationToken ct = default)
    {
        // Example: 100 in a currency whose rate is 20 gives 100 / 20 = 5.00 base units.
        decimal tasa = await ObtenerTasaCambioAsync(codigoMoneda, ct);
        return ConversorMonedaHelper.ConvertirConTasa(monto, tasa);
    }
}

/// <summary>
/// Cálculos de conversión cambiario.
/// </summary>
public static class ConversorMonedaHelper
{
    /// <summary>
    /// Convierte un monto de cualquier divisa a Moneda Base.
    /// Fórmula: MontoBase = Monto / TasaCambio
    /// </summary>
    public static decimal ConvertirConTasa(decimal monto, decimal tasaCambio)
    {
        if (tasaCambio <= 0)
            throw new ArgumentOutOfRangeException(
                nameof(tasaCambio),
                "La tasa de cambio debe ser estrictamente mayor a cero.");

        if (monto == 0)
            return 0m;

        // The result always rounds to 2 places, whatever the currency's Decimales: 10 / 3 =
        // 3.333... returns 3.33.
        var resultado = monto / tasaCambio;
        return Math.Round(resultado, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Convierte un monto de Moneda Base a una divisa destino.
    /// Fórmula: MontoDestino = MontoBase * TasaCambio
    /// </summary>
    public static decimal ConvertirDesdeMonedaBase(
        decimal montoBase,
        decimal tasaCambio,
        int decimales = 2)
    {
        if (tasaCambio <= 0)
            throw new ArgumentOutOfRangeException(
                nameof(tasaCambio),
                "La tasa de cambio debe ser estrictamente mayor a cero.");

        if (montoBase == 0)
            return 0m;

        var resultado = montoBase * tasaCambio;
        // Rounds to the caller's decimales. For example, 0.125 base units at rate 1 with 2
        // decimales gives 0.13, because the midpoint rounds away from zero.
        return Math.Round(resultado, decimales, MidpointRounding.AwayFromZero);
    }
}
