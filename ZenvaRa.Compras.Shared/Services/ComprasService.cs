/*
 * Turns purchase, order, payment and return requests into entities, computes their totals, stores
 * them through IComprasRepository and, when an IMovimientoFinancieroService is supplied, posts a
 * matching accounting entry and keeps its id on the entity. RegistrarCompraAsync builds the lines,
 * lets ILandedCostCalculator spread the extra charges, applies a flat 16% tax, then persists,
 * posts, records an optional first payment and completes the source order, in that order. Payments
 * and returns reload the purchase by id, so it must already be stored with its lines.
 * AnularCompraAsync marks the purchase void and asks Finanzas to reverse entries by origin, and
 * void purchases refuse further returns.
 */
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Compras.Shared.Entities;
using ZenvaRa.Compras.Shared.Enums;
using ZenvaRa.Compras.Shared.Ports;
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Impuestos.Shared.Ports;

namespace ZenvaRa.Compras.Shared.Services;

/// <summary>
/// Servicio principal del motor de compras and Landed Cost.
/// Coordina el registro de facturas, pagos, órdenes y devoluciones
/// aplicando prorrateo de fletes, calculadora de aduanas y asientos en Finanzas.
/// </summary>
public class ComprasService : IComprasService
{
    private readonly IComprasRepository _repository;
    private readonly ILandedCostCalculator _landedCostCalculator;
    /// <summary>
    /// Optional: when null, every Finanzas step below is skipped and purchases, payments and
    /// returns are stored without accounting movement ids.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;
    private readonly IImpuestosCalculator? _impuestosCalculator;

    public ComprasService(
        IComprasRepository repository,
        ILandedCostCalculator landedCostCalculator,
        IMovimientoFinancieroService? finanzasService = null,
        IImpuestosCalculator? impuestosCalculator = null)
    {
        _repository = repository;
        _landedCostCalculator = landedCostCalculator;
        _finanzasService = finanzasService;
        _impuestosCalculator = impuestosCalculator;
    }

