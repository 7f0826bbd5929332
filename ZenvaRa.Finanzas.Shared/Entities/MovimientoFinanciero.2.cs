using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Entities;

/// <summary>
/// Asiento contable.
/// </summary>
public class MovimientoFinanciero
{
    public int IdMovimiento { get; set; }

    /// <summary>
    /// Sesión de caja a la que pertenece el dinero de este movimiento; nula si no tiene sesión.
    /// </summary>
    public int? IdSesion { get; set; }

    public int IdUsuario { get; set; }

    public DateTime Fecha { get; set; }

    public TipoMovimientoFinanciero TipoMovimiento { get; set; }

    public ModuloOrigen ModuloOrigen { get; set; }

    /// <summary>
    /// Together with ModuloOrigen this identifies the source document that the repository looks up
    /// and voids by.
    /// </summary>
    public int ReferenciaId { get; set; }

    /// <summary>
    /// Grupo contable del movimiento:
    /// ACTIVO / PASIVO / PATRIMONIO / INGRESO / GASTO / NEUTRAL.
    /// </summary>
    public string GrupoContable { get; set; } = "NEUTRAL";

    /// <summary>
    /// The change fields carry their own currency and rate, separate from the detail lines.
    /// </summary>
    public decimal MontoTotal { get; set; }

    /// <summary>
    /// Monto recibido y vuelto entregado, con su moneda y tasa propias.
    /// </summary>
    public decimal MontoRecibido { get; set; }

    public decimal Vuelto { get; set; }

    public string? MonedaVuelto { get; set; }

    /// <summary>
    /// Null when no rate applies to the change given.
    /// </summary>
    public decimal? TasaVuelto { get; set; }

    public string Descripcion { get; set; } = string.Empty;

    public bool Estado { get; set; } = true;

    /// <summary>
    /// Starts as an empty list, never null, on a freshly created instance.
    /// </summary>
    public ICollection<DetalleMovimiento> Detalles { get; set; } = new List<DetalleMovimiento>();
}
