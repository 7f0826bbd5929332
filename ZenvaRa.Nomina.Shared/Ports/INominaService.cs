/*
 * Declares the application-level payroll operations, which take request records and return DTOs
 * instead of entities. Employees are created, updated, given a new base salary and toggled between
 * states. Novedades are listed, registered and deleted. Periods are generated, recalculated,
 * closed, paid or annulled. A separate month-based group finds or opens a period by year and
 * month, lists each employee's payroll for that month and pays single receipts.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Ports
{
    /// <summary>
    /// Puerto/Contrato de aplicación de Nómina: servicios para gestión de empleados, cálculo de nómina,
    /// amortización de préstamos, novedades y recibos de pago.
    /// </summary>
    public interface INominaService
    {
        // ── Empleados ────────────────────────────────────────────────────────────
        Task<List<EmpleadoDto>> ObtenerEmpleadosAsync(bool soloActivos = false);
        Task<EmpleadoDto?> ObtenerEmpleadoPorIdAsync(long idEmpleado);
        Task<EmpleadoDto> CrearEmpleadoAsync(RegistrarEmpleadoRequest request);
        Task<EmpleadoDto> ActualizarEmpleadoAsync(ActualizarEmpleadoRequest request);
        /// <summary>
        /// Returns a HistorialSalarioDto, so a base-salary change comes back to the caller as a
        /// salary-history entry.
        /// </summary>
        Task<HistorialSalarioDto> ModificarSalarioBaseAsync(AjustarSalarioRequest request);
        Task<List<HistorialSalarioDto>> ObtenerHistorialSalariosAsync(long idEmpleado);

        // ── Novedades Nómina ─────────────────────────────────────────────────────
        Task<List<NovedadNominaDto>> ObtenerNovedadesAsync(long? idPeriodo = null);
        Task<NovedadNominaDto> RegistrarNovedadAsync(RegistrarNovedadRequest request);
        Task EliminarNovedadAsync(long idNovedad);

        // ── Periodos ──────────────────────────────────────────────────────────────
        Task<List<PeriodoNominaDto>> ObtenerPeriodosAsync();
        Task<PeriodoNominaDto?> ObtenerPeriodoPorIdAsync(long idPeriodo);
        Task<PeriodoNominaDto> GenerarPeriodoNominaAsync(CrearPeriodoRequest request);
        /// <summary>
        /// Takes only the period id, so a recalculation needs no input from the caller beyond which
        /// period to use.
        /// </summary>
        Task<PeriodoNominaDto> RecalcularPeriodoAsync(long idPeriodo);
        Task<PeriodoNominaDto> CerrarPeriodoNominaAsync(CierrePeriodoRequest request);
        Task<PeriodoNominaDto> PagarPeriodoNominaAsync(PagarPeriodoRequest request);
        /// <summary>
        /// Like recalculation, annulment is requested by period id alone, with no request record.
        /// </summary>
        Task<PeriodoNominaDto> AnularPeriodoAsync(long idPeriodo);

        // ── Recibos Nómina ────────────────────────────────────────────────────────
        Task<List<ReciboNominaDto>> ObtenerRecibosPorPeriodoAsync(long idPeriodo);
        Task<ReciboNominaDto?> ObtenerReciboPorIdAsync(long idRecibo);

        // ── Gestión Mensual de Nómina (NOM-FE-021) ───────────────────────────────
        Task<PeriodoNominaDto?> ObtenerPeriodoPorMesAnoAsync(int anio, int mes);
        /// <summary>
        /// Unlike GenerarPeriodoNominaAsync, which takes a CrearPeriodoRequest, this opens a
        /// month's period from just the year and month.
        /// </summary>
        Task<PeriodoNominaDto> AbrirNominaMesAsync(int anio, int mes);
        Task<List<NominaEmpleadoMesDto>> ObtenerNominaMensualAsync(int anio, int mes);
        /// <summary>
        /// Pays one employee's receipt on its own, apart from PagarPeriodoNominaAsync, which acts
        /// on a whole period.
        /// </summary>
        Task<ReciboNominaDto> PagarReciboEmpleadoAsync(PagarReciboEmpleadoRequest request);

        // ── Toggle Estado Empleado ────────────────────────────────────────────────
        Task<EmpleadoDto> ToggleEstadoEmpleadoAsync(long idEmpleado);
    }
}
