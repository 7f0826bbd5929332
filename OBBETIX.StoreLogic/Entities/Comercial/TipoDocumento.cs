/*
 * A named document type with an optional description, active by default and stamped with the local
 * creation time.
 */
namespace OBBETIX.StoreLogic.Entities.Comercial;

public class TipoDocumento
{
    public int IdTipoDocumento { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
}
