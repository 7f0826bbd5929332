/*
 * Printer and scanning preferences: ticket and label printer names, ticket paper width defaulting
 * to 80mm, auto-print and auto-add flags, and the default margin formula, 1.
 */
namespace OBBETIX.StoreLogic.Entities.Seguridad;

public class ConfiguracionImpresora
{
    public int IdConfiguracionImpresora { get; set; }
    public string? ImpresoraTicketVenta { get; set; }
    public string? ImpresoraEtiquetasProductos { get; set; }
    /// <summary>"58mm" u "80mm".</summary>
    public string AnchoPapelTicket { get; set; } = "80mm";
    public bool AutoImprimirTicket { get; set; }
    public bool AutoAgregarAlEscanearVentas { get; set; }
    public int TipoFormulaMargenDefault { get; set; } = 1;
    public DateTime FechaActualizacion { get; set; } = DateTime.Now;
}
