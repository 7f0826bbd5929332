using System;
using System.Collections.Generic;

namespace OBBETIX.StoreLogic.DTOs.Ventas
{
    public class VerVentasFiltroDTO
    {
        public DateTime? FechaInicio { get; set; }
        public DateTime? FechaFin { get; set; }
        public int? IdCliente { get; set; }
        public string? NumeroComprobante { get; set; }
        public string TipoDocumento { get; set; } = "TODOS";
        /// <summary>TODOS, CONTADO o CREDITO.</summary>
        public string TipoVenta { get; set; } = "TODOS";
        public string EstadoPago { get; set; } = "TODOS";
        public string EstadoVenta { get; set; } = "TODOS";
        /// <summary>TODOS, VENCIDOS, POR_VENCER o AL_DIA.</summary>
        public string FiltroVencimiento { get; set; } = "TODOS";
        public bool SoloCreditos { get; set; }
        public string? OrdenarPor { get; set; } = "Fecha";
        public bool OrdenDescendente { get; set; } = true;
        public int Pagina { get; set; } = 1;
        public int TamanoPagina { get; set; } = 25;
    }

    public class VerVentasItemDTO
    {
        public int IdVenta { get; set; }
        public int? IdCliente { get; set; }
        public string ClienteNombre { get; set; } = string.Empty;
        public string NumeroComprobante { get; set; } = string.Empty;
        /// <summary>Alias de solo lectura de NumeroComprobante.</summary>
        public string NumeroFactura => NumeroComprobante;
        public string TipoDocumento { get; set; } = string.Empty;
        public DateTime FechaVenta { get; set; }
        public DateTime? FechaVencimiento { get; set; }
        public decimal TotalFinal { get; set; }
        public decimal MontoPagado { get; set; }
        public decimal MontoPendiente { get; set; }
        public string EstadoPago { get; set; } = string.Empty;
        public string EstadoVenta { get; set; } = string.Empty;
        /// <summary>SIN_VENCIMIENTO, PAGADO, VENCIDO, POR_VENCER o AL_DIA.</summary>
        public string EstadoVencimiento { get; set; } = string.Empty;
        public int? DiasVencimiento { get; set; }
        public string UsuarioNombre { get; set; } = string.Empty;
        public string MonedaBase { get; set; } = string.Empty;
    }

    public class VerVentasTotalesDTO
    {
        public decimal TotalVentas { get; set; }
        public decimal TotalCobrado { get; set; }
        public decimal TotalPendiente { get; set; }
        public int TotalCreditosVencidos { get; set; }
        public int TotalRegistros { get; set; }
        public string MonedaBase { get; set; } = string.Empty;
    }

    public class VerVentasResultadoDTO
    {
        public List<VerVentasItemDTO> Items { get; set; } = new();
        public VerVentasTotalesDTO Totales { get; set; } = new();
        /// <summary>
        /// Reads through Totales, so it changes whenever Totales is replaced, and reading it throws
        /// if Totales is set to null.
        /// </summary>
        public int TotalRegistros => Totales.TotalRegistros;
    }

    public class VerVentasDetalleProductoDTO
    {
        public int IdDetalleVenta { get; set; }
        public string ProductoNombre { get; set; } = string.Empty;
        public string PresentacionDescripcion { get; set; } = string.Empty;
        public int CantidadPresentacion { get; set; }
        public int CantidadUnidadesBase { get; set; }
        public decimal PrecioUnitario { get; set; }
        public decimal Subtotal { get; set; }
        public string MonedaBase { get; set; } = string.Empty;
    }

    public class VerVentasDetalleCobroDTO
    {
        public int IdMovimiento { get; set; }
        public DateTime Fecha { get; set; }
        public string FormaPago { get; set; } = string.Empty;
        public string MonedaOriginal { get; set; } = string.Empty;
        public decimal MontoOriginal { get; set; }
        /// <summary>
        /// MontoOriginal is kept in MonedaOriginal with the rate used, beside MontoBase in the base
        /// currency; none of these is recomputed here.
        /// </summary>
        public decimal TasaCambio { get; set; }
        public decimal MontoBase { get; set; }
        public string MonedaBase { get; set; } = string.Empty;
        public string? NumeroOperacion { get; set; }
        public string Descripcion { get; set; } = string.Empty;
    }
}
