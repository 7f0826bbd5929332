/*
 * Persisted line of a session's cash count: one denomination and quantity in one currency, with
 * its converted subtotal.
 */
namespace ZenvaRa.Caja.Shared.Entities;

public class ConteoCaja
{
    public int IdConteo { get; set; }
    public int IdSesion { get; set; }
    public string Moneda { get; set; } = "COP";
    public decimal TasaCambio { get; set; } = 1;
    public decimal Denominacion { get; set; }
    public int Cantidad { get; set; }
    public decimal MontoSubtotal { get; set; }

    public SesionCaja Sesion { get; set; } = null!;
}
