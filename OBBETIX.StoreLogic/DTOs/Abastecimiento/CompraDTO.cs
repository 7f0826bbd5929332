/*
 * Carries the input for registering a purchase: invoice header, payment state, international
 * shipping data and proration settings, plus line items, extra costs and optional inline shipping
 * and first-payment records. Init-only properties with defaults let callers send only the fields
 * they need.
 */
using System;
using System.Collections.Generic;

namespace OBBETIX.StoreLogic.DTOs.Abastecimiento
{
    public record RegistrarCompraDTO
    {
        public int Proveedor_Id { get; init; }
        public int Usuario_Id { get; init; } = 1;
        public string TipoDocumento { get; init; } = "Factura";
        public string NumeroFactura { get; init; } = string.Empty;
        /// <summary>
        /// The default is read when the record is created, using local time rather than UTC.
        /// </summary>
        public DateTime FechaEmision { get; init; } = DateTime.Now;
        public DateTime? FechaVencimiento { get; init; }
        public decimal MontoTotalFactura { get; init; }
        public string Estado { get; init; } = "PROCESADA";
        public string EstadoOrden { get; init; } = "PENDIENTE";
        public string EstadoPago { get; init; } = "Pendiente";
        public decimal MontoPagado { get; init; }
        // Logística Internacional
        public string? EmpresaEnvio { get; init; }
        public string? NumeroGuiaSeguimiento { get; init; }
        public DateTime? FechaDespacho { get; init; }
        public int? DiasEstimadosEntrega { get; init; }
        public DateTime? FechaEstimadaLlegada { get; init; }
        public string? PaisOrigen { get; init; }
        public string? PaisDestino { get; init; }
        /// <summary>
        /// Zero when omitted.
        /// </summary>
        public decimal PorcentajeComisionPlataforma { get; init; }
        
        // Prorrateo e Inyección
        public string MetodoProrrateo { get; init; } = "VALOR"; 
        public string? Observaciones { get; init; }
        public bool AplicarProrrateoInmediato { get; init; } = true;

        /// <summary>
        /// Both lists start empty rather than null, so a request without them has zero lines.
        /// </summary>
        public List<DetalleCompraDTO> Detalles { get; init; } = new();
        public List<CostoAdicionalDTO> CostosAdicionales { get; init; } = new();
        
        // Sub-registros opcionales para inline
        public RegistrarEnvioDTO? Logistica { get; init; }
        /// <summary>
        /// Null unless sent inline with the purchase.
        /// </summary>
        public RegistrarPagoCompraDTO? PagoInicial { get; init; }
    }

    public record DetalleCompraDTO
    {
        public int Producto_Id { get; init; }
        public int Presentacion_Id { get; init; }
        /// <summary>
        /// Defaults to 1, so an omitted value counts as one presentation.
        /// </summary>
        public int CantidadPresentacion { get; init; } = 1;
        public int Cantidad { get; init; }
        /// <summary>
        /// The computed Subtotal multiplies this by CantidadPresentacion, not Cantidad; for
        /// example, 3 × 12.50 gives 37.50.
        /// </summary>
        public decimal CostoUnitario { get; init; }
        public decimal Alto { get; init; }
        public decimal Ancho { get; init; }
        public decimal Largo { get; init; }
        public string? LinkAnuncio { get; init; }
        
        // Calculado
        public decimal Subtotal => CantidadPresentacion * CostoUnitario;
    }
}
