/*
 * Shapes the purchase listing and detail views: one row per purchase, grand totals, a paged
 * wrapper, and rows for a purchase's products, extra costs, payments and returns. Many properties
 * are aliases that read and write another property, so two names share one stored value. The paged
 * wrapper takes its record count from Totales, not from Items, and derives its page count from it.
 */
using System;
using System.Collections.Generic;
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.DTOs;

public class CompraItemDTO
{
    public long IdCompra { get; set; }
    public string NumeroCompra { get; set; } = string.Empty;
    public string NumeroFacturaProveedor { get; set; } = string.Empty;
    /// <summary>
    /// Read-only aliases of NumeroFacturaProveedor; FechaRegistro and MontoTotalLanded below work
    /// the same way over FechaRecepcion and GranTotalLanded.
    /// </summary>
    public string NumeroDocumento => NumeroFacturaProveedor;
    public string? NumeroFactura => NumeroFacturaProveedor;
    public TipoCompra TipoCompra { get; set; }

    public long IdProveedor { get; set; }
    public string ProveedorNombre { get; set; } = string.Empty;
    public string Origen { get; set; } = "Nacional";

    public DateTime FechaEmision { get; set; }
    public DateTime FechaRecepcion { get; set; }
    public DateTime FechaRegistro => FechaRecepcion;
    public DateTime? FechaVencimiento { get; set; }

    public string MonedaCodigo { get; set; } = "USD";
    public string MonedaBase { get; set; } = "$";
    public decimal TasaCambio { get; set; }

    public decimal MontoTotalFactura { get; set; }
    public decimal TotalCostosAdicionales { get; set; }
    public decimal GranTotalLanded { get; set; }
    public decimal MontoTotalLanded => GranTotalLanded;

    public string EstadoLogistico { get; set; } = "RECIBIDA";
    /// <summary>
    /// An ANULADA EstadoOrden wins over any logistics state. Otherwise EstadoLogistico is
    /// upper-cased, with null becoming empty, and mapped: "en_aduana" gives EN TRÁNSITO, EMITIDA
    /// gives PENDIENTE, and RECIBIDA, an empty string or any unknown text gives COMPLETA.
    /// </summary>
    public string EstadoCompra => EstadoOrden == EstadoFacturaCompra.ANULADA
        ? "ANULADA"
        : ((EstadoLogistico ?? string.Empty).ToUpperInvariant() switch
        {
            "EN_TRANSITO" or "EN_ADUANA" => "EN TRÁNSITO",
            "PENDIENTE" or "EMITIDA" => "PENDIENTE",
            _ => "COMPLETA"
        });
    /// <summary>
    /// True only for the two not-yet-received labels; ANULADA and COMPLETA give false. It compares
    /// against the exact accented text produced above, so both must change together.
    /// </summary>
    public bool PendienteDeRecepcion => EstadoCompra is "EN TRÁNSITO" or "PENDIENTE";

    public decimal MontoPagado { get; set; }
    public decimal MontoPendiente { get; set; }
    public EstadoPagoCompra EstadoPago { get; set; }
    public EstadoFacturaCompra EstadoOrden { get; set; }

    public string UsuarioNombre { get; set; } = string.Empty;
    public string? EmpresaTransporte { get; set; }
    public string? NumeroGuiaTracking { get; set; }
}

public class VerComprasTotalesDTO
{
    public decimal TotalFacturado { get; set; }
    /// <summary>
    /// SubTotal, MontoPagado and MontoPendiente store nothing themselves; they read and write
    /// TotalFacturado, TotalPagado and TotalPendiente.
    /// </summary>
    public decimal SubTotal { get => TotalFacturado; set => TotalFacturado = value; }
    public decimal TotalCostosAdicionales { get; set; }
    public decimal TotalLanded { get; set; }
    public decimal TotalPagado { get; set; }
    public decimal MontoPagado { get => TotalPagado; set => TotalPagado = value; }
    public decimal TotalPendiente { get; set; }
    public decimal MontoPendiente { get => TotalPendiente; set => TotalPendiente = value; }
    public string MonedaBase { get; set; } = "$";
    public int TotalRegistros { get; set; }
}

public class ResultadoPaginadoComprasDTO
{
    public List<CompraItemDTO> Items { get; set; } = new();
    public int PaginaActual { get; set; }
    public int RegistrosPorPagina { get; set; }
    /// <summary>
    /// Comes from Totales, so it counts all matches, not only this page's Items.
    /// </summary>
    public int TotalRegistros => Totales.TotalRegistros;
    /// <summary>
    /// Rounds up: 51 records at 25 per page is 51/25.0 = 2.04, giving 3 pages; a page size of 0 or
    /// less gives 0 instead of dividing by zero.
    /// </summary>
    public int TotalPaginas =>
        RegistrosPorPagina > 0
            ? (int)Math.Ceiling(Totales.TotalRegistros / (double)RegistrosPorPagina)
            : 0;

