using ZenvaRa.Socios.Shared.Enums;

namespace ZenvaRa.Socios.Shared.DTOs;

// ==============================================================================
// 💼 CONTRATOS DE DATOS PARA CAPITAL DE TRABAJO
// ==============================================================================

public record RegistrarAporteCapitalDto(
    long IdSocio,
    TipoAporteCapital TipoAporte,
    decimal Monto,
    string MonedaCodigo,
    int IdCuentaFinancieraDestino,
    string? NumeroActaAsamblea = null,     // 👈 Obligatorio por Art. 235 LGSM para Emisión Especie / Revalúo
    string? DescripcionBienEspecie = null, // 👈 Descripción técnica del inmueble o maquinaria aportada
    decimal? ValorTasacionBien = null,     // 👈 Valor pericial del bien aportado a capital
    long? IdActivoFijoRef = null,          // 👈 ID del activo fijo transferido al patrimonio social en AF
    DateTime? Fecha = null,
    decimal? TasaCambioManual = null,
    long? IdCuentaBancariaDestino = null
);

/// <summary>
/// Read model of a declared dividend; nullable IdEmpresa and NumeroActaAsamblea mean either may be
/// absent. TasaCambio is a plain decimal, so a rate is always present, unlike the optional manual
/// rate on input.
/// </summary>
public record DecretoDividendoDto(
    long IdDecreto,
    Guid? IdEmpresa,
    string? NumeroActaAsamblea,
    DateTime FechaDecretoUtc,
    string PeriodoFiscal,
    decimal MontoTotalDecretado,
    decimal MontoDividendoPorAccion,
    string MonedaCodigo,
    decimal TasaCambio,
    int? IdMovimientoFinanzasRef,
    EstadoDecretoDividendo Estado
);

/// <summary>
/// Input for declaring a dividend; omitting MonedaCodigo yields "USD", and Fecha and
/// TasaCambioManual may be null, leaving the effective date and rate to the caller's handling.
/// </summary>
public record CrearDecretoDividendoDto(
    Guid? IdEmpresa,
    string? NumeroActaAsamblea,
    string PeriodoFiscal,
    decimal MontoTotalDecretado,
    string MonedaCodigo = "USD", // 👈 Valor por defecto consistente
    DateTime? Fecha = null,      // 👈 Fecha contable efectiva
    decimal? TasaCambioManual = null
);
