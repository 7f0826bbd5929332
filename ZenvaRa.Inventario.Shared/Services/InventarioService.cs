/*
 * Validates loss requests, builds PerdidaProducto headers with their detail lines, and converts
 * stored losses into PerdidaDto results, leaving all persistence to IInventarioRepository.
 * Registration checks the reason first and then the lines, derives the header totals from the
 * converted lines, and saves everything in one CrearPerdidaAsync call. Listing and lookup pass
 * straight to the repository, and listing is reordered newest first. Annulment only switches
 * Estado to false on an existing header and saves it.
 */
using ZenvaRa.Inventario.Shared.DTOs;
using ZenvaRa.Inventario.Shared.Entities;
using ZenvaRa.Inventario.Shared.Ports;

namespace ZenvaRa.Inventario.Shared.Services;

public class InventarioService : IInventarioService
{
    private readonly IInventarioRepository _repo;

    public InventarioService(IInventarioRepository repo) => _repo = repo;

    public async Task<List<PerdidaDto>> ObtenerPerdidasAsync(FiltroPerdidasDto filtro, CancellationToken ct = default)
    {
        var lista = await _repo.ObtenerPerdidasAsync(filtro, ct);
        // Ordering happens in memory after the repository has applied the filter, so results come
        // newest first whatever order the repository returns.
        return lista.OrderByDescending(p => p.FechaRegistro).Select(Mapear).ToList();
    }

    public async Task<PerdidaDto?> ObtenerPerdidaPorIdAsync(int id, CancellationToken ct = default)
    {
        var p = await _repo.ObtenerPerdidaPorIdAsync(id, ct);
        return p is null ? null : Mapear(p);
    }

    public async Task<PerdidaDto> RegistrarPerdidaAsync(RegistrarPerdidaDto dto, CancellationToken ct = default)
    {
        // Whitespace-only reasons are rejected, and accepted ones are stored trimmed.
        if (string.IsNullOrWhiteSpace(dto.Motivo))
            throw new ArgumentException("El motivo de la pérdida es obligatorio.");

        var detalles = ValidarDetalles(dto.Detalles);

        var perdida = new PerdidaProducto
        {
            IdUsuario = dto.IdUsuario,
            Motivo = dto.Motivo.Trim(),
            TotalArticulosPerdidos = detalles.Sum(d => d.Cantidad),
            CostoTotalEstimado = detalles.Sum(d => d.SubtotalCosto),
            Estado = true,
            Detalles = detalles
        };

        // The result is mapped from the local perdida, not from the entity the repository returns.
        await _repo.CrearPerdidaAsync(perdida, ct);
        return Mapear(perdida);
    }

    public async Task<PerdidaDto> AnularPerdidaAsync(int id, CancellationToken ct = default)
    {
        var perdida = await ObtenerPerdidaOExcepcionAsync(id, ct);
        // Annulment is a soft change: the header stays stored, its detail lines keep Estado true,
        // and annulling twice just sets false again.
        perdida.Estado = false;
        await _repo.ActualizarPerdidaAsync(perdida, ct);
        return Mapear(perdida);
    }

    // ── helpers ───────────────────────────────────────────────────────────────

    private static List<DetallePerdidaProducto> ValidarDetalles(IEnumerable<DetallePerdidaInputDto>? dto)
    {
        var lista = dto?.ToList() ?? new List<DetallePerdidaInputDto>();
        if (lista.Count == 0)
            throw new ArgumentException("La pérdida requiere al menos un detalle de producto.");

        // Every line is checked before any is converted, so the first invalid line throws and
        // nothing is built; repeated product ids pass as separate lines.
        foreach (var d in lista)
        {
            if (d.IdProducto <= 0)
                throw new ArgumentException("Cada detalle debe referenciar un producto válido.");
            if (d.Cantidad < 1)
                throw new ArgumentException("La cantidad a descontar debe ser ≥ 1.");
            if (d.CostoUnitario < 0)
                throw new ArgumentException("El costo unitario no puede ser negativo.");
        }

        return lista.Select(d => new DetallePerdidaProducto
        {
            IdProducto = d.IdProducto,
            IdPresentacion = d.IdPresentacion,
            DescripcionPresentacion = d.DescripcionPresentacion,
            CantidadPresentacion = d.CantidadPresentacion,
            Cantidad = d.Cantidad,
            CostoUnitario = d.CostoUnitario,
            SubtotalCosto = Math.Round(d.Cantidad * d.CostoUnitario, 2, MidpointRounding.AwayFromZero),
            Observacion = d.Observacion,
            Estado = true
        }).ToList();
    }

    private async Task<PerdidaProducto> ObtenerPerdidaOExcepcionAsync(int id, CancellationToken ct)
        => await _repo.ObtenerPerdidaPorIdAsync(id, ct)
            ?? throw new KeyNotFoundException($"No existe la pérdida con Id {id}.");

    private static PerdidaDto Mapear(PerdidaProducto p) => new()
    {
        IdPerdida = p.IdPerdida,
        IdUsuario = p.IdUsuario,
        FechaRegistro = p.FechaRegistro,
        Motivo = p.Motivo,
        TotalArticulosPerdidos = p.TotalArticulosPerdidos,
        CostoTotalEstimado = p.CostoTotalEstimado,
        Estado = p.Estado,
        Detalles = p.Detalles.Select(Mapear).ToList()
    };

    private static DetallePerdidaDto Mapear(DetallePerdidaProducto d) => new()
    {
        IdDetallePerdida = d.IdDetallePerdida,
        IdProducto = d.IdProducto,
        IdPresentacion = d.IdPresentacion,
        DescripcionPresentacion = d.DescripcionPresentacion,
        CantidadPresentacion = d.CantidadPresentacion,
        Cantidad = d.Cantidad,
        CostoUnitario = d.CostoUnitario,
        SubtotalCosto = d.SubtotalCosto,
        Observacion = d.Observacion
    };
}
