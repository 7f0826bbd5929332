/*
 * A transport company record with a name and optional document, contact, website, service type and
 * notes. It is active by default and stamped with the local creation time.
 */
namespace OBBETIX.StoreLogic.Entities.Logistica;

public class EmpresaTransporte
{
    public int IdEmpresaTransporte { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public string? Documento { get; set; }
    public string? Telefono { get; set; }
    public string? Correo { get; set; }
    public string? SitioWeb { get; set; }
    public string? TipoServicio { get; set; }
    public string? Observaciones { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
}
