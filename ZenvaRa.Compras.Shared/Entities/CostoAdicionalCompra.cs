/*
 * Stores one extra cost of a purchase, linked by IdCompra, with its own proration method and an
 * optional finance movement reference; the category defaults to LOGISTICA.
 */
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Entities;

public class CostoAdicionalCompra
{
    public long IdCosto { get; set; }
    public long IdCompra { get; set; }
    public Compra Compra { get; set; } = null!;

    public string Concepto { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    public string CategoriaCosto { get; set; } = "LOGISTICA";
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;

    public long? IdMovimientoFinanzasRef { get; set; }
}
