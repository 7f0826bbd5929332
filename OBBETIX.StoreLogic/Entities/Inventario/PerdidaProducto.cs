/*
 * A loss header recorded by a user, with a reason and status text defaulting to REGISTRADA. Its
 * item and estimated-cost totals are stored values summarising the lines in Detalles.
 */
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.StoreLogic.Entities.Inventario;

public class PerdidaProducto
{
    public int IdPerdida { get; set; }
    public int IdUsuario { get; set; }
    public string Motivo { get; set; } = string.Empty;
    public string Estado { get; set; } = "REGISTRADA";
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
    public int TotalArticulosPerdidos { get; set; }
    public decimal CostoTotalEstimado { get; set; }

    public Usuario Usuario { get; set; } = null!;
    public ICollection<DetallePerdidaProducto> Detalles { get; set; } = new List<DetallePerdidaProducto>();
}
