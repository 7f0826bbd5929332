/*
 * Connects the store's own financial movements to the shared finance module. Registration filters
 * a store movement with LibroMayorMapper, maps it into one aggregate and hands that to the finance
 * service. Annulment and update go straight to that service, and the read queries go directly to
 * the repository. The class keeps no state beyond its two injected dependencies.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Ports;

namespace OBBETIX.StoreLogic.Services.Finanzas
{
    /// <summary>
    /// Adapter concreto que vincula el módulo legacy de movimientos financieros con
    /// el módulo canónico ZenvaRa.Finanzas. Convierte y delega las llamadas.
    /// </summary>
    public class FinanzasModuleGateway : IFinanzasModuleGateway
    {
        private readonly ZenvaRa.Finanzas.Shared.Services.IMovimientoFinancieroService _finanzas;
        private readonly IMovimientoFinancieroRepository _repo;

        public FinanzasModuleGateway(
            ZenvaRa.Finanzas.Shared.Services.IMovimientoFinancieroService finanzas,
            IMovimientoFinancieroRepository repo)
        {
            _finanzas = finanzas;
            _repo = repo;
        }
        
        public async Task<MovimientoFinanciero?> RegistrarEnDoblePartidaAsync(
            OBBETIX.StoreLogic.Entities.Finanzas.MovimientoFinanciero legacyMov,
            CancellationToken ct = default)
        {
            // EsMigrable is checked first, so an inactive movement, an APERTURA/CIERRE movement or
            // one without active details returns null here; Mapear runs the same check but would
            // throw InvalidOperationException instead.
            if (!LibroMayorMapper.EsMigrable(legacyMov))
                return null;

            // Mapear wraps the single movement into one aggregate holding two lines per active
            // detail: a money line and a counterpart line for the same amount.
            var movimientoAgregado = LibroMayorMapper.Mapear(legacyMov);
            return await _finanzas.RegistrarAsync(movimientoAgregado, ct);
        }

        public Task<int> AnularPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default)
        {
            return _finanzas.AnularPorOrigenAsync(moduloOrigen, referenciaId, ct);
        }

        public Task<MovimientoFinanciero?> ActualizarPorOrigenAsync(
            ModuloOrigen moduloOrigen, int referenciaId, MovimientoFinanciero datos, CancellationToken ct = default)
        {
            return _finanzas.ActualizarPorOrigenAsync(moduloOrigen, referenciaId, datos, ct);
        }

        /// <summary>
        /// From here down, each call passes straight through to the repository, and a null filter
        /// is forwarded as received.
        /// </summary>
        public Task<List<DetalleMovimiento>> ObtenerDetallesAsync(FiltroReporteDto? filtro, CancellationToken ct = default)
        {
            return _repo.ObtenerDetallesAsync(filtro, ct);
        }

        public Task<MovimientoFinanciero?> ObtenerPorOrigenAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default)
        {
            return _repo.ObtenerPorOrigenAsync(moduloOrigen, referenciaId, ct);
        }

        public Task<List<MovimientoFinanciero>> ObtenerPorOrigenesAsync(ModuloOrigen moduloOrigen, int referenciaId, CancellationToken ct = default)
        {
            return _repo.ObtenerPorOrigenesAsync(moduloOrigen, referenciaId, ct);
        }

        public Task<bool> ExisteUsoDeFormaPagoAsync(int idFormaPago, CancellationToken ct = default)
        {
            return _repo.ExisteUsoDeFormaPagoAsync(idFormaPago, ct);
        }

    }
}
