/*
 * Immutable row of a product's purchase history, carrying purchase, supplier, presentation, cost
 * and size figures, plus a computed age of the purchase relative to today.
 */
using System;

namespace OBBETIX.StoreLogic.DTOs.Abastecimiento
{
    public record HistorialPrecioCompraDTO
    {
        public int IdCompra { get; init; }
        public int IdDetalleCompra { get; init; }
        public int? IdPresentacion { get; init; }
        public DateTime FechaCompra { get; init; }
        public string NumeroFactura { get; init; } = string.Empty;
        public string Proveedor { get; init; } = string.Empty;
        public string EstadoCompra { get; init; } = string.Empty;
        public string? DescripcionPresentacion { get; init; }
        public int CantidadPresentacion { get; init; }
        public int CantidadBase { get; init; }
        public decimal PrecioProveedor { get; init; }
        public decimal CostoProrrateado { get; init; }
        public decimal CostoProrrateadoUnitario { get; init; }
        public decimal PrecioFinal { get; init; }
        public decimal Alto { get; init; }
        public decimal Ancho { get; init; }
        public decimal Largo { get; init; }
        public string? LinkAnuncio { get; init; }

        /// <summary>Antigüedad legible de la compra, p. ej. "Hace 3 días".</summary>
        public string TiempoTranscurrido
        {
            get
            {
                // Counts whole calendar days between today and the purchase date; a purchase dated
                // in the future also reads as Hoy.
                int dias = (DateTime.Today - FechaCompra.Date).Days;
                if (dias <= 0) return "Hoy";
                if (dias == 1) return "Hace 1 día";
                if (dias < 30) return $"Hace {dias} días";
                // Months and years are whole divisions by 30 and 365 days: 45 days gives Hace 1
                // mes(es), and 400 days gives Hace 1 año(s).
                if (dias < 365) return $"Hace {dias / 30} mes(es)";
                return $"Hace {dias / 365} año(s)";
            }
        }
    }
}
