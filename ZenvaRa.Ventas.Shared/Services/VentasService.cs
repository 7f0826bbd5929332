/*
 * Records sales, quotations, customer payments, returns and cancellations. Line subtotals,
 * discounts, a fixed 16% tax and the document totals are worked out in memory before each entity
 * is handed to the repository. When a finance service is injected, these operations are also
 * reported to it as accounting facts, and the movement ids it returns are stored on the sale or
 * return. Issuing a sale writes it twice: a create that yields its id, then finance posting using
 * that id, then an update that adds payments and movement ids. Quotations link to sales through
 * IdCotizacionOrigen and are marked processed once a sale is issued from them.
 */
using ZenvaRa.Finanzas.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Impuestos.Shared.Ports;
using ZenvaRa.Ventas.Shared.DTOs;
using ZenvaRa.Ventas.Shared.Entities;
using ZenvaRa.Ventas.Shared.Enums;
using ZenvaRa.Ventas.Shared.Ports;

namespace ZenvaRa.Ventas.Shared.Services;

/// <summary>
/// Holds no state beyond its three injected collaborators. Only the repository is required; the
/// finance service and the tax calculator may be null.
/// </summary>
public class VentasService : IVentasService
{
    /// <summary>
    /// Receives every write. The ids read after each create call (IdVenta, IdCotizacion,
    /// IdDevolucion) are taken from the entity as the repository left it, so later steps use
    /// whatever value it holds then.
    /// </summary>
    private readonly IVentasRepository _repository;
    /// <summary>
    /// When null, no accounting facts are posted, IdMovimientoFinanzas stays unset, and payment
    /// rows get reference 0.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;
    private readonly IImpuestosCalculator? _impuestosCalculator;

    public VentasService(
        IVentasRepository repository,
        IMovimientoFinancieroService? finanzasService = null,
        IImpuestosCalculator? impuestosCalculator = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _impuestosCalculator = impuestosCalculator;
    }

