using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.DTOs;

/// <summary>
/// Payload neutro de negocio con el que los módulos registran un hecho contable.
/// </summary>
public class RegistrarHechoContableDTO
{
    /// <summary>
    /// A string here, while MovimientoFinanciero.ReferenciaId is an int, so recording a fact needs
    /// a conversion that can fail on non-numeric text.
    /// </summary>
    public string ReferenciaId { get; set; } = string.Empty;
    public string NumeroDocumento { get; set; } = string.Empty;
    public ModuloOrigen ModuloOrigen { get; set; }
    public TipoOperacionContable TipoOperacion { get; set; }
    /// <summary>
    /// Default is taken at construction time in UTC; callers passing local time must set it
    /// explicitly.
    /// </summary>
    public DateTime Fecha { get; set; } = DateTime.UtcNow;
    public int IdUsuario { get; set; }
    /// <summary>
    /// Sesión de caja a la que queda atribuido este hecho.
    /// </summary>
    public int? IdSesionCaja { get; set; }
    public decimal MontoBaseImponible { get; set; }
    public decimal MontoImpuesto { get; set; }
    public decimal MontoTotal { get; set; }
    public bool EsExento { get; set; }
    /// <summary>
    /// Defaults to USD and rate 1, so an unset payload is treated as already in base currency only
    /// if that base is USD.
    /// </summary>
    public string Moneda { get; set; } = "USD";
    /// <summary>
    /// Tasa con la que el payload convierte Moneda a la moneda base. Default 1.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1m;
    public int? IdCuentaTesoreria { get; set; }
    /// <summary>
    /// Número de operación de la cabecera.
    /// </summary>
    public string? NumeroOperacion { get; set; }
    public string? Descripcion { get; set; }

    /// <summary>
    /// Desglose multi-moneda del cobro.
    /// </summary>
    public List<DesgloseCobroDTO>? DesgloseCobro { get; set; }

    /// <summary>
    /// Null or empty means no extra metrics are sent.
    /// </summary>
    public Dictionary<string, decimal>? MetricasAuxiliares { get; set; }
}

public class DesgloseCobroDTO
{
    /// <summary>
    /// Defaults to payment method 1, so an unset tranche silently points at that method.
    /// </summary>
    public int IdFormaPago { get; set; } = 1;
    public int IdCuentaTesoreria { get; set; }
    public decimal Monto { get; set; }
    public string Moneda { get; set; } = "USD";

    /// <summary>
    /// Tasa con la que este tramo convierte Moneda a la moneda base. Default 1.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1m;
    public string? NumeroOperacion { get; set; }
}

public class MontoMonedaDto
{
    public decimal Monto { get; set; }
    public string Moneda { get; set; } = string.Empty;
    /// <summary>
    /// Tasa de Moneda a la moneda base; nula cuando no se informa.
    /// </summary>
    public decimal? TasaCambio { get; set; }
}

/// <summary>
/// Filtro de reporte por rango de fechas y sesión.
/// </summary>
public class FiltroReporteDto
{
    public DateTime? Desde { get; set; }
    public DateTime? Hasta { get; set; }
    /// <summary>
    /// Restringe los registros a una sesión cuando llega.
    /// </summary>
    public int? IdSesion { get; set; }
}

/// <summary>
/// Fila de Balance General por cuenta del Plan.
/// </summary>
public record SaldoCuentaDto(
    int IdCuenta,
    string Nombre,
    TipoCuentaFinanciera TipoCuenta,
    decimal Saldo);

/// <summary>
/// Balance General del período.
/// </summary>
public record BalanceGeneralDto(
    List<SaldoCuentaDto> Activos,
    List<SaldoCuentaDto> Pasivos,
    List<SaldoCuentaDto> Patrimonio);
