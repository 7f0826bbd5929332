/*
 * Lists, looks up, creates and updates expense categories, each with a fixed-expense flag. Listing
 * returns only active categories by default.
 */
using OBBETIX.StoreLogic.Entities.Finanzas;

namespace OBBETIX.Desktop.Services.Finanzas;

public interface ICategoriaGastoService
{
    Task<List<CategoriaGasto>> ObtenerCategoriasAsync(bool soloActivas = true);
    Task<CategoriaGasto?> ObtenerPorIdAsync(int idCategoria);
    Task<CategoriaGasto> CrearCategoriaAsync(string nombre, bool esGastoFijo);
    Task<bool> ActualizarCategoriaAsync(int idCategoria, string nombre, bool esGastoFijo, bool estado);
}
