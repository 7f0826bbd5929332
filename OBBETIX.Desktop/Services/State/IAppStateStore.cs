/*
 * Groups four module state objects behind one store, with ResetAll declared to reset them
 * together.
 */
namespace OBBETIX.Desktop.Services.State;

public interface IAppStateStore
{
    VentaModuleState Ventas { get; }
    CompraModuleState Compras { get; }
    InventarioModuleState Inventario { get; }
    FinanzasModuleState Finanzas { get; }

    void ResetAll();
}
