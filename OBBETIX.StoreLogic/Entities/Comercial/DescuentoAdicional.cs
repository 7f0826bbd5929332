/*
 * Discount row tied to a source record through ModuloOrigen and ReferenciaId, for which the
 * context maps no relationship. Estado starts true.
 */
namespace OBBETIX.StoreLogic.Entities.Comercial;

public class DescuentoAdicional
{
    public int IdDescuento { get; set; }
    public string ModuloOrigen { get; set; } = string.Empty;
    public int ReferenciaId { get; set; }
    public string TipoDescuento { get; set; } = string.Empty;
    public decimal ValorAplicado { get; set; }
    public decimal MontoBase { get; set; }
    public decimal MontoDescontado { get; set; }
    public bool Estado { get; set; } = true;
}
