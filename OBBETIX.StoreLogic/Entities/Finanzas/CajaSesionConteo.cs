/*
 * One count entry of a cash session for a currency and denomination. TasaCambio defaults to 1 and
 * MontoSubtotal is stored, not computed.
 */
namespace OBBETIX.StoreLogic.Entities.Finanzas;

public class CajaSesionConteo
{
    public int IdConteo { get; set; }
    public int IdSesion { get; set; }
    public string Moneda { get; set; } = string.Empty;
    public decimal Denominacion { get; set; }
    public int Cantidad { get; set; }
    public decimal TasaCambio { get; set; } = 1;
    public decimal MontoSubtotal { get; set; }

    public CajaSesion Sesion { get; set; } = null!;
}