    /// <inheritdoc />
    public async Task<long> RegistrarCompraAsync(RegistrarCompraDTO dto, CancellationToken ct = default)
    {
        // Rejects an empty line list before anything is built or stored, so the calculator and the
        // totals always see at least one line.
        if (dto.Detalles.Count == 0)
            throw new InvalidOperationException("La compra debe contener al menos un ítem o servicio.");

        // 1. CREAR ENTIDAD CABECERA
        var compra = new Compra
        {
            IdEmpresa = dto.IdEmpresa,
            IdOrdenCompraRef = dto.IdOrdenCompraRef,
            NumeroCompra = $"CMP-{DateTime.UtcNow:yyyyMM}-{Random.Shared.Next(1000, 9999)}",
            NumeroFacturaProveedor = dto.NumeroFacturaProveedor,
            NumeroControlFiscal = dto.NumeroControlFiscal,
            TipoDocumento = dto.TipoDocumento,
            TipoCompra = dto.TipoCompra,
            IdProveedor = dto.IdProveedor,
            IdUsuario = dto.IdUsuario,
            FechaEmision = dto.FechaEmision,
            FechaRecepcion = dto.FechaRecepcion,
            FechaVencimiento = dto.FechaVencimiento,
            MonedaCodigo = dto.MonedaCodigo,
            TasaCambio = dto.TasaCambio > 0 ? dto.TasaCambio : 1.0m,
            MontoExento = dto.MontoExento,
            MetodoProrrateo = dto.MetodoProrrateo,
            EmpresaTransporte = dto.EmpresaTransporte,
            NumeroGuiaTracking = dto.NumeroGuiaTracking,
            FechaDespacho = dto.FechaDespacho,
            FechaEstimadaLlegada = dto.FechaEstimadaLlegada,
            IdPaisOrigenAduanero = dto.IdPaisOrigenAduanero,
            EstadoOrden = EstadoFacturaCompra.RECIBIDA,
        };

        // 2. PROCESAR DETALLES LÍNEA POR LÍNEA (Cálculo CBM y Subtotales)
        foreach (var itemDTO in dto.Detalles)
        {
            // A missing or non-positive units-per-package count is treated as 1, so Cantidad, the
            // base units sent to stock, is packages times units: 3 packages of 12 give 36.
            int unidadesPresentacion = itemDTO.UnidadesPorPresentacion > 0 ? itemDTO.UnidadesPorPresentacion : 1;
            int cantidadNetaBase = itemDTO.CantidadPresentacion * unidadesPresentacion;

            // The subtotal multiplies packages, not base units, by the invoice price, so
            // CostoUnitarioFactura acts as a per-package price: 3 × 10.005 = 30.015, rounded half
            // away from zero to 30.02.
            decimal subtotalLinea = Math.Round(itemDTO.CantidadPresentacion * itemDTO.CostoUnitarioFactura, 2, MidpointRounding.AwayFromZero);
            // Divides cm³ by 1,000,000 to get m³ per package and scales by packages, kept to 6
            // decimals: 50 × 40 × 30 cm is 0.06 m³, times 3 is 0.18; missing dimensions give 0,
            // which matters when prorating by CBM.
            decimal cbmCalculado = Math.Round((itemDTO.Alto * itemDTO.Ancho * itemDTO.Largo) / 1_000_000m * itemDTO.CantidadPresentacion, 6, MidpointRounding.AwayFromZero);

            compra.Detalles.Add(new DetalleCompra
            {
                IdProducto = itemDTO.IdProducto,
                IdPresentacion = itemDTO.IdPresentacion,
                DescripcionItem = itemDTO.DescripcionItem,
                CantidadPresentacion = itemDTO.CantidadPresentacion,
                Cantidad = cantidadNetaBase,
                CostoUnitarioFactura = itemDTO.CostoUnitarioFactura,
                Subtotal = subtotalLinea,
                Alto = itemDTO.Alto,
                Ancho = itemDTO.Ancho,
                Largo = itemDTO.Largo,
                Cbm = cbmCalculado,
                PesoKg = itemDTO.PesoKg
            });
        }

        // 3. REGISTRAR COSTOS ADICIONALES
        foreach (var costoDTO in dto.CostosAdicionales)
        {
            compra.CostosAdicionales.Add(new CostoAdicionalCompra
            {
                Concepto = costoDTO.Concepto,
                CategoriaCosto = costoDTO.CategoriaCosto,
                Monto = costoDTO.Monto,
                MetodoProrrateo = costoDTO.MetodoProrrateo,
                IdMovimientoFinanzasRef = costoDTO.IdMovimientoFinanzasRef
            });
        }

        // 4. CALCULAR TOTALES GENERALES DE FACTURA
        compra.SubtotalBaseImponible = compra.Detalles.Sum(d => d.Subtotal);
        compra.TotalCostosAdicionales = compra.CostosAdicionales.Sum(c => c.Monto);

        // 5. DISTRIBUIR LANDED COST (Prorrateo a línea de inventario)
        _landedCostCalculator.DistribuirCostos(
            compra.Detalles,
            compra.CostosAdicionales,
            compra.MetodoProrrateo
        );

        // 6. CÁLCULO AUTOMÁTICO DE IMPUESTOS
        decimal baseImponibleNeta = Math.Max(0m, compra.SubtotalBaseImponible - compra.MontoExento);
        // Tax is a fixed 16% of the subtotal minus the exempt amount, floored at zero: a subtotal
        // of 1000 with 200 exempt gives 800 × 0.16 = 128.00 and a total of 1128. The total adds
        // the tax to the full subtotal, and GranTotalLanded then adds the extra charges on top.
        compra.MontoImpuesto = Math.Round(baseImponibleNeta * 0.16m, 2, MidpointRounding.AwayFromZero);
        compra.MontoTotalFactura = compra.SubtotalBaseImponible + compra.MontoImpuesto;

        // GranTotalLanded sumará lo real invertido en compra
        compra.GranTotalLanded = compra.MontoTotalFactura + compra.TotalCostosAdicionales;

        // 7. PERSISTIR EN REPOSITORIO
        await _repository.CrearCompraAsync(compra, ct);

        // 8. GENERAR ASIENTO DE CAUSACIÓN EN FINANZAS
        if (_finanzasService is not null)
        {
            // Maps the purchase type to an accounting operation; any type not listed, including
            // MERCADERIA, posts as COMPRA_MERCANCIA.
            var tipoOpFinanzas = compra.TipoCompra switch
            {
                TipoCompra.SERVICIO => TipoOperacionContable.COMPRA_SERVICIO,
                TipoCompra.ACTIVO_FIJO => TipoOperacionContable.COMPRA_ACTIVO_FIJO,
                TipoCompra.MATERIA_PRIMA => TipoOperacionContable.COMPRA_MATERIA_PRIMA,
                _ => TipoOperacionContable.COMPRA_MERCANCIA
            };

            // The entry is keyed by the stored compra id, which is why this runs after
            // CrearCompraAsync; EsExento is set when the computed tax is zero, and the user id is
            // narrowed to int.
            var hechoDTO = new RegistrarHechoContableDTO
            {
                ModuloOrigen = ModuloOrigen.COMPRA,
                TipoOperacion = tipoOpFinanzas,
                ReferenciaId = compra.IdCompra.ToString(),
                NumeroDocumento = compra.NumeroFacturaProveedor,
                IdUsuario = (int)compra.IdUsuario,
                Fecha = compra.FechaRecepcion,
                Moneda = compra.MonedaCodigo,
                TasaCambio = compra.TasaCambio,
                MontoBaseImponible = compra.SubtotalBaseImponible,
                MontoImpuesto = compra.MontoImpuesto,
                MontoTotal = compra.MontoTotalFactura,
                EsExento = compra.MontoImpuesto <= 0m,
                Descripcion = $"Factura Compra {compra.NumeroFacturaProveedor} - {compra.TipoCompra} ({compra.NumeroCompra})"
            };

            // The movement id reaches storage only through the second write below; if
            // RegistrarHechoAsync throws, the purchase stays stored without it and the payment and
            // order steps do not run.
            compra.IdMovimientoFinanzas = await _finanzasService.RegistrarHechoAsync(hechoDTO, ct);
            await _repository.ActualizarCompraAsync(compra, ct);
        }

        // 9. SI ES A CRÉDITO Y TRAE PAGO INMEDIATO
        if (dto.PagoInicial is not null)
        {
            // Goes through the public payment path, which reloads the purchase by id from the
            // repository and posts its own PAGO_PROVEEDOR entry.
            await RegistrarPagoCompraAsync(compra.IdCompra, dto.PagoInicial, ct);
        }

        // 10. CERRAR ORDEN DE COMPRA ORIGEN SI APLICA
        if (dto.IdOrdenCompraRef.HasValue)
        {
            // A missing order is ignored and the order's current state is not checked; when found,
            // it is marked COMPLETADA and linked to this purchase.
            var orden = await _repository.ObtenerOrdenPorIdAsync(dto.IdOrdenCompraRef.Value, ct);
            if (orden is not null)
            {
                orden.Estado = EstadoOrdenCompra.COMPLETADA;
                orden.IdCompraGenerada = compra.IdCompra;
                await _repository.ActualizarOrdenAsync(orden, ct);
            }
        }

        // The id is read from the entity after CrearCompraAsync; the value that call returns is
        // not used.
        return compra.IdCompra;
    }

