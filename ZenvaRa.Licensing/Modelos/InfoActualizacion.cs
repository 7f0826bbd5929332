namespace ZenvaRa.Licensing.Modelos;

/// <summary>
/// Respuesta de la API de licencias a la verificación de actualizaciones, más el estado local de la descarga.
/// </summary>
public class InfoActualizacion
{
    public bool HayActualizacion { get; set; }
    public bool PuedeActualizar { get; set; }
    public bool EsObligatoria { get; set; }
    public string? NuevaVersion { get; set; }
    public string? UrlFeedVelopack { get; set; }
    public string? RazonBloqueo { get; set; }
    public string? Titulo { get; set; }
    public string? NotasCambios { get; set; }
    public string? TamanoLegible { get; set; }
    public string Mensaje { get; set; } = string.Empty;
    public EstadoDescargaActualizacion EstadoDescarga { get; set; } = EstadoDescargaActualizacion.NoIniciada;
    public int ProgresoDescarga { get; set; }
}
