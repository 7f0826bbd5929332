/*
 * A cash-register session that one user opens and another may close. It holds the opening float,
 * expected and counted totals, their difference, status text and per-denomination counts.
 */
namespace OBBETIX.StoreLogic.Entities.Finanzas;

public class CajaSesion
{
    public int IdSesion { get; set; }
    public int IdUsuario { get; set; }
    public int? IdUsuarioCierre { get; set; }
    public DateTime FechaApertura { get; set; } = DateTime.Now;
    public DateTime? FechaCierre { get; set; }
    public decimal MontoInicial { get; set; }
    public decimal TotalEsperado { get; set; }
    public decimal TotalContado { get; set; }
    /// <summary>
    /// Stored as set; nothing here computes it from TotalEsperado and TotalContado.
    /// </summary>
    public decimal Diferencia { get; set; }
    /// <summary>ABIERTA o CERRADA.</summary>
    public string Estado { get; set; } = "ABIERTA";
    public string? ComentarioApertura { get; set; }
    public string? ComentarioCierre { get; set; }

    public ICollection<CajaSesionConteo> Conteos { get; set; } = new List<CajaSesionConteo>();
}
