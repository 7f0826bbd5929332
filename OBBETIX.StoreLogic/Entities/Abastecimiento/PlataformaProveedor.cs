/*
 * Supplier platform catalog row that starts active through Estado and is referenced by Proveedor
 * through IdPlataforma.
 */
namespace OBBETIX.StoreLogic.Entities.Abastecimiento;

public class PlataformaProveedor
{
    public int IdPlataforma { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
}
