using ZenvaRa.Tesoreria.Shared.Enums;

namespace ZenvaRa.Tesoreria.Shared.Entities;

/// <summary>
/// Cuenta bancaria física registrada en la Empresa.
/// </summary>
public class CuentaBancaria
{
    public long IdCuenta { get; set; }

    /// <summary>
    /// Null marks an account shared at group level rather than owned by one company.
    /// </summary>
    public Guid? IdEmpresa { get; set; } // null = cuentas globales de grupo

    public string Banco { get; set; } = string.Empty;

    public TipoCuentaBancaria TipoCuenta { get; set; }

    public string NumeroCuenta { get; set; } = string.Empty;

    public string Titular { get; set; } = string.Empty;

    /// <summary>
    /// All amounts stored for this account, including balances and transfer totals, are in this
    /// currency.
    /// </summary>
    public string MonedaCodigo { get; set; } = "USD"; // Moneda nativa de la cuenta

    public bool PermiteSobregiro { get; set; }

    /// <summary>
    /// Only consulted when PermiteSobregiro is true; a transfer may take the computed balance down
    /// to minus this value and no further.
    /// </summary>
    public decimal LimiteSobregiro { get; set; }

    /// <summary>
    /// Ledger account in Finanzas that receives the credit or debit line whenever this account
    /// takes part in a transfer.
    /// </summary>
    public int IdCuentaFinanciera { get; set; } // Cuenta del Plan de Cuentas de Finanzas

    public bool Activo { get; set; } = true;

    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;

    public string IdUsuarioCreacion { get; set; } = string.Empty;

    public DateTime? FechaModificacionUtc { get; set; }

    // Relaciones
    public virtual ICollection<MovimientoTesoreria> Movimientos { get; set; } = [];

    public virtual ICollection<ExtractoBancario> Extractos { get; set; } = [];
}

/// <summary>
/// Extracto o estado de cuenta consolidado importado del banco.
/// </summary>
public class ExtractoBancario
{
    public long IdExtracto { get; set; }

    public long IdCuenta { get; set; }

    public DateTime FechaDesde { get; set; }

    public DateTime FechaHasta { get; set; }

    public decimal TotalCreditos { get; set; }

    public decimal TotalDebitos { get; set; }

    public int TotalLineas { get; set; }

    /// <summary>
    /// Counts lines whose EstaConciliada flag is set; it cannot exceed TotalLineas.
    /// </summary>
    public int LineasConciliadas { get; set; }

    public EstadoExtracto Estado { get; set; }

    public DateTime FechaImportacionUtc { get; set; } = DateTime.UtcNow;

    public string NombreArchivo { get; set; } = string.Empty;

    // Relaciones
    public virtual CuentaBancaria? Cuenta { get; set; }

    public virtual ICollection<LineaExtracto> Lineas { get; set; } = [];
}

/// <summary>
/// Línea individual de detalle del extracto bancario.
/// </summary>
public class LineaExtracto
{
    public long IdLinea { get; set; }

    public long IdExtracto { get; set; }

    public DateTime FechaOperacion { get; set; }

    public string DescripcionConcepto { get; set; } = string.Empty;

    public string ReferenciaDocumento { get; set; } = string.Empty;

    public decimal Monto { get; set; }

    public bool EsCredito { get; set; }

    public bool EstaConciliada { get; set; }

    /// <summary>
    /// Set when the line is matched to a treasury movement, mirroring IdLineaExtractoRef on that
    /// movement.
    /// </summary>
    public long? IdMovimientoTesoreriaMatch { get; set; }

    // Relaciones
    public virtual ExtractoBancario? Extracto { get; set; }

    public virtual MovimientoTesoreria? MovimientoTesoreria { get; set; }
}

/// <summary>
/// Movimiento de ingreso o egreso efectuado por tesorería.
/// </summary>
public class MovimientoTesoreria
{
    public long IdMovimientoTesoreria { get; set; }

    public long IdCuenta { get; set; }

    public DateTime FechaOperacion { get; set; } = DateTime.UtcNow;

    public TipoMovimientoTesoreria Tipo { get; set; }

    /// <summary>
    /// Expressed in Moneda, the account's own currency; for an outgoing transfer it already
    /// includes the bank fee.
    /// </summary>
    public decimal Monto { get; set; }

    public string Moneda { get; set; } = "USD";

    /// <summary>
    /// On an outgoing movement this is the source currency's base rate; on an incoming one it is
    /// the source-to-destination multiplier, so the two sides of a transfer do not hold the same
    /// kind of rate.
    /// </summary>
    public decimal TasaCambio { get; set; } = 1.00m;

    /// <summary>
    /// For an incoming transfer this is the outgoing base amount minus the fee in base, so both
    /// sides agree on the base value moved.
    /// </summary>
    public decimal MontoBase { get; set; } // Valor en divisa principal (USD base) para reporting

    public string ReferenciaBancaria { get; set; } = string.Empty;

    public string BeneficiarioOrdenante { get; set; } = string.Empty;

    public string Concepto { get; set; } = string.Empty;

    /// <summary>
    /// Both movements of one transfer share the same Finanzas entry id.
    /// </summary>
    public int? IdMovimientoFinanzasRef { get; set; } // Vínculo cruzado con el asiento en el microservicio de Finanzas

    public bool EstaConciliado { get; set; }

    public DateTime? FechaConciliacion { get; set; }

    public long? IdLineaExtractoRef { get; set; } // Vínculo cruzado con la línea del extracto

    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;

    public string IdUsuario { get; set; } = string.Empty;

    // Relaciones
    public virtual CuentaBancaria? Cuenta { get; set; }

    public virtual LineaExtracto? LineaExtracto { get; set; }
}
