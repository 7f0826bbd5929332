/*
 * Settings record holding the default pricing formula (Normal unless set), a detailed-export flag,
 * and the company name and tax document.
 */
using RENMETIA.Logic.Enums;

namespace RENMETIA.Logic.Entities.Configuracion;

public class ConfiguracionRenmetia
{
    public int IdConfiguracion { get; set; }
    public FormulaPrecioEnum FormulaPredeterminada { get; set; } = FormulaPrecioEnum.Normal;
    public bool ExportarDetallado { get; set; }
    public string NombreEmpresa { get; set; } = string.Empty;
    public string DocumentoFiscal { get; set; } = string.Empty;
}
