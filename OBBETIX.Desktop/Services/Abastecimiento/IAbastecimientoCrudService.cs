/*
 * Declares the async data operations for procurement. These cover suppliers, purchases and
 * purchase orders with shipment tracking, and the additional landed costs of each purchase. They
 * also cover transport companies, supplier platforms, purchase quotations and per-product price
 * analytics. Lookups by id return nullable results, while the other reads return lists.
 */
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Logistica;
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Services.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.DTOs.Abastecimiento;

namespace OBBETIX.Desktop.Services.Abastecimiento;

public interface IAbastecimientoCrudService
{
    // ─── PROVEEDORES ───
    Task<List<Proveedor>> GetProveedoresAsync();
    Task<Proveedor?> GetProveedorByIdAsync(int idProveedor);
    Task UpsertProveedorAsync(Proveedor proveedor);
    Task<bool> DeleteProveedorAsync(int idProveedor);
    Task<List<Pais>> GetPaisesAsync();

    // ─── COMPRAS ───
    Task<List<Compra>> GetComprasAsync();
    Task<List<Compra>> GetOrdenesCompraActivasAsync();
    Task<Compra?> GetCompraByIdAsync(int idCompra);
    /// <summary>
    /// Takes the purchase header and its detail lines together in one call and returns an int.
    /// </summary>
    Task<int> CrearCompraAsync(Compra compra, List<DetalleCompra> detalles);
    Task<bool> AnularCompraAsync(int idCompra);
    /// <summary>
    /// The new state is passed as free text, not as an enum.
    /// </summary>
    Task<bool> CambiarEstadoOrdenCompraAsync(int idCompra, string nuevoEstado);
    /// <summary>
    /// Each tracking field is nullable, so a caller can pass null for any field it does not have.
    /// </summary>
    Task<bool> ActualizarTrackingCompraAsync(
        int idCompra,
        string? empresaEnvio,
        string? numeroGuia,
        DateTime? fechaDespacho,
        int? diasEstimados,
        DateTime? fechaEstimadaLlegada);
    Task<List<string>> GetConceptosCostosSugeridosAsync();
    Task RecalcularEstadoPagoCompraAsync(int idCompra);

    // ─── COSTOS ADICIONALES (LANDED COST) ───
    Task<List<CostoAdicional>> GetCostosAdicionalesCompraAsync(int idCompra);
    Task<int> AgregarCostoAdicionalCompraAsync(int idCompra, CostoAdicionalDTO dto);
    /// <summary>
    /// Optional arguments default to not recording an expense, payment form "EFECTIVO" and a null
    /// payment reference.
    /// </summary>
    Task<int> AgregarCostoAdicionalCompraConGastoAsync(int idCompra, CostoAdicionalDTO dto, bool registrarComoGasto = false, string formaPago = "EFECTIVO", string? referenciaPago = null);
    /// <summary>
    /// Makes the expense flag required and takes a ZenvaRa MovimientoFinancieroData in place of the
    /// payment-form and reference strings.
    /// </summary>
    Task<int> AgregarCostoAdicionalCompraConMovimientoAsync(int idCompra, CostoAdicionalDTO dto, bool registrarComoGasto, ZenvaRa.Finanzas.Shared.DTOs.MovimientoFinancieroData movimientoData);
    Task<bool> EliminarCostoAdicionalCompraAsync(int idCostoAdicional);
    /// <summary>
    /// Returns a LandedCostCalculoResultado for the whole purchase.
    /// </summary>
    Task<LandedCostCalculoResultado> CalcularLandedCostCompraAsync(int idCompra);
    
    // ─── EMPRESAS DE TRANSPORTE ───
    Task<List<EmpresaTransporte>> GetEmpresasTransporteAsync();
    Task UpsertEmpresaTransporteAsync(EmpresaTransporte empresa);
    
    // ─── PLATAFORMAS DE PROVEEDORES ───
    Task<List<PlataformaProveedor>> GetPlataformasProveedoresAsync();
    Task<PlataformaProveedor> CrearPlataformaProveedorAsync(string nombre);

    // ─── COTIZACIONES DE COMPRA ───
    Task<int> GuardarCotizacionAsync(CotizacionCompra cotizacion, List<DetalleCotizacionCompra> detalles, List<CostoAdicional>? costos);
    /// <summary>
    /// The product text filter is optional and null by default.
    /// </summary>
    Task<List<CotizacionCompra>> GetCotizacionesPendientesAsync(string? filtroProducto = null);
    Task<CotizacionCompra?> GetCotizacionByIdAsync(int idCotizacion);
    /// <summary>
    /// Generic lookup by source module name and reference id, next to the purchase-specific
    /// GetCostosAdicionalesCompraAsync.
    /// </summary>
    Task<List<CostoAdicional>> GetCostosAdicionalesAsync(string moduloOrigen, int referenciaId);
    Task CambiarEstadoCotizacionAsync(int idCotizacion, string nuevoEstado);
    Task<bool> AnularCotizacionAsync(int idCotizacion);

    // ─── BI ADQUISICIONES ───
    Task<ProductoLandedCostComparativaDTO?> GetComparativaLandedCostPorProductoAsync(int idProducto, string metodoProrrateo = "VALOR");
    /// <summary>
    /// The presentation filter is optional, so null leaves it out of the call.
    /// </summary>
    Task<List<HistorialPrecioCompraDTO>> GetHistorialPreciosCompraAsync(int idProducto, int? idPresentacion = null);
}
