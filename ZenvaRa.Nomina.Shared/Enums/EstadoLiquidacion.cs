namespace ZenvaRa.Nomina.Shared.Enums
{
    /// <summary>
    /// Estados posibles de un finiquito o liquidación laboral integral.
    /// </summary>
    public enum EstadoLiquidacion
    {
        /// <summary>
        /// Values are explicit, so integer casts and numeric serialization depend on them.
        /// Renumbering changes what an existing number means.
        /// </summary>
        Borrador = 0,
        Pagada = 1,
        Anulada = 2
    }
}
