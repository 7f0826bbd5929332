/*
 * Holds the app-wide base currency and keeps the shared formatting helpers in
 * CurrencyFormatExtensions pointed at it. InitializeAsync and RefrescarAsync load the currency
 * through IConversorMoneda in a fresh DI scope and hand it to SetMonedaBase, which re-syncs the
 * formatters and raises OnCurrencyChanged. Until a load succeeds, the symbol, code and decimals
 * fall back to "$", "USD" and 2.
 */
using Microsoft.Extensions.DependencyInjection;

namespace OBBETIX.Desktop.Services.Finanzas;

public class CurrencyStateService : ICurrencyStateService, ZenvaRa.Moneda.Shared.Ports.IMonedaBaseRefreshListener
{
    private readonly IServiceScopeFactory _scopeFactory;
    private ZenvaRa.Moneda.Shared.Entities.Divisa? _monedaBase;
    private bool _isInitialized;

    public CurrencyStateService(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
        // The formatters are registered in the constructor so formatting works with the fallback
        // values before any load.
        SyncExtensions();
    }

    public ZenvaRa.Moneda.Shared.Entities.Divisa? MonedaBase => _monedaBase;

    public string SimboloBase => _monedaBase?.Simbolo ?? "$";
    public string CodigoBase => _monedaBase?.Codigo ?? "USD";
    public int DecimalesBase => _monedaBase?.Decimales ?? 2;
    
    public bool IsInitialized => _isInitialized;

    public event Action? OnCurrencyChanged;

    public async Task InitializeAsync()
    {
        try
        {
            // A separate scope is created for each load, so the resolved conversor and its
            // dependencies are disposed when the call ends.
            using var scope = _scopeFactory.CreateScope();
            var conversorService = scope.ServiceProvider.GetRequiredService<ZenvaRa.Moneda.Shared.Ports.IConversorMoneda>();
            var baseMoneda = await conversorService.ObtenerMonedaBaseAsync();
            SetMonedaBase(baseMoneda);
            _isInitialized = true;
        }
        catch
        {
            // Defaults if database not accessible
            _monedaBase = new ZenvaRa.Moneda.Shared.Entities.Divisa
            {
                Codigo = "USD",
                Nombre = "Dólar Estadounidense",
                Simbolo = "$",
                EsMonedaBase = true,
                Decimales = 2
            };
            // The fallback currency bypasses SetMonedaBase, so OnCurrencyChanged is not raised and
            // IsInitialized stays false.
            SyncExtensions();
        }
    }

    /// <summary>
    /// Performs the same load as InitializeAsync, but any failure is swallowed and the currency
    /// already held is kept, including the fallback.
    /// </summary>
    public async Task RefrescarAsync()
    {
        try
        {
            using var scope = _scopeFactory.CreateScope();
            var conversorService = scope.ServiceProvider.GetRequiredService<ZenvaRa.Moneda.Shared.Ports.IConversorMoneda>();
            var baseMoneda = await conversorService.ObtenerMonedaBaseAsync();
            SetMonedaBase(baseMoneda);
            _isInitialized = true;
        }
        catch { }
    }

    public void SetMonedaBase(ZenvaRa.Moneda.Shared.Entities.Divisa moneda)
    {
        // A null currency is ignored. The formatters are re-synced before the event fires, so
        // handlers already format with the new currency.
        if (moneda == null) return;
        _monedaBase = moneda;
        SyncExtensions();
        OnCurrencyChanged?.Invoke();
    }

    private void SyncExtensions()
    {
        Extensions.CurrencyFormatExtensions.Configure(
            getSimbolo: () => SimboloBase,
            getDecimales: () => DecimalesBase,
            getCodigo: () => CodigoBase
        );
    }

    public string Format(decimal monto, int? customDecimals = null)
    {
        return Extensions.CurrencyFormatExtensions.ToBaseCurrencyFormat(monto, customDecimals);
    }

    public string Format(decimal? monto, int? customDecimals = null, string nullFallback = "-")
    {
        return Extensions.CurrencyFormatExtensions.ToBaseCurrencyFormat(monto, customDecimals, nullFallback);
    }
}
