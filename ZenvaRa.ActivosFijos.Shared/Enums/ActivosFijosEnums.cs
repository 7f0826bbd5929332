namespace ZenvaRa.ActivosFijos.Shared.Enums;

/// <summary>
/// Estados de ciclo de vida de un Activo Fijo en el sistema contable.
/// </summary>
public enum EstadoActivoFijo
{
    /// <summary>
    /// Explicit values fix each state's underlying integer, so renumbering changes the meaning of
    /// any stored or serialized number.
    /// </summary>
    Activo = 0, // Operativo y depreciándose
    TotalmenteDepreciado = 1, // Valor residual alcanzado
    DadoDeBaja = 2, // Retirado de uso (por obsolescencia, daño, pérdida o siniestro)
    Vendido = 3 // Enajenado a terceros
}

/// <summary>
/// Condiciones o formas de pago de la compra del activo fijo.
/// </summary>
public enum CondicionCompra
{
    Contado = 0,
    Credito = 1
}

/// <summary>
/// Métodos de depreciación soportados por el motor contable.
/// </summary>
public enum MetodoDepreciacion
{
    /// <summary>
    /// Values are set explicitly, so new methods should take new numbers rather than shift existing
    /// ones.
    /// </summary>
    LineaRecta = 0,
    SaldosDecrecientes = 1,
    SumaDigitosAnios = 2
}

/// <summary>
/// Motivos válidos para obsolescencia o retiro de equipos operativos.
/// </summary>
public enum MotivoBajaActivo
{
    /// <summary>
    /// Otro is the catch-all for reasons not listed.
    /// </summary>
    Obsolescencia = 0,
    DanioIrreparable = 1,
    Siniestro = 2,
    Hurto = 3,
    Otro = 4
}
