/*
 * Optional date range and cash-session filter passed to detailed report queries.
 */
namespace ZenvaRa.Finanzas.Shared.DTOs;

public class FiltroReporteDto
{
    public DateTime? Desde { get; set; }
    public DateTime? Hasta { get; set; }
    public int? IdSesion { get; set; }
}
