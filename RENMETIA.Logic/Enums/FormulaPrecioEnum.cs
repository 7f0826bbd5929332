namespace RENMETIA.Logic.Enums;

/// <summary>
/// Fórmula con la que se obtiene el precio de venta a partir del costo y el margen.
/// </summary>
public enum FormulaPrecioEnum
{
    /// <summary>Margen sobre el costo: PVP = PC * (1 + margen).</summary>
    Normal = 0,

    /// <summary>Margen sobre el precio de venta: PVP = PC / (1 - margen).</summary>
    Contabilidad = 1
}
