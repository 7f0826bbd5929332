using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Entities;

public class CuentaFinanciera
{
    public int Id { get; set; }
    /// <summary>
    /// GrupoContable and AfectaCuadreDeCaja are recomputed from this on every read, so changing the
    /// type changes both at once.
    /// </summary>
    public TipoCuentaFinanciera TipoCuenta { get; set; }

    /// <summary>Derivado del <see cref="TipoCuenta"/> (Plan Maestro de Cuentas); nunca se persiste de forma manual.</summary>
    public string GrupoContable => TipoCuenta.GrupoDe();

    /// <summary>Derivado del <see cref="TipoCuenta"/> (Plan Maestro de Cuentas); nunca se persiste de forma manual.</summary>
    public bool AfectaCuadreDeCaja => TipoCuenta.AfectaCuadreDeCaja();
    public string Nombre { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;
}
