/*
 * An active-by-default extension period from FechaInicio to FechaFinal, attached to a record
 * identified by ModuloOrigen and ReferenciaId.
 */
namespace OBBETIX.StoreLogic.Entities.Comercial;

public class Prorroga
{
    public int IdProrroga { get; set; }
    public string ModuloOrigen { get; set; } = string.Empty;
    public int ReferenciaId { get; set; }
    public DateOnly FechaInicio { get; set; }
    public DateOnly FechaFinal { get; set; }
    public int IdUsuario { get; set; }
    public bool Estado { get; set; } = true;
}
