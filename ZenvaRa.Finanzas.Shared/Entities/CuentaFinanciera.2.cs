using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Entities;

/// <summary>
/// Cuenta del Plan de Cuentas.
/// </summary>
public class CuentaFinanciera
{
    public int Id { get; set; }
    public string Nombre { get; set; } = string.Empty;
    public bool Estado { get; set; } = true;

    /// <summary>
    /// Naturaleza contable del tipo: proyección de TipoCuentaFinanciera sobre
    /// los grupos ACTIVO/PASIVO/PATRIMONIO/INGRESO/GASTO, más NEUTRAL para el resto.
    /// Se calcula a partir del enum, nunca se persiste por separado.
    /// </summary>
    public string GrupoContable => TipoCuenta.GrupoDe();

    /// <summary>
    /// Si la cuenta afecta el cuadre de caja; se deriva del tipo de la cuenta
    /// y solo Caja lo afecta.
    /// </summary>
    public bool AfectaCuadreDeCaja => TipoCuenta.AfectaCuadreDeCaja();

    /// <summary>
    /// Both derived properties above depend only on this value.
    /// </summary>
    public TipoCuentaFinanciera TipoCuenta { get; set; }
}
