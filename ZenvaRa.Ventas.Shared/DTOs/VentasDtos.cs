using ZenvaRa.Ventas.Shared.Enums;
using ZenvaRa.Ventas.Shared.Entities;
using ZenvaRa.Impuestos.Shared.Dtos;

namespace ZenvaRa.Ventas.Shared.DTOs;

/// <summary>
/// Input for issuing a sale; an empty Pagos list leaves the whole total outstanding.
/// </summary>
public class EmitirVentaDTO
{
    public long IdEmpresa { get; set; } = 1;
    /// <summary>
    /// Null is expected for wholesale or quote-origin sales that run outside a cash session.
    /// </summary>
    public int? IdSesionCaja { get; set; } // Obligatorio para Ticket/Factura, Nulo para Mayoreo/Presupuesto
    public long? IdCotizacionOrigen { get; set; }
    public long? IdCliente { get; set; }
    
    public string TipoDocumento { get; set; } = "Ticket"; // Ticket, Factura, Env. Remision
    public TipoConceptoVenta TipoConcepto { get; set; } = TipoConceptoVenta.PRODUCTO;
    public long IdUsuario { get; set; } = 1;
    
    // Fechas y Contado/Crédito
    public DateTime FechaVenta { get; set; } = DateTime.UtcNow;
    public DateTime? FechaVencimiento { get; set; }
    public CondicionVenta CondicionVenta { get; set; } = CondicionVenta.CONTADO;
    
    // Multi-Moneda
    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    
    // Líneas
    public List<VentaCartLineDTO> Lineas { get; set; } = new();
    
    // Pagos en línea (vacío = queda como cuenta por cobrar/PENDIENTE)
    public List<VentaPagoInlineDTO> Pagos { get; set; } = new();
}

public class VentaCartLineDTO
{
    // Items para pasarle al motor interno de Cálculo de Impuestos
    public bool EsServicio { get; set; } = false;
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string Descripcion { get; set; } = string.Empty; // Ej. "Factor 30 Clr"
    public decimal PrecioUnitario { get; set; } // P2
    public decimal PorcentajeDescuento { get; set; } // (-2)
    public int CantidadPresentacion { get; set; } = 1; // VENDE: ej. 2 Cajas
    /// <summary>
    /// Multiplied by CantidadPresentacion to get base units, e.g. 2 boxes of 24 gives 48.
    /// </summary>
    public int UnidadesPorPresentacion { get; set; } = 1; // Ej. 24 (Pomos que trae la Caja)
    public decimal CostoUnitarioEstimado { get; set; } // (+1) para contabilidad
}

/// <summary>
/// Payment captured at checkout; Monto is in Moneda and converts to base with TasaCambio.
/// </summary>
public class VentaPagoInlineDTO
{
    public long IdCuentaFinanciera { get; set; } = 1;
    public string FormaPago { get; set; } = "EFECTIVO";
    public decimal Monto { get; set; }
    public string Moneda { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    /// <summary>Monto efectivo/USD con el que el cliente paga.</summary>
    public decimal MontoRecibido { get; set; }
    /// <summary>
    /// Change can be returned in a different currency, hence its own currency and rate.
    /// </summary>
    public decimal MontoVuelto { get; set; }
    public string? MonedaVuelto { get; set; }
    public decimal? TasaVuelto { get; set; }
    public string? NumeroOperacion { get; set; }
}

public class RegistrarCotizacionVentaDTO
{
    public long IdEmpresa { get; set; } = 1;
    public long IdUsuario { get; set; } = 1;
    public long? IdCliente { get; set; }
    public DateTime? FechaVencimiento { get; set; } // Fecha en que expirará la cotización
    public List<VentaCartLineDTO> Lineas { get; set; } = new();
}

public class RegistrarDevolucionVentaDTO
{
    public long IdVenta { get; set; }
    public long IdEmpresa { get; set; } = 1;
    public string Motivo { get; set; } = string.Empty;
    public List<ItemDevolucionVentaDTO> ItemsADevolver { get; set; } = new();
}

public class ItemDevolucionVentaDTO
{
    public long IdDetalleVentaOriginal { get; set; }
    /// <summary>
    /// Counted in base units, not presentations, matching DetalleVenta.Cantidad.
    /// </summary>
    public int CantidadADevolver { get; set; } // Unidades operativas base
}

public class RegistrarAbonoClienteDTO
{
    public decimal Monto { get; set; }
    public long IdCuentaFinanciera { get; set; } = 1;
    public string FormaPago { get; set; } = "TRANSFERENCIA"; // EFECTIVO, TRANSFERENCIA, ZELLE, etc.
    public string Moneda { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    public string? NumeroOperacion { get; set; }
}
