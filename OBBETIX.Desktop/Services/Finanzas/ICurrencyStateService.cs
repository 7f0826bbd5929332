/*
 * Exposes the base currency with its symbol, code and decimal places, along with async
 * initialization, refresh and a change event. It also listens for base-currency refreshes from the
 * shared currency module.
 */
using ZenvaRa.Moneda.Shared.Entities;

namespace OBBETIX.Desktop.Services.Finanzas;

public interface ICurrencyStateService : ZenvaRa.Moneda.Shared.Ports.IMonedaBaseRefreshListener
{
    ZenvaRa.Moneda.Shared.Entities.Divisa? MonedaBase { get; }
    string SimboloBase { get; }
    string CodigoBase { get; }
    int DecimalesBase { get; }
    bool IsInitialized { get; }

    event Action? OnCurrencyChanged;

    Task InitializeAsync();
    Task RefrescarAsync();
    void SetMonedaBase(ZenvaRa.Moneda.Shared.Entities.Divisa moneda); // Carga o actualiza la moneda base localmente sin consultar BD redundantemente

    string Format(decimal monto, int? customDecimals = null);
    /// <summary>
    /// The nullable overload returns "-" by default when the amount is null.
    /// </summary>
    string Format(decimal? monto, int? customDecimals = null, string nullFallback = "-");
}
