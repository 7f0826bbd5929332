/*
 * Lets EF Core design-time tools, such as migration commands, build the context against SQLite
 * without starting the application.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace ZenvaRa.Impuestos.Data
{
    internal sealed class ImpuestosDbContextFactory : IDesignTimeDbContextFactory<ImpuestosDbContext>
    {
        public ImpuestosDbContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<ImpuestosDbContext>();
            // The file sits at a fixed path in the temp folder, and args are ignored, so every
            // tool run uses the same database file.
            var dbPath = Path.Combine(Path.GetTempPath(), "zenvara_impuestos_design_time.db");
            optionsBuilder.UseSqlite($"Data Source={dbPath}");
            return new ImpuestosDbContext(optionsBuilder.Options);
        }
    }
}
