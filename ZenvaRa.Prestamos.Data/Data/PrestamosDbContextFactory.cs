using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System.IO;

namespace ZenvaRa.Prestamos.Data.Data;

/// <summary>
/// Fábrica de diseño-time usada únicamente por las herramientas dotnet-ef para generar y aplicar migraciones.
/// No registrar como servicio DI.
/// </summary>
internal sealed class PrestamosDbContextFactory : IDesignTimeDbContextFactory<PrestamosDbContext>
{
    /// <summary>
    /// The args are ignored. Every tooling run uses the same SQLite file.
    /// </summary>
    public PrestamosDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<PrestamosDbContext>();

        // Base temporal exclusiva para la generación de migraciones; no afecta ninguna base de datos de producción.
        var tempDbPath = Path.Combine(Path.GetTempPath(), "zenvara_prestamos_design_time.db");
        // The file has a fixed name in the user's temp folder, so it persists between runs and is
        // shared by every tooling invocation on the machine.
        optionsBuilder.UseSqlite($"Data Source={tempDbPath}");

        return new PrestamosDbContext(optionsBuilder.Options);
    }
}
