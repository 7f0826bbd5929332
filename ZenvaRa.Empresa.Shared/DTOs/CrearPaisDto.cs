/*
 * Country name and ISO code sent to create or update a country.
 */
namespace ZenvaRa.Empresa.Shared.DTOs;

public class CrearPaisDto
{
    public string Nombre    { get; set; } = string.Empty;
    public string CodigoISO { get; set; } = string.Empty;
}
