/*
 * Carries one price calculation: purchase price, margin, the formula used, sale price and profit.
 */
using RENMETIA.Logic.Enums;

namespace RENMETIA.Logic.DTOs;

public class CalculoPrecioResultDto
{
    public decimal PrecioCompra { get; set; }
    public decimal Margen { get; set; }
    public FormulaPrecioEnum Formula { get; set; }
    public decimal PrecioVenta { get; set; }
    public decimal Beneficio { get; set; }
}
