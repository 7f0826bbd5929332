namespace ZenvaRa.Licensing.Modelos;

/// <summary>
/// NoIniciada is 0, so it is the value of an unassigned field of this type.
/// </summary>
public enum EstadoDescargaActualizacion
{
    /// <summary>
    /// No se ha iniciado ninguna descarga o ha sido cancelada.
    /// </summary>
    NoIniciada = 0,
    /// <summary>
    /// La descarga está en curso.
    /// </summary>
    Descargando = 1,
    /// <summary>
    /// La descarga ha finalizado con éxito y lista para instalar al reiniciar.
    /// </summary>
    ListaParaReiniciar = 2,
    /// <summary>
    /// La descarga falló.
    /// </summary>
    Error = 3
}
