using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Logistica;
using ZenvaRa.Data.Core.Migrations;

namespace OBBETIX.StoreLogic.Data.Initialization;

/// <summary>
/// Inicializador e integrador de base de datos para OBBETIX aislado.
/// Ejecuta migraciones EF Core y configura SQLite en modo WAL con busy_timeout=5000.
/// </summary>
public class StoreDbInitializer : IStoreDbInitializer
{
    private readonly StoreDbContext _context;
    private readonly ISqliteMigrator _sqliteMigrator;
    private readonly ILogger<StoreDbInitializer> _logger;

    public StoreDbInitializer(
        StoreDbContext context,
        ISqliteMigrator sqliteMigrator,
        ILogger<StoreDbInitializer> logger)
    {
        _context = context;
        _sqliteMigrator = sqliteMigrator;
        _logger = logger;
    }

    /// <summary>
    /// dbPath is used only by the migrator and the log. The migrator call sits outside any try, so
    /// an exception there stops initialization before any seeding.
    /// </summary>
    public async Task InitializeAsync(string dbPath, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Iniciando proceso de inicialización y migración de base de datos Obbetix en: {DbPath}", dbPath);

        // 1. Ejecutar migraciones EF Core pendientes
        await _sqliteMigrator.MigrateAsync(_context, dbPath, cancellationToken);

        // 2. Configurar SQLite en modo WAL y busy_timeout
        try
        {
            // journal_mode=WAL is stored in the database file and persists. busy_timeout (wait up
            // to 5000 ms on a locked database before failing) and synchronous=NORMAL apply to the
            // connection that executes them.
            await _context.Database.ExecuteSqlRawAsync(
                "PRAGMA journal_mode = WAL; PRAGMA busy_timeout = 5000; PRAGMA synchronous = NORMAL;",
                cancellationToken);

            _logger.LogInformation("SQLite configurado en modo WAL con busy_timeout=5000ms.");
        }
        catch (Exception pragmaEx)
        {
            _logger.LogWarning(pragmaEx, "No se pudo habilitar PRAGMA journal_mode = WAL en la base de datos.");
        }

        // 3. Sembrar catálogos base iniciales si están vacíos
        await SembrarCatalogosBaseAsync(cancellationToken);

        // 4. Sanear datos de migración antiguos y correcciones estructurales
        await SanearDatosInicialesAsync(cancellationToken);

        _logger.LogInformation("Inicialización de base de datos Obbetix completada exitosamente.");
    }

