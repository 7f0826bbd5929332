/*
 * Partner of a company, with IdEmpresa optional, identified by a tax id. It holds a share count
 * and a participation percentage as separate stored values, a voting-rights flag and contact
 * details. A new partner starts active with a UTC creation time and no modification time. Its
 * capital contributions and dividend payments sit in collections that start empty.
 */
namespace ZenvaRa.Socios.Shared.Entities;

public class Socio
{
    public long IdSocio { get; set; }
    public Guid? IdEmpresa { get; set; }
    public string IdentificacionFiscal { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public decimal CantidadAcciones { get; set; }
    public decimal PorcentajeParticipacion { get; set; }
    public bool TieneDerechoVoto { get; set; }
    public bool Activo { get; set; } = true;
    public string Email { get; set; } = string.Empty;
    public string Telefono { get; set; } = string.Empty;
    public string Direccion { get; set; } = string.Empty;

    // Auditoría
    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;
    public DateTime? FechaModificacionUtc { get; set; }
    public string IdUsuarioCreacion { get; set; } = string.Empty;

    // Navegaciones
    public virtual ICollection<AporteCapital> Aportes { get; set; } = new List<AporteCapital>();
    public virtual ICollection<PagoDividendo> PagosDividendos { get; set; } = new List<PagoDividendo>();
}
