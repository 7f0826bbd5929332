/*
 * Payment states that Compra derives from paid versus pending amounts.
 */
namespace ZenvaRa.Compras.Shared.Enums;

public enum EstadoPagoCompra
{
    PENDIENTE = 1,
    PARCIAL = 2,
    PAGADO = 3
}
