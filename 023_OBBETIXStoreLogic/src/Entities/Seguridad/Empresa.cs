namespace OBBETIX.StoreLogic.Entities.Seguridad;

public class Empresa
{
    public int IdEmpresa { get; set; }
    public string NombreComercial { get; set; } = string.Empty;
    public string? RazonSocial { get; set; }
    public string? TipoDocumento { get; set; }
    public string? NumeroDocumento { get; set; }
    public string? Telefono { get; set; }
    public string? Email { get; set; }
    public string? Direccion { get; set; }
    public string? LogoRuta { get; set; }
    public string? TipoImpuesto { get; set; }
    public decimal PorcentajeImpuesto { get; set; }
    public bool ImpuestoActivo { get; set; }
    public DateTime FechaActualizacion { get; set; } = DateTime.Now;
}