    /// <inheritdoc />
    public async Task<long> CrearOrdenCompraAsync(RegistrarOrdenCompraDTO dto, CancellationToken ct = default)
    {
        // Orders start as BORRADOR with a number of the form OC-yyyyMM-nnnn built from the UTC
        // clock and a random four-digit suffix; a non-positive exchange rate is stored as 1.
        var orden = new OrdenCompra
        {
            IdEmpresa = dto.IdEmpresa,
            NumeroOrden = $"OC-{DateTime.UtcNow:yyyyMM}-{Random.Shared.Next(1000, 9999)}",
            IdProveedor = dto.IdProveedor,
            IdUsuario = dto.IdUsuario,
            TipoCompra = dto.TipoCompra,
            FechaEmision = dto.FechaEmision,
            FechaEstimadaEntrega = dto.FechaEstimadaEntrega,
            MonedaCodigo = dto.MonedaCodigo,
            TasaCambio = dto.TasaCambio > 0 ? dto.TasaCambio : 1.0m,
            EmpresaTransporte = dto.EmpresaTransporte,
            NumeroGuiaTracking = dto.NumeroGuiaTracking,
            IdPaisOrigenAduanero = dto.IdPaisOrigenAduanero,
            Observaciones = dto.Observaciones,
            Estado = EstadoOrdenCompra.BORRADOR
        };

        // An empty line list is accepted here and gives an order with every total at zero.
        foreach (var itemDTO in dto.Detalles)
        {
            decimal subtotalLinea = Math.Round(itemDTO.CantidadPedida * itemDTO.CostoUnitarioPactado, 2, MidpointRounding.AwayFromZero);

            orden.Detalles.Add(new DetalleOrdenCompra
            {
                IdProducto = itemDTO.IdProducto,
                IdPresentacion = itemDTO.IdPresentacion,
                DescripcionItem = itemDTO.DescripcionItem,
                CantidadPedida = itemDTO.CantidadPedida,
                CostoUnitarioPactado = itemDTO.CostoUnitarioPactado,
                Subtotal = subtotalLinea
            });
        }

        orden.Subtotal = orden.Detalles.Sum(d => d.Subtotal);
        // Orders have no exempt amount: tax is 16% of the whole subtotal, so 250.00 gives 40.00
        // and an estimated total of 290.00.
        orden.MontoImpuesto = Math.Round(orden.Subtotal * 0.16m, 2, MidpointRounding.AwayFromZero);
        orden.TotalEstimado = orden.Subtotal + orden.MontoImpuesto;

        // Orders are persisted without any Finanzas entry; the id is read back from the entity, as
        // with purchases.
        await _repository.CrearOrdenAsync(orden, ct);
        return orden.IdOrdenCompra;
    }

