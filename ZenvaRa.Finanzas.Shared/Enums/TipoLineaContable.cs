/*
 * The debit or credit side of a line. Build requires the base totals of the two sides to match.
 */
namespace ZenvaRa.Finanzas.Shared.Enums;

public enum TipoLineaContable
{
    DEBE,
    HABER
}
