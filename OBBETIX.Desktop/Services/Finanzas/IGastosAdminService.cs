/*
 * Back-office expense operations: listing by type and date range, available years, and registering
 * an expense with its payment items, currency and rate. It also covers annulment and fetching the
 * company cash account.
 */
using OBBETIX.Desktop.Models.Finanzas;
using OBBETIX.StoreLogic.Entities.Finanzas;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.DTOs;

namespace OBBETIX.Desktop.Services.Finanzas;

public interface IGastosAdminService
{
    /// <summary>
    /// Each filter defaults to null.
    /// </summary>
    Task<List<GastoListadoDto>> ObtenerGastosAsync(TipoGasto? filtroTipo = null, DateTime? desde = null, DateTime? hasta = null);
    Task<List<int>> ObtenerAniosAsync();
    Task<int> RegistrarGastoAdminAsync(Gasto gasto, List<MovimientoPagoItem> pagos, decimal monto, string formaPagoNombre, string referencia, string moneda, decimal tasaCambio);
    Task<bool> AnularGastoAdminAsync(int idGasto);
    Task<CuentaBancariaDto?> ObtenerCuentaEfectivoEmpresaAsync();
}
