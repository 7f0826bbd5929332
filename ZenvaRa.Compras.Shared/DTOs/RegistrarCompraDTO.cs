/*
 * Carries everything needed to register a purchase invoice: header, line items, extra costs to be
 * spread by a proration method, and an optional first payment. Nested lists start empty rather
 * than null, so callers can add items without checks.
 */
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.DTOs;

public class RegistrarCompraDTO
{
    public long IdEmpresa { get; set; } = 1; 
    public long? IdOrdenCompraRef { get; set; }
    public string NumeroFacturaProveedor { get; set; } = string.Empty;
    public string? NumeroControlFiscal { get; set; }

    public long IdProveedor { get; set; }
    public long IdUsuario { get; set; }

    public TipoCompra TipoCompra { get; set; } = TipoCompra.MERCANCIA;
    public string TipoDocumento { get; set; } = "Factura";

    /// <summary>
    /// DateTime.UtcNow is read when the object is built, so an unset date holds the creation time
    /// in UTC, not a missing value.
    /// </summary>
    public DateTime FechaEmision { get; set; } = DateTime.UtcNow;
    public DateTime FechaRecepcion { get; set; } = DateTime.UtcNow;
    public DateTime? FechaVencimiento { get; set; }

    public string MonedaCodigo { get; set; } = "USD";
    /// <summary>
    /// Defaults to 1.0, alongside the USD currency code.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1.0m;
    
    public decimal MontoExento { get; set; }
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;

    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
    public DateTime? FechaDespacho { get; set; }
    public DateTime? FechaEstimadaLlegada { get; set; }
    public string? IdPaisOrigenAduanero { get; set; }

    public string? NombreActivoFijo { get; set; }
    public int? VidaUtilMesesActivo { get; set; }

    public List<RegistrarDetalleCompraDTO> Detalles { get; set; } = new();
    public List<RegistrarCostoAdicionalDTO> CostosAdicionales { get; set; } = new();

    /// <summary>
    /// Null when no payment is sent with the purchase.
    /// </summary>
    public RegistrarPagoCompraDTO? PagoInicial { get; set; }
}

public class RegistrarDetalleCompraDTO
{
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    
    public string DescripcionItem { get; set; } = string.Empty;

    /// <summary>
    /// Both counts default to 1, so a line sent without them counts one presentation of one unit.
    /// </summary>
    public int CantidadPresentacion { get; set; } = 1;
    public int UnidadesPorPresentacion { get; set; } = 1;
    public decimal CostoUnitarioFactura { get; set; }

    public decimal Alto { get; set; }
    public decimal Ancho { get; set; }
    public decimal Largo { get; set; }
    public decimal PesoKg { get; set; }
}

public class RegistrarCostoAdicionalDTO
{
    public string Concepto { get; set; } = string.Empty;
    public decimal Monto { get; set; }
    public string CategoriaCosto { get; set; } = "LOGISTICA";
    /// <summary>
    /// Each extra cost has its own proration method, separate from the purchase-level
    /// MetodoProrrateo; both default to VALOR.
    /// </summary>
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;
    public long? IdMovimientoFinanzasRef { get; set; }
}

public class RegistrarPagoCompraDTO
{
    public long IdCuentaFinanciera { get; set; }
    /// <summary>
    /// Payment defaults mirror the purchase: TRANSFERENCIA, USD and a rate of 1.0; Monto has no
    /// default and stays 0 unless set.
    /// </summary>
    public string FormaPago { get; set; } = "TRANSFERENCIA";
    public string Moneda { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    public decimal Monto { get; set; }
    public string? ReferenciaOperacion { get; set; }
    public decimal MontoRetencionFiscal { get; set; }
}
