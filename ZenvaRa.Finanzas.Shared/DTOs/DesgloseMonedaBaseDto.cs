namespace ZenvaRa.Finanzas.Shared.DTOs;

/// <summary>
/// Una línea del desglose de un movimiento en moneda base, con las descripciones legibles
/// de forma de pago y cuenta financiera.
/// </summary>
public class LineaDesgloseDto
{
    public decimal MontoOriginal { get; set; }
    public string Moneda { get; set; } = string.Empty;
    public decimal TasaCambio { get; set; }
    /// <summary>
    /// MontoOriginal is in Moneda, MontoBase in the base currency given by
    /// DesgloseMonedaBaseDto.MonedaBase.
    /// </summary>
    public decimal MontoBase { get; set; }
    public string? NumeroOperacion { get; set; }
    /// <summary>
    /// Display names, not ids, so they cannot be used to look records up.
    /// </summary>
    public string? FormaPago { get; set; }
    public string? CuentaFinanciera { get; set; }
}

/// <summary>
/// Desglose multimoneda de un movimiento del libro, en moneda base.
/// </summary>
public class DesgloseMonedaBaseDto
{
    /// <summary>
    /// Presumably the sum of the lines' MontoBase values, though this class does not enforce it.
    /// </summary>
    public decimal TotalBase { get; set; }
    public string MonedaBase { get; set; } = string.Empty;
    public List<LineaDesgloseDto> Lineas { get; set; } = new();
}
