using System;
using System.Collections.Generic;
using System.Linq;
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.DTOs;

/// <summary>
/// DTO bidireccional para la UI y validaciones rápidas.
/// Expone Debe/Haber como propiedades calculadas (solo lectura) para facilitar el binding.
/// </summary>
public class LineaAsientoDto
{
    public int IdDetalle { get; set; }
    public int IdCuentaFinanciera { get; set; }
    public string NombreCuenta { get; set; } = string.Empty;
    public TipoCuentaFinanciera TipoCuenta { get; set; }

    public TipoLineaContable TipoLinea { get; set; }

    /// <summary>
    /// Monto is in the currency named by Moneda; MontoBase is the value the Debe and Haber totals
    /// use.
    /// </summary>
    public decimal Monto { get; set; }
    public string Moneda { get; set; } = "USD";
    /// <summary>
    /// Defaults to 1 so that a line in the base currency gives MontoBase equal to Monto.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1.0m;

    /// <summary>Monto convertido a la moneda base del sistema.</summary>
    public decimal MontoBase { get; set; }

    /// <summary>Propiedad calculada: Si es DEBE, devuelve el monto base; si no, devuelve 0.</summary>
    public decimal Debe => TipoLinea == TipoLineaContable.DEBE ? MontoBase : 0m;

    /// <summary>Propiedad calculada: Si es HABER, devuelve el monto base; si no, devuelve 0.</summary>
    public decimal Haber => TipoLinea == TipoLineaContable.HABER ? MontoBase : 0m;

    public string? FormaPago { get; set; }
    public string? NumeroOperacion { get; set; }
}

/// <summary>
/// DTO del encabezado del asiento y la colección de líneas.
/// </summary>
public class AsientoContableDto
{
    public int IdMovimiento { get; set; }
    public DateTime Fecha { get; set; }
    public TipoMovimientoFinanciero TipoMovimiento { get; set; }
    public string GrupoContable { get; set; }
    public ModuloOrigen ModuloOrigen { get; set; }
    public int ReferenciaId { get; set; }
    public string Descripcion { get; set; } = string.Empty;
    /// <summary>
    /// MontoTotal is stored, not computed from Lineas, so it can disagree with TotalDebe until it
    /// is set again.
    /// </summary>
    public decimal MontoTotal { get; set; }

    /// <summary>
    /// Never null by default; an empty list gives both totals 0 and EstaCuadrado true.
    /// </summary>
    public List<LineaAsientoDto> Lineas { get; set; } = new();

    /// <summary>Total del Debe para uso del ViewModel (Resumen).</summary>
    public decimal TotalDebe => Lineas.Sum(l => l.Debe);

    /// <summary>Total del Haber para uso del ViewModel (Resumen).</summary>
    public decimal TotalHaber => Lineas.Sum(l => l.Haber);

    /// <summary>Propiedad calculada para habilitar/deshabilitar el botón de guardar en tiempo real.</summary>
    public bool EstaCuadrado => Math.Abs(TotalDebe - TotalHaber) < 0.01m;
}
