/*
 * Additional cost attached to a purchase or a purchase quote, tagged with a cost category and a
 * proration method.
 */
namespace OBBETIX.StoreLogic.Entities.Abastecimiento;

public class CostoAdicional
{
    public int IdCostoAdicional { get; set; }
    /// <summary>COMPRA o COTIZACION_COMPRA.</summary>
    public string ModuloOrigen { get; set; } = string.Empty;
    /// <summary>
    /// Read together with ModuloOrigen, and the context maps no foreign key for it, so the number
    /// is not tied to one table.
    /// </summary>
    public int ReferenciaId { get; set; }
    public int? IdConcepto { get; set; }
    public string Concepto { get; set; } = string.Empty;
    /// <summary>ORIGEN, LOGISTICA_INTERNACIONAL, ADUANAS_LOCALES u OPERATIVOS_LOCALES.</summary>
    public string CategoriaCosto { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public decimal Monto { get; set; }
    public string MetodoProrrateo { get; set; } = string.Empty;
    public int? IdGasto { get; set; }
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
}