    /// <summary>
    /// Validates the lines, maps lines and totals, creates the sale, posts the sale and cost facts,
    /// attaches payments, updates the sale and finally closes the origin quotation. The order
    /// matters: finance facts need the IdVenta that the create produced, and payments copy the
    /// movement id that the finance call returned. Returns the sale id.
    /// </summary>
    public async Task<long> EmitirVentaAsync(EmitirVentaDTO dto, CancellationToken ct = default)
    {
        // Only an empty line list is rejected; a null list fails here with a
        // NullReferenceException because Count is read directly.
        if (dto.Lineas.Count == 0)
        {
            throw new InvalidOperationException("La venta debe contener al menos un producto o servicio.");
        }

        // 1. Mapear a la Entidad de Venta
        var venta = new Venta
        {
            IdEmpresa = dto.IdEmpresa,
            IdSesionCaja = dto.IdSesionCaja,
            IdCotizacionOrigen = dto.IdCotizacionOrigen,
            NumeroComprobante = $"VTA-{DateTime.UtcNow:yyyyMM}-{Random.Shared.Next(1000, 9999)}", // Mock de serie/correlativo fiscal
            TipoDocumento = dto.TipoDocumento,
            TipoConcepto = dto.TipoConcepto,
            IdCliente = dto.IdCliente,
            IdUsuario = dto.IdUsuario,
            FechaVenta = dto.FechaVenta,
            FechaVencimiento = dto.FechaVencimiento,
            CondicionVenta = dto.CondicionVenta,
            MonedaCodigo = dto.MonedaCodigo,
            TasaCambio = dto.TasaCambio > 0 ? dto.TasaCambio : 1.0m,
            EstadoVenta = EstadoVenta.ACTIVA
        };

        // 2. Mapear items de línea
        foreach (var lineaDTO in dto.Lineas)
        {
            // A units-per-presentation of zero or less counts as 1. For example, 3 boxes of 12
            // give Cantidad 36 units, while 3 presentations with 0 units each give 3.
            int unidadesEfectivas = lineaDTO.UnidadesPorPresentacion > 0 ? lineaDTO.UnidadesPorPresentacion : 1;
            int unidadesTotales = lineaDTO.CantidadPresentacion * unidadesEfectivas;

            // The price is per presentation, not per unit. For example, 3 × 10.00 = 30.00; a 12.5%
            // discount is 3.75 after rounding half away from zero to 2 decimals, so the line
            // subtotal is 26.25.
            decimal subtotalBase = lineaDTO.CantidadPresentacion * lineaDTO.PrecioUnitario;
            decimal montoDescuento = Math.Round(subtotalBase * (lineaDTO.PorcentajeDescuento / 100m), 2, MidpointRounding.AwayFromZero);
            decimal subtotalLinea = Math.Round(subtotalBase - montoDescuento, 2, MidpointRounding.AwayFromZero);

            venta.Detalles.Add(new DetalleVenta
            {
                EsServicio = lineaDTO.EsServicio,
                IdProducto = lineaDTO.IdProducto,
                IdPresentacion = lineaDTO.IdPresentacion,
                DescripcionSnapshot = lineaDTO.Descripcion,
                CantidadPresentacion = lineaDTO.CantidadPresentacion,
                Cantidad = unidadesTotales,
                PrecioUnitarioSnapshot = lineaDTO.PrecioUnitario,
                PorcentajeDescuento = lineaDTO.PorcentajeDescuento,
                Subtotal = subtotalLinea,
                CostoUnitarioEstimado = lineaDTO.CostoUnitarioEstimado
            });
        }

        // 3. Calcular totales automáticos del documento
        venta.SubtotalBaseImponible = venta.Detalles.Sum(d => d.Subtotal);
        // Recomputed from the stored price and percentage without per-line rounding, so this
        // figure keeps full decimal precision rather than summing the rounded montoDescuento
        // values.
        venta.TotalDescuento = venta.Detalles.Sum(d => (d.CantidadPresentacion * d.PrecioUnitarioSnapshot) * (d.PorcentajeDescuento / 100m));
        // A flat 16% on the taxable base, rounded once on the document total rather than per line.
        // With a base of 26.25 the tax is 4.20 and TotalFinal is 30.45.
        venta.ImpuestoTotal = Math.Round(venta.SubtotalBaseImponible * 0.16m, 2, MidpointRounding.AwayFromZero);
        venta.TotalFinal = venta.SubtotalBaseImponible + venta.ImpuestoTotal;
        // TasaCambio was forced to 1 above when the input rate was zero or negative, so this never
        // divides by zero. For example, 30.45 at rate 2 gives 15.225, which rounds away from zero
        // to 15.23.
        venta.TotalFinalMonedaBase = Math.Round(venta.TotalFinal / venta.TasaCambio, 2, MidpointRounding.AwayFromZero);

        // Calcular Costo de Ventas Total de los ítems no-servicio (Para Kardex)
        decimal costoTotalMercancia = venta.Detalles
            .Where(d => !d.EsServicio)
            .Sum(d => d.Cantidad * d.CostoUnitarioEstimado);

        // 4. Persistir
        await _repository.CrearVentaAsync(venta, ct);

        // 5. Si tenemos acceso al servicio de Finanzas, registramos el hecho contable (Cta por Cobrar o Venta al Contado)
        if (_finanzasService != null)
        {
            // Any condition other than CONTADO is posted as a credit sale. EsExento is true only
            // when the computed tax is zero or less, which with the flat rate means a base of zero
            // or less. DesgloseCobro is null rather than empty when no payments were sent.
            var hechoVenta = new RegistrarHechoContableDTO
            {
                ModuloOrigen = ModuloOrigen.VENTA,
                TipoOperacion = venta.CondicionVenta == CondicionVenta.CONTADO 
                    ? TipoOperacionContable.VENTA_CONTADO 
                    : TipoOperacionContable.VENTA_CREDITO,
                ReferenciaId = venta.IdVenta.ToString(),
                NumeroDocumento = venta.NumeroComprobante,
                IdUsuario = (int)venta.IdUsuario,
                IdSesionCaja = venta.IdSesionCaja,
                Fecha = venta.FechaVenta,
                Moneda = venta.MonedaCodigo,
                TasaCambio = venta.TasaCambio,
                MontoBaseImponible = venta.SubtotalBaseImponible,
                MontoImpuesto = venta.ImpuestoTotal,
                MontoTotal = venta.TotalFinal,
                EsExento = venta.ImpuestoTotal <= 0,
                Descripcion = $"Venta {venta.NumeroComprobante} ({venta.TipoDocumento})",
                DesgloseCobro = dto.Pagos.Count > 0 
                    ? dto.Pagos.Select(p => new DesgloseCobroDTO
                    {
                        IdCuentaTesoreria = (int)p.IdCuentaFinanciera,
                        Monto = p.Monto,
                        Moneda = p.Moneda,
                        TasaCambio = p.TasaCambio,
                        NumeroOperacion = p.NumeroOperacion
                    }).ToList()
                    : null
            };

            // Stored on the sale before the payments are mapped, because each PagoVenta copies it
            // as its finance reference.
            venta.IdMovimientoFinanzas = await _finanzasService.RegistrarHechoAsync(hechoVenta, ct);

            // 5.1 Registrar Costo de Ventas para Kardex Contable de ser mercancía vendida
            if (costoTotalMercancia > 0)
            {
                // Cost is posted in USD at rate 1 whatever the sale currency. It is units ×
                // estimated unit cost, so cost is per unit while price is per presentation; for
                // example, 36 units × 0.50 gives 18.00. Sales made only of services post no cost
                // fact.
                var hechoCosto = new RegistrarHechoContableDTO
                {
                    ModuloOrigen = ModuloOrigen.VENTA,
                    TipoOperacion = TipoOperacionContable.COSTO_VENTA_KARDEX,
                    ReferenciaId = venta.IdVenta.ToString(),
                    NumeroDocumento = venta.NumeroComprobante,
                    IdUsuario = (int)venta.IdUsuario,
                    IdSesionCaja = venta.IdSesionCaja,
                    Fecha = venta.FechaVenta,
                    Moneda = "USD", // Costo contable se graba siempre en Dólares (USD)
                    TasaCambio = 1.0m,
                    MontoTotal = costoTotalMercancia,
                    Descripcion = $"Costo de Venta Kardex - {venta.NumeroComprobante}"
                };

                // Kept only in memory until ActualizarVentaAsync below writes it.
                venta.IdMovimientoCostoVentas = await _finanzasService.RegistrarHechoAsync(hechoCosto, ct);
            }
        }

        // 6. Mapear los pagos iniciales en línea si la venta se paga de contado o con abonos
        foreach (var pagoDTO in dto.Pagos)
        {
            // A rate of zero or less counts as 1 for MontoBase, but the raw rate is still stored
            // in TasaCambio. For example, 100 at 36.5 gives 2.7397…, rounded to 2.74.
            decimal tasaEfectiva = pagoDTO.TasaCambio > 0 ? pagoDTO.TasaCambio : 1.0m;
            decimal montoBase = Math.Round(pagoDTO.Monto / tasaEfectiva, 2, MidpointRounding.AwayFromZero);

            // Gets reference 0 when no finance service is injected, because IdMovimientoFinanzas
            // is then null.
            venta.Pagos.Add(new PagoVenta
            {
                IdVenta = venta.IdVenta,
                IdMovimientoFinanzasRef = venta.IdMovimientoFinanzas ?? 0,
                IdCuentaFinanciera = pagoDTO.IdCuentaFinanciera,
                FormaPago = pagoDTO.FormaPago,
                Monto = pagoDTO.Monto,
                Moneda = pagoDTO.Moneda,
                TasaCambio = pagoDTO.TasaCambio,
                MontoBase = montoBase,
                MontoRecibido = pagoDTO.MontoRecibido,
                MontoVuelto = pagoDTO.MontoVuelto,
                MonedaVuelto = pagoDTO.MonedaVuelto,
                TasaVuelto = pagoDTO.TasaVuelto,
                NumeroOperacion = pagoDTO.NumeroOperacion,
                FechaPago = DateTime.UtcNow
            });
        }

        // Second write for the sale, carrying payments and movement ids. The sale was already
        // created earlier, so an exception from the finance service leaves a stored sale with no
        // payments or movement ids.
        await _repository.ActualizarVentaAsync(venta, ct);

        // 7. Si provenía de una cotización, marcarla como procesada
        if (dto.IdCotizacionOrigen.HasValue)
        {
            // A missing quotation is silently skipped; the sale stays issued.
            var cotizacionExistente = await _repository.ObtenerCotizacionPorIdAsync(dto.IdCotizacionOrigen.Value, ct);
            if (cotizacionExistente != null)
            {
                cotizacionExistente.Estado = EstadoCotizacionVenta.PROCESADA;
                cotizacionExistente.IdVentaGenerada = venta.IdVenta;
                await _repository.ActualizarCotizacionAsync(cotizacionExistente, ct);
            }
        }

        return venta.IdVenta;
    }

