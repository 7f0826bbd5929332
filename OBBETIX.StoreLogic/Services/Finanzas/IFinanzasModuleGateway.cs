/*
 * Declares the bridge between the store and the shared finance module.
 * RegistrarEnDoblePartidaAsync takes the store's own MovimientoFinanciero entity, written fully
 * qualified, and returns the shared module's type. The other members find, cancel or update shared
 * movements by origin module and reference id, or check whether a payment form is in use.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Caja.Shared.Services;

namespace OBBETIX.StoreLogic.Services.Finanzas;

public interface IFinanzasModuleGateway
{
    Task<MovimientoFinanciero> RegistrarEnDoblePartidaAsync(OBBETIX.StoreLogic.Entities.Finanzas.MovimientoFinanciero legacyMov, CancellationToken ct = default);
    Task<List<DetalleMovimiento>> ObtenerDetallesAsync(FiltroReporteDto filtro, CancellationToken ct = default);
    Task<MovimientoFinanciero?> ObtenerPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);
    /// <summary>
    /// Returns a list for the same origin and reference, where ObtenerPorOrigenAsync returns a
    /// single nullable movement.
    /// </summary>
    Task<List<MovimientoFinanciero>> ObtenerPorOrigenesAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);
    Task<int> AnularPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default);
    Task<bool> ExisteUsoDeFormaPagoAsync(int idFormaPago, CancellationToken ct = default);
    Task<MovimientoFinanciero> ActualizarPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero datos, CancellationToken ct = default);
}
