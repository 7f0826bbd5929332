using System.Threading.Tasks;
using ZenvaRa.Nomina.Shared.Dtos;

namespace ZenvaRa.Nomina.Shared.Ports
{
    /// <summary>
    /// Contrato para la gestión y el enteramiento contable ante el Fisco de las cotizaciones patronales y coeficientes de retenciones del personal (SSO-03).
    /// </summary>
    public interface IEnteroRetencionesService
    {
        /// <summary>
        /// Obtiene la sumatoria mensual por aporte de todas las retenciones patronales y de trabajador aún no enteradas a la TGR.
        /// </summary>
        Task<EnteroRetencionesDto> ObtenerRetencionesPendientesEnterarAsync(int anio, int mes);

        /// <summary>
        /// Registra contablemente el cálculo del mes y el pago a tesorería nacional consolidando los niveles de pasivo comprometido.
        /// </summary>
        Task<int> RegistrarPagoRetencionesSeguridadSocialAsync(EnteroRetencionesRequest request);
    }
}
