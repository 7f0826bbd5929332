using ZenvaRa.Auditoria.Shared.Enums;
using ZenvaRa.Auditoria.Shared.Ports;

namespace ZenvaRa.Auditoria.Shared.Services;

/// <summary>
/// Implementación por defecto del acceso de contexto de auditoría.
/// Los servicios host (.NET Core en VPS o WinForms client) deben inyectar una implementación concreta
/// que extraiga los claims del JWT o el MachineHwidShared resuelto de la sesión activa.
/// </summary>
public class DefaultAuditoriaContextAccessor : IAuditoriaContextAccessor
{
    /// <summary>
    /// No tenant by default, so logs from hosts that don't override this have a null IdEmpresa.
    /// </summary>
    public virtual Guid? ObtenerIdEmpresaActual() => default;

    public virtual string ObtenerIdUsuarioActual() => "SYSTEM";

    public virtual string ObtenerNombreUsuarioActual() => "Sistema Automático";

    public virtual string ObtenerRolUsuarioActual() => "System";

    /// <summary>
    /// The machine name, not a hardware signature, until a host supplies its own implementation.
    /// </summary>
    public virtual string ObtenerMachineHwid() => Environment.MachineName;

    /// <summary>
    /// Every event defaults to the desktop origin unless overridden.
    /// </summary>
    public virtual OrigenTransaccion ObtenerOrigenTransaccion() => OrigenTransaccion.DesktopWin;
}
