namespace ZenvaRa.Compras.Shared.Enums;

 // <summary>
 // Ciclo de vida general de la cabecera de compra basado en el Modelo de Madurez POS.
 // </summary>
public enum EstadoFacturaCompra
{
    /// <summary>
    /// Values start at 1, so a default 0 is not a valid state.
    /// </summary>
    RECIBIDA = 1,   // Albarán registrado y mercancía ya ingresada en stock
    ANULADA = 2     // Devuelta al proveedor o registro físico revertido por contingencia fiscal
}

 // <summary>
 // Ciclo de vida financiero y limitador de liquidez interna.
 // </summary>
public enum EstadoPagoCompra
{
    /// <summary>
    /// Values start at 1. Compra.EstadoPago derives these from the amounts paid rather than storing
    /// them.
    /// </summary>
    PENDIENTE = 1,  // Deuda sin saldar (0% pagado)
    PARCIAL = 2,    // Compromisos de fraccionamiento o abonos mixtos
    PAGADO = 3      // Deuda saldada (100% conciliada en Finanzas)
}

 // <summary>
 // Clasificación legal y fiscal de prioridad de entrada física.
 // </summary>
public enum TipoCompra
{
    MERCANCIA = 1,      // Reventa estándar normal. Acredita IVA Productivo.
    MATERIA_PRIMA = 2,  // Insumos directos a la producción. Crédito fiscal reforzado.
    SERVICIO = 3,       // Consumo de outsourcing de servicios logísticos o grafiados.
    ACTIVO_FIJO = 4     // Mobiliario o maquinaria pesada: impacta la depreciación de libros.
}

 // <summary>
 // Indica la base de medición para parametrizar el algoritmo de Landed Cost del peso logístico.
 // </summary>
public enum MetodoProrrateo
{
    /// <summary>
    /// Compra and CostoAdicionalCompra default to VALOR, so it applies when the caller picks
    /// nothing.
    /// </summary>
    VALOR = 1,      // Proporcional al valor comercial FOB en USD de cada producto
    /// <summary>
    /// Relies on the Cbm value of each line, so lines with no volume receive no share of the cost.
    /// </summary>
    CBM = 2,        // Proporcional al volumen logístico acumulado en Metros Cúbicos (Apéndice E)
    CANTIDAD = 3    // Distribución exacta equitativa por número de unidades base despachadas
}

public enum EstadoOrdenCompra
{
    /// <summary>
    /// New orders start here by default.
    /// </summary>
    BORRADOR = 1,           // Redactada o en cotización de proveedores
    APROBADA = 2,           // Acordada con el proveedor para logística de despacho
    EN_TRANSITO = 3,        // Mercancía embarcada rumbo al depósito del cliente
    EN_ADUANA = 4,          // Desalmacenaje en curso o retenida en contenedores
    RECIBIDA_PARCIAL = 5,   // Ingresaron físicamente algunas líneas de la carga
    COMPLETADA = 6,         // Despacho cerrado y facturado satisfactoriamente
    CANCELADA = 7           // Orden desestimada o pactada sin ejecución
}
