using ZenvaRa.Impuestos.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Entities;

/// <summary>
/// Alícuota o retención del catálogo de la empresa, con sus cuentas contables opcionales.
/// </summary>
public class TasaImpositiva
{
    public long IdTasa { get; set; }
    public Guid IdEmpresa { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    public decimal Porcentaje { get; set; }
    public TipoTasaImpositiva Tipo { get; set; }
    public bool EsRetencion { get; set; }
    public int? IdCuentaFinancieraPasivo { get; set; }
    public int? IdCuentaFinancieraCredito { get; set; }
    public bool Activo { get; set; }
    public long CreadoPor { get; set; }
    public DateTime FechaCreacion { get; set; }
}
