namespace ZenvaRa.Inventario.Shared.DTOs;

/// <summary>Datos de una línea de pérdida.</summary>
public class DetallePerdidaDto
{
    public int IdDetallePerdida { get; set; }
    public int IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionPresentacion { get; set; } = string.Empty;
    public int CantidadPresentacion { get; set; }
    /// <summary>
    /// Validated by the service as at least 1.
    /// </summary>
    public int Cantidad { get; set; }          // piezas físicas reales
    public decimal CostoUnitario { get; set; }
    public decimal SubtotalCosto { get; set; }
    public string? Observacion { get; set; }
}

/// <summary>Datos de entrada para una línea de pérdida.</summary>
public class DetallePerdidaInputDto
{
    public int IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionPresentacion { get; set; } = string.Empty;
    public int CantidadPresentacion { get; set; } = 1;
    public int Cantidad { get; set; }
    /// <summary>
    /// Zero is accepted; only negative costs are rejected.
    /// </summary>
    public decimal CostoUnitario { get; set; }
    public string? Observacion { get; set; }
}

/// <summary>Datos necesarios para registrar una nueva pérdida de productos.</summary>
public class RegistrarPerdidaDto
{
    public int IdUsuario { get; set; }
    public string Motivo { get; set; } = string.Empty;
    /// <summary>
    /// Must hold at least one line, or registration throws.
    /// </summary>
    public List<DetallePerdidaInputDto> Detalles { get; set; } = new();
}

/// <summary>Resultado de una pérdida registrada.</summary>
public class PerdidaDto
{
    public int IdPerdida { get; set; }
    public int IdUsuario { get; set; }
    public DateTime FechaRegistro { get; set; }
    public string Motivo { get; set; } = string.Empty;
    /// <summary>
    /// Sum of Cantidad over every line.
    /// </summary>
    public int TotalArticulosPerdidos { get; set; }
    /// <summary>
    /// Sum of the already rounded line subtotals.
    /// </summary>
    public decimal CostoTotalEstimado { get; set; }
    public bool Estado { get; set; }
    public List<DetallePerdidaDto> Detalles { get; set; } = new();
}

/// <summary>Filtros para consultar el historial de pérdidas.</summary>
public class FiltroPerdidasDto
{
    public DateTime? Desde { get; set; }
    public DateTime? Hasta { get; set; }
    /// <summary>
    /// Defaults to true; how it and the date bounds are applied is up to the repository.
    /// </summary>
    public bool SoloActivas { get; set; } = true;
}