    /// <inheritdoc />
    public async Task<long> ConvertirOrdenACompraAsync(long idOrden, RegistrarCompraDTO datosFactura, CancellationToken ct = default)
    {
        // Sets the order link on the caller's DTO object itself, then runs the normal purchase
        // path, which marks that order COMPLETADA if it exists.
        datosFactura.IdOrdenCompraRef = idOrden;
        return await RegistrarCompraAsync(datosFactura, ct);
    }

    /// <inheritdoc />
    public async Task RegistrarPagoCompraAsync(long idCompra, RegistrarPagoCompraDTO dto, CancellationToken ct = default)
    {
        var compra = await _repository.ObtenerCompraPorIdAsync(idCompra, ct)
                     ?? throw new InvalidOperationException($"Compra con ID {idCompra} no encontrada.");

        // Converts the paid amount to the base currency by dividing by the day's rate, reading a
        // non-positive rate as 1: 3650 at 36.5 gives 100.00.
        decimal montoBase = Math.Round(dto.Monto / (dto.TasaCambio > 0 ? dto.TasaCambio : 1.0m), 2, MidpointRounding.AwayFromZero);
        // Stays 0 when there is no Finanzas service, and that 0 is what the payment row stores as
        // its movement reference.
        long idMovimientoPago = 0;

        if (_finanzasService is not null)
        {
            decimal montoRetencion = dto.MontoRetencionFiscal;
            // The posted gross amount adds the tax withholding back onto the net base: 100.00 paid
            // with 12.00 withheld posts 112.00, with the withholding sent in the tax field.
            decimal montoBruto = montoBase + montoRetencion;

            var hechoPagoDTO = new RegistrarHechoContableDTO
            {
                ModuloOrigen = ModuloOrigen.PAGO_CREDITO,
                TipoOperacion = TipoOperacionContable.PAGO_PROVEEDOR,
                ReferenciaId = compra.IdCompra.ToString(),
                NumeroDocumento = dto.ReferenciaOperacion ?? compra.NumeroFacturaProveedor,
                IdUsuario = (int)compra.IdUsuario,
                Fecha = DateTime.UtcNow,
                Moneda = dto.Moneda,
                TasaCambio = dto.TasaCambio,
                IdCuentaTesoreria = (int)dto.IdCuentaFinanciera,
                MontoTotal = montoBruto,
                MontoImpuesto = montoRetencion,
                Descripcion = $"Pago Proveedor Factura {compra.NumeroFacturaProveedor} ({compra.NumeroCompra})"
            };

            idMovimientoPago = await _finanzasService.RegistrarHechoAsync(hechoPagoDTO, ct);
        }

        // The payment date is the current UTC time, not a date from the request; the row is only
        // appended to the loaded purchase and reaches storage through ActualizarCompraAsync below.
        compra.Pagos.Add(new PagoCompra
        {
            IdCompra = compra.IdCompra,
            IdMovimientoFinanzasRef = idMovimientoPago,
            IdCuentaFinanciera = dto.IdCuentaFinanciera,
            FormaPago = dto.FormaPago,
            Monto = dto.Monto,
            Moneda = dto.Moneda,
            TasaCambio = dto.TasaCambio,
            MontoBase = montoBase,
            ReferenciaOperacion = dto.ReferenciaOperacion,
            FechaPago = DateTime.UtcNow,
            MontoRetencionFiscal = dto.MontoRetencionFiscal
        });

        await _repository.ActualizarCompraAsync(compra, ct);
    }

