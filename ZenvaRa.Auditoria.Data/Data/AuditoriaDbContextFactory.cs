/*
 * Gives EF Core design-time tools an AuditoriaDbContext backed by a SQLite file in the system temp
 * folder, so migrations can be built without any application configuration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace ZenvaRa.Auditoria.Data.Data;

internal sealed class AuditoriaDbContextFactory : IDesignTimeDbContextFactory<AuditoriaDbContext>
{
    public AuditoriaDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<AuditoriaDbContext>();

        var tempDbPath = Path.Combine(Path.GetTempPath(), "zenvara_auditoria_design_time.db");
        optionsBuilder.UseSqlite($"Data Source={tempDbPath}");

        return new AuditoriaDbContext(optionsBuilder.Options);
    }
}