    /// <summary>
    /// Line math matches the sale path, except that the line subtotal is not rounded again after
    /// the discount is subtracted. FechaEmision is the current UTC time, not a value from the DTO.
    /// There is no currency or rate handling.
    /// </summary>
    public async Task<long> CrearCotizacionAsync(RegistrarCotizacionVentaDTO dto, CancellationToken ct = default)
    {
        var cotizacion = new CotizacionVenta
        {
            IdEmpresa = dto.IdEmpresa,
            IdCliente = dto.IdCliente,
            IdUsuario = dto.IdUsuario,
            NumeroCotizacion = $"COT-{DateTime.UtcNow:yyyyMM}-{Random.Shared.Next(1000, 9999)}",
            FechaEmision = DateTime.UtcNow,
            FechaVencimiento = dto.FechaVencimiento,
            Estado = EstadoCotizacionVenta.PENDIENTE
        };

        // Unlike EmitirVentaAsync, an empty line list is accepted and yields a quotation whose
        // totals are all zero.
        foreach (var lineaDTO in dto.Lineas)
        {
            int unidadesEfectivas = lineaDTO.UnidadesPorPresentacion > 0 ? lineaDTO.UnidadesPorPresentacion : 1;
            int unidadesTotales = lineaDTO.CantidadPresentacion * unidadesEfectivas;

            decimal subtotalBase = lineaDTO.CantidadPresentacion * lineaDTO.PrecioUnitario;
            decimal montoDescuento = Math.Round(subtotalBase * (lineaDTO.PorcentajeDescuento / 100m), 2, MidpointRounding.AwayFromZero);
            decimal subtotalLinea = subtotalBase - montoDescuento;

            cotizacion.Detalles.Add(new DetalleCotizacionVenta
            {
                EsServicio = lineaDTO.EsServicio,
                IdProducto = lineaDTO.IdProducto,
                IdPresentacion = lineaDTO.IdPresentacion,
                DescripcionItem = lineaDTO.Descripcion,
                CantidadPresentacion = lineaDTO.CantidadPresentacion,
                CantidadUnidades = unidadesTotales,
                PrecioUnitario = lineaDTO.PrecioUnitario,
                PorcentajeDescuento = lineaDTO.PorcentajeDescuento,
                Subtotal = subtotalLinea
            });
        }

        // Totals follow the same rules as the sale: a rounded flat 16% tax on the summed subtotals
        // and an unrounded discount total.
        cotizacion.Subtotal = cotizacion.Detalles.Sum(d => d.Subtotal);
        cotizacion.TotalDescuento = cotizacion.Detalles.Sum(d => (d.CantidadPresentacion * d.PrecioUnitario) * (d.PorcentajeDescuento / 100m));
        cotizacion.ImpuestoTotal = Math.Round(cotizacion.Subtotal * 0.16m, 2, MidpointRounding.AwayFromZero);
        cotizacion.TotalFinal = cotizacion.Subtotal + cotizacion.ImpuestoTotal;

        await _repository.CrearCotizacionAsync(cotizacion, ct);
        // The id as the repository left it after CrearCotizacionAsync.
        return cotizacion.IdCotizacion;
    }

