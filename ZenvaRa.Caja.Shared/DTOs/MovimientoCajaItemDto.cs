namespace ZenvaRa.Caja.Shared.DTOs;

/// <summary>
/// Proyección de un movimiento contable para la UI de Cierre de Caja.
/// </summary>
public class MovimientoCajaItemDto
{
    public int IdMovimiento { get; set; }
    public DateTime Fecha { get; set; }
    public string ModuloOrigen { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    public string FormaPago { get; set; } = "EFECTIVO";
    public string TipoMovimiento { get; set; } = "INGRESO";
    public int ReferenciaId { get; set; }
    public decimal MontoTotal { get; set; }
    /// <summary>
    /// Running balance after this movement. The provider receives the opening float, which the
    /// balance can start from.
    /// </summary>
    public decimal SaldoAcumulado { get; set; }
}
