/*
 * Spreads the extra costs of an import purchase over its product lines to reach a landed cost.
 * CalcularLandedCost sums the lines, groups the costs into four categories by their exact category
 * text and works out a platform commission. It then calls ProrratearMontoEnLineas once per cost
 * group, and each call fills one share field on every result line. Result lines are built in input
 * order and the helper pairs them by index, so the two lists must stay aligned. The totals on
 * LandedCostCalculoResultado are computed properties over the stored sums.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBBETIX.StoreLogic.Services.Abastecimiento;

/// <summary>
/// Resultado detallado del cálculo de Landed Cost Comparativo
/// </summary>
public record LandedCostCalculoResultado
{
    public decimal SubtotalProductosFOB { get; init; }
    public decimal TotalCostosOrigen { get; init; }
    /// <summary>
    /// The commission base is FOB plus origin costs, for example 1000 + 200 = 1200.
    /// </summary>
    public decimal BaseImponibleComision => SubtotalProductosFOB + TotalCostosOrigen;

    public decimal PorcentajeComision { get; init; }
    public decimal MontoComisionCalculada { get; init; }

    public decimal TotalLogisticaInternacional { get; init; }
    public decimal TotalAduanasImpuestos { get; init; }
    public decimal TotalGastosLocales { get; init; }

    /// <summary>
    /// Sum of every cost group apart from the goods themselves. Costs whose category falls outside
    /// the four known texts never reach this sum.
    /// </summary>
    public decimal TotalCostosAdicionales => TotalCostosOrigen + MontoComisionCalculada + TotalLogisticaInternacional + TotalAduanasImpuestos + TotalGastosLocales;

    /// <summary>
    /// Example: FOB 1000, origin 200, commission 60, freight 300, customs 150 and local 50 give
    /// 1000 + 760 = 1760.
    /// </summary>
    public decimal GranTotalLanded => SubtotalProductosFOB + TotalCostosAdicionales;

    /// <summary>
    /// Lista de costos prorrateados hacia cada línea de productos
    /// </summary>
    public List<LineaProrrateoResultado> Lineas { get; init; } = new();
}

/// <summary>
/// Calculador logístico y de costos prorrateados (Landed Cost)
/// </summary>
public class LandedCostCalculatorService : ILandedCostCalculatorService
{
    /// <summary>
    /// Commission and customs are always split by value. Origin, freight and local costs use
    /// metodoProrrateoPredeterminado, which accepts CBM or CANTIDAD and otherwise splits by value.
    /// A line's unit FOB price is Subtotal divided by CantidadBase, or the invoice unit price when
    /// CantidadBase is 0 or less.
    /// </summary>
    public LandedCostCalculoResultado CalcularLandedCost(
        IReadOnlyList<LineaProrrateoInput> lineas,
        IReadOnlyList<CostoAdicionalInput> costos,
        decimal porcentajeComisionPlataforma = 0m,
        string metodoProrrateoPredeterminado = "VALOR")
    {
        // Null or empty lines give an all-zero result with no lines, and the costs are never read.
        if (lineas == null || lineas.Count == 0)
        {
            return new LandedCostCalculoResultado();
        }

        // Null costs count as none, so every group total comes out as 0.
        if (costos == null) costos = Array.Empty<CostoAdicionalInput>();

        // Asegurar porcentaje positivo
        porcentajeComisionPlataforma = Math.Max(0, porcentajeComisionPlataforma);

        // Totales de las líneas de productos
        decimal totalSubtotalProductos = lineas.Sum(l => l.Subtotal);
        decimal totalCantidadBase = lineas.Sum(l => l.CantidadBase);
        decimal totalCBMProductos = lineas.Sum(l => l.CBMTotal);

        // Totales por categoría de costos extranjeros/locales
        decimal totalCostosOrigen = costos.Where(c => c.CategoriaCosto == "ORIGEN").Sum(c => c.Monto);
        // Category matching is exact and case-sensitive. A cost with any other category text is
        // left out of every total and every share.
        decimal totalLogisticaInternacional = costos.Where(c => c.CategoriaCosto == "LOGISTICA_INTERNACIONAL").Sum(c => c.Monto);
        decimal totalAduanasImpuestos = costos.Where(c => c.CategoriaCosto == "ADUANAS_LOCALES").Sum(c => c.Monto);
        decimal totalGastosLocales = costos.Where(c => c.CategoriaCosto == "OPERATIVOS_LOCALES").Sum(c => c.Monto);

        // Comisión (se calcula en base al FOB capitalizado: FOB Subtotal + Costos Origen)
        decimal baseImponibleComision = totalSubtotalProductos + totalCostosOrigen;
        // Math.Round with two digits uses banker's rounding by default. For example, a base of
        // 1200 at 5% gives 60.00.
        decimal montoComision = Math.Round(baseImponibleComision * (porcentajeComisionPlataforma / 100m), 2);

        // Resultado contenedor
        var resultado = new LandedCostCalculoResultado
        {
            SubtotalProductosFOB = totalSubtotalProductos,
            TotalCostosOrigen = totalCostosOrigen,
            PorcentajeComision = porcentajeComisionPlataforma,
            MontoComisionCalculada = montoComision,
            TotalLogisticaInternacional = totalLogisticaInternacional,
            TotalAduanasImpuestos = totalAduanasImpuestos,
            TotalGastosLocales = totalGastosLocales,
            Lineas = lineas.Select(l => new LineaProrrateoResultado
            {
                LineaId = l.LineaId,
                ProductoId = l.ProductoId,
                NombreProducto = l.NombreProducto,
                PresentacionId = l.PresentacionId,
                DescripcionPresentacion = l.DescripcionPresentacion,
                CantidadPresentacion = l.CantidadPresentacion,
                CantidadBase = l.CantidadBase,
                PrecioFOBUnitario = l.CantidadBase > 0 ? l.Subtotal / l.CantidadBase : l.PrecioUnitarioFactura,
                CostoOrigenProrrateado = 0m,
                CostoComisionProrrateado = 0m,
                CostoFleteInternacionalProrrateado = 0m,
                CostoAduanaProrrateado = 0m,
                CostoLocalProrrateado = 0m
            }).ToList()
        };

        // Método de asignación global
        string metodoPrincipal = metodoProrrateoPredeterminado;

        // 1. Prorratear costos de origen según el método predeterminado
        ProrratearMontoEnLineas(lineas, resultado.Lineas, totalCostosOrigen, metodoPrincipal, totalCBMProductos, totalSubtotalProductos, totalCantidadBase, (res, m) => res.CostoOrigenProrrateado = m);

        // 2. Prorratear comisión por valor
        ProrratearMontoEnLineas(lineas, resultado.Lineas, montoComision, "VALOR", totalCBMProductos, totalSubtotalProductos, totalCantidadBase, (res, m) => res.CostoComisionProrrateado = m);

        // 3. Prorratear flete internacional: generalmente por CBM o por valor
        string metodoFlete = (metodoPrincipal == "CBM" && totalCBMProductos > 0) ? "CBM" : metodoPrincipal;
        // If CBM is chosen but the total volume is zero, the helper falls back to splitting by
        // value.
        ProrratearMontoEnLineas(lineas, resultado.Lineas, totalLogisticaInternacional, metodoFlete, totalCBMProductos, totalSubtotalProductos, totalCantidadBase, (res, m) => res.CostoFleteInternacionalProrrateado = m);

        // 4. Prorratear aduanas e impuestos: por valor FOB/Base Imponible
        ProrratearMontoEnLineas(lineas, resultado.Lineas, totalAduanasImpuestos, "VALOR", totalCBMProductos, totalSubtotalProductos, totalCantidadBase, (res, m) => res.CostoAduanaProrrateado = m);

        // 5. Prorratear operativos locales
        ProrratearMontoEnLineas(lineas, resultado.Lineas, totalGastosLocales, metodoPrincipal, totalCBMProductos, totalSubtotalProductos, totalCantidadBase, (res, m) => res.CostoLocalProrrateado = m);

        // A group whose total is zero or less leaves its share field at 0 on every line.
        return resultado;
    }

    // Helper para prorratear un monto entre las líneas
    private static void ProrratearMontoEnLineas(
        IReadOnlyList<LineaProrrateoInput> lineas,
        List<LineaProrrateoResultado> resultados,
        decimal montoTotal,
        string metodo,
        decimal totalCBM,
        decimal totalSubtotal,
        decimal totalCantidadBase,
        Action<LineaProrrateoResultado, decimal> asignarMonto)
    {
        // A zero or negative total is not spread, so that share stays 0 on every line.
        if (montoTotal <= 0 || lineas.Count == 0) return;

        // Running sum of the rounded shares, so that the last line takes the remainder and the
        // shares add up exactly to montoTotal.
        decimal acumuladoProrrateado = 0m;
        for (int i = 0; i < lineas.Count; i++)
        {
            var lineaIn = lineas[i];
            var lineaOut = resultados[i];

            decimal proporcion = 0m;
            // Unknown method text, or CBM or CANTIDAD with a zero total, falls through to the
            // value branch.
            if (metodo == "CBM" && totalCBM > 0)
            {
                proporcion = lineaIn.CBMTotal / totalCBM;
            }
            else if (metodo == "CANTIDAD" && totalCantidadBase > 0)
            {
                proporcion = lineaIn.CantidadBase / totalCantidadBase;
            }
            else // Método valor por defecto o cuando no hay medidas
            {
                // If every subtotal is also zero, all lines get equal shares; for example, four
                // lines get 0.25 each.
                proporcion = totalSubtotal > 0 ? lineaIn.Subtotal / totalSubtotal : (1m / lineas.Count);
            }

            decimal montoProrrateado;
            // Example: 100 over three equal lines gives 33.33 and 33.33, then 100 − 66.66 = 33.34
            // for the last line.
            if (i == lineas.Count - 1)
            {
                // Último ítem absorbe centavos residuales por redondeo
                montoProrrateado = montoTotal - acumuladoProrrateado;
            }
            else
            {
                montoProrrateado = Math.Round(montoTotal * proporcion, 2);
                acumuladoProrrateado += montoProrrateado;
            }

            // The callback decides which field of the result line receives the share.
            asignarMonto(lineaOut, montoProrrateado);
        }
    }
}
