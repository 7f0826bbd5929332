/*
 * Immutable grouping of a product's code, name, category and proration method with its list of
 * landed-cost quotes, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace OBBETIX.StoreLogic.DTOs.Abastecimiento
{
    public record ProductoLandedCostComparativaDTO
    {
        public int IdProducto { get; init; }
        public string CodigoProducto { get; init; } = string.Empty;
        public string NombreProducto { get; init; } = string.Empty;
        public string CategoriaNombre { get; init; } = string.Empty;
        public string MetodoProrrateo { get; init; } = string.Empty;
        public List<ProductoLandedCostItemDTO> Cotizaciones { get; init; } = new();
    }
}
