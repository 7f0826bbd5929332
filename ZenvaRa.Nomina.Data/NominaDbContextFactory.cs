/*
 * EF Core design-time tools, such as migrations, use this factory to build the context without the
 * application's service setup, pointing it at a SQLite file in the temp folder.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace ZenvaRa.Nomina.Data;

internal sealed class NominaDbContextFactory : IDesignTimeDbContextFactory<NominaDbContext>
{
    public NominaDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<NominaDbContext>();
        var dbPath = Path.Combine(Path.GetTempPath(), "zenvara_nomina_design_time.db");
        optionsBuilder.UseSqlite($"Data Source={dbPath}");
        return new NominaDbContext(optionsBuilder.Options);
    }
}
