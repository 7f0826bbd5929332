/*
 * Computes sale prices and absolute profit from a purchase cost and a margin under one of two
 * formulas, then projects those figures into each currency the converter reports as active. Both
 * projection methods first settle the formula (the argument, else the stored default), then fetch
 * the base currency and the active currencies, compute base values through CalcularPrecioVenta and
 * CalcularBeneficio, and pass those base figures to the converter once per currency. The database
 * context is read only to obtain the default formula; all exchange data comes from the converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using RENMETIA.Logic.Data;
using RENMETIA.Logic.DTOs;
using RENMETIA.Logic.Entities.Catalogo;
using RENMETIA.Logic.Entities.Configuracion;
using RENMETIA.Logic.Enums;
using ZenvaRa.Moneda.Shared.Entities;
using ZenvaRa.Moneda.Shared.Ports;

namespace RENMETIA.Logic.Services.Precios
{
    public class CalculadoraPreciosService : ICalculadoraPreciosService
    {
        private readonly RenmetiaDbContext _context;
        private readonly IConversorMoneda _conversor;

        /// <summary>
        /// Both dependencies are required; a null argument throws here, so later calls can use the
        /// fields without checks.
        /// </summary>
        public CalculadoraPreciosService(RenmetiaDbContext context, IConversorMoneda conversor)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _conversor = conversor ?? throw new ArgumentNullException(nameof(conversor));
        }

        /// <summary>
        /// Calcula el precio de venta basado en el coste de compra, el margen y la fórmula contable.
        /// </summary>
        public decimal CalcularPrecioVenta(decimal precioCompra, decimal margen, FormulaPrecioEnum formula)
        {
            // A zero or negative cost returns 0 before the formula is looked at, so even an
            // out-of-range contable margin raises no exception in that case; cost 0 with margin
            // 1.5 under Contabilidad returns 0.
            if (precioCompra <= 0) return 0m;

            switch (formula)
            {
                // Markup on cost, rounded to 4 decimals with midpoints away from zero: cost 100
                // and margin 0.25 give 125.0000. A negative margin lowers the price; margin -1
                // gives 0 and anything below -1 gives a negative price.
                case FormulaPrecioEnum.Normal:
                    // PVP = PC * (1 + margen).
                    return Math.Round(precioCompra * (1m + margen), 4, MidpointRounding.AwayFromZero);

                // Margin measured on the sale price: cost 100 and margin 0.25 give 100 / 0.75 =
                // 133.3333, against 125 under Normal.
                case FormulaPrecioEnum.Contabilidad:
                    // PVP = PC / (1 - margen).
                    if (margen >= 1m)
                        throw new ArgumentException("En la fórmula contable, el margen debe ser estrictamente menor al 100% (1.0).", nameof(margen));

                    // Margins at or below -1 return 0 instead of dividing; margin -1 would
                    // otherwise give 100 / 2 = 50.
                    if (margen <= -1m)
                        return 0m;

                    decimal divisor = 1m - margen;
                    if (divisor == 0m) return 0m; // Evitar división por cero

                    return Math.Round(precioCompra / divisor, 4, MidpointRounding.AwayFromZero);

                // Any enum value other than the two named ones is priced with the Normal markup
                // formula.
                default:
                    return Math.Round(precioCompra * (1m + margen), 4, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Calcula el beneficio en valor absoluto (PVP - PC).
        /// </summary>
        public decimal CalcularBeneficio(decimal precioCompra, decimal precioVenta)
        {
            // No rounding and no sign check; combined with the 0 returned for a non-positive cost,
            // a cost of -5 yields a profit of 5 and a cost of 0 yields 0.
            return precioVenta - precioCompra;
        }

        /// <summary>
        /// Simula enteramente el cálculo para análisis o reporting, proveyendo la trazabilidad del resultado.
        /// </summary>
        public CalculoPrecioResultDto SimularCalculo(decimal precioCompra, decimal margen, FormulaPrecioEnum formula)
        {
            // Uses the same pricing rules, so a contable margin of 1 or more throws here as well.
            decimal pvp = CalcularPrecioVenta(precioCompra, margen, formula);
            decimal beneficio = CalcularBeneficio(precioCompra, pvp);

            return new CalculoPrecioResultDto
            {
                PrecioCompra = precioCompra,
                Margen = margen,
                Formula = formula,
                PrecioVenta = pvp,
                Beneficio = beneficio
            };
        }

        // ==============================
        // MULTIMONEDA INTEGRATION
        // ==============================

        public async Task<ProductoPreciosMultimonedaDto> ProyectarPreciosMultimonedaAsync(Producto producto, FormulaPrecioEnum? formula = null, System.Threading.CancellationToken ct = default)
        {
            // An explicit formula wins; only a null argument triggers the database lookup.
            var formulaFinal = formula ?? await ObtenerFormulaPredeterminadaAsync(ct);
            
            var monedaBase = await _conversor.ObtenerMonedaBaseAsync(ct);
            var monedasActivas = await _conversor.ObtenerMonedasActivasAsync(ct);

            // pvpBase keeps the 4-decimal precision from CalcularPrecioVenta; it is rounded to the
            // base currency's decimals only for the DTO's base fields, so 133.3333 becomes 133.33
            // with 2 decimals.
            decimal pvpBase = CalcularPrecioVenta(producto.PrecioCompra, producto.Margen, formulaFinal);
            decimal beneficioBase = CalcularBeneficio(producto.PrecioCompra, pvpBase);

            var dto = new ProductoPreciosMultimonedaDto
            {
                IdProducto = producto.IdProducto,
                Codigo = producto.Codigo,
                Nombre = producto.Nombre,
                Descripcion = producto.Descripcion,
                IdCategoria = producto.IdCategoria,
                CategoriaNombre = producto.Categoria?.Nombre ?? string.Empty,
                MonedaBaseCodigo = monedaBase.Codigo,
                MonedaBaseSimbolo = monedaBase.Simbolo,
                PrecioCompraBase = producto.PrecioCompra,
                Margen = producto.Margen,
                FormulaAplicada = formulaFinal,
                PrecioVentaBase = Math.Round(pvpBase, monedaBase.Decimales, MidpointRounding.AwayFromZero),
                BeneficioBase = Math.Round(beneficioBase, monedaBase.Decimales, MidpointRounding.AwayFromZero),
                Monedas = new List<MonedaPrecioDto>()
            };

            // Each currency's values are converted from the 4-decimal base figures, not from the
            // rounded base fields, passing that currency's own rate and decimal count; purchase,
            // sale and profit are each converted separately.
            foreach (var divisa in monedasActivas)
            {
                decimal pc = _conversor.ConvertirDesdeMonedaBase(producto.PrecioCompra, divisa.TasaCambio, divisa.Decimales);
                decimal pv = _conversor.ConvertirDesdeMonedaBase(pvpBase, divisa.TasaCambio, divisa.Decimales);
                decimal benef = _conversor.ConvertirDesdeMonedaBase(beneficioBase, divisa.TasaCambio, divisa.Decimales);

                dto.Monedas.Add(new MonedaPrecioDto
                {
                    CodigoMoneda = divisa.Codigo,
                    NombreMoneda = divisa.Nombre,
                    SimboloMoneda = divisa.Simbolo,
                    EsMonedaBase = divisa.EsMonedaBase,
                    TasaCambio = divisa.TasaCambio,
                    Decimales = divisa.Decimales,
                    PrecioCompra = pc,
                    PrecioVenta = pv,
                    Beneficio = benef
                });
            }

            return dto;
        }

        /// <summary>
        /// Applies the single-product projection to a sequence, but the formula, base currency and
        /// active currencies are fetched once before the loop, so every product in the result
        /// shares them. An empty sequence still runs those lookups and returns an empty list.
        /// </summary>
        public async Task<System.Collections.Generic.List<ProductoPreciosMultimonedaDto>> ProyectarListaPreciosMultimonedaAsync(
            System.Collections.Generic.IEnumerable<Producto> productos,
            FormulaPrecioEnum? formula = null,
            System.Threading.CancellationToken ct = default)
        {
            var formulaFinal = formula ?? await ObtenerFormulaPredeterminadaAsync(ct);
            var monedaBase = await _conversor.ObtenerMonedaBaseAsync(ct);
            var monedasActivas = await _conversor.ObtenerMonedasActivasAsync(ct);

            var resultado = new System.Collections.Generic.List<ProductoPreciosMultimonedaDto>();

            // The sequence is enumerated once, and products keep their input order in the result.
            foreach (var producto in productos)
            {
                decimal pvpBase = CalcularPrecioVenta(producto.PrecioCompra, producto.Margen, formulaFinal);
                decimal beneficioBase = CalcularBeneficio(producto.PrecioCompra, pvpBase);

                var dto = new ProductoPreciosMultimonedaDto
                {
                    IdProducto = producto.IdProducto,
                    Codigo = producto.Codigo,
                    Nombre = producto.Nombre,
                    Descripcion = producto.Descripcion,
                    IdCategoria = producto.IdCategoria,
                    CategoriaNombre = producto.Categoria?.Nombre ?? string.Empty,
                    MonedaBaseCodigo = monedaBase.Codigo,
                    MonedaBaseSimbolo = monedaBase.Simbolo,
                    PrecioCompraBase = producto.PrecioCompra,
                    Margen = producto.Margen,
                    FormulaAplicada = formulaFinal,
                    PrecioVentaBase = Math.Round(pvpBase, monedaBase.Decimales, MidpointRounding.AwayFromZero),
                    BeneficioBase = Math.Round(beneficioBase, monedaBase.Decimales, MidpointRounding.AwayFromZero),
                    Monedas = new System.Collections.Generic.List<MonedaPrecioDto>(monedasActivas.Count)
                };

                foreach (var divisa in monedasActivas)
                {
                    decimal pc = _conversor.ConvertirDesdeMonedaBase(producto.PrecioCompra, divisa.TasaCambio, divisa.Decimales);
                    decimal pv = _conversor.ConvertirDesdeMonedaBase(pvpBase, divisa.TasaCambio, divisa.Decimales);
                    decimal benef = _conversor.ConvertirDesdeMonedaBase(beneficioBase, divisa.TasaCambio, divisa.Decimales);

                    dto.Monedas.Add(new MonedaPrecioDto
                    {
                        CodigoMoneda = divisa.Codigo,
                        NombreMoneda = divisa.Nombre,
                        SimboloMoneda = divisa.Simbolo,
                        EsMonedaBase = divisa.EsMonedaBase,
                        TasaCambio = divisa.TasaCambio,
                        Decimales = divisa.Decimales,
                        PrecioCompra = pc,
                        PrecioVenta = pv,
                        Beneficio = benef
                    });
                }

                resultado.Add(dto);
            }

            return resultado;
        }

        /// <summary>
        /// Reads the first Configuracion row with no ordering and no change tracking; when no row
        /// exists the Normal formula is used.
        /// </summary>
        private async Task<FormulaPrecioEnum> ObtenerFormulaPredeterminadaAsync(System.Threading.CancellationToken ct)
        {
            var config = await _context.Configuracion
                .AsNoTracking()
                .FirstOrDefaultAsync(ct);

            return config?.FormulaPredeterminada ?? FormulaPrecioEnum.Normal;
        }
    }
}
