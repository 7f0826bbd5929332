/*
 * Defines a depreciation category that groups fixed assets through Activos and stores six finance
 * account ids alongside the method and useful-life settings.
 */
using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.Shared.Entities;

public class CategoriaActivoFijo
{
    public long IdCategoria { get; set; }
    public Guid? IdEmpresa { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public MetodoDepreciacion MetodoDepreciacion { get; set; }
    /// <summary>
    /// The defaults agree: 20% a year over 100% gives 5 years, which is 60 months. The two values
    /// are stored separately, so changing one does not update the other.
    /// </summary>
    public int VidaUtilMeses { get; set; } = 60;
    public decimal PorcentajeDepreciacionAnual { get; set; } = 20.00m;
    /// <summary>
    /// New categories start active.
    /// </summary>
    public bool Activo { get; set; } = true;

    // Cuentas Financieras
    public int IdCuentaFinancieraActivo { get; set; }
    public int IdCuentaFinancieraDeprecGasto { get; set; }
    public int IdCuentaFinancieraDeprecAcum { get; set; }
    public int IdCuentaFinancieraPerdidaBaja { get; set; }
    public int IdCuentaFinancieraGananciaVenta { get; set; }
    public int IdCuentaFinancieraPerdidaVenta { get; set; }

    // Navegacion
    public virtual ICollection<ActivoFijo> Activos { get; set; } = new List<ActivoFijo>();
}
