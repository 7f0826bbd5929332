namespace OBBETIX.StoreLogic.Entities.Seguridad;

/// <summary>
/// Company settings. Nothing in the schema limits the table to one row.
/// </summary>
public class Empresa
{
    public int IdEmpresa { get; set; }
    public string NombreComercial { get; set; } = string.Empty;
    public string? RazonSocial { get; set; }
    /// <summary>
    /// Non-null defaults, so a new row already has a document type and a tax type.
    /// </summary>
    public string TipoDocumento { get; set; } = "RUC";
    public string NumeroDocumento { get; set; } = string.Empty;
    public string Telefono { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string Direccion { get; set; } = string.Empty;
    public string? LogoRuta { get; set; }
    public string TipoImpuesto { get; set; } = "IGV";
    /// <summary>
    /// The percentage is stored even while ImpuestoActivo is false.
    /// </summary>
    public decimal PorcentajeImpuesto { get; set; }
    public bool ImpuestoActivo { get; set; }
    public DateTime FechaActualizacion { get; set; } = DateTime.Now;
}
