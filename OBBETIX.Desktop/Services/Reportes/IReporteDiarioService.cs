/*
 * Declares one asynchronous operation that builds the consolidated report for a single date.
 */
using OBBETIX.Desktop.Models.Reportes;

namespace OBBETIX.Desktop.Services.Reportes;

public interface IReporteDiarioService
{
    Task<ReporteDiarioConsolidadoDTO> GenerarReporteDiarioAsync(DateTime fecha);
}
