namespace OBBETIX.StoreLogic.Services.Abastecimiento;

/// <summary>
/// Representa una línea de detalle de una factura del proveedor
/// lista para ser procesada por el prorrateo.
/// No depende de Entity Framework — es un contrato plano.
/// </summary>
public record LineaProrrateoInput
{
    /// <summary>Id de la línea (FacturaProveedorLinea)</summary>
    public required int LineaId { get; init; }

    /// <summary>Id del producto en base de datos</summary>
    public required int ProductoId { get; init; }

    /// <summary>Nombre del producto (solo para diagnóstico y logging)</summary>
    public string NombreProducto { get; init; } = string.Empty;

    /// <summary>Id de la presentación seleccionada (null si no aplica)</summary>
    public int? PresentacionId { get; init; }

    /// <summary>Descripción de la presentación (ej: "Master 12 unidades")</summary>
    public string DescripcionPresentacion { get; init; } = string.Empty;

    /// <summary>Cantidad de presentaciones compradas (ej: 5)</summary>
    public required int CantidadPresentacion { get; init; }

    /// <summary>Cantidad total de unidades base = CantidadPresentacion * factor de conversión</summary>
    public required int CantidadBase { get; init; }

    /// <summary>Precio unitario pagado por presentación (del proveedor, pre-costos)</summary>
    public required decimal PrecioUnitarioFactura { get; init; }

    /// <summary>
    /// Subtotal de la línea = CantidadPresentacion * PrecioUnitarioFactura
    /// Este es el PrecioFOB total de la línea antes de prorratear.
    /// </summary>
    public decimal Subtotal => CantidadPresentacion * PrecioUnitarioFactura;

    // ── DIMENSIONES Y PESO ──
    public required decimal Alto { get; init; }
    /// <summary>
    /// Width and length multiply with Alto into CBMUnitario, so all three must be in meters for the
    /// result to be cubic meters. A zero in any one makes the line's volume zero. Example: 0.5 ×
    /// 0.4 × 0.3 = 0.06 m³ per presentation, and 5 presentations give a CBMTotal of 0.3.
    /// </summary>
    public required decimal Ancho { get; init; }
    /// <summary>
    /// Volume scales by CantidadPresentacion, not CantidadBase, because these dimensions describe
    /// one presentation, such as a 12-unit master.
    /// </summary>
    public required decimal Largo { get; init; }

    /// <summary>CBM de UNA unidad de presentación (Alto * Ancho * Largo en metros cúbicos)</summary>
    public decimal CBMUnitario => Alto * Ancho * Largo;

    /// <summary>CBM total para todas las unidades de la presentación</summary>
    public decimal CBMTotal => CBMUnitario * CantidadPresentacion;
}
