/*
 * Stores and reads partners, capital contributions, dividend decrees, dividend payments and a
 * per-company capital configuration through one injected EF Core context. Every write method
 * stages its change and then calls SaveChangesAsync, so each call is its own unit of work. Each
 * write returns the same instance it was given. Reads that need related rows load them with
 * Include, and list reads apply their optional filters before sorting. The configuration getter is
 * the one read that may also insert or rewrite data.
 */
using Microsoft.EntityFrameworkCore;
using ZenvaRa.Socios.Shared.Entities;
using ZenvaRa.Socios.Shared.Ports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenvaRa.Socios.Data.Data;

namespace ZenvaRa.Socios.Data.Repositories
{
    // SqliteSociosRepository.cs — Implementación de repositorio de Socios sobre SQLite usando EF Core (DbContext inyectado)
    public class SqliteSociosRepository: ISociosRepository
    {
        /// <summary>
        /// All methods share this context. Entities tracked during one call stay tracked for later
        /// calls made through the same context instance.
        /// </summary>
        private readonly SociosDbContext _context;

        public SqliteSociosRepository(SociosDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns the company's existing configuration, or creates one with fixed default amounts
        /// and account ids. Both branches leave config non-null, so callers never get null despite
        /// the nullable return type.
        /// </summary>
        public async Task<ConfiguracionCapitalSocial?> ObtenerOInicializarConfiguracionAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
        {
            // EF Core compares with C# null semantics, so a null idEmpresa matches a configuration
            // stored without a company rather than matching any row.
            var config = await _context.Configuraciones
                .FirstOrDefaultAsync(c => c.IdEmpresa == idEmpresa, cancellationToken);
            if (config is null)
            {
                // The default amounts agree with each other: 1000 shares at a nominal value of 100
                // give the subscribed capital of 100000.
                config = new ConfiguracionCapitalSocial
                {
                    IdEmpresa = idEmpresa,
                    CapitalSocialSuscrito = 100000m,
                    TotalAccionesEmitidas = 1000,
                    ValorNominalPorAccion = 100,
                    MonedaCodigo = "USD",
                    IdCuentaFinancieraCapitalSocial = 10,
                    IdCuentaFinancieraUtilidadesAcumuladas = 12,
                    IdCuentaFinancieraDividendosPorPagar = 6,
                    IdCuentaFinancieraRetencionesImpuesto = 7
                };
                _context.Configuraciones.Add(config);
                await _context.SaveChangesAsync(cancellationToken);
            }
            else
            {
                // MIGRACIÓN SUAVE: Si la configuración existía con valores por defecto antiguos (2, 4, 5, 6) o sin asignar,
                // los actualizamos a los nuevos IDs.
                bool changed = false;
                // Each account id is reset when it is zero, negative or equal to one specific
                // value. The four checks run independently, so several ids can change in one call.
                if (config.IdCuentaFinancieraCapitalSocial == 2 || config.IdCuentaFinancieraCapitalSocial <= 0) { config.IdCuentaFinancieraCapitalSocial = 10; changed = true; }
                if (config.IdCuentaFinancieraUtilidadesAcumuladas == 4 || config.IdCuentaFinancieraUtilidadesAcumuladas <= 0) { config.IdCuentaFinancieraUtilidadesAcumuladas = 12; changed = true; }
                if (config.IdCuentaFinancieraDividendosPorPagar == 5 || config.IdCuentaFinancieraDividendosPorPagar <= 0) { config.IdCuentaFinancieraDividendosPorPagar = 6; changed = true; }
                // The dividends check turns 5 into 6, while this check turns 6 into 7. So a stored
                // withholding id of 6 becomes 7, but a stored dividends id of 6 is left alone.
                if (config.IdCuentaFinancieraRetencionesImpuesto == 6 || config.IdCuentaFinancieraRetencionesImpuesto <= 0) { config.IdCuentaFinancieraRetencionesImpuesto = 7; changed = true; }

                // The save runs only when something changed, so an ordinary read does not issue a
                // write.
                if (changed)
                {
                    _context.Configuraciones.Update(config);
                    await _context.SaveChangesAsync(cancellationToken);
                }
            }
            return config;
        }

        /// <summary>
        /// Update marks the entity as modified, so all its columns are written back, not just the
        /// edited ones.
        /// </summary>
        public async Task<ConfiguracionCapitalSocial?> ActualizarConfiguracionAsync(ConfiguracionCapitalSocial config, CancellationToken cancellationToken = default)
        {
            _context.Configuraciones.Update(config);
            await _context.SaveChangesAsync(cancellationToken);
            return config;
        }

        /// <summary>
        /// Unlike the configuration lookup, a null idEmpresa here means no company filter at all.
        /// By default only active partners are returned, sorted by full name.
        /// </summary>
        public async Task<IReadOnlyList<Socio>> ObtenerSociosAsync(Guid? idEmpresa = null, bool soloActivos = true, CancellationToken cancellationToken = default)
        {
            var query = _context.Socios.AsQueryable();
            if (idEmpresa.HasValue) query = query.Where(s => s.IdEmpresa == idEmpresa.Value);
            if (soloActivos) query = query.Where(s => s.Activo);

            return await query.OrderBy(s => s.NombreCompleto).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Loads the partner together with its contributions and dividend payments, and returns
        /// null when no partner has that id.
        /// </summary>
        public async Task<Socio?> ObtenerSocioPorIdAsync(long idSocio, CancellationToken cancellationToken = default)
        {
            return await _context.Socios
                .Include(s => s.Aportes)
                .Include(s => s.PagosDividendos)
                .FirstOrDefaultAsync(s => s.IdSocio == idSocio, cancellationToken);
        }

        /// <summary>
        /// Add and save are paired, so after this returns the passed instance is tracked by the
        /// context and persisted.
        /// </summary>
        public async Task<Socio> CrearSocioAsync(Socio socio, CancellationToken cancellationToken = default)
        {
            _context.Socios.Add(socio);
            await _context.SaveChangesAsync(cancellationToken);
            return socio;
        }

        public async Task<Socio?> ActualizarSocioAsync(Socio socio, CancellationToken cancellationToken = default)
        {
            _context.Socios.Update(socio);
            await _context.SaveChangesAsync(cancellationToken);
            return socio;
        }

        public async Task<AporteCapital> RegistrarAporteAsync(AporteCapital aporte, CancellationToken cancellationToken = default)
        {
            _context.Aportes.Add(aporte);
            await _context.SaveChangesAsync(cancellationToken);
            return aporte;
        }

        public async Task<AporteCapital?> ObtenerAportePorIdAsync(long idAporte, CancellationToken cancellationToken = default)
        {
            return await _context.Aportes
                .Include(a => a.Socio)
                .FirstOrDefaultAsync(a => a.IdAporte == idAporte, cancellationToken);
        }

        /// <summary>
        /// Returns false without deleting anything when the id is unknown, and true once the row
        /// has been removed.
        /// </summary>
        public async Task<bool> EliminarAporteAsync(long idAporte, CancellationToken cancellationToken = default)
        {
            // FindAsync first looks among entities the context already tracks, and queries the
            // store only when none matches.
            var aporte = await _context.Aportes.FindAsync(new object[] { idAporte }, cancellationToken);
            if (aporte is null)
            {
                return false;
            }
            _context.Aportes.Remove(aporte);
            await _context.SaveChangesAsync(cancellationToken);
            return true;
        }

        public async Task<AporteCapital> ActualizarAporteAsync(AporteCapital aporte, CancellationToken cancellationToken = default)
        {
            _context.Aportes.Update(aporte);
            await _context.SaveChangesAsync(cancellationToken);
            return aporte;
        }

        /// <summary>
        /// Sorts newest first by UTC date. The related partner is not loaded here.
        /// </summary>
        public async Task<IReadOnlyList<AporteCapital>> ObtenerAportesPorSocioAsync(long idSocio, CancellationToken cancellationToken = default)
        {
            return await _context.Aportes
                .Where(a => a.IdSocio == idSocio)
                .OrderByDescending(a => a.FechaAporteUtc)
                .ToListAsync(cancellationToken);
        }

        public async Task<IReadOnlyList<AporteCapital>> ObtenerAportesAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
        {
            var query = _context.Aportes.Include(a => a.Socio).AsQueryable();
            // When a company is given, contributions with no partner cannot match it and are
            // excluded. With no company, every contribution is returned.
            if (idEmpresa.HasValue) query = query.Where(a => a.Socio != null && a.Socio.IdEmpresa == idEmpresa.Value);
            return await query.OrderByDescending(a => a.FechaAporteUtc).ToListAsync(cancellationToken);
        }

        public async Task<DecretoDividendo> CrearDecretoAsync(DecretoDividendo decreto, CancellationToken cancellationToken = default)
        {
            _context.Decretos.Add(decreto);
            await _context.SaveChangesAsync(cancellationToken);
            return decreto;
        }

        /// <summary>
        /// Also loads each payment's partner, so callers can list payees without further queries.
        /// </summary>
        public async Task<DecretoDividendo?> ObtenerDecretoPorIdAsync(long idDecreto, CancellationToken cancellationToken = default)
        {
            return await _context.Decretos
                .Include(d => d.Pagos)
                .ThenInclude(p => p.Socio)
                .FirstOrDefaultAsync(d => d.IdDecreto == idDecreto, cancellationToken);
        }

        /// <summary>
        /// Loads payments but not their partners, unlike the single-decree lookup.
        /// </summary>
        public async Task<IReadOnlyList<DecretoDividendo>> ObtenerDecretosAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
        {
            var query = _context.Decretos.Include(d => d.Pagos).AsQueryable();
            if (idEmpresa.HasValue) query = query.Where(d => d.IdEmpresa == idEmpresa.Value);
            return await query.OrderByDescending(d => d.FechaDecretoUtc).ToListAsync(cancellationToken);
        }

        public async Task<PagoDividendo> RegistrarPagoDividendoAsync(PagoDividendo pago, CancellationToken cancellationToken = default)
        {
            // A zero key marks a new payment, which is inserted and gets its key on save. Any
            // other key is sent as an update: a payment with id 42 overwrites row 42.
            if (pago.IdPagoDividendo == 0)
            {
                _context.PagosDividendos.Add(pago);
            }
            else
            {
                _context.PagosDividendos.Update(pago);
            }

            await _context.SaveChangesAsync(cancellationToken);
            return pago;
        }

        /// <summary>
        /// Payments come back in no particular order, each with its partner loaded.
        /// </summary>
        public async Task<IReadOnlyList<PagoDividendo>> ObtenerPagosPorDecretoAsync(long idDecreto, CancellationToken cancellationToken = default)
        {
            return await _context.PagosDividendos
                .Include(p => p.Socio)
                .Where(p => p.IdDecreto == idDecreto)
                .ToListAsync(cancellationToken);
        }
    }
}
