/*
 * Declares one synchronous landed-cost calculation over read-only lines and costs, with a
 * commission defaulting to 0 and a method defaulting to "VALOR".
 */
using System.Collections.Generic;

namespace OBBETIX.StoreLogic.Services.Abastecimiento;

public interface ILandedCostCalculatorService
{
    LandedCostCalculoResultado CalcularLandedCost(
        IReadOnlyList<LineaProrrateoInput> lineas,
        IReadOnlyList<CostoAdicionalInput> costos,
        decimal porcentajeComisionPlataforma = 0m,
        string metodoProrrateoPredeterminado = "VALOR");
}
