/*
 * Declares the application-facing fixed-asset contract, which takes and returns DTO and request
 * types rather than the repository's entities. It covers categories, asset registration and
 * queries, a depreciation closing for a period that can be previewed and then run, disposal with
 * or without sale, and a summary.
 */
using ZenvaRa.ActivosFijos.Shared.DTOs;
using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.Shared.Ports;

public interface IActivosFijosService
{
    Task<CategoriaActivoFijoDto> CrearCategoriaAsync(CrearCategoriaActivoDto dto, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CategoriaActivoFijoDto>> ObtenerCategoriasAsync(Guid? idEmpresa = null, bool soloActivos = true, CancellationToken cancellationToken = default);

    Task<ActivoFijoDto> RegistrarActivoAsync(RegistrarActivoFijoRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a non-nullable ActivoFijoDto, whereas the repository lookup returns a nullable
    /// entity.
    /// </summary>
    Task<ActivoFijoDto> ObtenerActivoPorIdAsync(long idActivo, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ActivoFijoDto>> ObtenerActivosAsync(Guid? idEmpresa = null, long? idCategoria = null, EstadoActivoFijo? estado = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The preview takes the period and company directly, while the execution below takes a single
    /// request object.
    /// </summary>
    Task<PrevisualizacionCierreDepreciacionDto> PrevisualizarCierreDepreciacionAsync(
        DateTime periodoFecha,
        Guid? idEmpresa = null,
        CancellationToken cancellationToken = default);

    Task<ResultadoCierreDepreciacionDto> EjecutarCierreDepreciacionPeriodoAsync(EjecutarCierreDepreciacionRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both disposal paths take their own request type and return an ActivoFijoDto.
    /// </summary>
    Task<ActivoFijoDto> DarDeBajaSinVentaAsync(DarDeBajaActivoRequest request, CancellationToken cancellationToken = default);
    Task<ActivoFijoDto> VenderActivoAsync(VenderActivoRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// idEmpresa is optional and null unless the caller passes one.
    /// </summary>
    Task<ResumenActivosFijosDto> ObtenerResumenAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default);
}
