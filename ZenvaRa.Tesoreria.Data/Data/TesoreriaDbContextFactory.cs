/*
 * Gives EF Core design-time tools, such as migrations, a TesoreriaDbContext backed by a SQLite
 * file in the temp directory; the args passed in are ignored.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using System.IO;

namespace ZenvaRa.Tesoreria.Data.Data;

internal sealed class TesoreriaDbContextFactory : IDesignTimeDbContextFactory<TesoreriaDbContext>
{
    public TesoreriaDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<TesoreriaDbContext>();
        // The fixed file name means every tool run reuses the same database file.
        var databasePath = Path.Combine(Path.GetTempPath(), "zenvara_tesoreria_design_time.db");

        optionsBuilder.UseSqlite($"Data Source={databasePath}");

        return new TesoreriaDbContext(optionsBuilder.Options);
    }
}
