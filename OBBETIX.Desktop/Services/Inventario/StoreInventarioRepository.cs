/*
 * Stores inventory loss records for the shared inventory port in the local StoreDbContext,
 * translating between StoreLogic entities and the shared ZenvaRa entities. The stored status is a
 * string, REGISTRADA or ANULADA, exposed as a bool in which anything other than ANULADA counts as
 * active. Creating an active loss subtracts each detail's Cantidad from the product's StockActual,
 * and toggling the status later gives those units back or takes them again, each inside a database
 * transaction. A loss can be annulled only on the day it was registered.
 */
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Inventario;
using ZenvaRa.Inventario.Shared.DTOs;
using EntidadesPerdida = ZenvaRa.Inventario.Shared.Entities.PerdidaProducto;
using EntidadesDetalle = ZenvaRa.Inventario.Shared.Entities.DetallePerdidaProducto;
using PortalInventario = ZenvaRa.Inventario.Shared.Ports.IInventarioRepository;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace OBBETIX.Desktop.Services.Inventario;

/// <summary>
/// Implementación concreta de <see cref="PortalInventario"/> sobre la base de datos local de StoreLogic.
/// </summary>
public class StoreInventarioRepository : PortalInventario
{
    private readonly StoreDbContext _db;

    public StoreInventarioRepository(StoreDbContext db)
    {
        _db = db;
    }

    private const string Anulada = "ANULADA";
    private const string Registrada = "REGISTRADA";

    // =========================================================================
    // OPERACIONES DE STORELOGIC (EF CORE)
    // =========================================================================

    public async Task<List<EntidadesPerdida>> ObtenerPerdidasAsync(FiltroPerdidasDto filtro, CancellationToken ct = default)
    {
        // Details are loaded with the header because Mapear copies them. Both date bounds are
        // inclusive and compare full date-time values.
        IQueryable<PerdidaProducto> query = _db.PerdidasProductos.AsNoTracking()
            .Include(p => p.Detalles);

        if (filtro.SoloActivas)
        {
            query = query.Where(p => p.Estado != Anulada);
        }

        if (filtro.Desde is not null)
        {
            query = query.Where(p => p.FechaRegistro >= filtro.Desde.Value);
        }

        if (filtro.Hasta is not null)
        {
            query = query.Where(p => p.FechaRegistro <= filtro.Hasta.Value);
        }

        // The rows are materialized before mapping because Mapear is plain C# and runs in memory.
        var entidadesStore = await query.ToListAsync(ct);
        return entidadesStore.Select(Mapear).ToList();
    }

    public async Task<EntidadesPerdida?> ObtenerPerdidaPorIdAsync(int id, CancellationToken ct = default)
    {
        var entity = await _db.PerdidasProductos.AsNoTracking()
            .Include(x => x.Detalles)
            .FirstOrDefaultAsync(x => x.IdPerdida == id, ct);

        return entity is null ? null : Mapear(entity);
    }

