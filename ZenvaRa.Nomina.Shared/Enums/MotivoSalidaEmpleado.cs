namespace ZenvaRa.Nomina.Shared.Enums
{
    /// <summary>
    /// Enumera los posibles motivos de terminación o retiro de un trabajador.
    /// Habilita la diferenciación del cálculo final de antigüedad e indemnizaciones en despidos (LOTTT arts. 82, 92, y 175).
    /// </summary>
    public enum MotivoSalidaEmpleado
    {
        /// <summary>
        /// Values are explicit and fixed. Insert new reasons at the end so existing numbers keep
        /// their meaning.
        /// </summary>
        RenunciaVoluntaria = 0,
        DespidoJustificado = 1,
        DespidoInjustificado = 2,
        FinContrato = 3,
        Jubilacion = 4
    }
}
