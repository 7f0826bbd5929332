/*
 * Stored category entity; new instances start active, carry the current UTC time, and list their
 * products through Productos.
 */
namespace ZenvaRa.Catalogo.Shared.Entities;

public class Categoria
{
    public int IdCategoria { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.UtcNow;

    // Navegación
    public List<Producto> Productos { get; set; } = new();
}
