namespace ZenvaRa.Moneda.Shared.Ports;

/// <summary>
/// Implemented by the host to reload its cached base currency after the base changes.
/// </summary>
public interface IMonedaBaseRefreshListener
{
    Task RefrescarAsync();
}
