using System.Threading;
using System.Threading.Tasks;

namespace OBBETIX.StoreLogic.Data.Initialization;

/// <summary>
/// Implementations must finish before the store database is used, since they apply migrations.
/// </summary>
public interface IStoreDbInitializer
{
    /// <summary>
    /// Ejecuta migraciones EF Core y configura SQLite en modo WAL.
    /// </summary>
    Task InitializeAsync(string dbPath, CancellationToken cancellationToken = default);
}
