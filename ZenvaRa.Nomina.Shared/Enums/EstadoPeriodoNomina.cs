namespace ZenvaRa.Nomina.Shared.Enums
{
    /// <summary>
    /// Estados posibles de un periodo de nómina.
    /// </summary>
    public enum EstadoPeriodoNomina
    {
        /// <summary>
        /// The numeric order follows the period lifecycle. Renumbering changes the meaning of any
        /// integer form of these values.
        /// </summary>
        Borrador = 0,
        Calculado = 1,
        Cerrado = 2,
        Pagado = 3,
        Anulado = 4
    }
}
