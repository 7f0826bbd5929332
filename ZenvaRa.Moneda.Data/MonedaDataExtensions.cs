using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Moneda.Data.Repositories; 
using ZenvaRa.Moneda.Shared.Ports;
using System;

namespace ZenvaRa.Moneda.Data
{
    public static class MonedaDataExtensions
    {
        /// <summary>
        /// The caller supplies the provider setup through options. Both the context and its options
        /// are scoped, so each scope gets its own context.
        /// </summary>
        public static IServiceCollection AddMonedaData(this IServiceCollection services, Action<DbContextOptionsBuilder> options)
        {
            // 1. Registro de EF Core.
            services.AddDbContext<MonedaDbContext>(options, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            // 2. Registro del repositorio concreto usando PORTS Y ADAPTERS (Inversión de Dependencias):
            // Le decimos a la Web: "Cuando alguien pida la interfaz IMonedaRepository (Port Out), entrégale 
            // una instancia de nuestra clase EfMonedaRepository (el Adapter concreto)".
            services.AddScoped<IMonedaRepository, EfMonedaRepository>();

            // Returns the same collection so calls can be chained.
            return services;
        }
    }
}
