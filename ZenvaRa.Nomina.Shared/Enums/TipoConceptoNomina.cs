namespace ZenvaRa.Nomina.Shared.Enums
{
    /// <summary>
    /// Naturaleza del concepto dentro del calculo de nomina del empleado.
    /// </summary>
    public enum TipoConceptoNomina
    {
        /// <summary>
        /// Values are explicit and fixed. Renumbering changes the meaning of any integer form.
        /// </summary>
        Asignacion = 0,
        Deduccion = 1,
        AportePatronal = 2
    }
}
