/*
 * Sales enums numbered from 1, so an unset zero value matches no member; Venta derives
 * EstadoCobroVenta from its payments.
 */
namespace ZenvaRa.Ventas.Shared.Enums;

public enum TipoConceptoVenta
{
    PRODUCTO = 1,
    SERVICIO = 2,
    MIXTO = 3
}

public enum CondicionVenta
{
    CONTADO = 1, 
    CREDITO = 2
}

public enum EstadoCobroVenta
{
    PENDIENTE = 1, 
    PARCIAL = 2, 
    PAGADO = 3
}

public enum EstadoCotizacionVenta
{
    PENDIENTE = 1,
    PROCESADA = 2,
    VENCIDA = 3
}

public enum EstadoVenta
{
    ACTIVA = 1,
    ANULADA = 2
}
