/*
 * One product's price-list row: identity, category, base currency, purchase price, margin, the
 * FormulaPrecioEnum applied, and sale price and profit in the base currency, plus one
 * MonedaPrecioDto per currency in Monedas.
 */
using RENMETIA.Logic.Enums;

namespace RENMETIA.Logic.DTOs;

/// <summary>Precios de un producto en moneda base y en cada moneda activa.</summary>
public class ProductoPreciosMultimonedaDto
{
    public int IdProducto { get; set; }
    public string Codigo { get; set; } = string.Empty;
    public string Nombre { get; set; } = string.Empty;
    public string? Descripcion { get; set; }
    public int IdCategoria { get; set; }
    public string CategoriaNombre { get; set; } = string.Empty;
    public string MonedaBaseCodigo { get; set; } = string.Empty;
    public string MonedaBaseSimbolo { get; set; } = string.Empty;
    public decimal PrecioCompraBase { get; set; }
    public decimal Margen { get; set; }
    public FormulaPrecioEnum FormulaAplicada { get; set; }
    public decimal PrecioVentaBase { get; set; }
    public decimal BeneficioBase { get; set; }
    public List<MonedaPrecioDto> Monedas { get; set; } = new();
}

/// <summary>
/// A price row in one currency that carries its own code, name, symbol, exchange rate and decimal
/// count, so it can be shown alone. EsMonedaBase marks the base-currency entry.
/// </summary>
public class MonedaPrecioDto
{
    public string CodigoMoneda { get; set; } = string.Empty;
    public string NombreMoneda { get; set; } = string.Empty;
    public string SimboloMoneda { get; set; } = string.Empty;
    public bool EsMonedaBase { get; set; }
    public decimal TasaCambio { get; set; }
    public int Decimales { get; set; }
    public decimal PrecioCompra { get; set; }
    public decimal PrecioVenta { get; set; }
    public decimal Beneficio { get; set; }
}
