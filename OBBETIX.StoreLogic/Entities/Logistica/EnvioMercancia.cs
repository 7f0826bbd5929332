/*
 * A shipment attached to a record identified by ModuloOrigen and ReferenciaId. It holds the
 * shipping type, the carrier name as text, the tracking number, the total cost and status text
 * that defaults to empty.
 */
namespace OBBETIX.StoreLogic.Entities.Logistica;

public class EnvioMercancia
{
    public int IdEnvio { get; set; }
    public string ModuloOrigen { get; set; } = string.Empty;
    public int ReferenciaId { get; set; }
    public string? TipoEnvio { get; set; }
    public string? AgenciaTransporte { get; set; }
    public string? NumeroGuia { get; set; }
    public string? Descripcion { get; set; }
    public decimal MontoTotalCostos { get; set; }
    public string Estado { get; set; } = string.Empty;
    public DateTime FechaRegistro { get; set; } = DateTime.Now;
}
