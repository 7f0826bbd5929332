/*
 * Identifies the business operation that produced a movement. ConOrigen stores it together with
 * ReferenciaId.
 */
namespace ZenvaRa.Finanzas.Shared.Enums;

public enum ModuloOrigen
{
    VENTA,
    COMPRA,
    GASTO,
    APERTURA,
    CIERRE,
    APORTE_CAPITAL,
    APORTE_ESPECIE,
    PRESTAMO,
    AMORTIZACION_PRESTAMO,
    NOMINA,
    AJUSTE_INVENTARIO,
    COBRO_CREDITO,
    PAGO_CREDITO,
    IMPUESTO,
    TRANSFERENCIA_INTERNA,
    ACTIVO_FIJO
}
