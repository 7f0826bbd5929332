namespace ZenvaRa.Networking.Models;

/// <summary>
/// Entorno activo de la API de ZenvaRa, leído de "ZenvaRaNetworking:Entornos:{Production|Development}".
/// </summary>
public class EntornoConfig
{
    public string Nombre { get; set; } = "Production";

    /// <summary>
    /// Puede venir vacía; cada cliente decide su dirección por defecto.
    /// </summary>
    public string ApiBaseUrl { get; set; } = string.Empty;

    /// <summary>
    /// Cero o negativo: cada cliente usa 15 segundos.
    /// </summary>
    public int TimeoutSegundos { get; set; }
}
