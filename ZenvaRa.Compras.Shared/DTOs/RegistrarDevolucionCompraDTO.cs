/*
 * Describes a return against an existing purchase: the supplier's credit note, a reason, and which
 * original detail lines come back and how many of each.
 */
namespace ZenvaRa.Compras.Shared.DTOs;

public class RegistrarDevolucionCompraDTO
{
    public long IdEmpresa { get; set; } = 1;
    public long IdCompra { get; set; }
    public string NumeroNotaCreditoProveedor { get; set; } = string.Empty;
    public string Motivo { get; set; } = string.Empty;
    public List<ItemDevolucionDTO> ItemsADevolver { get; set; } = new();
}

public class ItemDevolucionDTO
{
    public long IdDetalleCompraOriginal { get; set; }
    public int CantidadADevolver { get; set; }
}
