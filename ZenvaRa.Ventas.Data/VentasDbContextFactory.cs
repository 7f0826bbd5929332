/*
 * Creates a context for EF Core design-time tools such as migrations, using a SQLite file in the
 * system temp folder; the args parameter is ignored.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using ZenvaRa.Ventas.Data;

namespace ZenvaRa.Ventas.Data;

internal sealed class VentasDbContextFactory : IDesignTimeDbContextFactory<VentasDbContext>
{
    public VentasDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<VentasDbContext>();
        // Using the temp folder keeps the path independent of the directory the tools run from.
        var designDbPath = Path.Combine(Path.GetTempPath(), "zenvara_ventas_design_time.db");
        optionsBuilder.UseSqlite($"Data Source={designDbPath}");
        return new VentasDbContext(optionsBuilder.Options);
    }
}
