namespace OBBETIX.StoreLogic.Services.Abastecimiento;

/// <summary>
/// Resultado del prorrateo para una línea de factura.
/// Contiene el desglose completo del costo asignado a esa línea
/// y el PRECIO TOTAL UNITARIO FINAL listo para ingresar al inventario.
/// </summary>
public record LineaProrrateoResultado
{
    // ── IDENTIFICACIÓN ──
    public int LineaId { get; set; }
    /// <summary>
    /// Unlike the input records, these properties use set rather than init, so a result can be
    /// filled in after construction. Because it is a record, equality still compares every field.
    /// </summary>
    public int ProductoId { get; set; }
    /// <summary>
    /// Defaults to empty rather than null, so logging it needs no null check.
    /// </summary>
    public string NombreProducto { get; set; } = string.Empty;

    // ── PRESENTACIÓN Y CANTIDAD ──
    public int? PresentacionId { get; set; }
    /// <summary>
    /// CostoProrrateadoUnitario divides by CantidadBase and rounds to 4 decimals, so
    /// PrecioFOBUnitario must also be per base unit for the landed sum to be consistent. A zero
    /// CantidadBase yields 0, which leaves the landed cost equal to FOB. Example: 100 / 3 =
    /// 33.3333, and multiplied back by 3 that gives 99.9999.
    /// </summary>
    public string DescripcionPresentacion { get; set; } = string.Empty;

    /// <summary>Cantidad de presentaciones compradas (ej: 5 masters)</summary>
    public int CantidadPresentacion { get; set; }

    /// <summary>Cantidad total de unidades base (ej: 5 * 12 = 60 unidades)</summary>
    public int CantidadBase { get; set; }

    // ── COSTO FOB ──
    /// <summary>Precio del producto antes de aplicar cualquier costo adicional</summary>
    public decimal PrecioFOBUnitario { get; set; }

    // ── COSTOS APLICADOS PRORRATEADOS (ya divididos por unidad) ──
    /// <summary>Parte del costo FOB origen asignado a esta línea</summary>
    public decimal CostoOrigenProrrateado { get; set; }

    /// <summary>Parte de la comisión asignada a esta línea</summary>
    public decimal CostoComisionProrrateado { get; set; }

    /// <summary>Parte del flete internacional asignado a esta línea</summary>
    public decimal CostoFleteInternacionalProrrateado { get; set; }

    /// <summary>Parte del costo aduana/seguro asignado a esta línea</summary>
    public decimal CostoAduanaProrrateado { get; set; }

    /// <summary>Parte de los costos locales (almacenaje, transporte local) asignado a esta línea</summary>
    public decimal CostoLocalProrrateado { get; set; }

    // ── TOTALES ──
    /// <summary>Total de costos adicionales prorrateados para esta línea</summary>
    public decimal CostoProrrateadoTotalLinea =>
        CostoOrigenProrrateado + CostoComisionProrrateado +
        CostoFleteInternacionalProrrateado + CostoAduanaProrrateado + CostoLocalProrrateado;

    /// <summary>
    /// Costo adicional prorrateado POR UNIDAD BASE.
    /// Ejemplo: si el total prorrateado es C$19,107 y hay 60 unidades => C$318.45 por unidad.
    /// Este es el número clave que va directo a CostoAplicado en ProductoEmpresa.
    /// </summary>
    public decimal CostoProrrateadoUnitario =>
        CantidadBase > 0
            ? Math.Round(CostoProrrateadoTotalLinea / CantidadBase, 4)
            : 0m;

    /// <summary>
    /// PRECIO TOTAL UNITARIO FINAL = PrecioFOB + CostoProrrateado por unidad base.
    /// Este es el MovPromedio de la transacción y el CostoAplicado en ProductoEmpresa.
    /// Todo módulo que consuma este precio recibe el landed cost exacto sin volver a calcular.
    /// </summary>
    public decimal CostoLandedTotalUnitario =>
        PrecioFOBUnitario + CostoProrrateadoUnitario;
}
