using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.Desktop.Services.Printing;

/// <summary>
/// Servicio para gestionar la configuración de impresoras del punto de venta (POS).
/// Sigue el patrón de ConfiguracionImpresora entity.
/// </summary>
public interface IPrinterConfigurationService
{
    /// <summary>
    /// Obtiene la configuración de impresora del usuario actual.
    /// Lee de BD (database-backed), no de memoria.
    /// </summary>
    Task<ConfiguracionImpresora?> GetConfiguracionAsync();

    /// <summary>
    /// Obtiene la configuración de impresoras desde BD.
    /// Retorna: (ImpresoraTicket, ImpresoraEtiqueta)
    /// </summary>
    Task<(string ticket, string label)?> GetPrinterConfigurationAsync();

    /// <summary>
    /// Obtiene completa: (ImpresoraTicket, ImpresoraEtiqueta, AutoAgregarAlEscanearVentas)
    /// </summary>
    Task<(string ticket, string label, bool autoAgregar)?> GetFullConfigurationAsync();

    /// <summary>
    /// Guarda la configuración de impresoras en BD.
    /// </summary>
    Task SavePrinterConfigurationAsync(string ticketPrinter, string labelPrinter);

    /// <summary>
    /// Guarda toda la configuración (impresoras + opciones) en BD.
    /// </summary>
    Task SaveFullConfigurationAsync(string ticketPrinter, string labelPrinter, bool autoAgregarAlEscanearVentas);

    /// <summary>
    /// Guarda toda la configuración (impresoras + opciones POS) en BD.
    /// Incluye: ImpresoraTicket, ImpresoraEtiqueta, AnchoPapel, AutoImprimirTicket, AutoAgregarAlEscanearVentas.
    /// </summary>
    Task SavePOSConfigurationAsync(string ticketPrinter, string labelPrinter, string anchoPapel, 
        bool autoImprimirTicket, bool autoAgregarAlEscanearVentas, int tipoFormulaMargenDefault = 1);

    /// <summary>
    /// Carga la configuración de BD en memoria (initialización al abrir la app).
    /// </summary>
    Task LoadPrinterConfigurationIntoMemoryAsync();
}
