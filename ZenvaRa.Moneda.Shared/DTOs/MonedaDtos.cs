/*
 * Carry currency data between the catalog service and its callers. MonedaDto mirrors every stored
 * field for reads, while the create and update shapes hold only what a caller may set. The base
 * flag and the rate are absent from updates because they change through their own service
 * operations, and Estado is absent from creation.
 */
namespace ZenvaRa.Moneda.Shared.DTOs;

public class MonedaDto
{
    public int IdMoneda { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string Simbolo { get; set; } = "$";
    public bool EsMonedaBase { get; set; }
    public decimal TasaCambio { get; set; }
    public int Decimales { get; set; }
    public bool Estado { get; set; }
    public DateTime FechaUltimaActualizacion { get; set; }
    public int OrdenVisual { get; set; }
}

public class CrearMonedaDto
{
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string Simbolo { get; set; } = "$";
    public bool EsMonedaBase { get; set; }
    /// <summary>
    /// A default of 1 passes the service's positive-rate check, and a base currency is stored with
    /// 1 whatever is sent.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1m;
    public int Decimales { get; set; } = 2;
    public int OrdenVisual { get; set; } = 1;
}

public class ActualizarMonedaDto
{
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string Simbolo { get; set; } = "$";
    public int Decimales { get; set; } = 2;
    public int OrdenVisual { get; set; } = 1;
    public bool Estado { get; set; } = true;
}
