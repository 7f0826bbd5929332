namespace ZenvaRa.Nomina.Shared.Enums
{
    /// <summary>
    /// Estados de pago individual de un recibo de nómina (DIF-03).
    /// </summary>
    public enum EstadoPagoRecibo
    {
        /// <summary>
        /// Values are explicit and fixed. Add new states at the end rather than renumbering.
        /// </summary>
        Pendiente = 0,
        Pagado = 1
    }
}
