/*
 * Opens, lists and closes cash sessions over ICajaRepository and maps entities to DTOs. Opening
 * validates the input and refuses a second open session for the same user. Closing validates every
 * count line, builds ConteoCaja entities with converted subtotals, and sums them into
 * TotalContado. It then records the difference against the expected total supplied by the caller
 * and marks the session Cerrada before persisting it.
 */
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Entities;
using ZenvaRa.Caja.Shared.Enums;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Moneda.Shared.Services;

namespace ZenvaRa.Caja.Shared.Services;

public class CajaService : ICajaService
{
    private readonly ICajaRepository _repo;

    public CajaService(ICajaRepository repo)
    {
        _repo = repo;
    }

    public async Task<List<SesionCajaDto>> ObtenerSesionesAsync(FiltroCajaDto filtro, CancellationToken ct = default)
    {
        var sesiones = await _repo.ObtenerSesionesAsync(filtro, ct);
        // Sorting happens in memory after the repository returns, newest opening first.
        return sesiones.OrderByDescending(s => s.FechaApertura).Select(Mapear).ToList();
    }

    public async Task<SesionCajaDto> AbrirAsync(AbrirCajaDto dto, CancellationToken ct = default)
    {
        if (dto.IdUsuario <= 0)
            throw new ArgumentException("El usuario de apertura es obligatorio.");
        // Zero is an allowed opening amount.
        if (dto.MontoInicial < 0)
            throw new ArgumentException("El monto inicial no puede ser negativo.");

        var sesionActiva = await _repo.ObtenerSesionActivaAsync(dto.IdUsuario, ct);
        if (sesionActiva != null)
            throw new InvalidOperationException("Ya existe una sesión de caja abierta para este usuario.");

        var sesion = new SesionCaja
        {
            IdUsuario = dto.IdUsuario,
            MontoInicial = dto.MontoInicial,
            ComentarioApertura = dto.ComentarioApertura?.Trim(),
            Estado = EstadoSesionCaja.Abierta
        };

        // Maps the instance it passed in, not the returned value, so the resulting IdSesion is
        // whatever the repository left on that object.
        await _repo.CrearSesionAsync(sesion, ct);
        return Mapear(sesion);
    }

    public async Task<SesionCajaDto> CerrarAsync(int idSesion, CerrarCajaDto dto, CancellationToken ct = default)
    {
        var sesion = await _repo.ObtenerSesionAsync(idSesion, ct)
            ?? throw new KeyNotFoundException($"No existe la sesión de caja con Id {idSesion}.");

        // Closing twice throws, so a closed session's counts and totals are never overwritten.
        if (sesion.Estado != EstadoSesionCaja.Abierta)
            throw new InvalidOperationException("La sesión de caja ya se encuentra cerrada.");

        // With no counts, TotalContado is 0 and Diferencia is minus TotalEsperado.
        var conteos = dto.Conteos ?? new List<ConteoCajaInputDto>();

        // Validación básica de negocio
        foreach (var c in conteos)
        {
            // A zero denomination passes validation.
            if (c.Denominacion < 0)
                throw new ArgumentException("La denominación no puede ser negativa.");
            if (c.Cantidad < 0)
                throw new ArgumentException("La cantidad contada no puede ser negativa.");
            if (c.TasaCambio <= 0)
                throw new ArgumentException("La tasa de cambio debe ser estrictamente mayor a cero.");
        }

        // Entities are built only after every line has passed validation, so an invalid line
        // throws before the session is changed.
        var entidadesConteo = conteos.Select(c => new ConteoCaja
        {
            IdSesion = sesion.IdSesion,
            Moneda = string.IsNullOrWhiteSpace(c.Moneda) ? "COP" : c.Moneda.Trim().ToUpperInvariant(),
            Denominacion = c.Denominacion,
            Cantidad = c.Cantidad,
            TasaCambio = c.TasaCambio,
            MontoSubtotal = ConversorMonedaHelper.ConvertirConTasa((c.Denominacion * c.Cantidad), c.TasaCambio)
        }).ToList();

        var montoContado = entidadesConteo.Sum(c => c.MontoSubtotal);

        // Replaces any earlier count list with this one.
        sesion.Conteos = entidadesConteo;
        sesion.IdUsuarioCierre = dto.IdUsuarioCierre;
        sesion.FechaCierre = DateTime.UtcNow;
        sesion.TotalEsperado = dto.TotalEsperado;
        sesion.TotalContado = montoContado;
        // For example, counting 1,050,000 against an expected 1,000,000 gives 50,000.
        sesion.Diferencia = montoContado - dto.TotalEsperado;
        sesion.ComentarioCierre = dto.ComentarioCierre?.Trim();
        sesion.Estado = EstadoSesionCaja.Cerrada;

        await _repo.ActualizarSesionAsync(sesion, ct);
        return Mapear(sesion);
    }

    /// <summary>
    /// Nested counts are mapped through the ConteoCaja overload below.
    /// </summary>
    private static SesionCajaDto Mapear(SesionCaja s) => new()
    {
        IdSesion = s.IdSesion,
        IdUsuario = s.IdUsuario,
        IdUsuarioCierre = s.IdUsuarioCierre,
        FechaApertura = s.FechaApertura,
        FechaCierre = s.FechaCierre,
        MontoInicial = s.MontoInicial,
        ComentarioApertura = s.ComentarioApertura,
        ComentarioCierre = s.ComentarioCierre,
        TotalEsperado = s.TotalEsperado,
        TotalContado = s.TotalContado,
        Diferencia = s.Diferencia,
        Estado = s.Estado,
        Conteos = s.Conteos.Select(Mapear).ToList()
    };

    private static ConteoCajaDto Mapear(ConteoCaja c) => new()
    {
        IdConteo = c.IdConteo,
        Moneda = c.Moneda,
        Denominacion = c.Denominacion,
        Cantidad = c.Cantidad,
        TasaCambio = c.TasaCambio,
        MontoSubtotal = c.MontoSubtotal
    };
}
