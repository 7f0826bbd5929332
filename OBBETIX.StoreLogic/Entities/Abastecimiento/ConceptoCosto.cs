/*
 * Cost concept catalog row holding just a key and a name.
 */
namespace OBBETIX.StoreLogic.Entities.Abastecimiento;

public class ConceptoCosto
{
    public int IdConcepto { get; set; }
    public string Nombre { get; set; } = string.Empty;
}
