namespace OBBETIX.StoreLogic.Services.Abastecimiento;

/// <summary>
/// Representa un costo adicional que debe ser prorrateado
/// sobre las líneas de la factura antes de ingresar al inventario.
/// </summary>
public record CostoAdicionalInput
{
    /// <summary>
    /// Required at construction, so every cost carries its own id even when IdGasto is null for a
    /// manual entry. Record equality compares every property, so two costs with this same id but
    /// different amounts are still unequal.
    /// </summary>
    public required int IdCosto { get; init; }

    /// <summary>Descripción del costo (ej: "Flete Internacional DHL")</summary>
    public string Concepto { get; init; } = string.Empty;

    /// <summary>
    /// Categoría del costo. Determina CUÁNDO se abona:
    /// - "ORIGEN"              → al momento de la compra (ya tiene factura real del proveedor)
    /// - "COMISION"            → al momento de la compra
    /// - "FLETE_INTERNACIONAL" → al momento de registrar guía MAWB/manifiesto
    /// - "ADUANA"              → al momento de registrar DUCA
    /// - "LOCAL"               → a inventario, al momento de recibir el pedido
    /// </summary>
    public string CategoriaCosto { get; init; } = "ORIGEN";

    /// <summary>
    /// Monto total del costo.
    /// Se asume en la misma moneda de la factura (Cordoba ó $USD).
    /// Si viene de Finanzas en $USD será convertido a Córdoba con el TC vigente.
    /// </summary>
    public required decimal Monto { get; init; }

    /// <summary>
    /// Método de prorrateo entre líneas:
    /// "PROPORCIONAL_CBM"   → basado en volumen de cada línea
    /// "PROPORCIONAL_PESO"  → basado en peso de cada línea
    /// "PROPORCIONAL_VALOR" → basado en el subtotal de cada línea
    /// "AUTOMATICO"         → el sistema elige según tipo de producto
    /// </summary>
    public string MetodoProrrateo { get; init; } = "AUTOMATICO";

    /// <summary>
    /// Referencia al IdGasto de Finanzas si este costo viene de un módulo externo.
    /// Null si es un costo interno ingresado manualmente.
    /// </summary>
    public int? IdGasto { get; init; }
}
