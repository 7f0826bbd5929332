/*
 * Stored supplier record. It starts active, with FechaRegistro set to the UTC time of
 * construction. IdPais and DiasPromedioEntrega are optional and unchecked: any value, including
 * null, is stored as given. IdProveedor comes back from the repository on create.
 */
namespace ZenvaRa.Terceros.Shared.Entities;

public class Proveedor
{
    public int IdProveedor { get; set; }
    public string Documento { get; set; } = string.Empty;
    public string RazonSocial { get; set; } = string.Empty;
    public string? Correo { get; set; }
    public string? Telefono { get; set; }
    public string? Direccion { get; set; }
    public string? SitioWeb { get; set; }
    public bool EsExtranjero { get; set; }
    public int? IdPais { get; set; }
    public int? DiasPromedioEntrega { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.UtcNow;
}
