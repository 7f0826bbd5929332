namespace ZenvaRa.UI.Shared.Widgets.Cotizacion.DTOs;

/// <summary>
/// Naturaleza del ítem cotizable.
/// </summary>
public enum TipoItemCotizable
{
    Producto,
    Servicio
}
