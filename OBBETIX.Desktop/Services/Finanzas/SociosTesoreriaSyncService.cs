/*
 * Copies bank capital contributions from the Socios database into the Tesoreria database as income
 * movements, after patching both schemas. The schema steps and a legacy type correction each run
 * in their own try block, and their errors are swallowed. Each contribution is then matched
 * against existing income movements. Each unmatched one gets a new movement on a chosen account,
 * and that account id is written back onto the contribution. Both contexts are saved only if
 * something was added, and any failure in the main body is logged, not thrown.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZenvaRa.Tesoreria.Data.Data;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Socios.Data.Data;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace OBBETIX.Desktop.Services.Finanzas
{
    public static class SociosTesoreriaSyncService
    {
        public static async Task SincronizarAportesConTesoreriaAsync(
            SociosDbContext sociosDb,
            TesoreriaDbContext tesoreriaDb,
            ILogger? logger = null)
        {
            try
            {
                // 1. Asegurar esquema de base de datos (por si acaso)
                try
                {
                    // Any error here is ignored and the sync continues. The column comes with the
                    // Socios migration, so it is added only to a table that lacks it.
                    var columnas = await sociosDb.Database
                        .SqlQueryRaw<int>("SELECT COUNT(*) AS \"Value\" FROM pragma_table_info('AportesCapital') WHERE name = 'IdCuentaBancariaDestino'")
                        .SingleAsync();
                    if (columnas == 0)
                        await sociosDb.Database.ExecuteSqlRawAsync("ALTER TABLE AportesCapital ADD COLUMN IdCuentaBancariaDestino INTEGER NULL;");
                }
                catch {}

                try
                {
                    // Creates the Socios migration history table if it is missing and records that
                    // migration entry as applied. INSERT OR IGNORE keeps reruns from failing on
                    // the primary key.
                    await sociosDb.Database.ExecuteSqlRawAsync(
                        "CREATE TABLE IF NOT EXISTS \"__EFMigrationsHistory_Socios\" (\"MigrationId\" TEXT NOT NULL CONSTRAINT \"PK___EFMigrationsHistory_Socios\" PRIMARY KEY, \"ProductVersion\" TEXT NOT NULL);");
                    
                    await sociosDb.Database.ExecuteSqlRawAsync(
                        "INSERT OR IGNORE INTO \"__EFMigrationsHistory_Socios\" (\"MigrationId\", \"ProductVersion\") VALUES ('20260928130509_AgregarIdCuentaBancariaDestinoAporte', '10.0.12');");
                }
                catch {}

                // 2. Corregir el Tipo de Movimiento de legado (1: TransferenciaEntreCuentas a 0: Ingreso)
                try
                {
                    // Only type 1 rows whose concept contains the phrase used in the concepts
                    // built below are rewritten; other type 1 movements are left untouched.
                    await tesoreriaDb.Database.ExecuteSqlRawAsync(
                        "UPDATE MovimientosTesoreria SET Tipo = 0 WHERE Tipo = 1 AND Concepto LIKE '%Aporte de Capital%';");
                }
                catch {}

                // Cargas en memoria con AsNoTracking para evitar colisiones en el Trackeador de EF Core
                var cuentas = await tesoreriaDb.Cuentas.AsNoTracking().ToListAsync();
                // With no treasury accounts there is nowhere to post, so the sync stops without
                // saving anything.
                if (!cuentas.Any()) return;

                // Unlike the accounts, contributions are loaded with tracking, because the loop
                // writes IdCuentaBancariaDestino back to them and the sociosDb save persists that
                // change.
                var aportesBanco = await sociosDb.Aportes
                    .Where(a => a.TipoAporte == ZenvaRa.Socios.Shared.Enums.TipoAporteCapital.Banco)
                    .ToListAsync();

                if (!aportesBanco.Any()) return;

                // Only income movements are compared, which is why step 2 first turns the legacy
                // type 1 rows into income. Otherwise those rows would not match and their
                // contributions would get a second movement.
                var movimientosExistentes = await tesoreriaDb.Movimientos
                    .Where(m => m.Tipo == TipoMovimientoTesoreria.Ingreso)
                    .ToListAsync();

                var sincronizados = 0;

                foreach (var aporte in aportesBanco)
                {
                    // This is one lookup per contribution. A missing partner falls back to a
                    // "Socio #id" label. The name is part of the match for contributions without a
                    // reference, so it must equal the name used when the movement was created.
                    var socio = await sociosDb.Socios.FindAsync(aporte.IdSocio);
                    var nombreSocio = socio?.NombreCompleto ?? $"Socio #{aporte.IdSocio}";

                    // Verificar si ya existe el movimiento en tesorería
                    bool existe = aporte.IdMovimientoFinanzasRef.HasValue
                        ? movimientosExistentes.Any(m => m.IdMovimientoFinanzasRef == aporte.IdMovimientoFinanzasRef.Value)
                        : movimientosExistentes.Any(m => m.IdMovimientoFinanzasRef == null &&
                            m.FechaOperacion == aporte.FechaAporteUtc &&
                            m.Monto == aporte.Monto &&
                            m.ReferenciaBancaria == aporte.NumeroActaAsamblea &&
                            m.BeneficiarioOrdenante == nombreSocio);

                    // Contributions with an IdMovimientoFinanzasRef match by that reference. Those
                    // without one match by date, amount, minutes number and partner name.
                    if (existe) continue;

                    // The account is chosen in order: first the stored destination id, then an
                    // account whose number or bank name appears in the in-kind description, and
                    // finally the first account loaded.
                    CuentaBancaria? cuentaDestino = null;
                    if (aporte.IdCuentaBancariaDestino.HasValue)
                    {
                        cuentaDestino = cuentas.FirstOrDefault(c => c.IdCuenta == aporte.IdCuentaBancariaDestino.Value);
                    }

                    if (cuentaDestino == null && !string.IsNullOrWhiteSpace(aporte.DescripcionBienEspecie))
                    {
                        // Intentar buscar por nombre o número de cuenta en la descripción de la especie
                        cuentaDestino = cuentas.FirstOrDefault(c => 
                            aporte.DescripcionBienEspecie.Contains(c.NumeroCuenta) || 
                            aporte.DescripcionBienEspecie.Contains(c.Banco));
                    }

                    if (cuentaDestino == null)
                    {
                        cuentaDestino = cuentas.FirstOrDefault();
                    }

                    if (cuentaDestino == null) continue;

                    // The movement reuses the contribution's currency, rate and base amount as
                    // stored and starts unreconciled. Its concept contains the phrase that step 2
                    // looks for.
                    var movimiento = new MovimientoTesoreria
                    {
                        IdCuenta = cuentaDestino.IdCuenta,
                        FechaOperacion = aporte.FechaAporteUtc,
                        Tipo = TipoMovimientoTesoreria.Ingreso,
                        Monto = aporte.Monto,
                        Moneda = aporte.MonedaCodigo,
                        TasaCambio = aporte.TasaCambio,
                        MontoBase = aporte.MontoBase,
                        ReferenciaBancaria = aporte.NumeroActaAsamblea,
                        BeneficiarioOrdenante = nombreSocio,
                        Concepto = $"Aporte de Capital - Socio: {nombreSocio} (Acta: {aporte.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = aporte.IdMovimientoFinanzasRef,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };

                    tesoreriaDb.Movimientos.Add(movimiento);
                    // Adding the new movement to the in-memory list lets later contributions in
                    // the same run match against it before anything is saved.
                    movimientosExistentes.Add(movimiento);

                    // Actualizar el Id en SociosDbContext si no estaba asignado
                    if (aporte.IdCuentaBancariaDestino != cuentaDestino.IdCuenta)
                    {
                        // Setting the id on a tracked contribution is the change the sociosDb save
                        // persists; when the id already matched, that entity is left unchanged.
                        aporte.IdCuentaBancariaDestino = cuentaDestino.IdCuenta;
                    }

                    sincronizados++;
                }

                if (sincronizados > 0)
                {
                    // Tesoreria is saved before Socios; when no movement was added, neither
                    // context is saved.
                    await tesoreriaDb.SaveChangesAsync();
                    await sociosDb.SaveChangesAsync();
                    logger?.LogInformation("Sincronizados {Total} aportes de capital bancarizados hacia Tesorería.", sincronizados);
                }
            }
            catch (Exception ex)
            {
                // Errors from loading, matching or either save end up here and are only logged, so
                // callers never see an exception; with a null logger nothing is recorded.
                logger?.LogError(ex, "Error al sincronizar aportes de capital con Tesorería: {Mensaje}", ex.Message);
            }
        }
    }
}
