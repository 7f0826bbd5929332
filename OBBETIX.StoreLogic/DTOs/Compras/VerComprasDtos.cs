/*
 * Holds a purchase-listing request and its answer. A filter goes in, and a result comes back with
 * one row per purchase and a block of totals. Three further shapes describe one purchase's product
 * lines, additional costs and payments. None of the classes holds logic. Items and Totales are
 * created on construction, so a fresh result has an empty list and zeroed totals, never nulls.
 * Most shapes carry their own MonedaBase string next to their amounts.
 */
using System;
using System.Collections.Generic;

namespace OBBETIX.StoreLogic.DTOs.Compras
{
    public class VerComprasFiltroDTO
    {
        /// <summary>
        /// Nullable, so a filter can leave the purchase number and the supplier unset.
        /// </summary>
        public string? NumeroCompra { get; set; }
        public int? IdProveedor { get; set; }
        /// <summary>TODOS, PENDIENTE, RECIBIDA u otro estado de orden.</summary>
        public string EstadoOrden { get; set; } = "TODOS";
        /// <summary>
        /// Defaults to false when the filter is built without it.
        /// </summary>
        public bool SoloPagadas { get; set; }
        /// <summary>TODOS, CONTADO, CREDITO, o un tipo de documento o estado de pago.</summary>
        public string DocumentoTipo { get; set; } = "TODOS";
        /// <summary>
        /// Both date bounds are nullable, so either end of the range can stay open.
        /// </summary>
        public DateTime? FechaInicio { get; set; }
        public DateTime? FechaFin { get; set; }
        /// <summary>
        /// Nullable but preset to Fecha, and the next field makes descending the default direction.
        /// </summary>
        public string? OrdenarPor { get; set; } = "Fecha";
        public bool OrdenDescendente { get; set; } = true;
        /// <summary>
        /// Paging starts at page 1 with 25 rows per page, and nothing in this class rejects a zero
        /// or negative value.
        /// </summary>
        public int Pagina { get; set; } = 1;
        public int TamanoPagina { get; set; } = 25;
    }

    public class VerComprasItemDTO
    {
        public int IdCompra { get; set; }
        public string NumeroDocumento { get; set; } = string.Empty;
        public DateTime FechaRegistro { get; set; }
        public string ProveedorNombre { get; set; } = string.Empty;
        public string Origen { get; set; } = string.Empty;
        public string TipoCompra { get; set; } = string.Empty;
        public string EstadoOrden { get; set; } = string.Empty;
        public string EstadoPago { get; set; } = string.Empty;
        public decimal MontoTotalFactura { get; set; }
        public decimal TotalCostosAdicionales { get; set; }
        /// <summary>
        /// Stored as its own value beside the invoice amount and the additional costs, and this
        /// class does not derive it from them.
        /// </summary>
        public decimal GranTotalLanded { get; set; }
        public decimal MontoPagado { get; set; }
        public decimal MontoPendiente { get; set; }
        public string UsuarioNombre { get; set; } = string.Empty;
        public string MonedaBase { get; set; } = string.Empty;
    }

    public class VerComprasTotalesDTO
    {
        public decimal SubTotal { get; set; }
        public decimal MontoPagado { get; set; }
        public decimal MontoPendiente { get; set; }
        public int TotalRegistros { get; set; }
        public string MonedaBase { get; set; } = string.Empty;
    }

    public class VerComprasResultadoDTO
    {
        /// <summary>
        /// Created empty, so callers can add rows without a null check.
        /// </summary>
        public List<VerComprasItemDTO> Items { get; set; } = new();
        public VerComprasTotalesDTO Totales { get; set; } = new();
    }

    public class VerComprasDetalleProductoDTO
    {
        public string CodigoProducto { get; set; } = string.Empty;
        public string ProductoNombre { get; set; } = string.Empty;
        public string PresentacionDescripcion { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to 1 rather than 0 when not set.
        /// </summary>
        public int UnidadesPorPresentacion { get; set; } = 1;
        public string? LinkAnuncio { get; set; }
        public int CantidadPresentacion { get; set; }
        public int CantidadUnidadesBase { get; set; }
        public decimal CostoUnitario { get; set; }
        public decimal CostoBaseUnitarioFactura { get; set; }
        public decimal CBM { get; set; }
        public decimal Subtotal { get; set; }
        /// <summary>
        /// Nullable, unlike the invoice cost fields above it, so a row can hold no landed or
        /// prorated cost at all.
        /// </summary>
        public decimal? CostoUnitarioRealLanded { get; set; }
        public decimal? CostoProrrateado { get; set; }
        public string MonedaBase { get; set; } = string.Empty;
    }

    public class VerComprasDetalleCostoDTO
    {
        public int IdCostoAdicional { get; set; }
        public string Concepto { get; set; } = string.Empty;
        public string? Descripcion { get; set; }
        public string CategoriaCosto { get; set; } = string.Empty;
        public decimal Monto { get; set; }
        public DateTime FechaRegistro { get; set; }
        public int? IdGasto { get; set; }
        public int? IdSesionCaja { get; set; }
        public string? EstadoSesionCaja { get; set; }
        /// <summary>
        /// Paired with MotivoBloqueoEliminar, a nullable text that can carry the reason when
        /// deletion is blocked.
        /// </summary>
        public bool PuedeEliminar { get; set; }
        public string? MotivoBloqueoEliminar { get; set; }
        public string MonedaBase { get; set; } = string.Empty;
    }

    public class VerComprasDetallePagoDTO
    {
        public int IdMovimiento { get; set; }
        public DateTime FechaPago { get; set; }
        public decimal MontoOriginal { get; set; }
        public string MonedaOriginal { get; set; } = string.Empty;
        /// <summary>
        /// Kept beside MontoOriginal, MonedaOriginal and MontoBase, so one row holds the payment
        /// both in its own currency and as a base amount.
        /// </summary>
        public decimal TasaCambio { get; set; }
        public decimal MontoBase { get; set; }
        public string FormaPago { get; set; } = string.Empty;
        public string? NumeroOperacion { get; set; }
        public string MonedaBase { get; set; } = string.Empty;
    }
}
