/*
 * Flat expense list row with amount, currency, rate, base amount, session link and an edit flag
 * with an optional reason.
 */
using OBBETIX.StoreLogic.Entities.Finanzas;

namespace OBBETIX.Desktop.Models.Finanzas;

public class GastoListadoDto
{
    public int Id { get; set; }
    public DateTime Fecha { get; set; }
    public string Concepto { get; set; } = string.Empty;
    public int IdCategoria { get; set; }
    public string Categoria { get; set; } = string.Empty;
    public bool EsGastoFijo { get; set; }
    public decimal Monto { get; set; }
    public string Moneda { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1, so an unset rate reads as 1.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1m;
    public decimal MontoBase { get; set; }
    public string FormaPago { get; set; } = string.Empty;
    public string Referencia { get; set; } = string.Empty;
    public string Usuario { get; set; } = string.Empty;
    public TipoGasto TipoGasto { get; set; }
    /// <summary>
    /// CajaChicaOperativo reads as 'POS'; every other TipoGasto value reads as 'Administración'.
    /// </summary>
    public string TipoGastoNombre => TipoGasto == TipoGasto.CajaChicaOperativo ? "POS" : "Administración";
    public int? IdSesion { get; set; }
    public string EstadoSesion { get; set; } = string.Empty;
    public bool PuedeModificar { get; set; }
    public string? MotivoBloqueo { get; set; }
}
