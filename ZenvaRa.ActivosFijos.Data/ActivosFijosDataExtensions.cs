using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ZenvaRa.ActivosFijos.Data.Data;
using ZenvaRa.ActivosFijos.Data.Repositories;
using ZenvaRa.ActivosFijos.Shared.Ports;

namespace ZenvaRa.ActivosFijos.Data;

/// <summary>
/// Extensiones de inyección de dependencias para la capa de Data de Activos Fijos.
/// </summary>
public static class ActivosFijosDataExtensions
{
    /// <summary>
    /// Registra el repositorio y el DbContext de SQLite para Activos Fijos.
    /// </summary>
    /// <param name="services">Colección de servicios del host.</param>
    /// <param name="configure">Provider opcional para configurar el DbContext.</param>
    /// <returns>La colección de servicios para encadenado.</returns>
    public static IServiceCollection AddActivosFijosData(this IServiceCollection services, Action<DbContextOptionsBuilder>? configure = null)
    {
        // The DbContext gets no provider unless the caller's configure action sets one; with
        // configure null, options stay empty and resolving the context fails when it is first
        // used.
        services.AddDbContext<ActivosFijosDbContext>(options =>
        {
            configure?.Invoke(options);
        });

        // Scoped so each request shares one repository with its scoped DbContext; a longer
        // lifetime would hold the context past its scope.
        services.AddScoped<IActivosFijosRepository, SqliteActivosFijosRepository>();
        return services;
    }
}