    /// <summary>
    /// Rejects only a quotation that exists and is already PROCESADA. A missing id still goes
    /// through: the sale is issued pointing at it, and the lookup at the end of EmitirVentaAsync
    /// finds nothing to update.
    /// </summary>
    public async Task<long> ConvertirCotizacionAVentaAsync(long idCotizacion, EmitirVentaDTO dto, CancellationToken ct = default)
    {
        var cotizacion = await _repository.ObtenerCotizacionPorIdAsync(idCotizacion, ct);
        if (cotizacion != null && cotizacion.Estado == EstadoCotizacionVenta.PROCESADA)
        {
            throw new InvalidOperationException($"La cotización {idCotizacion} ya fue procesada.");
        }

        // Overwrites the caller's DTO field, so the caller's object keeps this origin id after the
        // call.
        dto.IdCotizacionOrigen = idCotizacion;
        return await EmitirVentaAsync(dto, ct);
    }

    /// <summary>
    /// Loads the sale, converts the amount to base currency, optionally posts an ABONO_CLIENTE
    /// fact, appends one payment row and saves the sale. A missing sale throws before anything is
    /// posted.
    /// </summary>
    public async Task RegistrarAbonoClienteAsync(long idVenta, RegistrarAbonoClienteDTO dto, CancellationToken ct = default)
    {
        var venta = await _repository.ObtenerVentaPorIdAsync(idVenta, ct) ?? throw new InvalidOperationException($"Venta {idVenta} no encontrada.");

        decimal tasaEfectiva = dto.TasaCambio > 0 ? dto.TasaCambio : 1.0m;
        // Same rule as the sale payments: a rate of zero or less counts as 1. For example, 50 at
        // rate 4 gives 12.50.
        decimal montoBase = Math.Round(dto.Monto / tasaEfectiva, 2, MidpointRounding.AwayFromZero);

        long movimientoFinanzasRef = 0;

        if (_finanzasService != null)
        {
            // Posted with origin COBRO_CREDITO rather than VENTA, and with no cash session. The
            // fact date is the current UTC time, not the sale date.
            var hechoAbono = new RegistrarHechoContableDTO
            {
                ModuloOrigen = ModuloOrigen.COBRO_CREDITO,
                TipoOperacion = TipoOperacionContable.ABONO_CLIENTE,
                ReferenciaId = venta.IdVenta.ToString(),
                NumeroDocumento = venta.NumeroComprobante,
                IdUsuario = (int)venta.IdUsuario,
                Fecha = DateTime.UtcNow,
                Moneda = dto.Moneda,
                TasaCambio = dto.TasaCambio,
                MontoTotal = dto.Monto,
                IdCuentaTesoreria = (int)dto.IdCuentaFinanciera,
                NumeroOperacion = dto.NumeroOperacion,
                Descripcion = $"Abono Cliente Venta {venta.NumeroComprobante}"
            };

            movimientoFinanzasRef = await _finanzasService.RegistrarHechoAsync(hechoAbono, ct);
        }

        // Change and received-amount fields are left unset for payments made after the sale.
        venta.Pagos.Add(new PagoVenta
        {
            IdVenta = venta.IdVenta,
            IdMovimientoFinanzasRef = movimientoFinanzasRef,
            IdCuentaFinanciera = dto.IdCuentaFinanciera,
            FormaPago = dto.FormaPago,
            Monto = dto.Monto,
            Moneda = dto.Moneda,
            TasaCambio = dto.TasaCambio,
            MontoBase = montoBase,
            NumeroOperacion = dto.NumeroOperacion,
            FechaPago = DateTime.UtcNow
        });

        await _repository.ActualizarVentaAsync(venta, ct);
    }

