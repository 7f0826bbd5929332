/*
 * Extends the StoreLogic dashboard contract, so implementers must also provide its members, and
 * adds one obsolete method returning dashboard metrics for a start and end date.
 */
using OBBETIX.Desktop.Models.Reportes;

namespace OBBETIX.Desktop.Services.Reportes;

public interface IDashboardService : OBBETIX.StoreLogic.Services.Reportes.IDashboardService
{
    /// <summary>
    /// Obtiene las métricas del dashboard.
    /// </summary>
    [Obsolete("Utilice los métodos especializados de OBBETIX.StoreLogic.Services.Reportes.IDashboardService")]
    Task<DashboardDataDTO> ObtenerMetricasDashboardAsync(DateTime fechaInicio, DateTime fechaFin);
}
