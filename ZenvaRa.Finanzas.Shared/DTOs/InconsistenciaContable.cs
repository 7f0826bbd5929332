namespace ZenvaRa.Finanzas.Shared.DTOs;

/// <summary>
/// Inconsistencia contable detectada en un movimiento.
/// </summary>
public record InconsistenciaContable(int IdMovimiento, string Motivo);
