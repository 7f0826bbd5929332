namespace ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

/// <summary>
/// Qué hace el cotizador rápido con la cotización al confirmarla.
/// </summary>
public enum ModoAccionCotizador
{
    /// <summary>
    /// Devuelve la cotización para reemplazar las líneas de la venta en curso.
    /// </summary>
    SincronizarVenta,
    Exportar
}
