namespace ZenvaRa.Licensing.Modelos;

/// <summary>
/// Plan de suscripción de un sistema, tal como lo publica la API de licencias.
/// </summary>
public class SistemaPlanMonolitoDTO
{
    public string NombrePlan { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public decimal Precio { get; set; }
    public decimal Descuento { get; set; }
    public decimal PrecioFinal { get; set; }
    public string TextoDuracion { get; set; } = string.Empty;
    public bool EsDestacado { get; set; }
}
