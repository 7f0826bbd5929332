/*
 * Groups are string constants rather than an enum, because GrupoContable is stored as text. None
 * of the builder presets use NEUTRAL.
 */
namespace ZenvaRa.Finanzas.Shared.Enums;

public static class GrupoContable
{
    public const string ACTIVO     = "ACTIVO";
    public const string PASIVO     = "PASIVO";
    public const string INGRESO    = "INGRESO";
    public const string GASTO      = "GASTO";
    public const string PATRIMONIO = "PATRIMONIO";
    public const string NEUTRAL    = "NEUTRAL";
}
