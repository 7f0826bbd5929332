namespace ZenvaRa.Nomina.Shared.Enums
{
    /// <summary>
    /// Frecuencia de pago aplicada a un empleado o a un periodo de nómina.
    /// </summary>
    public enum FrecuenciaPago
    {
        /// <summary>
        /// Values are explicit and fixed. Reordering changes the meaning of any integer form.
        /// </summary>
        Semanal = 0,
        Quincenal = 1,
        Mensual = 2
    }
}
