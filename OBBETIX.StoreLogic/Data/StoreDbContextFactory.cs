using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace OBBETIX.StoreLogic.Data;

/// <summary>
/// Constructor de contexto EF Core durante el diseño en tiempo de diseño (dotnet ef migrations add).
/// </summary>
internal sealed class StoreDbContextFactory : IDesignTimeDbContextFactory<StoreDbContext>
{
    /// <summary>
    /// Design-time only: points to a database in the temp folder, so tooling never opens the
    /// store's real database.
    /// </summary>
    public StoreDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<StoreDbContext>();
        var tempPath = Path.Combine(Path.GetTempPath(), "obbetix_design_time.db");
        optionsBuilder.UseSqlite($"Data Source={tempPath}");
        return new StoreDbContext(optionsBuilder.Options);
    }
}
