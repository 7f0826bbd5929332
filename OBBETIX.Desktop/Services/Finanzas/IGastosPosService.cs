using OBBETIX.Desktop.Models.Finanzas;
using ZenvaRa.Caja.Shared.Entities;

namespace OBBETIX.Desktop.Services.Finanzas;

/// <summary>
/// POS expenses tied to the current user's open cash session. RegistrarSalidaCajaChicaAsync takes
/// idUsuario explicitly, while the session and balance queries work from the current user.
/// </summary>
public interface IGastosPosService
{
    /// <summary>Verifica si el usuario actual tiene una sesión de caja abierta.</summary>
    Task<bool> TieneSesionCajaActivaAsync();

    /// <summary>Obtiene la sesión de caja activa del usuario actual.</summary>
    Task<ZenvaRa.Caja.Shared.Entities.SesionCaja?> ObtenerSesionCajaActivaAsync();

    /// <summary>Saldo disponible en efectivo de la sesión de caja activa del usuario.</summary>
    Task<decimal> ObtenerSaldoEfectivoDisponibleEnCajaAsync();

    /// <summary>Gastos con modulo_origen = POS para la fecha de hoy.</summary>
    Task<List<GastoListadoDto>> ObtenerGastosPosHoyAsync();

    /// <summary>
    /// Registra un gasto POS que también descuenta efectivo de la sesión de caja (SALIDA_CAJA_CHICA).
    /// </summary>
    Task<int> RegistrarSalidaCajaChicaAsync(int idCategoria, string concepto, decimal monto, string? referencia, int idUsuario);

    /// <summary>Anula un gasto POS con reintegro automático en caja.</summary>
    Task<bool> AnularGastoPosAsync(int idGasto);
}