    /// <summary>
    /// Each catalog is seeded only when its table has no rows, so a table with even one row is left
    /// as is and a rerun never duplicates entries. Both catalogs share one try, so an exception in
    /// the first skips the second.
    /// </summary>
    private async Task SembrarCatalogosBaseAsync(CancellationToken cancellationToken)
    {
        try
        {
            // 1. Catálogo de Tipos de Documento
            bool hayTiposDocumento = await _context.TiposDocumento.AnyAsync(cancellationToken);
            if (!hayTiposDocumento)
            {
                _logger.LogInformation("Sembrando catálogo inicial de Tipos de Documento...");

                // DateTime.Now is read once per element, in local time, so the six FechaRegistro
                // values can differ slightly.
                var tiposDocumentoBase = new[]
                {
                    new TipoDocumento { Nombre = "Factura", Descripcion = "Factura de venta o compra estándar", Estado = true, FechaRegistro = DateTime.Now },
                    new TipoDocumento { Nombre = "Boleta", Descripcion = "Boleta o comprobante simplificado", Estado = true, FechaRegistro = DateTime.Now },
                    new TipoDocumento { Nombre = "Ticket", Descripcion = "Ticket de venta rápida de mostrador POS", Estado = true, FechaRegistro = DateTime.Now },
                    new TipoDocumento { Nombre = "Nota de Venta", Descripcion = "Nota de venta o soporte comercial", Estado = true, FechaRegistro = DateTime.Now },
                    new TipoDocumento { Nombre = "Remisión", Descripcion = "Documento de remisión o traslado", Estado = true, FechaRegistro = DateTime.Now },
                    new TipoDocumento { Nombre = "Nota de Crédito", Descripcion = "Nota de crédito o ajuste", Estado = true, FechaRegistro = DateTime.Now }
                };

                await _context.TiposDocumento.AddRangeAsync(tiposDocumentoBase, cancellationToken);
                // Saving once per catalog commits the document types even if the expense
                // categories fail afterwards.
                await _context.SaveChangesAsync(cancellationToken);

                _logger.LogInformation("Catálogo de Tipos de Documento sembrado con éxito.");
            }

            // 2. Catálogo de Categorías de Gasto
            bool hayCategoriasGasto = await _context.CategoriasGastos.AnyAsync(cancellationToken);
            if (!hayCategoriasGasto)
            {
                _logger.LogInformation("Sembrando catálogo inicial de Categorías de Gasto...");

                // Only the first two categories are fixed expenses; the other eight are variable.
                // No FechaRegistro is set here.
                var categoriasGastoBase = new[]
                {
                    new CategoriaGasto { Nombre = "Servicios Públicos", EsGastoFijo = true, Estado = true },
                    new CategoriaGasto { Nombre = "Arriendo / Alquiler", EsGastoFijo = true, Estado = true },
                    new CategoriaGasto { Nombre = "Mantenimiento", EsGastoFijo = false, Estado = true },
                    new CategoriaGasto { Nombre = "Movilidad / Viáticos", EsGastoFijo = false, Estado = true },
                    new CategoriaGasto { Nombre = "Papelería / Suministros", EsGastoFijo = false, Estado = true },
                    new CategoriaGasto { Nombre = "Marketing / Publicidad", EsGastoFijo = false, Estado = true },
                    new CategoriaGasto { Nombre = "Aduanas / Desaduanaje", EsGastoFijo = false, Estado = true },
                    new CategoriaGasto { Nombre = "Fletes / Logística", EsGastoFijo = false, Estado = true },
                    new CategoriaGasto { Nombre = "Caleteros / Descarga", EsGastoFijo = false, Estado = true },
                    new CategoriaGasto { Nombre = "Otros Gastos Operativos", EsGastoFijo = false, Estado = true }
                };

                await _context.CategoriasGastos.AddRangeAsync(categoriasGastoBase, cancellationToken);
                await _context.SaveChangesAsync(cancellationToken);

                _logger.LogInformation("Catálogo de Categorías de Gasto sembrado con éxito.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Advertencia al sembrar catálogo de Tipos de Documento.");
        }
    }

    /// <summary>
    /// Runs on every start, so each statement must tolerate an already fixed database. The updates
    /// rewrite the same values, the column additions fail harmlessly once the column exists, and
    /// the delete finds its rows only once.
    /// </summary>
    private async Task SanearDatosInicialesAsync(CancellationToken cancellationToken)
    {
        // Roles whose Descripcion contains "Admin" are flagged. SQLite's LIKE ignores ASCII case,
        // so "administrador" matches too, and no role is ever unflagged here. The user update
        // makes IdUsuario 1 the only super admin and clears the flag on every other user on each
        // run. A failure in either statement jumps to the outer catch and skips the remaining
        // steps.
        try
        {
            // 1. Marcar roles de administración como administradores por defecto
            await _context.Database.ExecuteSqlRawAsync(
                "UPDATE Roles SET EsAdministrador = 1 WHERE Descripcion LIKE '%Admin%';",
                cancellationToken);

            // 2. Marcar SuperAdministrador por defecto (IdUsuario = 1)
            await _context.Database.ExecuteSqlRawAsync(
                @"
                UPDATE Usuarios SET EsSuperAdmin = 1 WHERE IdUsuario = 1;
                UPDATE Usuarios SET EsSuperAdmin = 0 WHERE IdUsuario > 1;
            ",
                cancellationToken);

            // 2.5 Agregar columna TipoFormulaMargenDefault si no existe
            try
            {
                // SQLite has no ADD COLUMN IF NOT EXISTS, so the empty catch swallows the
                // duplicate-column error on later runs, along with any other error. NOT NULL needs
                // the DEFAULT 1 to fill rows that already exist.
                await _context.Database.ExecuteSqlRawAsync(
                    "ALTER TABLE ConfiguracionesImpresoras ADD COLUMN TipoFormulaMargenDefault INTEGER NOT NULL DEFAULT 1;",
                    cancellationToken);
            }
            catch
            {
            }

            // 2.6 Agregar columna TipoFormulaMargen a PresentacionesProductos si no existe
            try
            {
                // This follows the same pattern as the printer column: the column is added once,
                // existing rows get 1, and the error on later runs is ignored.
                await _context.Database.ExecuteSqlRawAsync(
                    "ALTER TABLE PresentacionesProductos ADD COLUMN TipoFormulaMargen INTEGER NOT NULL DEFAULT 1;",
                    cancellationToken);
            }
            catch
            {
            }

            // 3. Limpiar forma de pago legada "Crédito"
            try
            {
                // Removes only payment forms named crédito or credito that no DetallesMovimiento
                // row references. SQLite's LOWER folds ASCII letters only, so "Credito" becomes
                // "credito" and matches, while "CRÉDITO" becomes "crÉdito" and does not.
                await _context.Database.ExecuteSqlRawAsync(
                    "DELETE FROM FormasPago WHERE LOWER(Nombre) IN ('crédito', 'credito') AND NOT EXISTS (SELECT 1 FROM DetallesMovimiento dm WHERE dm.IdFormaPago = FormasPago.IdFormaPago);",
                    cancellationToken);
            }
            catch
            {
            }
        }
        catch (Exception ex)
        {
            // The failure is logged as a warning only, and InitializeAsync still logs completion
            // afterwards.
            _logger.LogWarning(ex, "Advertencia durante el saneamiento inicial de datos.");
        }
    }
}
