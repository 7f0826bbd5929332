/*
 * Enumerations for tax rate kinds, taxpayer kinds, withholding types and directions, withholding
 * calendars, and the states of withholding certificates and tax declarations.
 */
namespace ZenvaRa.Impuestos.Shared.Enums;

/// <summary>
/// Members take implicit values from zero in declaration order, so inserting or reordering members
/// changes their numeric values.
/// </summary>
public enum TipoTasaImpositiva
{
    IVA,
    ISLR_Retencion,
    IAE_Municipal,
    TimbreFiscal,
    Otro
}

public enum TipoContribuyente
{
    Ordinario,
    Formal,
    Especial
}

public enum TipoRetencionFiscal
{
    IVA,
    ISLR,
    Municipal
}

public enum TipoOperacionRetencion
{
    Emitida,
    Recibida
}

public enum CalendarioRetenciones
{
    Mensual,
    Quincenal
}

public enum EstadoComprobanteRetencion
{
    Emitido,
    Declarado,
    Anulado
}

public enum TipoImpuestoDeclaracion
{
    IVA,
    ISLR,
    RetencionesIVA,
    IAE_Municipal
}

public enum EstadoDeclaracionFiscal
{
    Borrador,
    Presentada,
    Pagada,
    Anulada,
    SaldoAFavor
}
