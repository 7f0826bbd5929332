/*
 * Computes the tax breakdown of a document from its line items, a catalog of tax rates and an
 * optional fiscal configuration. Items are grouped by rate code ignoring case, and their exempt
 * and taxable bases are summed per group. Each taxable group whose code is in the catalog yields
 * one breakdown line with its tax and, when requested, its IVA withholding. Group figures
 * accumulate into document totals, from which the document total and the amount payable are
 * derived.
 */
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Entities;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Impuestos.Shared.Services;

public class ImpuestosCalculator : IImpuestosCalculator
{
    /// <summary>
    /// Calcula el desglose de impuestos de un documento (factura o recibo) y retenciones fiscales.
    /// </summary>
    public ResultadoCalculoImpuestoDto CalcularImpuestosDocumento(
        CalculoImpuestoRequest request,
        IEnumerable<TasaImpositiva> tasasCatalogo,
        ConfiguracionFiscal? config = null)
    {
        // 1. Determinar porcentaje de retención a aplicar (Personalizado > Configurado > Por Defecto)
        var porcentajeRetencionIva = request.PorcentajeRetencionIvaPersonalizado ?? config?.PorcentajeRetencionIvaDefecto ?? 75.0m;

        var desgloses = new List<ImpuestoDesglosadoDto>();
        decimal baseImponibleTotal = 0;
        decimal totalImpuestosTotal = 0;
        decimal totalRetencionesTotal = 0;
        decimal totalExentoTotal = 0;

        // If two catalog codes differ only in case, they map to the same key and ToDictionary
        // throws ArgumentException.
        var catalogoLookup = tasasCatalogo.ToDictionary(t => t.Codigo.ToUpperInvariant());

        var gruposItems = request.Items.GroupBy(i => i.CodigoTasa.ToUpperInvariant());

        foreach (var grupo in gruposItems)
        {
            string codigoTasa = grupo.Key;
            decimal baseGravable = grupo.Where(i => !i.EsExento).Sum(i => i.MontoBase);
            decimal baseExenta = grupo.Where(i => i.EsExento).Sum(i => i.MontoBase);

            totalExentoTotal += baseExenta;

            // When a group's taxable base is zero or negative, that group contributes only its
            // exempt part to the totals.
            if (baseGravable > decimal.Zero && catalogoLookup.TryGetValue(codigoTasa, out var tasa))
            {
                decimal porcTasa = tasa.Porcentaje;
                // Example: a base of 100.00 at 16% gives 16.00, and 75% withholding then gives
                // montoRet 12.00. Rounding is applied per group and goes half away from zero, so
                // 0.125 becomes 0.13.
                decimal montoImp = Math.Round(baseGravable * (porcTasa / 100m), 2, MidpointRounding.AwayFromZero);

                decimal montoRet = 0;
                decimal porcRetAplicado = 0;

                if (request.AplicarRetencionIva && montoImp > decimal.Zero)
                {
                    porcRetAplicado = porcentajeRetencionIva;
                    montoRet = Math.Round(montoImp * (porcRetAplicado / 100m), 2, MidpointRounding.AwayFromZero);
                }

                desgloses.Add(new ImpuestoDesglosadoDto(
                    tasa.Codigo,
                    tasa.Descripcion,
                    porcTasa,
                    baseGravable,
                    montoImp,
                    porcRetAplicado,
                    montoRet,
                    tasa.IdCuentaFinancieraPasivo,
                    tasa.IdCuentaFinancieraCredito));

                baseImponibleTotal += baseGravable;
                totalImpuestosTotal += montoImp;
                totalRetencionesTotal += montoRet;
            }
            else if (baseGravable > decimal.Zero)
            {
                // Código de tasa no catalogado, se trata como base gravable sin cálculo (0%)
                baseImponibleTotal += baseGravable;
            }
        }

        decimal totalDocumento = totalExentoTotal + baseImponibleTotal + totalImpuestosTotal;
        // Continuing the example with no exempt items, totalDocumento is 116.00 and montoAPagar is
        // 104.00.
        decimal montoAPagar = totalDocumento - totalRetencionesTotal;

        return new ResultadoCalculoImpuestoDto(
            totalExentoTotal,
            baseImponibleTotal,
            totalImpuestosTotal,
            totalRetencionesTotal,
            totalDocumento,
            montoAPagar,
            desgloses
        );
    }
}
