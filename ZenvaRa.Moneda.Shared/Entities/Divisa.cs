/*
 * Stored currency record. TasaCambio counts units of this currency per one unit of the base
 * currency, so the base keeps 1, and Estado marks the record active.
 */
namespace ZenvaRa.Moneda.Shared.Entities;

public class Divisa
{
    public int IdMoneda { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string Simbolo { get; set; } = "$";
    public bool EsMonedaBase { get; set; }
    public decimal TasaCambio { get; set; } = 1.0m;
    public int Decimales { get; set; } = 2;
    public bool Estado { get; set; } = true;
    public DateTime FechaUltimaActualizacion { get; set; } = DateTime.UtcNow;
    public int OrdenVisual { get; set; } = 1;
}
