using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.Shared.Entities;

/// <summary>
/// Cabecera del recibo de pago de un empleado para un periodo específico.
/// </summary>
public class ReciboNomina
{
    /// <summary>Identificador único del recibo.</summary>
    public long IdRecibo { get; set; }

    /// <summary>Periodo de nómina al que pertenece este recibo.</summary>
    public long IdPeriodo { get; set; }

    /// <summary>Empleado beneficiario del recibo.</summary>
    public long IdEmpleado { get; set; }

    /// <summary>Suma total de los conceptos de asignaciones (percepciones).</summary>
    public decimal TotalAsignaciones { get; set; }

    /// <summary>Suma total de los conceptos de deducciones descontados.</summary>
    public decimal TotalDeducciones { get; set; }

    /// <summary>
    /// Suma total de aportes patronales (INSS, INATEC).
    /// Informativo del gasto laboral total de la empresa.
    /// </summary>
    public decimal TotalAportesPatronales { get; set; }

    /// <summary>
    /// Neto final a recibir: (TotalAsignaciones - TotalDeducciones).
    /// Monto efectivo que se transfiere a la cuenta bancaria del empleado.
    /// </summary>
    public decimal NetoCobrar { get; set; }

    /// <summary>Monto neto efectivamente depositado y confirmado por la Tesorería.</summary>
    public decimal MontoPagado { get; set; }

    /// <summary>Estado del desembolso del recibo.</summary>
    public EstadoPagoRecibo EstadoPago { get; set; }

    // ── Propiedades de Navegación ────────────────────────────────────────────

    /// <summary>Empleado al que pertenece este recibo.</summary>
    public Empleado? Empleado { get; set; }

    /// <summary>Periodo de la nómina a la que pertenece el recibo.</summary>
    public PeriodoNomina? Periodo { get; set; }

    /// <summary>Desglose detallado de asignaciones y deducciones del recibo.</summary>
    public List<DetalleReciboNomina> Detalles { get; set; } = [];
}
