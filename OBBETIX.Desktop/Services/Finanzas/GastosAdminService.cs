/*
 * Serves the administrative expense screens. It reads the expense listing from the finance CRUD
 * service and filters and sorts it in memory. Before a save it forces the administrative expense
 * type, then delegates to the same service. Deletions pass straight through, and the company cash
 * account comes from treasury. The class holds no state beyond the two injected services, and its
 * calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBBETIX.Desktop.Models.Finanzas;
using OBBETIX.StoreLogic.Entities.Finanzas;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace OBBETIX.Desktop.Services.Finanzas
{
    /// <summary>
    /// Implementación de <see cref="IGastosAdminService"/> que coordina el contexto de la web de administración.
    /// </summary>
    public class GastosAdminService : IGastosAdminService
    {
        private readonly IFinanzasCrudService _finanzasCrudService;
        private readonly ITesoreriaService _tesoreriaService;

        public GastosAdminService(
            IFinanzasCrudService finanzasCrudService,
            ITesoreriaService tesoreriaService)
        {
            _finanzasCrudService = finanzasCrudService;
            _tesoreriaService = tesoreriaService;
        }

        /// <summary>
        /// All expenses are loaded first and then filtered in memory, so the whole listing is read
        /// on every call. Each filter is optional and they combine with AND. The date bounds
        /// compare calendar dates only, so desde and hasta are both inclusive: a hasta of 5 March
        /// at 09:00 still keeps an expense dated 5 March at 18:00. The result is ordered newest
        /// first.
        /// </summary>
        public async Task<List<GastoListadoDto>> ObtenerGastosAsync(TipoGasto? filtroTipo = null, DateTime? desde = null, DateTime? hasta = null)
        {
            var gastos = await _finanzasCrudService.GetGastosListadoAsync();
            var query = gastos.AsEnumerable();

            if (filtroTipo.HasValue)
            {
                query = query.Where(g => g.TipoGasto == filtroTipo.Value);
            }

            if (desde.HasValue)
            {
                query = query.Where(g => g.Fecha.Date >= desde.Value.Date);
            }

            if (hasta.HasValue)
            {
                query = query.Where(g => g.Fecha.Date <= hasta.Value.Date);
            }

            return query.OrderByDescending(g => g.Fecha).ToList();
        }

        public async Task<List<int>> ObtenerAniosAsync()
        {
            return await _finanzasCrudService.GetAniosConGastosAsync();
        }

        public async Task<int> RegistrarGastoAdminAsync(
            Gasto gasto,
            List<ZenvaRa.Finanzas.Shared.DTOs.MovimientoPagoItem> pagos,
            decimal monto,
            string formaPagoNombre,
            string referencia,
            string moneda,
            decimal tasaCambio)
        {
            // Whatever type the caller set is overwritten, so every expense saved here is
            // administrative. An unset (default) registration date becomes the local current time,
            // while a date that is already set is kept when the entity is saved again.
            gasto.Tipo = TipoGasto.AdministrativoOCompras;
            gasto.FechaRegistro = gasto.FechaRegistro != default ? gasto.FechaRegistro : DateTime.Now;

            // The payment lines, amount, payment form, reference, currency and rate go to the
            // upsert unchanged, and its int result is returned as is.
            return await _finanzasCrudService.UpsertGastoAsync(
                gasto,
                pagos,
                monto,
                formaPagoNombre,
                referencia,
                moneda,
                tasaCambio);
        }

        public async Task<bool> AnularGastoAdminAsync(int idGasto)
        {
            return await _finanzasCrudService.DeleteGastoAsync(idGasto);
        }

        /// <summary>
        /// Obtiene la cuenta EFECTIVO-EMPRESA de tesorería, asegurando que exista.
        /// </summary>
        public async Task<CuentaBancariaDto> ObtenerCuentaEfectivoEmpresaAsync()
        {
            return await _tesoreriaService.ObtenerOAsegurarCuentaEfectivoEmpresaAsync();
        }
    }
}