    public async Task<EntidadesPerdida> CrearPerdidaAsync(EntidadesPerdida perdida, CancellationToken ct = default)
    {
        // The header and all its details share one transaction, so a failure partway through
        // leaves neither records nor stock changes behind.
        using var transaction = await _db.Database.BeginTransactionAsync(ct);
        try
        {
            // 1. Generar Cabecera
            var header = new PerdidaProducto
            {
                IdUsuario = perdida.IdUsuario,
                FechaRegistro = DateTime.Now,
                Motivo = perdida.Motivo,
                TotalArticulosPerdidos = perdida.TotalArticulosPerdidos,
                CostoTotalEstimado = perdida.CostoTotalEstimado,
                Estado = perdida.Estado ? Registrada : Anulada
            };

            // The header is saved on its own first so the database-generated IdPerdida exists
            // before the details reference it. The totals are stored as given and are not
            // recomputed from the details.
            _db.PerdidasProductos.Add(header);
            await _db.SaveChangesAsync(ct);

            // 2. Generar Detalles y descontar Stock Real de la mercancía (si está activa)
            foreach (var detalle in perdida.Detalles)
            {
                var deStore = new DetallePerdidaProducto
                {
                    IdPerdida = header.IdPerdida,
                    IdProducto = detalle.IdProducto,
                    IdPresentacion = detalle.IdPresentacion,
                    DescripcionPresentacion = detalle.DescripcionPresentacion,
                    CantidadPresentacion = detalle.CantidadPresentacion,
                    Cantidad = detalle.Cantidad,
                    CostoUnitario = detalle.CostoUnitario,
                    SubtotalCosto = detalle.SubtotalCosto,
                    Observacion = detalle.Observacion
                };

                _db.DetallesPerdidaProducto.Add(deStore);

                // Descontar la mercancía perdida al inventario local si la pérdida está activa
                if (perdida.Estado)
                {
                    // Stock changes only for an active loss, and a detail whose product is not
                    // found is still saved with no stock change. For example, StockActual 10 and
                    // Cantidad 3 leave 7.
                    var producto = await _db.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto, ct);
                    if (producto != null)
                    {
                        producto.StockActual -= detalle.Cantidad;
                    }
                }

                // Each detail is saved separately so its generated id can be written back into the
                // caller's detail object.
                await _db.SaveChangesAsync(ct);
                detalle.IdDetallePerdida = deStore.IdDetallePerdida;
            }

            await transaction.CommitAsync(ct);
            // The caller's own object is returned, with the new id and the registration time
            // filled in.
            perdida.IdPerdida = header.IdPerdida;
            perdida.FechaRegistro = header.FechaRegistro;
            return perdida;
        }
        catch
        {
            // Clearing the tracker drops the unsaved entities and stock edits, so a later
            // SaveChangesAsync on the same context does not persist them.
            _db.ChangeTracker.Clear();
            await transaction.RollbackAsync(ct);
            throw;
        }
    }

    public async Task ActualizarPerdidaAsync(EntidadesPerdida perdida, CancellationToken ct = default)
    {
        // The header is loaded with tracking because its Estado and the products' stock are edited
        // and saved below. Only the Estado of the incoming object is used.
        var entity = await _db.PerdidasProductos.Include(p => p.Detalles)
            .FirstOrDefaultAsync(p => p.IdPerdida == perdida.IdPerdida, ct);
            
        var header = entity ?? throw new KeyNotFoundException($"No existe la pérdida con Id {perdida.IdPerdida}.");

        bool eraAnulada = string.Equals(header.Estado, Anulada, StringComparison.OrdinalIgnoreCase);
        bool seraAnulada = !perdida.Estado;

        // If the requested status matches the stored one, nothing happens, so repeating a request
        // never adjusts stock twice.
        if (eraAnulada == seraAnulada)
        {
            return; // Sin cambio de estado
        }

        // Only annulment is limited by date: a loss registered before today cannot be annulled,
        // while reactivation has no date check.
        if (seraAnulada)
        {
            // VALIDACIÓN DE INTEGRIDAD HISTÓRICA: No se permite anular pérdidas de días pasados
            if (header.FechaRegistro.Date < DateTime.Today)
            {
                throw new InvalidOperationException($"No se puede anular un registro de merma de una fecha anterior ({header.FechaRegistro:dd/MM/yyyy}). Los históricos de inventario de días pasados son inmutables.");
            }
        }

        using var transaction = await _db.Database.BeginTransactionAsync(ct);
        try
        {
            header.Estado = seraAnulada ? Anulada : Registrada;

            // Reintegrar o reclamar unidades en el Stock Local de StoreLogic
            foreach (var detalle in header.Detalles)
            {
                // Annulling returns each detail's Cantidad to stock and reactivating takes it
                // again, so Cantidad 3 moves StockActual from 7 to 10 and back. Products that are
                // not found are skipped.
                var producto = await _db.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalle.IdProducto, ct);
                if (producto != null)
                {
                    if (seraAnulada)
                    {
                        producto.StockActual += detalle.Cantidad;
                    }
                    else
                    {
                        producto.StockActual -= detalle.Cantidad;
                    }
                }
            }

            await _db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
        }
        catch
        {
            await transaction.RollbackAsync(ct);
            throw;
        }
    }

    /// <summary>
    /// Persists everything the shared context is tracking, including changes made outside this
    /// repository.
    /// </summary>
    public Task GuardarCambiosAsync(CancellationToken ct = default) => _db.SaveChangesAsync(ct);

    // =========================================================================
    // MAPPINGS
    // =========================================================================

    private static EntidadesPerdida Mapear(PerdidaProducto p) => new()
    {
        IdPerdida = p.IdPerdida,
        IdUsuario = p.IdUsuario,
        FechaRegistro = p.FechaRegistro,
        Motivo = p.Motivo,
        TotalArticulosPerdidos = p.TotalArticulosPerdidos,
        CostoTotalEstimado = p.CostoTotalEstimado,
        Estado = !string.Equals(p.Estado, Anulada, StringComparison.OrdinalIgnoreCase),
        Detalles = p.Detalles.Select(Mapear).ToList()
    };

    /// <summary>
    /// Details carry no status of their own here, so every mapped detail reports Estado as true.
    /// </summary>
    private static EntidadesDetalle Mapear(DetallePerdidaProducto d) => new()
    {
        IdDetallePerdida = d.IdDetallePerdida,
        IdPerdida = d.IdPerdida,
        IdProducto = d.IdProducto,
        IdPresentacion = d.IdPresentacion,
        DescripcionPresentacion = d.DescripcionPresentacion,
        CantidadPresentacion = d.CantidadPresentacion,
        Cantidad = d.Cantidad,
        CostoUnitario = d.CostoUnitario,
        SubtotalCosto = d.SubtotalCosto,
        Observacion = d.Observacion,
        Estado = true
    };
}
