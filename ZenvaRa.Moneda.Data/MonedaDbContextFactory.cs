/*
 * Lets EF design-time tools build the context against a SQLite file in the temp folder, without
 * the application's own startup.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace ZenvaRa.Moneda.Data;

internal sealed class MonedaDbContextFactory : IDesignTimeDbContextFactory<MonedaDbContext>
{
    public MonedaDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<MonedaDbContext>();
        // The fixed file name means repeated tool runs reuse the same temp database.
        var tempDbPath = Path.Combine(Path.GetTempPath(), "zenvara_moneda_design_time.db");
        optionsBuilder.UseSqlite($"Data Source={tempDbPath}");
        return new MonedaDbContext(optionsBuilder.Options);
    }
}
