/*
 * Maintains the currency catalog through the repository. Codes are stored trimmed, upper-case and
 * unique, and a base is never deactivated, deleted or re-rated. Setting a base first clears the
 * flag on every flagged record. Each operation loads entities, changes them in memory and writes
 * them back one ActualizarAsync call at a time. After the base record is created, edited or
 * switched, the refresh listeners are awaited.
 */
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.Moneda.Shared.Services;

/// <summary>
/// Servicio de aplicación para el mantenimiento del catálogo de monedas.
/// </summary>
public class MonedaCrudService : IMonedaCrudService
{
    private readonly IMonedaRepository _repo;
    /// <summary>
    /// Comes from the container and may be empty, in which case base changes notify nobody.
    /// </summary>
    private readonly IEnumerable<IMonedaBaseRefreshListener> _listeners;

    public MonedaCrudService(IMonedaRepository repo, IEnumerable<IMonedaBaseRefreshListener> listeners)
    {
        _repo = repo;
        _listeners = listeners;
    }

    public async Task<List<MonedaDto>> ObtenerAsync(CancellationToken ct = default)
    {
        var monedas = await _repo.ObtenerTodasAsync(ct);
        // Sorts in memory by OrdenVisual only, and ties keep the repository's order.
        return monedas
            .OrderBy(m => m.OrdenVisual)
            .Select(Mapear)
            .ToList();
    }

    public async Task<MonedaDto> CrearAsync(CrearMonedaDto dto, CancellationToken ct = default)
    {
        ValidarCampos(dto.Codigo, dto.Nombre);

        if (dto.TasaCambio <= 0)
            throw new ArgumentException("La tasa de cambio debe ser mayor que cero.");

        var codigo = Normalizar(dto.Codigo);

        // The lookup uses the normalized code, so 'usd' and 'USD ' count as duplicates.
        if (await _repo.ObtenerPorCodigoAsync(codigo, ct) is not null)
            throw new InvalidOperationException($"Ya existe una moneda con el código '{codigo}'.");

        // A base currency is stored with rate 1 whatever the caller sent, and every new record
        // starts active.
        var nueva = new Divisa
        {
            Codigo = codigo,
            Nombre = dto.Nombre.Trim(),
            Simbolo = dto.Simbolo,
            EsMonedaBase = dto.EsMonedaBase,
            TasaCambio = dto.EsMonedaBase ? 1m : dto.TasaCambio,
            Decimales = dto.Decimales,
            OrdenVisual = dto.OrdenVisual,
            Estado = true
        };

        if (nueva.EsMonedaBase)
        {
            // Clearing the old base before the insert leaves the new record as the only flagged
            // one, and the listeners run only after the insert.
            await DesmarcarBaseAsync(ct);
        }

        await _repo.CrearAsync(nueva, ct);
        if (nueva.EsMonedaBase)
            await NotificarMonedaBaseAsync();
        return Mapear(nueva);
    }

    public async Task<MonedaDto> ActualizarAsync(
        int idMoneda,
        ActualizarMonedaDto dto,
        CancellationToken ct = default)
    {
        ValidarCampos(dto.Codigo, dto.Nombre);

        var moneda = await ObtenerOExcepcionAsync(idMoneda, ct);

        // The code is changed with the same duplicate check done in CrearAsync.
        var codigo = Normalizar(dto.Codigo);
        var existente = await _repo.ObtenerPorCodigoAsync(codigo, ct);
        // Finding its own record again is allowed, so saving with an unchanged code does not fail.
        if (existente is not null && existente.IdMoneda != moneda.IdMoneda)
            throw new InvalidOperationException($"Ya existe una moneda con el código '{codigo}'.");
        moneda.Codigo = codigo;
        moneda.Nombre = dto.Nombre.Trim();
        moneda.Simbolo = dto.Simbolo;
        moneda.Decimales = dto.Decimales;
        moneda.OrdenVisual = dto.OrdenVisual;
        // Estado is written as sent, with the base currency check done in CambiarEstadoAsync.
        if (!dto.Estado && moneda.EsMonedaBase)
            throw new InvalidOperationException("No se puede desactivar la moneda base del sistema.");
        moneda.Estado = dto.Estado;

        // Both checks above run before this write, so a rejected update leaves the stored record
        // unchanged.
        await _repo.ActualizarAsync(moneda, ct);
        // Listeners also hear of edits to the base record, since its code, name or symbol may have
        // changed.
        if (moneda.EsMonedaBase)
            await NotificarMonedaBaseAsync();
        return Mapear(moneda);
    }

    public async Task EstablecerMonedaBaseAsync(int idMoneda, CancellationToken ct = default)
    {
        var moneda = await ObtenerOExcepcionAsync(idMoneda, ct);

        if (!moneda.Estado)
            throw new InvalidOperationException("Una moneda inactiva no puede ser la moneda base.");

        if (!moneda.EsMonedaBase)
        {
            // Rebases every other rate onto the new base by dividing it by the new base's old
            // rate. Example: with base 1, EUR 0.9 and MXN 18, making MXN the base gives a factor
            // of 18, so the old base becomes 1/18 ≈ 0.0556 and EUR becomes 0.05.
            var factor = moneda.TasaCambio;
            var todas = await _repo.ObtenerTodasAsync(ct);
            // This includes inactive records and the old base.
            foreach (var d in todas.Where(m => m.IdMoneda != moneda.IdMoneda))
            {
                d.TasaCambio = d.TasaCambio / factor;
                await _repo.ActualizarAsync(d, ct);
            }
        }

        // Runs after the rebasing and clears every flagged record, which may include this one,
        // before it is flagged again below.
        await DesmarcarBaseAsync(ct);

        moneda.EsMonedaBase = true;
        moneda.TasaCambio = 1m;
        moneda.Estado = true;

        await _repo.ActualizarAsync(moneda, ct);
        await NotificarMonedaBaseAsync();
    }

