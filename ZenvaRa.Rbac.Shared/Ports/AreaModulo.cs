/*
 * Module areas are numbered from 1, so the enum's zero default matches no named member.
 */
namespace ZenvaRa.Rbac.Shared.Ports;

public enum AreaModulo
{
    Pos = 1,
    Administracion = 2
}
