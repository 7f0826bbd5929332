/*
 * Stored capital contribution by one partner. It holds an amount in a currency, USD at a rate of 1
 * by default, with a separate MontoBase and the destination finance account. Optional ids tie it
 * to a bank account, a fixed asset or a finance movement. In-kind fields describe and value a
 * contributed good. The contribution date and the creation time both default to the UTC time of
 * construction.
 */
using ZenvaRa.Socios.Shared.Enums;

namespace ZenvaRa.Socios.Shared.Entities;

public class AporteCapital
{
    public long IdAporte { get; set; }
    public long IdSocio { get; set; }
    public DateTime FechaAporteUtc { get; set; } = DateTime.UtcNow;
    public TipoAporteCapital TipoAporte { get; set; }

    public decimal Monto { get; set; }
    public string MonedaCodigo { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0000m;
    public decimal MontoBase { get; set; }

    // Integración con Finanzas, Tesorería y Activos Fijos
    public int IdCuentaFinancieraDestino { get; set; }
    public long? IdCuentaBancariaDestino { get; set; }
    public long? IdActivoFijoRef { get; set; }
    public int? IdMovimientoFinanzasRef { get; set; }

    // Aporte en especie
    public string? DescripcionBienEspecie { get; set; }
    public decimal? ValorTasacionBien { get; set; }
    public string NumeroActaAsamblea { get; set; } = string.Empty;

    // Auditoría
    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;
    public string IdUsuarioCreacion { get; set; } = string.Empty;

    // Navegaciones
    public virtual Socio? Socio { get; set; }
}
