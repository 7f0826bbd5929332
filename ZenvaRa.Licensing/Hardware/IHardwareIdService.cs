namespace ZenvaRa.Licensing.Hardware;

/// <summary>
/// The anti-rollback signature depends on ObtenerHardwareId returning the same value on every run.
/// </summary>
public interface IHardwareIdService
{
    /// <summary>
    /// Devuelve un hash único y estable del hardware de este equipo.
    /// </summary>
    string ObtenerHardwareId();
    
    /// <summary>
    /// Obtiene el nombre del equipo.
    /// </summary>
    string ObtenerNombreEquipo();

    /// <summary>
    /// Obtiene un resumen del sistema operativo.
    /// </summary>
    string ObtenerSistemaOperativo();
}
