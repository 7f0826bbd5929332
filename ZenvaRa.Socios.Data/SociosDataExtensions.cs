using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Socios.Shared.Entities;
using ZenvaRa.Socios.Shared.Ports;
using System;
using ZenvaRa.Socios.Data.Data;

namespace ZenvaRa.Socios.Data
{
    // JuntaGen_Socios_Data.cs — Extensiones de registro de dependencias (DI) para el módulo de Socios
    public static class SociosDataExtensions
    {
        /// <summary>
        /// Both the context and its options are scoped, so each scope gets a fresh options instance
        /// and the configure callback runs once per scope rather than once per application.
        /// </summary>
        public static IServiceCollection AddSociosData(this IServiceCollection services, Action<DbContextOptionsBuilder>? configure = null)
        {
            // El DbContext se inyectará directamente.
            services.AddDbContext<SociosDbContext>(options =>
            {
                // With no callback the options stay unconfigured and no database provider is
                // chosen here.
                configure?.Invoke(options);
            }, contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

            // Registra la implementación del repositorio que usa este DbContext.
            services.AddScoped<ISociosRepository, Repositories.SqliteSociosRepository>();
            return services;
        }
    }
}