    /// <summary>
    /// Checks each returned item against the stored sale line and earlier returns, prices the
    /// reversal from the line's discounted subtotal, posts the credit-note and cost-reversal facts,
    /// and then creates the return. Returning against a cancelled sale is refused.
    /// </summary>
    public async Task<long> RegistrarDevolucionAsync(RegistrarDevolucionVentaDTO dto, CancellationToken ct = default)
    {
        var venta = await _repository.ObtenerVentaPorIdAsync(dto.IdVenta, ct) ?? throw new InvalidOperationException($"Venta {dto.IdVenta} no encontrada.");
        
        if (venta.EstadoVenta == EstadoVenta.ANULADA)
        {
            throw new InvalidOperationException("No se pueden procesar devoluciones sobre ventas anuladas.");
        }

        var devolucion = new DevolucionVenta
        {
            IdEmpresa = dto.IdEmpresa,
            IdVenta = dto.IdVenta,
            NumeroNotaCredito = $"NC-{DateTime.UtcNow:yyyyMM}-{Random.Shared.Next(1000, 9999)}",
            FechaDevolucion = DateTime.UtcNow,
            Motivo = dto.Motivo
        };

        decimal costoMercanciaReversado = 0m;

        foreach (var item in dto.ItemsADevolver)
        {
            // Each item must point at a detail of this sale; any other id throws before anything
            // is posted.
            var detalleOriginal = venta.Detalles.FirstOrDefault(d => d.IdDetalleVenta == item.IdDetalleVentaOriginal) 
                ?? throw new InvalidOperationException($"Detalle {item.IdDetalleVentaOriginal} no pertenece a esta venta.");

            // Zero is allowed; such an item adds a detail row with a zero subtotal and no cost.
            if (item.CantidadADevolver < 0)
            {
                throw new InvalidOperationException($"La cantidad a devolver ({item.CantidadADevolver}) no puede ser negativa.");
            }

            // Units given back on this line by earlier returns count against what was sold.
            int yaDevuelto = venta.Devoluciones.SelectMany(d => d.Detalles).Where(d => d.IdDetalleVentaOriginal == detalleOriginal.IdDetalleVenta).Sum(d => d.CantidadDevuelta);
            // Quantities are in units (Cantidad), not presentations. For example, with 36 sold and
            // 10 already returned, a request for 30 gives 40 > 36 and is rejected. Each item is
            // checked only against stored returns, not against other items in the same request.
            if (item.CantidadADevolver + yaDevuelto > detalleOriginal.Cantidad)
            {
                throw new InvalidOperationException($"No se puede devolver más cantidad ({item.CantidadADevolver}) que la vendida ({detalleOriginal.Cantidad}).");
            }

            // Per-unit price after discount, taken from the line subtotal. For example, 26.25 / 36
            // = 0.7291…; returning 12 units gives 8.75. A line with zero units falls back to the
            // snapshot price.
            decimal precioUnitReversado = detalleOriginal.Cantidad > 0 ? detalleOriginal.Subtotal / detalleOriginal.Cantidad : detalleOriginal.PrecioUnitarioSnapshot;
            decimal subtotalReversado = Math.Round(item.CantidadADevolver * precioUnitReversado, 2, MidpointRounding.AwayFromZero);
            
            // Services add nothing to the cost reversal, which mirrors how the sale's cost fact
            // was built.
            if (!detalleOriginal.EsServicio)
            {
                costoMercanciaReversado += item.CantidadADevolver * detalleOriginal.CostoUnitarioEstimado;
            }

            devolucion.Detalles.Add(new DetalleDevolucionVenta
            {
                IdDetalleVentaOriginal = detalleOriginal.IdDetalleVenta,
                IdProducto = detalleOriginal.IdProducto,
                IdPresentacion = detalleOriginal.IdPresentacion,
                DescripcionItem = detalleOriginal.DescripcionSnapshot,
                CantidadDevuelta = item.CantidadADevolver,
                PrecioUnitarioReversado = precioUnitReversado,
                CostoUnitarioReingreso = detalleOriginal.CostoUnitarioEstimado,
                Subtotal = subtotalReversado
            });
        }

        // Base amount only; tax is added in the finance branch below.
        devolucion.MontoTotalReversado = devolucion.Detalles.Sum(d => d.Subtotal);

        // Both facts are posted only inside this branch, so a return whose reversed amount is zero
        // posts no cost reversal either, even when it has goods cost.
        if (_finanzasService != null && devolucion.MontoTotalReversado > 0)
        {
            // The tax is recomputed at 16% on the reversed base rather than taken from the sale.
            // For example, 8.75 gives 1.40 of tax and a credit note of 10.15.
            decimal impuestoReversado = Math.Round(devolucion.MontoTotalReversado * 0.16m, 2, MidpointRounding.AwayFromZero);
            decimal totalNotaCredito = devolucion.MontoTotalReversado + impuestoReversado;

            var hechoNota = new RegistrarHechoContableDTO
            {
                ModuloOrigen = ModuloOrigen.VENTA,
                TipoOperacion = TipoOperacionContable.DEVOLUCION_VENTA,
                ReferenciaId = venta.IdVenta.ToString(),
                NumeroDocumento = devolucion.NumeroNotaCredito,
                IdUsuario = (int)venta.IdUsuario,
                IdSesionCaja = venta.IdSesionCaja,
                Fecha = devolucion.FechaDevolucion,
                Moneda = venta.MonedaCodigo,
                TasaCambio = venta.TasaCambio,
                MontoBaseImponible = devolucion.MontoTotalReversado,
                MontoImpuesto = impuestoReversado,
                MontoTotal = totalNotaCredito,
                EsExento = impuestoReversado <= 0,
                Descripcion = $"Nota de Crédito {devolucion.NumeroNotaCredito} - Devolución Venta {venta.NumeroComprobante}"
            };

            // The cost-reversal movement id below is not stored; only this credit-note id is kept
            // on the return.
            devolucion.IdMovimientoFinanzas = await _finanzasService.RegistrarHechoAsync(hechoNota, ct);

            // The goods' cost comes back from cost of sales, as the sale's cost entry posted it.
            if (costoMercanciaReversado > 0)
            {
                await _finanzasService.RegistrarHechoAsync(new RegistrarHechoContableDTO
                {
                    ModuloOrigen = ModuloOrigen.VENTA,
                    TipoOperacion = TipoOperacionContable.DEVOLUCION_COSTO_VENTA_KARDEX,
                    ReferenciaId = venta.IdVenta.ToString(),
                    NumeroDocumento = devolucion.NumeroNotaCredito,
                    IdUsuario = (int)venta.IdUsuario,
                    IdSesionCaja = venta.IdSesionCaja,
                    Fecha = devolucion.FechaDevolucion,
                    Moneda = "USD",
                    TasaCambio = 1.0m,
                    MontoTotal = costoMercanciaReversado,
                    Descripcion = $"Reverso Costo de Venta Kardex - {devolucion.NumeroNotaCredito}"
                }, ct);
            }
        }

        // Written after the finance posting, so a failure there leaves no stored return even if
        // facts were already posted.
        await _repository.CrearDevolucionAsync(devolucion, ct);

        return devolucion.IdDevolucion;
    }

