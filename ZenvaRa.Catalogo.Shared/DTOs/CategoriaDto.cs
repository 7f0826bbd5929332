/*
 * Category transfer shapes: the read model, a create input holding only a name, and an update
 * input whose Estado defaults to active.
 */
namespace ZenvaRa.Catalogo.Shared.DTOs;

public class CategoriaDto
{
    public int IdCategoria { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public bool Estado { get; set; }
    public DateTime FechaRegistro { get; set; }
}

public class CrearCategoriaDto
{
    public string Nombre { get; set; } = string.Empty;
}

public class ActualizarCategoriaDto
{
    public string Nombre { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;
}
