namespace ZenvaRa.Finanzas.Shared.DTOs;

public class MontoMonedaDto
{
    public decimal Monto { get; set; }
    public string Moneda { get; set; } = string.Empty;
    /// <summary>
    /// Tasa de Moneda a la moneda base; nula cuando no se informa.
    /// </summary>
    public decimal? TasaCambio { get; set; }
}
