namespace ZenvaRa.Compras.Shared.Enums;

/// <summary>
/// Purchase kinds, numbered from 1; the DTOs and entities default to MERCANCIA.
/// </summary>
public enum TipoCompra
{
    MERCANCIA = 1,
    MATERIA_PRIMA = 2,
    SERVICIO = 3,
    ACTIVO_FIJO = 4
}
