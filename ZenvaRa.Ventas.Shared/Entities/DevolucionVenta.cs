/*
 * Data classes for a sales return. The header ties to one company and one Venta, with a reversed
 * total and an optional finance movement id. Each line names the original sale line it reverses
 * through IdDetalleVentaOriginal.
 */
using System;
using System.Collections.Generic;

namespace ZenvaRa.Ventas.Shared.Entities;

public class DevolucionVenta
{
    public long IdDevolucion { get; set; }
    public long IdEmpresa { get; set; }
    public long IdVenta { get; set; }
    /// <summary>
    /// null! only silences the nullable warning; the navigation stays null until it is set.
    /// </summary>
    public Venta Venta { get; set; } = null!;

    public string NumeroNotaCredito { get; set; } = string.Empty;
    /// <summary>
    /// The default is taken in UTC when the object is constructed.
    /// </summary>
    public DateTime FechaDevolucion { get; set; } = DateTime.UtcNow;
    public string Motivo { get; set; } = string.Empty;

    public decimal MontoTotalReversado { get; set; }
    
    /// <summary>
    /// Null when no finance movement id has been assigned.
    /// </summary>
    public long? IdMovimientoFinanzas { get; set; }

    public List<DetalleDevolucionVenta> Detalles { get; set; } = new();
}

public class DetalleDevolucionVenta
{
    public long IdDetalleDevolucion { get; set; }
    public long IdDevolucion { get; set; }
    public DevolucionVenta Devolucion { get; set; } = null!;

    public long IdDetalleVentaOriginal { get; set; }
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionItem { get; set; } = string.Empty;

    public int CantidadDevuelta { get; set; }
    public decimal PrecioUnitarioReversado { get; set; }
    /// <summary>
    /// Starts at 0m unless a cost is given.
    /// </summary>
    public decimal CostoUnitarioReingreso { get; set; } = 0m;
    public decimal Subtotal { get; set; }
}
