/*
 * Records for a purchase payment request: a header with an optional session, the user, a
 * description and a total, plus a list of payment lines, each with its own method, amount and
 * currency.
 */
using System.Collections.Generic;

namespace OBBETIX.StoreLogic.DTOs.Abastecimiento
{
    public record RegistrarPagoCompraDTO
    {
        public int? IdSesion { get; init; }
        public int Usuario_Id { get; init; }
        public string? Descripcion { get; init; }
        public decimal MontoTotal { get; init; }
        /// <summary>
        /// Starts as an empty list, so a request sent without lines still has a non-null Detalles.
        /// </summary>
        public List<DetallePagoCompraDTO> Detalles { get; init; } = new();
    }

    public record DetallePagoCompraDTO
    {
        public int FormaPago_Id { get; init; }
        public decimal Monto { get; init; }
        public string? Moneda { get; init; } = "BASE";
        /// <summary>
        /// Defaults to 1, matching the BASE currency default above.
        /// </summary>
        public decimal TasaCambio { get; init; } = 1m;
        public string? NumeroOperacion { get; init; }
    }
}
