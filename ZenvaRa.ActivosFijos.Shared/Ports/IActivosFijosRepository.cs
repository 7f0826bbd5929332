/*
 * Declares the asynchronous storage contract for fixed-asset categories, fixed assets and their
 * depreciation history, looked up by numeric id, company Guid, category, state or period date.
 * Every method takes an optional CancellationToken that defaults to none.
 */
using ZenvaRa.ActivosFijos.Shared.Entities;
using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.Shared.Ports;

public interface IActivosFijosRepository
{
    Task<CategoriaActivoFijo> GuardarCategoriaAsync(CategoriaActivoFijo categoria, CancellationToken cancellationToken = default);
    Task<CategoriaActivoFijo?> ObtenerCategoriaPorIdAsync(long idCategoria, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both filters have defaults: idEmpresa is null unless given, and soloActivos is true unless
    /// the caller passes false.
    /// </summary>
    Task<IReadOnlyList<CategoriaActivoFijo>> ObtenerCategoriasAsync(Guid? idEmpresa = null, bool soloActivos = true, CancellationToken cancellationToken = default);

    Task<ActivoFijo> GuardarActivoAsync(ActivoFijo activo, CancellationToken cancellationToken = default);
    Task<ActivoFijo?> ObtenerActivoPorIdAsync(long idActivo, CancellationToken cancellationToken = default);
    /// <summary>
    /// All three filters are nullable and default to null, so callers can pass any combination of
    /// company, category and state.
    /// </summary>
    Task<IReadOnlyList<ActivoFijo>> ObtenerActivosAsync(Guid? idEmpresa = null, long? idCategoria = null, EstadoActivoFijo? estado = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Kept apart from GuardarActivoAsync, and both hand back an ActivoFijo.
    /// </summary>
    Task<ActivoFijo> ActualizarActivoAsync(ActivoFijo activo, CancellationToken cancellationToken = default);

    Task<HistoricoDepreciacion> RegistrarDepreciacionAsync(HistoricoDepreciacion historico, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike RegistrarDepreciacionAsync, the batch form returns only a Task, with no saved
    /// records.
    /// </summary>
    Task RegistrarDepreciacionesLoteAsync(IEnumerable<HistoricoDepreciacion> historicos, CancellationToken cancellationToken = default);
    /// <summary>
    /// Answers a yes/no question for one asset and one period date.
    /// </summary>
    Task<bool> ExisteDepreciacionPeriodoAsync(long idActivo, DateTime periodoFecha, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<HistoricoDepreciacion>> ObtenerHistoricoPorActivoAsync(long idActivo, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<HistoricoDepreciacion>> ObtenerHistoricoPorPeriodoAsync(
        DateTime periodoFecha,
        Guid? idEmpresa = null,
        CancellationToken cancellationToken = default);
}