    /// <inheritdoc />
    public async Task<long> RegistrarDevolucionAsync(RegistrarDevolucionCompraDTO dto, CancellationToken ct = default)
    {
        // Loads the stored purchase so the returned lines can be matched against its Detalles.
        var compra = await _repository.ObtenerCompraPorIdAsync(dto.IdCompra, ct)
                     ?? throw new InvalidOperationException($"Compra {dto.IdCompra} no encontrada.");

        // Void purchases reject returns; every other state is accepted.
        if (compra.EstadoOrden == EstadoFacturaCompra.ANULADA)
            throw new InvalidOperationException("No se pueden registrar devoluciones sobre compras anuladas.");

        var devolucion = new DevolucionCompra
        {
            IdEmpresa = dto.IdEmpresa,
            IdCompra = dto.IdCompra,
            NumeroNotaCreditoProveedor = dto.NumeroNotaCreditoProveedor,
            FechaDevolucion = DateTime.UtcNow,
            Motivo = dto.Motivo
        };

        foreach (var itemADevolver in dto.ItemsADevolver)
        {
            // Each requested line must match a detail id of this purchase, otherwise the whole
            // return fails before anything is stored.
            var detalleOriginal = compra.Detalles.FirstOrDefault(d => d.IdDetalleCompra == itemADevolver.IdDetalleCompraOriginal)
                                   ?? throw new InvalidOperationException($"Detalle {itemADevolver.IdDetalleCompraOriginal} no pertenece a esta compra.");

            // Compares against the line's base-unit Cantidad; going over it aborts the whole
            // return.
            if (itemADevolver.CantidadADevolver > detalleOriginal.Cantidad)
                throw new InvalidOperationException($"No se puede devolver más cantidad ({itemADevolver.CantidadADevolver}) que la comprada ({detalleOriginal.Cantidad}).");

            // The unit credit is the invoice subtotal per base unit and leaves out
            // CostoProrrateado; a zero quantity falls back to the invoice price. A subtotal of
            // 30.02 over 36 units gives 0.8338…, so returning 10 credits 8.34.
            decimal costoUnitarioLanded = (detalleOriginal.Cantidad > 0 ? detalleOriginal.Subtotal / detalleOriginal.Cantidad : detalleOriginal.CostoUnitarioFactura);
            decimal subtotalDevolucion = Math.Round(itemADevolver.CantidadADevolver * costoUnitarioLanded, 2, MidpointRounding.AwayFromZero);

            devolucion.Detalles.Add(new DetalleDevolucionCompra
            {
                IdProducto = detalleOriginal.IdProducto,
                IdPresentacion = detalleOriginal.IdPresentacion,
                DescripcionItem = detalleOriginal.DescripcionItem,
                CantidadDevuelta = itemADevolver.CantidadADevolver,
                CostoUnitarioReversado = costoUnitarioLanded,
                Subtotal = subtotalDevolucion
            });
        }

        devolucion.MontoTotalReversado = devolucion.Detalles.Sum(d => d.Subtotal);

        // No entry is posted for a zero total; VAT is recomputed at 16% of the credited base, so
        // 8.34 adds 1.33 and posts 9.67 in the purchase's currency and rate.
        if (_finanzasService is not null && devolucion.MontoTotalReversado > 0m)
        {
            decimal montoIvaReversado = Math.Round(devolucion.MontoTotalReversado * 0.16m, 2, MidpointRounding.AwayFromZero);
            decimal montoTotalCredito = devolucion.MontoTotalReversado + montoIvaReversado;

            var hechoNotaCreditoDTO = new RegistrarHechoContableDTO
            {
                ModuloOrigen = ModuloOrigen.COMPRA,
                TipoOperacion = TipoOperacionContable.DEVOLUCION_COMPRA,
                ReferenciaId = compra.IdCompra.ToString(),
                NumeroDocumento = devolucion.NumeroNotaCreditoProveedor,
                IdUsuario = (int)compra.IdUsuario,
                Fecha = devolucion.FechaDevolucion,
                Moneda = compra.MonedaCodigo,
                TasaCambio = compra.TasaCambio,
                MontoBaseImponible = devolucion.MontoTotalReversado,
                MontoImpuesto = montoIvaReversado,
                MontoTotal = montoTotalCredito,
                EsExento = montoIvaReversado <= 0m,
                Descripcion = $"Nota de Crédito Proveedor {devolucion.NumeroNotaCreditoProveedor} - Devolución Compra {compra.NumeroCompra}"
            };

            // The movement id is set before CrearDevolucionAsync so that it is stored with the
            // return in one write; a failure here leaves nothing stored.
            devolucion.IdMovimientoFinanzas = await _finanzasService.RegistrarHechoAsync(hechoNotaCreditoDTO, ct);
        }

        await _repository.CrearDevolucionAsync(devolucion, ct);
        return devolucion.IdDevolucion;
    }

