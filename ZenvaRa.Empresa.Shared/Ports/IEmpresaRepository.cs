/*
 * Storage port that EmpresaService depends on. It reads and saves the company configuration, which
 * is null when none is stored. It also lists countries, finds one by ISO code, and creates,
 * updates and deletes countries.
 */
using ZenvaRa.Empresa.Shared.Entities;

namespace ZenvaRa.Empresa.Shared.Ports;

public interface IEmpresaRepository
{
    Task<ConfiguracionEmpresa?> ObtenerEmpresaAsync(CancellationToken ct = default);
    Task GuardarEmpresaAsync(ConfiguracionEmpresa empresa, CancellationToken ct = default);

    Task<List<Pais>> ObtenerPaisesAsync(CancellationToken ct = default);
    /// <summary>
    /// EmpresaService passes a code that is already trimmed and upper-cased; null means no country
    /// has that code.
    /// </summary>
    Task<Pais?> ObtenerPaisPorCodigoIsoAsync(string codigoIso, CancellationToken ct = default);
    Task<Pais> CrearPaisAsync(Pais pais, CancellationToken ct = default);
    Task ActualizarPaisAsync(Pais pais, CancellationToken ct = default);
    Task EliminarPaisAsync(int id, CancellationToken ct = default);
    Task GuardarCambiosAsync(CancellationToken ct = default);
}
