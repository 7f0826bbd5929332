/*
 * Declares the purchase service contract: creating a purchase; attaching costs, payments and
 * shipping data; changing its state and tracking; computing its landed cost; querying and
 * exporting it; and cancelling it with a reason. Every method is asynchronous and takes an
 * optional CancellationToken. The query result types live in the DTOs.Compras namespace, which is
 * not imported, so their names are written out in full.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.DTOs.Abastecimiento;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Services.Finanzas;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Entities;

namespace OBBETIX.StoreLogic.Services.Abastecimiento;

public interface ICompraService
{
    Task<int> RegistrarCompraAsync(RegistrarCompraDTO dto, CancellationToken cancellationToken = default);
    Task AgregarCostosDiferidosAsync(int compraId, List<CostoEnvioDTO> costos, CancellationToken cancellationToken = default);
    Task RegistrarPagoCompraAsync(int compraId, RegistrarPagoCompraDTO pagoDto, CancellationToken cancellationToken = default);
    Task ActualizarLogisticaCompraAsync(int compraId, RegistrarEnvioDTO logisticaDto, CancellationToken cancellationToken = default);
    /// <summary>
    /// The new state is passed as free text rather than an enum, and the outcome comes back as a
    /// bool.
    /// </summary>
    Task<bool> CambiarEstadoOrdenAsync(int idCompra, string nuevoEstado, CancellationToken cancellationToken = default);
    /// <summary>
    /// Every tracking argument is nullable, and the result is reported as a bool.
    /// </summary>
    Task<bool> ActualizarTrackingOrdenAsync(int idCompra, string? empresaEnvio, string? numeroGuia, DateTime? fechaDespacho, int? diasEstimados, DateTime? fechaEstimadaLlegada, CancellationToken cancellationToken = default);
    Task<List<string>> GetConceptosCostosHistoricosAsync(CancellationToken cancellationToken = default);
    Task<int> AgregarCostoAdicionalAOrdenAsync(int idCompra, CostoAdicionalDTO costoDto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removal is keyed by the additional cost's own id, not the purchase id, and reports its
    /// outcome as a bool.
    /// </summary>
    Task<bool> EliminarCostoAdicionalDeOrdenAsync(int idCostoAdicional, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the same LandedCostCalculoResultado type that ILandedCostCalculatorService produces
    /// from lines and costs.
    /// </summary>
    Task<LandedCostCalculoResultado> CalcularLandedCostOrdenAsync(int idCompra, CancellationToken cancellationToken = default);
    Task<OBBETIX.StoreLogic.DTOs.Compras.VerComprasResultadoDTO> BuscarComprasAsync(OBBETIX.StoreLogic.DTOs.Compras.VerComprasFiltroDTO filtro, CancellationToken cancellationToken = default);
    Task<List<OBBETIX.StoreLogic.DTOs.Compras.VerComprasDetalleProductoDTO>> ObtenerDetalleProductosAsync(int idCompra, CancellationToken cancellationToken = default);
    Task<List<OBBETIX.StoreLogic.DTOs.Compras.VerComprasDetalleCostoDTO>> ObtenerCostosCompraAsync(int idCompra, CancellationToken cancellationToken = default);
    Task<List<OBBETIX.StoreLogic.DTOs.Compras.VerComprasDetallePagoDTO>> ObtenerPagosCompraAsync(int idCompra, CancellationToken cancellationToken = default);
    /// <summary>
    /// The export comes back as a raw byte array.
    /// </summary>
    Task<byte[]> ExportarCompraPdfAsync(int idCompra, CancellationToken cancellationToken = default);
    Task AnularCompraAsync(int idCompra, string motivo, CancellationToken cancellationToken = default);
}
