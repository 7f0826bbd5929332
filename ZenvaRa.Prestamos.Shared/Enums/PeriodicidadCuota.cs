/*
 * Installment frequency, where each value equals how many such periods fit in one year.
 */
namespace ZenvaRa.Prestamos.Shared.Enums;

public enum PeriodicidadCuota
{
    Mensual = 12,
    Quincenal = 24,
    Semanal = 52,
    Anual = 1
}
