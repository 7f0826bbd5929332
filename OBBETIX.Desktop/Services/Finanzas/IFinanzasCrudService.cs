/*
 * Declares async finance operations for payment methods and their display order, countries,
 * financial movements with detail lines, and expenses with their categories.
 */
using OBBETIX.Desktop.Models.Finanzas;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Seguridad;
using ZenvaRa.Finanzas.Shared.DTOs;

namespace OBBETIX.Desktop.Services.Finanzas;

public interface IFinanzasCrudService
{
    // ─── FORMAS DE PAGO ───
    Task<List<FormaPago>> GetFormasPagoAsync();
    Task UpsertFormaPagoAsync(FormaPago formaPago);
    Task<bool> DeleteFormaPagoAsync(int idFormaPago);
    /// <summary>
    /// Moves one payment method a single step, with subir choosing the direction.
    /// ReordenarFormasPagoAsync takes the whole ordered list of ids instead.
    /// </summary>
    Task<bool> MoverFormaPagoAsync(int idFormaPago, bool subir);
    Task<bool> ReordenarFormasPagoAsync(List<int> orderedIds);
    
    // ─── PAÍSES ───
    Task UpsertPaisAsync(Pais pais);
    Task<bool> DeletePaisAsync(int idPais);
    
    // ─── MOVIMIENTOS FINANCIEROS ───
    Task<int> RegistrarMovimientoAsync(MovimientoFinanciero movimiento, List<DetalleMovimiento> detalles);
    Task<List<MovimientoFinanciero>> GetMovimientosBySesionAsync(int idSesion);
    Task<List<MovimientoFinanciero>> GetMovimientosByModuloAsync(string moduloOrigen, int referenciaId);

    // ─── GASTOS ───
    Task<List<CategoriaGasto>> GetCategoriasGastosAsync();
    Task<List<Gasto>> GetGastosAsync();
    Task<List<GastoListadoDto>> GetGastosListadoAsync();
    Task<List<int>> GetAniosConGastosAsync();
    /// <summary>
    /// Only the Gasto is required. The defaults are no payment items, an amount of 0, "EFECTIVO",
    /// an empty operation number, moneda "BASE" at rate 1, and no session.
    /// </summary>
    Task<int> UpsertGastoAsync(Gasto gasto, List<MovimientoPagoItem>? pagos = null, decimal montoGasto = 0, string formaPagoNombre = "EFECTIVO", string numeroOperacion = "", string moneda = "BASE", decimal tasaCambio = 1, int? idSesion = null);
    Task<bool> DeleteGastoAsync(int idGasto);
}