    /// <inheritdoc />
    public async Task AnularCompraAsync(long idCompra, string motivo, CancellationToken ct = default)
    {
        var compra = await _repository.ObtenerCompraPorIdAsync(idCompra, ct)
                     ?? throw new InvalidOperationException($"Compra con ID {idCompra} no encontrada.");

        // Voiding a purchase that is already void returns at once, so the reversal is not
        // requested again.
        if (compra.EstadoOrden == EstadoFacturaCompra.ANULADA)
            return;

        // The new state lives only in memory until ActualizarCompraAsync; if the reversal call
        // throws, the stored purchase keeps its earlier state.
        compra.EstadoOrden = EstadoFacturaCompra.ANULADA;

        if (_finanzasService is not null)
        {
            // Reverses entries by origin module and purchase id; payment entries were filed under
            // the PAGO_CREDITO module with the same reference.
            await _finanzasService.AnularPorOrigenAsync(ModuloOrigen.COMPRA, idCompra.ToString(), ct);
        }

        await _repository.ActualizarCompraAsync(compra, ct);
    }

    /// <inheritdoc />
    public async Task<ResultadoPaginadoComprasDTO> BuscarComprasAsync(FiltroComprasDTO filtro, CancellationToken ct = default)
    {
        // Straight pass-through to the repository; nothing is filtered or totalled here.
        return await _repository.BuscarComprasAsync(filtro, ct);
    }
}
