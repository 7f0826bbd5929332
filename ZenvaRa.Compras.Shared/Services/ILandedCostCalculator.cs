using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;
using System.Collections.Generic;

namespace ZenvaRa.Compras.Shared.Services;

 // <summary>
 // Contrato para el motor algorítmico de Landed Cost. Procede a redistribuir los costos desglosados
 // (fletes, seguros, aranceles) en las líneas del fardo comercial para acreditar un costo real de stock.
 // </summary>
public interface ILandedCostCalculator
{
    /// <summary>
    /// Works in place: it writes CostoProrrateado and CostoUnitarioRealLanded on the detail lines
    /// and returns nothing.
    /// </summary>
    void DistribuirCostos(
        List<DetalleCompra> detalles, 
        List<CostoAdicionalCompra> costosAdicionales, 
        MetodoProrrateo metodo);
}
