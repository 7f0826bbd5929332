namespace ZenvaRa.Licensing.Modelos;

/// <summary>
/// Estado de la terminal devuelto por la API de licencias al validar el arranque (o calculado localmente sin conexión).
/// </summary>
public class EstadoTerminalResultado
{
    public string Estado { get; set; } = string.Empty;
    public string Codigo { get; set; } = string.Empty;
    public string Mensaje { get; set; } = string.Empty;
    public bool EsValida { get; set; }
    public bool EsIlimitada { get; set; }
    public bool TieneMembresia { get; set; }
    public DateTime? FechaVencimientoMembresia { get; set; }
    public DateTime? FechaFinPrueba { get; set; }
    public int DiasRestantes { get; set; }
    public string? EmailUsuario { get; set; }
    public string? TokenOffline { get; set; }
    public string? VersionAutorizada { get; set; }
    public string? VersionInstalada { get; set; }
}
