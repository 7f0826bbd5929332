/*
 * Declares the dashboard queries. All of them except the alerts take a start and end date, and
 * product profitability also takes a top count defaulting to 5. None of them accepts a
 * cancellation token.
 */
using System;
using System.Threading.Tasks;
using OBBETIX.StoreLogic.DTOs.Reportes.Dashboard;

namespace OBBETIX.StoreLogic.Services.Reportes;

public interface IDashboardService
{
    Task<DashboardSemáforoDTO> ObtenerSemaforoAsync(DateTime inicio, DateTime fin);
    Task<DashboardCascadaRentabilidadDTO> ObtenerCascadaRentabilidadAsync(DateTime inicio, DateTime fin);
    Task<DashboardFlujoCajaDTO> ObtenerFlujoCajaAsync(DateTime inicio, DateTime fin);
    Task<DashboardRentabilidadProductoDTO> ObtenerRentabilidadProductosAsync(DateTime inicio, DateTime fin, int top = 5);
    Task<DashboardFugasCapitalDTO> ObtenerFugasCapitalAsync(DateTime inicio, DateTime fin);
    Task<DashboardAlertasAccionablesDTO> ObtenerAlertasAccionablesAsync();
}
