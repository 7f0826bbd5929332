using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace OBBETIX.StoreLogic.Entities.Finanzas;

/// <summary>
/// Tipo de gasto según su alcance.
/// </summary>
public enum TipoGasto
{
    /// <summary>Caja chica diario.</summary>
    CajaChicaOperativo = 1,

    /// <summary>Administrativo/Servicio.</summary>
    AdministrativoOCompras = 2,
}
