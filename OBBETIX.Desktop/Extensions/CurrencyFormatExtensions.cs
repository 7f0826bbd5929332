using System;
using System.Globalization;

namespace OBBETIX.Desktop.Extensions;

/// <summary>
/// Extensión para formatear montos usando el símbolo de la moneda local configurada.
/// Previene problemas de formato duros ($ literal) cuando se usa otra divisa como predeterminada.
/// </summary>
public static class CurrencyFormatExtensions
{
    /// <summary>
    /// These defaults apply until Configure runs: "$", 2 decimals and "USD".
    /// </summary>
    private static Func<string> _getSimbolo   = () => "$";
    private static Func<int>    _getDecimales = () => 2;
    private static Func<string> _getCodigo    = () => "USD";

    /// <summary>
    /// Registra los delegados de proveedor de la moneda local.
    /// </summary>
    public static void Configure(
        Func<string> getSimbolo,
        Func<int>   getDecimales,
        Func<string> getCodigo)
    {
        // Null delegates fall back to the same defaults as the field initializers, so the three
        // providers are never null after this call.
        _getSimbolo   = getSimbolo   ?? (() => "$");
        _getDecimales = getDecimales ?? (() => 2);
        _getCodigo    = getCodigo    ?? (() => "USD");
    }

    /// <summary>El símbolo actual de la moneda local (ej. $, CRC, Bs.).</summary>
    public static string SimboloBase    => _getSimbolo();

    /// <summary>El número de decimales de la moneda local (ej. 2, 1, 0).</summary>
    public static int    DecimalesBase  => _getDecimales();

    /// <summary>El código ISO de la moneda local (ej. USD, CRC, VES).</summary>
    public static string CodigoBase     => _getCodigo();

    /// <summary>
    /// Formatea un monto aplicando el símbolo y los decimales de la configuración de moneda local.
    /// </summary>
    /// <param name="monto">El monto a formatear.</param>
    /// <param name="customDecimals">Si se desea forzar un número diferente de decimales.</param>
    public static string ToBaseCurrencyFormat(this decimal monto, int? customDecimals = null)
    {
        // An explicit customDecimals wins over the configured value, even when it is 0. For
        // example, 1234.5m with 2 decimals under en-US gives "$ 1,234.50".
        int dec = customDecimals ?? _getDecimales();
        string format = $"N{dec}";
        // Group and decimal separators come from CurrentCulture, not from the configured currency.
        return $"{_getSimbolo()} {monto.ToString(format, CultureInfo.CurrentCulture)}";
    }

    public static string ToBaseCurrencyFormat(this decimal? monto, int? customDecimals = null, string nullFallback = "-")
    {
        // A null amount returns nullFallback ("-" by default) without reading the currency
        // configuration.
        if (!monto.HasValue) return nullFallback;
        return monto.Value.ToBaseCurrencyFormat(customDecimals);
    }

    public static string ToBaseCurrencyFormat(this double monto, int? customDecimals = null)
    {
        // Casting to decimal throws OverflowException for NaN, infinity or values outside the
        // decimal range.
        return ((decimal)monto).ToBaseCurrencyFormat(customDecimals);
    }

    public static string ToBaseCurrencyFormat(this double? monto, int? customDecimals = null, string nullFallback = "-")
    {
        if (!monto.HasValue) return nullFallback;
        return ((decimal)monto.Value).ToBaseCurrencyFormat(customDecimals);
    }

    public static string ToBaseCurrencyFormat(this int monto, int? customDecimals = null)
    {
        return ((decimal)monto).ToBaseCurrencyFormat(customDecimals);
    }

    public static string ToBaseCurrencyFormat(this int? monto, int? customDecimals = null, string nullFallback = "-")
    {
        if (!monto.HasValue) return nullFallback;
        return ((decimal)monto.Value).ToBaseCurrencyFormat(customDecimals);
    }

    /// <summary>
    /// Formatea un monto aplicando un símbolo específico.
    /// </summary>
    public static string ToCurrencyFormat(this decimal monto, string simbolo, int decimales = 2)
    {
        string format = $"N{decimales}";
        // A null, empty or whitespace symbol falls back to the configured local symbol. The
        // decimals still default to 2, not to the configured value.
        string sim = string.IsNullOrWhiteSpace(simbolo) ? _getSimbolo() : simbolo.Trim();
        return $"{sim} {monto.ToString(format, CultureInfo.CurrentCulture)}";
    }

    public static string ToCurrencyFormat(this decimal? monto, string simbolo, int decimales = 2, string nullFallback = "-")
    {
        if (!monto.HasValue) return nullFallback;
        return monto.Value.ToCurrencyFormat(simbolo, decimales);
    }
}
