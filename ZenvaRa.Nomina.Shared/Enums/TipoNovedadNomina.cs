namespace ZenvaRa.Nomina.Shared.Enums
{
    /// <summary>
    /// Enumera los tipos de novedades o eventos variables de nómina.
    /// </summary>
    public enum TipoNovedadNomina
    {
        /// <summary>
        /// Values are explicit and fixed. Insert new event types only at the end so existing
        /// numbers keep their meaning.
        /// </summary>
        HorasExtraDiurnas = 0,
        HorasExtraNocturnas = 1,
        Comision = 2,
        Bono = 3,
        InasistenciaInjustificada = 4,
        IncapacidadMedica = 5,
        DescuentoGeneral = 6,
        PrestamoEmpleado = 7
    }
}
