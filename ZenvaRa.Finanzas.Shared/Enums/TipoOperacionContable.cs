namespace ZenvaRa.Finanzas.Shared.Enums;

/// <summary>
/// Unnumbered members: their integer values depend on declaration order, so new values belong at
/// the end to keep stored ones valid.
/// </summary>
public enum TipoOperacionContable
{
    VENTA_CONTADO,
    VENTA_CREDITO,
    COSTO_VENTA_KARDEX,
    ABONO_CLIENTE,
    DEVOLUCION_VENTA,
    COMPRA_MERCANCIA,
    COMPRA_MATERIA_PRIMA,
    COMPRA_SERVICIO,
    COMPRA_ACTIVO_FIJO,
    PAGO_PROVEEDOR,
    DEVOLUCION_COMPRA,
    GASTO_OPERATIVO,
    TRANSFERENCIA_CUENTAS,
    NOMINA_DEVENGO,
    NOMINA_PAGO,
    NOMINA_ADELANTO,
    NOMINA_PROVISION,
    NOMINA_ENTERO_FISCAL,
    APORTE_CAPITAL_EFECTIVO,
    APORTE_CAPITAL_ESPECIE,
    DECRETO_DIVIDENDOS,
    PAGO_DIVIDENDOS,
    PRESTAMO_DESEMBOLSO,
    PRESTAMO_CUOTA,
    DEPRECIACION_MENSUAL,
    BAJA_ACTIVO_OBSOLESCENCIA,
    VENTA_ACTIVO,
}
