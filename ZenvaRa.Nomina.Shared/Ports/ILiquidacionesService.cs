using System.Threading.Tasks;
using System.Collections.Generic;
using ZenvaRa.Nomina.Shared.Dtos;

namespace ZenvaRa.Nomina.Shared.Ports
{
    /// <summary>
    /// Contrato de servicios de aplicación para liquidaciones laborales de finiquito.
    /// </summary>
    public interface ILiquidacionesService
    {
        /// <summary>
        /// Lista el historial completo de liquidaciones de finiquitos procesadas.
        /// </summary>
        Task<List<LiquidacionFiniquitoDto>> ObtenerLiquidacionesAsync();

        /// <summary>
        /// Obtiene una liquidación específica por identificador.
        /// </summary>
        Task<LiquidacionFiniquitoDto> ObtenerLiquidacionPorIdAsync(long idLiquidacion);

        /// <summary>
        /// Ejecuta el calculo detallado de la liquidación de finiquito laboral.
        /// </summary>
        Task<LiquidacionFiniquitoDto> CalcularLiquidacionEmpleadoAsync(CalcularLiquidacionRequest request);

        /// <summary>
        /// Confirma la liquidación generando un registro contable de egreso (pago completado).
        /// </summary>
        Task<LiquidacionFiniquitoDto> PagarLiquidacionAsync(PagarLiquidacionRequest request);
        /// <summary>
        /// This has no summary and returns a plain int rather than a DTO. Read the request type and
        /// the implementation before relying on what that number means.
        /// </summary>
        Task<int> CausarProvisionesMensualesAsync(CausarProvisionesMensualesRequest request);
    }
}
