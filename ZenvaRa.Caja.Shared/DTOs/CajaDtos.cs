/*
 * Data shapes exchanged with CajaService. AbrirCajaDto and CerrarCajaDto are the inputs for
 * opening and closing a session, and SesionCajaDto is what both operations and the listing return.
 * Each ConteoCajaInputDto becomes a persisted ConteoCaja with a computed subtotal. FiltroCajaDto
 * is handed unchanged to the repository's listing query.
 */
using ZenvaRa.Caja.Shared.Entities;
using ZenvaRa.Caja.Shared.Enums;

namespace ZenvaRa.Caja.Shared.DTOs;

public class ConteoCajaInputDto
{
    public string Moneda { get; set; } = "COP";
    /// <summary>
    /// CerrarAsync rejects any value of zero or less.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1;
    public decimal Denominacion { get; set; }
    public int Cantidad { get; set; }
}

public class ConteoCajaDto
{
    public int IdConteo { get; set; }
    public string Moneda { get; set; } = "COP";
    public decimal TasaCambio { get; set; } = 1;
    public decimal Denominacion { get; set; }
    public int Cantidad { get; set; }
    /// <summary>
    /// Set during closing from Denominacion times Cantidad, converted with TasaCambio through
    /// ConversorMonedaHelper.ConvertirConTasa.
    /// </summary>
    public decimal MontoSubtotal { get; set; }
}

public class SesionCajaDto
{
    public int IdSesion { get; set; }
    public int IdUsuario { get; set; }
    public int? IdUsuarioCierre { get; set; }
    public DateTime FechaApertura { get; set; }
    public DateTime? FechaCierre { get; set; }
    public decimal MontoInicial { get; set; }
    public string? ComentarioApertura { get; set; }
    public string? ComentarioCierre { get; set; }
    public decimal TotalEsperado { get; set; }
    public decimal TotalContado { get; set; }
    /// <summary>
    /// Equals TotalContado minus TotalEsperado, so a positive value is a surplus and a negative one
    /// a shortage.
    /// </summary>
    public decimal Diferencia { get; set; }
    public EstadoSesionCaja Estado { get; set; }
    public List<ConteoCajaDto> Conteos { get; set; } = new();
}

public class AbrirCajaDto
{
    public int IdUsuario { get; set; }
    public decimal MontoInicial { get; set; }
    public string? ComentarioApertura { get; set; }
}

public class CerrarCajaDto
{
    public int? IdUsuarioCierre { get; set; }
    /// <summary>
    /// Stored exactly as supplied; CajaService does not compute or check it.
    /// </summary>
    public decimal TotalEsperado { get; set; }
    public string? ComentarioCierre { get; set; }
    /// <summary>
    /// CerrarAsync treats a null list as empty.
    /// </summary>
    public List<ConteoCajaInputDto> Conteos { get; set; } = new();
}

public class FiltroCajaDto
{
    public DateTime? Desde { get; set; }
    public DateTime? Hasta { get; set; }
    public EstadoSesionCaja? Estado { get; set; }
}
