using ZenvaRa.Compras.Shared.Enums;

namespace ZenvaRa.Compras.Shared.Entities;

 // <summary>
 // Representa un concepto de costo extraordinario a la factura (Flete, Seguro, Desaduanaje, Almacenaje).
 // El Motor de Prorrateo distribuye el enorme costo sobre las líneas físicas de la mercancía.
 // </summary>
public class CostoAdicionalCompra
{
    public long IdCosto { get; set; }
    public long IdCompra { get; set; }
    public Compra Compra { get; set; } = null!;
    
    public string Concepto { get; set; } = string.Empty; // Ej: "Flete Marítimo", "Seguro Internacional"
    public string CategoriaCosto { get; set; } = "LOGISTICA"; // LOGISTICA, INFLACION, GASTOS_ADUANA
    /// <summary>
    /// Each cost carries its own MetodoProrrateo, independent of the method on the Compra header.
    /// </summary>
    public decimal Monto { get; set; }
    public MetodoProrrateo MetodoProrrateo { get; set; } = MetodoProrrateo.VALOR;
    
    // 💡 Inteligencia Financiera: Enlace con el gasto real del ERP para evitar descuadres contables
    public long? IdMovimientoFinanzasRef { get; set; }
}
