/*
 * Holds the criteria for a paged, sorted purchase listing: optional filters, with company, page,
 * page size and sort defaulting to 1, 1, 25 and descending by Fecha.
 */
using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.DTOs;

public class FiltroComprasDTO
{
    public long IdEmpresa { get; set; } = 1;
    public int Pagina { get; set; } = 1;
    public int RegistrosPorPagina { get; set; } = 25;

    public TipoCompra? TipoCompra { get; set; }
    public long? IdProveedor { get; set; }
    public string? BusquedaTexto { get; set; }
    /// <summary>
    /// Alias of BusquedaTexto, as TamanoPagina is of RegistrosPorPagina; whichever name is written
    /// last wins.
    /// </summary>
    public string? NumeroCompra { get => BusquedaTexto; set => BusquedaTexto = value; }
    public string? DocumentoTipo { get; set; }
    public DateTime? FechaInicio { get; set; }
    public DateTime? FechaFin { get; set; }
    public EstadoFacturaCompra? EstadoOrden { get; set; }
    public EstadoPagoCompra? EstadoPago { get; set; }
    public bool SoloConSaldoPendiente { get; set; }
    public bool SoloPagadas { get; set; }

    public string OrdenarPor { get; set; } = "Fecha";
    public bool OrdenDescendente { get; set; } = true;
    public int TamanoPagina { get => RegistrosPorPagina; set => RegistrosPorPagina = value; }
}
