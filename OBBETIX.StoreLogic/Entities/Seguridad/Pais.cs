/*
 * A country with a name and its ISO code.
 */
namespace OBBETIX.StoreLogic.Entities.Seguridad;

public class Pais
{
    public int IdPais { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public string CodigoISO { get; set; } = string.Empty;
}