    /// <summary>
    /// Calling this again on an ANULADA sale returns without doing anything. The state is set
    /// first, the finance facts are voided, and only then is the sale saved, so an exception from
    /// the finance service leaves the change unsaved. Returns already recorded are not looked at.
    /// </summary>
    public async Task AnularVentaAsync(long idVenta, string motivo, CancellationToken ct = default)
    {
        var venta = await _repository.ObtenerVentaPorIdAsync(idVenta, ct) ?? throw new InvalidOperationException($"Venta {idVenta} no encontrada.");
        
        if (venta.EstadoVenta == EstadoVenta.ANULADA) return;

        venta.EstadoVenta = EstadoVenta.ANULADA;

        if (_finanzasService != null)
        {
            // Addresses facts by origin VENTA and the sale id as reference, which matches the
            // ReferenciaId used for the sale, cost, credit-note and cost-reversal facts above.
            await _finanzasService.AnularPorOrigenAsync(ModuloOrigen.VENTA, idVenta.ToString(), ct);
        }

        await _repository.ActualizarVentaAsync(venta, ct);
    }

    /// <summary>
    /// Straight pass-through to the repository; no filtering or paging is done here.
    /// </summary>
    public async Task<ResultadoPaginadoVentasDTO> BuscarVentasAsync(FiltroVentasDTO filtro, CancellationToken ct = default)
    {
        return await _repository.BuscarVentasAsync(filtro, ct);
    }
}
