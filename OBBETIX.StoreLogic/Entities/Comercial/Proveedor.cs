/*
 * A supplier record holding contact data, a foreign flag, an optional average delivery time and
 * optional links to a Pais and a PlataformaProveedor. It starts active, stamped with the local
 * creation time.
 */
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.StoreLogic.Entities.Comercial;

public class Proveedor
{
    public int IdProveedor { get; set; }
    public string Documento { get; set; } = string.Empty;
    public string RazonSocial { get; set; } = string.Empty;
    public string? Telefono { get; set; }
    public string? Correo { get; set; }
    public string? Direccion { get; set; }
    public string? SitioWeb { get; set; }
    public bool EsExtranjero { get; set; }
    /// <summary>
    /// Nullable, so an unknown delivery time is null rather than zero.
    /// </summary>
    public int? DiasPromedioEntrega { get; set; }
    public int? IdPais { get; set; }
    public int? IdPlataforma { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public Pais? Pais { get; set; }
    public PlataformaProveedor? Plataforma { get; set; }
}
