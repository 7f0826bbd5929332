using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Entities;

/// <summary>
/// Otros gastos adicionales: Fletes marítimos, seguros, aduana.
/// </summary>
public class CostoAdicionalCompra
{
    /// <summary>Identificador único.</summary>
    public long IdCostoAdicional { get; set; }

    /// <summary>ID de la compra padre.</summary>
    public long IdCompra { get; set; }

    /// <summary>Descripción (Flete, Seguro, Ajuste).</summary>
    public string Concepto { get; set; } = null!;

    /// <summary>Categoría del gasto adicional.</summary>
    public string CategoriaCosto { get; set; } = "FLETE";

    /// <summary>Monto del gasto adicional.</summary>
    public decimal Monto { get; set; }

    /// <summary>Método específico para este cargo.</summary>
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;

    /// <summary>Referencia a Momento financiero o aduana.</summary>
    public long? IdMovimientoFinanzasRef { get; set; }
}
