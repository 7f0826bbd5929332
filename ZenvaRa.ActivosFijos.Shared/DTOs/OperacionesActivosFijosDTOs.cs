using System;
using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.Shared.DTOs;

/// <summary>
/// Solicitud para ejecutar el cierre contable de depreciación por período mensual (Tipo C).
/// </summary>
public record EjecutarCierreDepreciacionRequest(
    DateTime PeriodoFecha,
    Guid? IdEmpresa = null
);

/// <summary>
/// Respuesta devuelta tras completar la batería de depreciación y el asiento en finanzas.
/// </summary>
public record ResultadoCierreDepreciacionDto(
    DateTime PeriodoFecha,
    int TotalActivosProcesados,
    decimal MontoTotalDepreciado,
    int? IdMovimientoFinanzasAsiento
);

/// <summary>
/// Datos para dar de baja formal un activo fijo.
/// </summary>
public record DarDeBajaActivoRequest(
    long IdActivo,
    DateTime FechaBaja,
    MotivoBajaActivo Motivo,
    string Justificacion,
    string? NumeroActaSiniestro = null
);

/// <summary>
/// Datos para registrar la venta administrativa de un activo fijo bajo la normativa NIIF.
/// </summary>
public record VenderActivoRequest(
    long IdActivo,
    DateTime FechaVenta,
    decimal PrecioVenta, // Valor neto de cobro o facturado
    int IdCuentaBancariaCobro,
    string NumeroFacturaComprobante,
    string? Observaciones = null
);

/// <summary>
/// Dashboard resumen de los indicadores clave de Activos Fijos.
/// </summary>
public record ResumenActivosFijosDto(
    int TotalActivosCount,
    decimal ValorTotalAdquisicion,
    decimal DepreciacionTotalAcumulada,
    decimal ValorTotalEnLibros,
    decimal DepreciacionProyectadaMes,
    int ActivosTotalmenteDepreciadosCount
);
