/*
 * Handles petty-cash expenses at the point of sale and ties each one to the open cash-register
 * session. Session lookups go through the cash repository and accept only an Abierta session. The
 * available cash is the expected total the provider computes for that session. A withdrawal is
 * checked in order for amount, open session and cash on hand, then saved as a base-currency
 * expense through the finance CRUD service with the session id. Listing and deleting reuse the
 * same CRUD service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBBETIX.StoreLogic.Entities.Finanzas;
using ZenvaRa.Finanzas.Shared.DTOs;
using OBBETIX.Desktop.Models.Finanzas;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Caja.Shared.Entities;

namespace OBBETIX.Desktop.Services.Finanzas
{
    /// <summary>
    /// Implementación de <see cref="IGastosPosService"/> optimizada para el contexto limitado de la caja registradora (POS).
    /// </summary>
    public class GastosPosService : IGastosPosService
    {
        private readonly IFinanzasCrudService _finanzasCrudService;
        private readonly ICajaRepository _cajaRepository;
        private readonly IConversorMoneda _conversorMoneda;
        private readonly ITotalEsperadoCajaProvider _totalEsperadoProvider;

        public GastosPosService(
            IFinanzasCrudService finanzasCrudService,
            ICajaRepository cajaRepository,
            IConversorMoneda conversorMoneda,
            ITotalEsperadoCajaProvider totalEsperadoProvider)
        {
            _finanzasCrudService = finanzasCrudService;
            _cajaRepository = cajaRepository;
            _conversorMoneda = conversorMoneda;
            _totalEsperadoProvider = totalEsperadoProvider;
        }

        public async Task<bool> TieneSesionCajaActivaAsync()
        {
            var sesion = await _cajaRepository.ObtenerSesionActivaAsync();
            // This check is stricter than ObtenerSesionCajaActivaAsync: besides being open, the
            // session must have a positive IdSesion, so an open session with id 0 counts as no
            // session here.
            return sesion != null && sesion.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Abierta && sesion.IdSesion > 0;
        }

        public async Task<SesionCaja?> ObtenerSesionCajaActivaAsync()
        {
            var sesion = await _cajaRepository.ObtenerSesionActivaAsync();
            if (sesion != null && sesion.Estado == ZenvaRa.Caja.Shared.Enums.EstadoSesionCaja.Abierta)
            {
                return sesion;
            }
            return null;
        }

        public async Task<decimal> ObtenerSaldoEfectivoDisponibleEnCajaAsync()
        {
            var sesion = await ObtenerSesionCajaActivaAsync();
            if (sesion == null)
            {
                // Without an open session the available cash is reported as zero rather than as an
                // error, so callers see no money to withdraw.
                return 0m;
            }

            return await _totalEsperadoProvider.ObtenerTotalEsperadoAsync(sesion.IdSesion);
        }

        public async Task<List<GastoListadoDto>> ObtenerGastosPosHoyAsync()
        {
            var gastos = await _finanzasCrudService.GetGastosListadoAsync();
            // Today's local midnight compared with Fecha.Date keeps only petty-cash expenses dated
            // today in local time, newest first, after the whole listing has been loaded.
            var hoy = System.DateTime.Today;
            return gastos
                .Where(g => g.TipoGasto == TipoGasto.CajaChicaOperativo && g.Fecha.Date == hoy)
                .OrderByDescending(g => g.Fecha)
                .ToList();
        }

        public async Task<int> RegistrarSalidaCajaChicaAsync(int idCategoria, string concepto, decimal monto, string referencia, int idUsuario)
        {
            // Zero and negative amounts are rejected before any session or balance lookup runs.
            if (monto <= 0m)
            {
                throw new InvalidOperationException("El monto de la salida de caja chica debe ser mayor a cero.");
            }

            var sesion = await ObtenerSesionCajaActivaAsync();
            if (sesion == null)
            {
                throw new InvalidOperationException("No se puede registrar una salida de caja chica sin un turno de caja activo.");
            }

            // VALIDACIÓN ESTRICTA: Bloquear si el efectivo físico no cubre la salida
            var totalEsperado = await _totalEsperadoProvider.ObtenerTotalEsperadoAsync(sesion.IdSesion);
            // A withdrawal equal to the expected total is allowed and empties the drawer. With
            // 50.00 expected, 50.00 passes and 50.01 throws.
            if (monto > totalEsperado)
            {
                throw new InvalidOperationException($"Saldo insuficiente en la gaveta física de caja. Efectivo disponible: ${totalEsperado:N2}. No es posible retirar ${monto:N2} para evitar un descuadre de caja.");
            }

            var monedaBase = await _conversorMoneda.ObtenerMonedaBaseAsync();
            // Falls back to the code USD when no base currency, or no code on it, is returned.
            var nombreMonedaBase = monedaBase?.Codigo ?? "USD";

            // The expense itself carries no amount; the amount, payment form and currency go to
            // the upsert below. The concept is trimmed, and a null concept becomes an empty
            // string.
            var gasto = new Gasto
            {
                IdUsuario = idUsuario,
                IdCategoria = idCategoria,
                Descripcion = concepto?.Trim() ?? string.Empty,
                FechaRegistro = System.DateTime.Now,
                Tipo = TipoGasto.CajaChicaOperativo,
                Estado = true
            };

            // The payment is always EFECTIVO in the base currency at rate 1, and a missing
            // reference is stored as a dash. Passing the session id links the withdrawal to the
            // open register shift.
            return await _finanzasCrudService.UpsertGastoAsync(
                gasto,
                null, // Sin pagos adicionales
                monto,
                "EFECTIVO",
                referencia?.Trim() ?? "-",
                nombreMonedaBase,
                1m, // Misma moneda base, tasa de cambio 1:1
                sesion.IdSesion);
        }

        public async Task<bool> AnularGastoPosAsync(int idGasto)
        {
            return await _finanzasCrudService.DeleteGastoAsync(idGasto);
        }
    }
}
