namespace OBBETIX.Desktop.Services.Hardware;

/// <summary>
/// Servicio para obtener información de hardware y red del equipo.
/// Utilizado para la identificación única de equipos POS (Punto de Venta) 
/// en el sistema de licenciamiento OBBETIX Store.
/// </summary>
public interface IMacAddressService
{
    /// <summary>
    /// Obtiene la dirección MAC (Media Access Control) principal del equipo.
    /// </summary>
    /// <returns>
    /// Dirección MAC en formato "XX:XX:XX:XX:XX:XX" con letras mayúsculas.
    /// Si no se encuentra ninguna dirección válida, retorna "UNK".
    /// </returns>
    string ObtenerDireccionMAC();

    /// <summary>
    /// Obtiene el nombre del equipo en la red local (hostname).
    /// </summary>
    /// <returns>
    /// Nombre del equipo sin saltos de línea.
    /// Si falla la obtención, retorna "DESCONOCIDO".
    /// </returns>
    string ObtenerNombrePC();

    /// <summary>
    /// Obtiene versión de Windows con arquitectura en formato legible.
    /// </summary>
    /// <returns>
    /// Versión del SO con formato "Windows 10 X64" o similar.
    /// Si falla la obtención, retorna "DESCONOCIDO".
    /// </returns>
    string ObtenerSistemaOperativo();
}
