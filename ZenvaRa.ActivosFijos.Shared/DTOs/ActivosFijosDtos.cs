using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.Shared.DTOs;

/// <summary>
/// Vista detallada y consolidada de un activo fijo vigente en el inventario amortizable de la filial.
/// </summary>
/// <param name="IdActivo">Identificador único interno del bien.</param>
/// <param name="IdEmpresa">Filial legal tenedora del bien inmovilizado.</param>
/// <param name="CodigoPlacaSerial">Etiqueta patrimonial física fiscal impresa en el bien.</param>
/// <param name="Descripcion">Narrativa descriptiva técnica del bien o maquinaria.</param>
/// <param name="MarcaModelo">Marca o referencia de modelo técnico especificado.</param>
/// <param name="IdCategoria">Identificador de la categoría NIIF vinculada.</param>
/// <param name="NombreCategoria">Nombre descriptivo de la categoría de inmovilizado.</param>
/// <param name="FechaAdquisicion">Fecha de compra de la factura de adquisición.</param>
/// <param name="CostoAdquisicion">Costo total fiscalmente desembolsado o capitalizado en ledger financiero.</param>
/// <param name="ValorResidualEstimado">Valor de salvamento estimado al término de vida útil contable.</param>
/// <param name="DepreciacionAcumulada">Cuota consolidada depreciada por asientos mensuales.</param>
/// <param name="ValorNetoEnLibros">Saldo contable neto residual vigente.</param>
/// <param name="MesesVidaUtilTotal">Duración total máxima de depreciación mensual permitida.</param>
/// <param name="MesesDepreciados">Cantidad de meses transcurridos o depreciados hasta la fecha.</param>
/// <param name="MonedaCodigo">ISO 4217 de la moneda funcional de compra y depreciación ("COP", "USD", etc.).</param>
/// <param name="CondicionCompra">Origen o estado inicial del bien.</param>
/// <param name="IdCuentaOrigenPago">Identificador de la cuenta financiera usada para liquidar la compra.</param>
/// <param name="Ubicacion">Localización física vigente de custodia.</param>
/// <param name="CustodioResponsable">Colaborador u operario con responsabilidad sobre el bien.</param>
/// <param name="Estado">Estado transaccional vigente (Activo, Depreciado, Dado_de_Baja).</param>
/// <param name="IdMovimientoFinanzasCompra">Referencia del asiento contable en Finanzas de la adquisición.</param>
/// <param name="IdMovimientoFinanzasBaja">Referencia del asiento contable en Finanzas si fue retirado de activo.</param>
/// <param name="FechaCreacionUtc">Sello de tiempo de registro en BD.</param>
/// <param name="Historico">Histórico de depreciaciones mensuales registradas.</param>
public record ActivoFijoDto(
    long IdActivo,
    Guid? IdEmpresa,
    string CodigoPlacaSerial,
    string Descripcion,
    string MarcaModelo,
    long IdCategoria,
    string NombreCategoria,
    DateTime FechaAdquisicion,
    decimal CostoAdquisicion,
    decimal ValorResidualEstimado,
    decimal DepreciacionAcumulada,
    decimal ValorNetoEnLibros,
    int MesesVidaUtilTotal,
    int MesesDepreciados,
    string MonedaCodigo,
    CondicionCompra CondicionCompra,
    int IdCuentaOrigenPago,
    string Ubicacion,
    string CustodioResponsable,
    EstadoActivoFijo Estado,
    int? IdMovimientoFinanzasCompra,
    int? IdMovimientoFinanzasBaja,
    DateTime FechaCreacionUtc,
    IReadOnlyList<HistoricoDepreciacionDto> Historico);

/// <summary>
/// Registro estructurado de una fila de depreciación mensual ejecutada para un activo fijo.
/// </summary>
/// <param name="IdDepreciacion">Identificador del renglón histórico.</param>
/// <param name="IdActivo">Activo depreciado.</param>
/// <param name="PeriodoFecha">Primer día del mes depreciado.</param>
/// <param name="CuotaMensualDepreciada">Monto de gasto depreciado en el periodo.</param>
/// <param name="DepreciacionAcumuladaCorte">Acumulado histórico hasta el periodo evaluado.</param>
/// <param name="ValorEnLibrosCorte">Valor neto en libros tras el asiento mensual.</param>
/// <param name="FechaEjecucionUtc">Fecha de cálculo.</param>
/// <param name="IdMovimientoFinanzasAsiento">Referencia en Libros Diario.</param>
public record HistoricoDepreciacionDto(
    long IdDepreciacion,
    long IdActivo,
    DateTime PeriodoFecha,
    decimal CuotaMensualDepreciada,
    decimal DepreciacionAcumuladaCorte,
    decimal ValorEnLibrosCorte,
    DateTime FechaEjecucionUtc,
    int? IdMovimientoFinanzasAsiento);