    public async Task ActualizarTasaCambioAsync(
        int idMoneda,
        decimal nuevaTasa,
        CancellationToken ct = default)
    {
        if (nuevaTasa <= 0)
            throw new ArgumentException("La tasa de cambio debe ser mayor que cero.");

        var m = await ObtenerOExcepcionAsync(idMoneda, ct);

        // The base rate stays at 1 because every other rate is expressed against it, so only
        // non-base records are re-rated here.
        if (m.EsMonedaBase)
            throw new InvalidOperationException("La tasa de la moneda base es fija (1.0).");

        m.TasaCambio = nuevaTasa;
        // Among the service's writes, only a rate change stamps the time.
        m.FechaUltimaActualizacion = DateTime.UtcNow;

        await _repo.ActualizarAsync(m, ct);
    }

    public async Task EliminarAsync(int idMoneda, CancellationToken ct = default)
    {
        var monedaDb = await ObtenerOExcepcionAsync(idMoneda, ct);
        if (monedaDb.EsMonedaBase)
            throw new InvalidOperationException("No se puede eliminar la moneda base.");
        await _repo.EliminarAsync(idMoneda, ct);
    }

    public async Task CambiarEstadoAsync(int idMoneda, bool activo, CancellationToken ct = default)
    {
        var m = await ObtenerOExcepcionAsync(idMoneda, ct);

        if (!activo && m.EsMonedaBase)
            throw new InvalidOperationException("No se puede desactivar la moneda base del sistema.");

        m.Estado = activo;
        await _repo.ActualizarAsync(m, ct);
    }

    public async Task<bool> MoverAsync(int idMoneda, bool subir, CancellationToken ct = default)
    {
        var todas = await _repo.ObtenerTodasAsync(ct);
        // Sorting by id as well keeps the order fixed when OrdenVisual values repeat, so each
        // record's neighbours are well defined.
        var monedas = todas
            .OrderBy(m => m.OrdenVisual)
            .ThenBy(m => m.IdMoneda)
            .ToList();

        var indexActual = monedas.FindIndex(m => m.IdMoneda == idMoneda);

        if (indexActual < 0)
            return false;

        var indexDestino = subir ? indexActual - 1 : indexActual + 1;

        // Moving the first record up or the last one down returns false, and nothing is written.
        if (indexDestino < 0 || indexDestino >= monedas.Count)
            return false;

        (monedas[indexActual], monedas[indexDestino]) =
            (monedas[indexDestino], monedas[indexActual]);

        // Renumbers every record 1..n and writes each one, which also closes gaps and removes
        // duplicate orders. Example: A, B and C at 1, 2 and 5; moving C up gives A, C, B, stored
        // as 1, 2 and 3.
        for (int i = 0; i < monedas.Count; i++)
        {
            monedas[i].OrdenVisual = i + 1;
            await _repo.ActualizarAsync(monedas[i], ct);
        }

        return true;
    }

    /// <summary>
    /// Lets the host reload its cached base currency (OBBETIX registers its currency state).
    /// </summary>
    private async Task NotificarMonedaBaseAsync()
    {
        // Listeners are awaited one after another, without the cancellation token. An exception
        // stops the later listeners and reaches the caller after the repository writes are already
        // done.
        foreach (var listener in _listeners)
            await listener.RefrescarAsync();
    }

    private async Task DesmarcarBaseAsync(CancellationToken ct)
    {
        // Only flagged records are written, so nothing is written when there is no current base.
        var todas = await _repo.ObtenerTodasAsync(ct);

        foreach (var d in todas.Where(m => m.EsMonedaBase))
        {
            d.EsMonedaBase = false;
            await _repo.ActualizarAsync(d, ct);
        }
    }

    private async Task<Divisa> ObtenerOExcepcionAsync(int idMoneda, CancellationToken ct) =>
        await _repo.ObtenerPorIdAsync(idMoneda, ct)
        ?? throw new KeyNotFoundException($"No existe la moneda con Id {idMoneda}.");

    private static void ValidarCampos(string codigo, string nombre)
    {
        if (string.IsNullOrWhiteSpace(codigo))
            throw new ArgumentException("El código es obligatorio.");

        if (string.IsNullOrWhiteSpace(nombre))
            throw new ArgumentException("El nombre es obligatorio.");
    }

    /// <summary>
    /// Example: ' usd ' becomes 'USD', the same form used for lookups and for stored values.
    /// </summary>
    private static string Normalizar(string codigo) => codigo.Trim().ToUpperInvariant();

    private static MonedaDto Mapear(Divisa m) => new()
    {
        IdMoneda = m.IdMoneda,
        Codigo = m.Codigo,
        Nombre = m.Nombre,
        Simbolo = m.Simbolo,
        EsMonedaBase = m.EsMonedaBase,
        TasaCambio = m.TasaCambio,
        Decimales = m.Decimales,
        Estado = m.Estado,
        FechaUltimaActualizacion = m.FechaUltimaActualizacion,
        OrdenVisual = m.OrdenVisual
    };
}
