/*
 * Persisted cash session. AbrirAsync creates it, and CerrarAsync fills in the closing fields and
 * replaces Conteos.
 */
using ZenvaRa.Caja.Shared.Enums;

namespace ZenvaRa.Caja.Shared.Entities;

public class SesionCaja
{
    public int IdSesion { get; set; }
    public int IdUsuario { get; set; }
    public int? IdUsuarioCierre { get; set; }
    /// <summary>
    /// Takes the UTC time at which the entity is built, which AbrirAsync uses as the opening time.
    /// </summary>
    public DateTime FechaApertura { get; set; } = DateTime.UtcNow;
    public DateTime? FechaCierre { get; set; }
    public decimal MontoInicial { get; set; }
    public string? ComentarioApertura { get; set; }
    public string? ComentarioCierre { get; set; }
    public decimal TotalEsperado { get; set; }
    public decimal TotalContado { get; set; }
    public decimal Diferencia { get; set; }
    public EstadoSesionCaja Estado { get; set; } = EstadoSesionCaja.Abierta;

    public List<ConteoCaja> Conteos { get; set; } = new();
}