    public VerComprasTotalesDTO Totales { get; set; } = new();
}

public class VerComprasDetalleProductoDTO
{
    public long IdDetalleCompra { get; set; }
    public int? IdProducto { get; set; }
    public int? IdPresentacion { get; set; }
    public string CodigoProducto { get; set; } = string.Empty;
    public string ProductoNombre { get; set; } = string.Empty;
    public string PresentacionDescripcion { get; set; } = string.Empty;
    public string? LinkAnuncio { get; set; }

    public int CantidadPresentacion { get; set; }
    public int UnidadesPorPresentacion { get; set; } = 1;
    /// <summary>
    /// UnidadesPorPresentacion defaults to 1; CantidadUnidadesBase is stored separately, not
    /// computed here from the other two.
    /// </summary>
    public int CantidadUnidadesBase { get; set; }

    public decimal CostoUnitarioFactura { get; set; }
    /// <summary>
    /// CostoUnitario and CBM below are aliases of CostoUnitarioFactura and Cbm.
    /// </summary>
    public decimal CostoUnitario { get => CostoUnitarioFactura; set => CostoUnitarioFactura = value; }
    public decimal CostoBaseUnitarioFactura { get; set; }
    public decimal Subtotal { get; set; }
    public string MonedaBase { get; set; } = "$";

    public decimal Cbm { get; set; }
    public decimal CBM { get => Cbm; set => Cbm = value; }

    public decimal PesoKg { get; set; }
    /// <summary>
    /// Nullable here, unlike the matching DetalleCompra fields, so a row can carry no prorated
    /// figures.
    /// </summary>
    public decimal? CostoProrrateado { get; set; }
    public decimal? CostoUnitarioRealLanded { get; set; }
}

public class VerComprasDetalleCostoDTO
{
    public long IdCosto { get; set; }
    /// <summary>
    /// Reads IdCosto through an int cast and writes it back widened to long.
    /// </summary>
    public int IdCostoAdicional { get => (int)IdCosto; set => IdCosto = value; }
    public int? IdGasto { get; set; }
    public int? IdSesionCaja { get; set; }
    public string? EstadoSesionCaja { get; set; }
    /// <summary>
    /// Defaults to true, so a row allows deletion unless something sets it false.
    /// </summary>
    public bool PuedeEliminar { get; set; } = true;
    public string? MotivoBloqueoEliminar { get; set; }
    public string Concepto { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public decimal Monto { get; set; }
    public string MonedaBase { get; set; } = "$";
    public string CategoriaCosto { get; set; } = string.Empty;

    public MetodoProrrateo MetodoProrrateo { get; set; }
    public long? IdMovimientoFinanzasRef { get; set; }
    public DateTime FechaRegistro { get; set; }
}

public class VerComprasDetallePagoDTO
{
    public long IdPagoCompra { get; set; }
    public long IdMovimientoFinanzasRef { get; set; }
    /// <summary>
    /// Same int-cast alias over IdMovimientoFinanzasRef; MontoOriginal, MonedaOriginal and
    /// NumeroOperacion alias Monto, Moneda and ReferenciaOperacion.
    /// </summary>
    public int IdMovimiento { get => (int)IdMovimientoFinanzasRef; set => IdMovimientoFinanzasRef = value; }

    public string FormaPago { get; set; } = string.Empty;

    public string Moneda { get; set; } = string.Empty;
    public string MonedaBase { get; set; } = "$";

    public decimal Monto { get; set; }
    public decimal MontoOriginal { get => Monto; set => Monto = value; }
    public string MonedaOriginal { get => Moneda; set => Moneda = value; }
    public decimal TasaCambio { get; set; }

    /// <summary>
    /// Stored separately from Monto and TasaCambio, not derived here.
    /// </summary>
    public decimal MontoBase { get; set; }
    public string? ReferenciaOperacion { get; set; }
    public string? NumeroOperacion { get => ReferenciaOperacion; set => ReferenciaOperacion = value; }

    public DateTime FechaPago { get; set; }
    public decimal MontoRetencionFiscal { get; set; }
}

public class VerComprasDetalleDevolucionDTO
{
    public long IdDevolucion { get; set; }
    public string NumeroNotaCreditoProveedor { get; set; } = string.Empty;
    public DateTime FechaDevolucion { get; set; }
    public string Motivo { get; set; } = string.Empty;

    public decimal MontoTotalReversado { get; set; }

    public long? IdMovimientoFinanzas { get; set; }
}
