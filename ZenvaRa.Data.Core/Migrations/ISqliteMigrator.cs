/*
 * Contract for bringing an EF Core context's SQLite database up to date, where dbPath names the
 * database file.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace ZenvaRa.Data.Core.Migrations;

public interface ISqliteMigrator
{
    Task MigrateAsync(DbContext context, string dbPath, CancellationToken cancellationToken = default);
}
