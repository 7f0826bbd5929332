/*
 * Input for recording one business event in the ledger. It carries the base, tax and total amounts
 * in a single currency and rate, plus an optional split across treasury accounts and payment
 * methods. Each line of that split has its own currency and rate.
 */
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.DTOs;

public class RegistrarHechoContableDTO
{
    public string ReferenciaId { get; set; } = string.Empty;
    public string NumeroDocumento { get; set; } = string.Empty;
    public ModuloOrigen ModuloOrigen { get; set; }
    public TipoOperacionContable TipoOperacion { get; set; }
    /// <summary>
    /// Defaults to the UTC time when the DTO is created.
    /// </summary>
    public DateTime Fecha { get; set; } = DateTime.UtcNow;
    public int IdUsuario { get; set; }
    public int? IdSesionCaja { get; set; }
    public string Moneda { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    public decimal MontoBaseImponible { get; set; }
    public decimal MontoImpuesto { get; set; }
    public decimal MontoTotal { get; set; }
    public bool EsExento { get; set; }
    public int? IdCuentaTesoreria { get; set; }
    public string? NumeroOperacion { get; set; }
    public string? Descripcion { get; set; }
    public List<DesgloseCobroDTO>? DesgloseCobro { get; set; }
    /// <summary>
    /// Optional named figures; null is allowed, so readers must check before use.
    /// </summary>
    public Dictionary<string, decimal>? MetricasAuxiliares { get; set; }
}

public class DesgloseCobroDTO
{
    public int IdCuentaTesoreria { get; set; }
    public decimal Monto { get; set; }
    public int IdFormaPago { get; set; } = 1;
    public string? NumeroOperacion { get; set; }
    public string Moneda { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
}
