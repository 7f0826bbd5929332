/*
 * An expense category, marked fixed or not, active by default.
 */
namespace OBBETIX.StoreLogic.Entities.Finanzas;

public class CategoriaGasto
{
    public int IdCategoria { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public bool EsGastoFijo { get; set; }
    public bool Estado { get; set; } = true;
}
