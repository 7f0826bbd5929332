namespace OBBETIX.StoreLogic.Entities.Inventario;

public class PresentacionProducto
{
    public int IdPresentacion { get; set; }
    public int IdProducto { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    public string? CodigoBarras { get; set; }
    /// <summary>Unidades base que contiene la presentación.</summary>
    public int Unidades { get; set; } = 1;
    public decimal PrecioCompra { get; set; }
    public bool EsPrecioPorcentaje { get; set; }
    public decimal PorcentajeGanancia { get; set; }
    public decimal PrecioVentaFijo { get; set; }
    /// <summary>
    /// Precio de venta segun la estrategia: fijo, o porcentaje con la formula 1 (Costo + % sobre costo)
    /// o 2 (Costo / (1 - %)). Se guarda calculado; el valor leido de la base se ignora.
    /// </summary>
    public decimal PrecioVentaFinal
    {
        get => !EsPrecioPorcentaje
            ? Math.Round(PrecioVentaFijo, 2, MidpointRounding.AwayFromZero)
            : TipoFormulaMargen == 2
                ? (PorcentajeGanancia < 100m ? Math.Round(PrecioCompra / (1m - PorcentajeGanancia / 100m), 2, MidpointRounding.AwayFromZero) : 0m)
                : Math.Round(PrecioCompra * (1m + PorcentajeGanancia / 100m), 2, MidpointRounding.AwayFromZero);
        set { }
    }
    public decimal GananciaBruta { get => PrecioVentaFinal - PrecioCompra; set { } }
    public int TipoFormulaMargen { get; set; } = 1;
    public bool PrecioModificadoManualmente { get; set; }
    public bool Estado { get; set; } = true;

    public Producto Producto { get; set; } = null!;
}
