using System;

namespace ZenvaRa.Compras.Shared.Entities;

 // <summary>
 // Registro del pago físico en tesorería pactado contra la factura de proveedor.
 // </summary>
public class PagoCompra
{
    public long IdPagoCompra { get; set; }
    public long IdCompra { get; set; }
    public Compra Compra { get; set; } = null!;
    
    public long IdMovimientoFinanzasRef { get; set; } // ID del Gasto/Salida real en el ERP
    public long IdCuentaFinanciera { get; set; } // Banco o caja origen del pago
    
    public string FormaPago { get; set; } = "TRANSFERENCIA"; // EFECTIVO, TRANSFERENCIA, PAGO_MOVIL, ZELLE
    public string Moneda { get; set; } = "USD";
    public decimal TasaCambio { get; set; } = 1.0m;
    
    public decimal Monto { get; set; } // Cantidad pagada en su moneda original
    /// <summary>
    /// Only this base amount feeds Compra.MontoPagado, so it must be set in the same unit as
    /// GranTotalLanded. Monto in a foreign currency is ignored there.
    /// </summary>
    public decimal MontoBase { get; set; } // Reflejo financiero contable en USD
    
    public string? ReferenciaOperacion { get; set; } // Voucher o número de referencia bancario
    public DateTime FechaPago { get; set; } = DateTime.UtcNow;
    
    // Gestión de Retenciones Fiscales obligatorias en Venezuela (ej: Retención de IVA 75% o ISLR)
    public long? IdComprobanteRetencionRef { get; set; }
    /// <summary>
    /// Stored separately from Monto and MontoBase, so it is not part of the paid total.
    /// </summary>
    public decimal MontoRetencionFiscal { get; set; }
}
