namespace ZenvaRa.Nomina.Shared.Enums
{
    /// <summary>
    /// Tipo de contrato o modalidad contractual laboral.
    /// </summary>
    public enum TipoContrato
    {
        /// <summary>
        /// Values are explicit and fixed. Add new contract types at the end.
        /// </summary>
        Fijo = 0,
        Indefinido = 1,
        ServiciosProfesionales = 2,
        Pasantia = 3
    }
}
