namespace ZenvaRa.Compras.Shared.Entities;

/// <summary>
/// Nota de Crédito de Proveedor emitida por mercancía averiada o dañada.
/// </summary>
public class DevolucionCompra
{
    /// <summary>Identificador único de devolución.</summary>
    public long IdDevolucion { get; set; }

    /// <summary>Empresa que extiende el crédito.</summary>
    public long IdEmpresa { get; set; }

    /// <summary>ID de la compra original afectada.</summary>
    public long IdCompra { get; set; }

    /// <summary>Número físico de la Nota de Crédito del proveedor.</summary>
    public string NumeroNotaCreditoProveedor { get; set; } = null!;

    /// <summary>Fecha de extensión formal.</summary>
    public DateTime FechaDevolucion { get; set; }

    /// <summary>Motivo (Avería, Vencimiento, Error de talla).</summary>
    public string Motivo { get; set; } = null!;

    /// <summary>Monto total reversado en Bs.</summary>
    public decimal MontoTotalReversado { get; set; } = 0m;

    /// <summary>ID del movimiento contable de crédito en Finanzas.</summary>
    public long? IdMovimientoFinanzas { get; set; }

    // Navegación
    public List<DetalleDevolucionCompra> Detalles { get; set; } = new();
}
