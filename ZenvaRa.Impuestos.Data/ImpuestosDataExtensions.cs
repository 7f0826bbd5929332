/*
 * Registers the tax data layer with dependency injection and lets the caller choose the database
 * provider through the options callback.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Impuestos.Data
{
    public static class ImpuestosDataExtensions
    {
        public static IServiceCollection AddImpuestosData(
            this IServiceCollection services,
            Action<DbContextOptionsBuilder> optionsAction)
        {
            services.AddDbContext<ImpuestosDbContext>(optionsAction);
            // Scoped, like the context's default lifetime under AddDbContext, so each request
            // scope gets its own instance.
            services.AddScoped<IImpuestosRepository, SqliteImpuestosRepository>();
            
            return services;
        }
    }
}
