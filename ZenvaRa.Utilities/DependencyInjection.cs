/*
 * Registers the Excel exporter and the thermal ticket builder in the container, and returns the
 * collection so calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Utilities.Excel;
using ZenvaRa.Utilities.Printing;

namespace ZenvaRa.Utilities;

public static class DependencyInjection
{
    public static IServiceCollection AddZenvaRaUtilities(this IServiceCollection services)
    {
        services.AddSingleton<IExcelExportService, ExcelExportService>();

        // Transient registration gives each resolution its own builder and buffer, so separate
        // consumers don't share ticket bytes.
        services.AddTransient<IThermalTicketBuilder, ThermalTicketBuilder>();

        return services;
    }
}
