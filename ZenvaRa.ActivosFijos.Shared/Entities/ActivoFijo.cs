/*
 * Holds one fixed asset as a mutable entity. It links to its category through IdCategoria and
 * Categoria, and to its depreciation history through a collection that starts empty.
 */
using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.Shared.Entities;

public class ActivoFijo
{
    public long IdActivo { get; set; }
    public Guid? IdEmpresa { get; set; }
    public string CodigoPlacaSerial { get; set; } = string.Empty;
    public string Descripcion { get; set; } = string.Empty;
    public string? MarcaModelo { get; set; }
    public long IdCategoria { get; set; }
    public DateTime FechaAdquisicion { get; set; }
    public decimal CostoAdquisicion { get; set; }
    public decimal ValorResidualEstimado { get; set; }
    public int MesesVidaUtilTotal { get; set; }
    public CondicionCompra CondicionCompra { get; set; }
    public int IdCuentaOrigenPago { get; set; } 
    /// <summary>
    /// Defaults to "USD" when no currency code is assigned.
    /// </summary>
    public string MonedaCodigo { get; set; } = "USD";
    public string? Ubicacion { get; set; }
    public string? CustodioResponsable { get; set; }
    public EstadoActivoFijo Estado { get; set; }

    /// <summary>
    /// Both movement links are nullable, so an asset can exist without a linked purchase or
    /// disposal finance movement.
    /// </summary>
    public int? IdMovimientoFinanzasCompra { get; set; }
    public int? IdMovimientoFinanzasBaja { get; set; }

    /// <summary>
    /// Defaults to the UTC time the object is constructed, and any later assignment replaces it.
    /// </summary>
    public DateTime FechaCreacionUtc { get; set; } = DateTime.UtcNow;
    public string IdUsuarioCreacion { get; set; } = string.Empty;
    public DateTime? FechaModificacionUtc { get; set; }

    // Navegacion
    public virtual CategoriaActivoFijo Categoria { get; set; } = null!;
    /// <summary>
    /// Starts as an empty list, so entries can be added without a null check.
    /// </summary>
    public virtual ICollection<HistoricoDepreciacion> HistoricoDepreciaciones { get; set; } = new List<HistoricoDepreciacion>();
}
