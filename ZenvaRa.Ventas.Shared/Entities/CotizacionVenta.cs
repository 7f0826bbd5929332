/*
 * Plain data classes for a sales quotation and its lines. A quotation belongs to one company and
 * one user, may name a client, and keeps its lines in Detalles. Each line points back through both
 * IdCotizacion and the Cotizacion reference.
 */
using System;
using System.Collections.Generic;
using ZenvaRa.Ventas.Shared.Enums;

namespace ZenvaRa.Ventas.Shared.Entities;

public class CotizacionVenta
{
    public long IdCotizacion { get; set; }
    public long IdEmpresa { get; set; }
    public long? IdCliente { get; set; }
    public long IdUsuario { get; set; }
    
    public string NumeroCotizacion { get; set; } = string.Empty;
    /// <summary>
    /// The default is taken in UTC when the object is constructed.
    /// </summary>
    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime? FechaVencimiento { get; set; }
    /// <summary>
    /// New quotations start as PENDIENTE unless another state is assigned.
    /// </summary>
    public EstadoCotizacionVenta Estado { get; set; } = EstadoCotizacionVenta.PENDIENTE;

    public decimal Subtotal { get; set; }
    public decimal TotalDescuento { get; set; }
    public decimal ImpuestoTotal { get; set; }
    public decimal TotalFinal { get; set; }

    /// <summary>
    /// Stays null until a sale id is assigned to the quotation.
    /// </summary>
    public long? IdVentaGenerada { get; set; }

    public List<DetalleCotizacionVenta> Detalles { get; set; } = new();
}

public class DetalleCotizacionVenta
{
    public long IdDetalleCotizacion { get; set; }
    public long IdCotizacion { get; set; }
    /// <summary>
    /// null! only silences the nullable warning; the reference is still null until something sets
    /// it.
    /// </summary>
    public CotizacionVenta Cotizacion { get; set; } = null!;

    public bool EsServicio { get; set; } = false;
    /// <summary>
    /// Product and presentation ids are int?, unlike the long ids used elsewhere, and may be left
    /// null.
    /// </summary>
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string DescripcionItem { get; set; } = string.Empty;

    /// <summary>
    /// Both quantities default to 1, so a new line starts at one unit.
    /// </summary>
    public int CantidadPresentacion { get; set; } = 1;
    public int CantidadUnidades { get; set; } = 1;
    public decimal PrecioUnitario { get; set; }
    public decimal PorcentajeDescuento { get; set; }
    public decimal Subtotal { get; set; }
}
