/*
 * An expense record tied to a category and a user. It is typed by TipoGasto, defaulting to
 * CajaChicaOperativo, and is optionally linked to a purchase and to a landed-cost category given
 * as text.
 */
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.StoreLogic.Entities.Finanzas;

public class Gasto
{
    public int IdGasto { get; set; }
    public int IdCategoria { get; set; }
    public int IdUsuario { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public TipoGasto Tipo { get; set; } = TipoGasto.CajaChicaOperativo;
    public string? CategoriaCostoLanded { get; set; }
    public int? IdCompra { get; set; }
    public bool Estado { get; set; } = true;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;

    public CategoriaGasto Categoria { get; set; } = null!;
    public Usuario Usuario { get; set; } = null!;
}
