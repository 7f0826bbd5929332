/*
 * Declares the asynchronous persistence contract for the payroll domain: employees, their labor
 * contract, salary history, payroll events (novedades), payroll periods, receipts and severance
 * settlements. Every member returns a Task, so callers must await each call. Lookups by id or
 * document return nullable entities. Receipts are written in bulk per period, while the other
 * entities use separate Add and Update members.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using ZenvaRa.Nomina.Shared.Entities;

namespace ZenvaRa.Nomina.Shared.Ports
{
    /// <summary>
    /// Contrato para persistencia de Empleados, Contratos, Historial, Novedades, Periodos y Recibos.
    /// </summary>
    public interface INominaRepository
    {
        // Empleados
        Task<List<Empleado>> GetEmpleadosAsync(bool soloActivos = false);
        /// <summary>
        /// The nullable return lets a lookup with no match come back as null, so callers must check
        /// it before use.
        /// </summary>
        Task<Empleado?> GetEmpleadoByIdAsync(long idEmpleado);
        Task<Empleado?> GetEmpleadoByDocumentoAsync(string documento);
        Task<Empleado> AddEmpleadoAsync(Empleado empleado);
        Task<Empleado> UpdateEmpleadoAsync(Empleado empleado);

        // Contratos
        Task<ContratoLaboral?> GetContratoByEmpleadoIdAsync(long idEmpleado);
        /// <summary>
        /// A single Save member handles the contract, unlike the separate Add and Update pairs used
        /// for employees and periods.
        /// </summary>
        Task<ContratoLaboral> SaveContratoAsync(ContratoLaboral contrato);

        // Historial Salario
        Task<List<HistorialSalario>> GetHistorialSalariosAsync(long idEmpleado);
        Task<HistorialSalario> AddHistorialSalarioAsync(HistorialSalario historial);

        // Novedades
        Task<List<NovedadNomina>> GetNovedadesByPeriodoAsync(long idPeriodo);
        /// <summary>
        /// Filters by employee id, while GetNovedadesByPeriodoAsync filters by period id.
        /// </summary>
        Task<List<NovedadNomina>> GetNovedadesPendientesAsync(long idEmpleado);
        Task<List<NovedadNomina>> GetAllNovedadesAsync();
        Task<NovedadNomina> AddNovedadAsync(NovedadNomina novedad);
        Task<NovedadNomina> UpdateNovedadAsync(NovedadNomina novedad);
        Task DeleteNovedadAsync(long idNovedad);

        // Periodos
        Task<List<PeriodoNomina>> GetPeriodosAsync();
        Task<PeriodoNomina?> GetPeriodoByIdAsync(long idPeriodo);
        Task<PeriodoNomina> AddPeriodoAsync(PeriodoNomina periodo);
        Task<PeriodoNomina> UpdatePeriodoAsync(PeriodoNomina periodo);

        // Recibos
        Task<List<ReciboNomina>> GetRecibosByPeriodoAsync(long idPeriodo);
        Task<ReciboNomina?> GetReciboByIdAsync(long idRecibo);
        Task<ReciboNomina> UpdateReciboAsync(ReciboNomina recibo);
        /// <summary>
        /// Takes the period id together with the receipt collection, so a period's whole receipt
        /// set is persisted in one call.
        /// </summary>
        Task SaveRecibosAsync(long idPeriodo, IEnumerable<ReciboNomina> recibos);
        /// <summary>
        /// Severance settlements are persisted through this same repository; they have Add and
        /// Update members but no delete member.
        /// </summary>
        Task<List<LiquidacionFiniquito>> GetLiquidacionesAsync();
        Task<LiquidacionFiniquito?> GetLiquidacionByIdAsync(long idLiquidacion);
        Task<LiquidacionFiniquito> AddLiquidacionAsync(LiquidacionFiniquito liquidacion);
        Task<LiquidacionFiniquito> UpdateLiquidacionAsync(LiquidacionFiniquito liquidacion);
    }
}
