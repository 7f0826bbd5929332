using ZenvaRa.Auditoria.Shared.Services;

namespace OBBETIX.Desktop.Services.Seguridad;

/// <summary>
/// Contexto de auditoria de OBBETIX: cada escritura auditada lleva el usuario de la sesion;
/// sin sesion (arranque, semillas) quedan los valores del sistema.
/// </summary>
public class AuditoriaContextAccessor : DefaultAuditoriaContextAccessor
{
    private readonly IUserSessionService _userSession;

    public AuditoriaContextAccessor(IUserSessionService userSession)
    {
        _userSession = userSession;
    }

    public override string ObtenerIdUsuarioActual() => _userSession.CurrentUser?.IdUsuario.ToString() ?? base.ObtenerIdUsuarioActual();

    public override string ObtenerNombreUsuarioActual() => _userSession.CurrentUser?.NombreCompleto ?? base.ObtenerNombreUsuarioActual();

    public override string ObtenerRolUsuarioActual() => _userSession.CurrentUser?.Rol?.Descripcion ?? base.ObtenerRolUsuarioActual();
}
