/*
 * Declares the sales-side queries and actions: a filtered search, the product lines and
 * collections of one sale by its id, cancellation with a reason, and export to a byte array. Every
 * method is asynchronous and takes an optional CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.DTOs.Ventas;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Services.Finanzas;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Caja.Shared.Services;
using ZenvaRa.Caja.Shared.Entities;

namespace OBBETIX.StoreLogic.Services.Comercial;

public interface IVentaService
{
    Task<VerVentasResultadoDTO> BuscarVentasAsync(VerVentasFiltroDTO filtro, CancellationToken cancellationToken = default);
    Task<List<VerVentasDetalleProductoDTO>> ObtenerDetalleProductosAsync(int idVenta, CancellationToken cancellationToken = default);
    Task<List<VerVentasDetalleCobroDTO>> ObtenerCobrosVentaAsync(int idVenta, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a plain Task with no result, unlike the purchase-side state change, which reports a
    /// bool.
    /// </summary>
    Task AnularVentaAsync(int idVenta, string motivo, CancellationToken cancellationToken = default);
    Task<byte[]> ExportarVentaPdfAsync(int idVenta, CancellationToken cancellationToken = default);
}
