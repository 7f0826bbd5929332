using ZenvaRa.Prestamos.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace ZenvaRa.Prestamos.Shared.DTOs;

/// <summary>
/// DTO de tránsito que encapsula los parámetros escalares necesarios para dar de alta un préstamo bancario.
/// </summary>
/// <param name="IdEmpresa">Identificador de la entidad económica propietaria del ledger financiero matriz.</param>
/// <param name="IdTercero">Identificador foráneo del tercero interno del ecosistema si la contraparte es conocida.</param>
/// <param name="NombreContraparteExterno">Nombre text libre del acreedor si no se vincula a una entidad económica estructurada.</param>
/// <param name="MontoPrincipal">Masa dineraria bruta desembolsada de inyección de capital original.</param>
/// <param name="MonedaCodigo">Código alfabético ISO de la moneda nominal de pactación.</param>
/// <param name="TasaInteresPorcentual">Costo del dinero bruto convenido bajo la unidad base porcentual.</param>
/// <param name="Periodicidad">Regla cronológica de espaciamiento entre exigibilidades de desembolso.</param>
/// <param name="CantidadCuotasTotal">Plazo numérico contractual ininterrumpido de pagos pautados.</param>
/// <param name="FechaDesembolsoUtc">Inicialización cronológica en el temporal universal coordinado de circulación del fondo.</param>
/// <param name="FechaPrimerVencimiento">Vencimiento nominal contractual del compromiso de pago número uno (1).</param>
/// <param name="IdCuentaFinancieraPrincipal">Cuenta local de instrumentación de amortización patrimonial.</param>
/// <param name="IdCuentaFinancieraIntereses">Cuenta analítica de devengo de costo financiero local.</param>
/// <param name="IdCuentaFinancieraMora">Cuenta analítica de gasto de penalizaciones por retraso.</param>
/// <param name="IdCuentaFinancieraBanco">Cuenta control transaccional de caja vinculada con Tesorería.</param>
/// <param name="Observaciones">Comentarios de glosa complementaria para auditoría forense.</param>
/// <param name="IdCuentaBancariaTesoreria">Identificador opcional de caja interna adjunta si el desembolso impacta caudales de bancos de la organización.</param>
public record CrearPrestamoRequest(
    Guid? IdEmpresa,
    [param: Range(1, long.MaxValue)] long? IdTercero,
    [param: MaxLength(250)] string? NombreContraparteExterno,
    [param: Range(typeof(decimal), "0.05", "99999999999999.99")] decimal MontoPrincipal,
    [param: StringLength(3, MinimumLength = 3)] string MonedaCodigo,
    [param: Range(typeof(decimal), "0.0001", "500.0000")] decimal TasaInteresPorcentual,
    [param: EnumDataType(typeof(PeriodicidadCuota))] PeriodicidadCuota Periodicidad,
    [param: Range(1, 1200)] int CantidadCuotasTotal,
    DateTime FechaDesembolsoUtc,
    DateTime FechaPrimerVencimiento,
    int IdCuentaFinancieraPrincipal = 0,
    int IdCuentaFinancieraIntereses = 0,
    int IdCuentaFinancieraMora = 0,
    int IdCuentaFinancieraBanco = 0,
    string? Observaciones = null,
    long? IdCuentaBancariaTesoreria = null);
