namespace OBBETIX.StoreLogic.Entities.Finanzas;

/// <summary>
/// Movimiento de caja del modelo legacy; se proyecta al Libro Mayor de ZenvaRa.Finanzas.
/// </summary>
public class MovimientoFinanciero
{
    public int IdMovimiento { get; set; }
    public int? IdSesion { get; set; }
    public int IdUsuario { get; set; }
    public DateTime Fecha { get; set; }
    /// <summary>INGRESO o EGRESO.</summary>
    public string TipoMovimiento { get; set; } = string.Empty;
    /// <summary>VENTA, COMPRA, GASTO, ABONO, APERTURA, CIERRE, COTIZACION_COMPRA...</summary>
    public string ModuloOrigen { get; set; } = string.Empty;
    public int ReferenciaId { get; set; }
    public string? Descripcion { get; set; }
    public string GrupoContable { get; set; } = "NEUTRAL";
    public decimal MontoTotal { get; set; }
    public decimal MontoRecibido { get; set; }
    public decimal Vuelto { get; set; }
    public string? MonedaVuelto { get; set; }
    public decimal? TasaVuelto { get; set; }
    public bool Estado { get; set; } = true;

    public ICollection<DetalleMovimiento> Detalles { get; set; } = new List<DetalleMovimiento>();
}
