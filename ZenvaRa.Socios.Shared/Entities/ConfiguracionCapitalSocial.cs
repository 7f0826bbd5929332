/*
 * Share-capital settings, optionally tied to one company through IdEmpresa. They hold subscribed
 * capital, issued shares, par value per share, currency (USD by default) and the last assembly
 * date. They also hold the four finance account ids for capital, retained earnings, dividends
 * payable and tax withholdings.
 */
namespace ZenvaRa.Socios.Shared.Entities;

public class ConfiguracionCapitalSocial
{
    public long IdConfiguracion { get; set; }
    public Guid? IdEmpresa { get; set; }
    public decimal CapitalSocialSuscrito { get; set; }
    public decimal TotalAccionesEmitidas { get; set; }
    public decimal ValorNominalPorAccion { get; set; }
    public string MonedaCodigo { get; set; } = "USD";
    public DateTime? FechaUltimaAsambleaUtc { get; set; }

    // Cuentas contables en Finanzas
    public int IdCuentaFinancieraCapitalSocial { get; set; }
    public int IdCuentaFinancieraUtilidadesAcumuladas { get; set; }
    public int IdCuentaFinancieraDividendosPorPagar { get; set; }
    public int IdCuentaFinancieraRetencionesImpuesto { get; set; }
}
