/*
 * Transfer shapes for the company profile. EmpresaDto is the read form and ActualizarEmpresaDto
 * the update input, which lacks the id and the update time. PaisDto is a country entry with the
 * same fields as the Pais entity.
 */
namespace ZenvaRa.Empresa.Shared.DTOs;

public class EmpresaDto
{
    public int IdEmpresa { get; set; }
    public string NombreComercial { get; set; } = string.Empty;
    public string? RazonSocial { get; set; }
    public string TipoDocumento { get; set; } = string.Empty;
    public string NumeroDocumento { get; set; } = string.Empty;
    public string Direccion { get; set; } = string.Empty;
    public string Telefono { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? LogoRuta { get; set; }
    public string TipoImpuesto { get; set; } = string.Empty;
    /// <summary>
    /// PorcentajeImpuesto is a plain decimal; no range is applied in these types.
    /// </summary>
    public decimal PorcentajeImpuesto { get; set; }
    public bool ImpuestoActivo { get; set; }
    public DateTime FechaActualizacion { get; set; }
}

/// <summary>
/// NumeroDocumento, Direccion and Telefono are trimmed by the service, so they stay non-null.
/// </summary>
public class ActualizarEmpresaDto
{
    public string NombreComercial { get; set; } = string.Empty;
    public string? RazonSocial { get; set; }
    /// <summary>
    /// Unlike in EmpresaDto, TipoDocumento and TipoImpuesto are nullable here, so an update can
    /// arrive without them.
    /// </summary>
    public string? TipoDocumento { get; set; }
    public string NumeroDocumento { get; set; } = string.Empty;
    public string Direccion { get; set; } = string.Empty;
    public string Telefono { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? LogoRuta { get; set; }
    public string? TipoImpuesto { get; set; }
    public decimal PorcentajeImpuesto { get; set; }
    public bool ImpuestoActivo { get; set; }
}

public class PaisDto
{
    public int IdPais { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public string CodigoISO { get; set; } = string.Empty;
}
