/*
 * Records supplier purchase orders and keeps their stock, landed costs, shipment record and
 * payments in line with each order's state. Registration validates every line and has the
 * landed-cost calculator apportion extra costs and platform commission. It then saves the order,
 * its extra costs, an optional shipment and the detail lines in one transaction, and posts any
 * initial payment as a finance movement only after that commit. Moving an order to received adds
 * stock and recomputes landed costs, cancelling a received order subtracts stock, and adding or
 * removing an extra cost re-apportions the saved lines. Read methods page and total orders, list
 * an order's lines, costs and payments, and write a one-page PDF by hand.
 */
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.DTOs.Abastecimiento;
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Logistica;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.DTOs.Compras;
using OBBETIX.StoreLogic.Services.Finanzas;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Caja.Shared.Enums;
using ZenvaRa.Moneda.Shared.Ports;
using System.Text;
using System.Security.Cryptography;
using ZenvaRa.Caja.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Ports;
using ZenvaRa.Licensing.Servicios;
using ModuloOrigenFinanzas = ZenvaRa.Finanzas.Shared.Enums.ModuloOrigen;

namespace OBBETIX.StoreLogic.Services.Abastecimiento;

/// <summary>
/// Extra costs, shipments and finance movements point to an order through ModuloOrigen "COMPRA"
/// plus a ReferenciaId equal to IdCompra, not through a navigation property, so queries that gather
/// them for one order filter on that pair. Order states are written here as upper-case strings,
/// while payment states use "Pendiente", "Parcial", "Pagado" and "ANULADA". Entities loaded with
/// tracking earlier in a method are written by its later SaveChangesAsync calls, because all work
/// shares one context.
/// </summary>
public class CompraService : ICompraService
{
    private readonly StoreDbContext _context;
    private readonly ILandedCostCalculatorService _landedCostCalculator;
    /// <summary>
    /// Used to post payment movements and to reverse expense-linked movements when a cost is
    /// deleted.
    /// </summary>
    private readonly IMovimientoFinancieroService _movimientoService;
    private readonly IConversorMoneda _conversor;
    /// <summary>
    /// Used to read an order's or an expense's finance movements and to reverse all movements of an
    /// order when it is cancelled.
    /// </summary>
    private readonly IFinanzasModuleGateway _finanzas;
    private readonly ICajaRepository _cajaRepository;
    private readonly IFormaPagoRepository _formaPagos;
    /// <summary>
    /// Optional. When no licence state service is supplied, each `_licenciaState?.EnsureWritable()`
    /// call is skipped and writes go ahead without that check.
    /// </summary>
    private readonly ILicenciaStateService? _licenciaState;

    public CompraService(
        StoreDbContext context,
        ILandedCostCalculatorService landedCostCalculator,
        IMovimientoFinancieroService movimientoService,
        IConversorMoneda conversor,
        IFinanzasModuleGateway finanzas,
        ICajaRepository cajaRepository,
        IFormaPagoRepository formaPagos,
        ILicenciaStateService? licenciaState = null)
    {
        // A missing required collaborator throws ArgumentNullException here, at construction,
        // rather than at its first use.
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _landedCostCalculator = landedCostCalculator ?? throw new ArgumentNullException(nameof(landedCostCalculator));
        _movimientoService = movimientoService ?? throw new ArgumentNullException(nameof(movimientoService));
        _conversor = conversor ?? throw new ArgumentNullException(nameof(conversor));
        _finanzas = finanzas;
        _cajaRepository = cajaRepository ?? throw new ArgumentNullException(nameof(cajaRepository));
        _formaPagos = formaPagos ?? throw new ArgumentNullException(nameof(formaPagos));
        _licenciaState = licenciaState;
    }

    /// <summary>
    /// Returns the generated IdCompra. Input checks throw InvalidOperationException before any
    /// transaction opens. Steps 1–8 then run in one transaction whose intermediate saves exist to
    /// obtain generated keys, and any exception rolls all of them back. Step 9, the initial
    /// payment, runs after commit, so a failure there leaves the order saved with the preview paid
    /// amount from step 5.
    /// </summary>
    public async Task<int> RegistrarCompraAsync(RegistrarCompraDTO dto, CancellationToken cancellationToken = default)
    {
        // If EnsureWritable throws, it does so before even the null check on dto, so a licence
        // refusal is reported ahead of argument errors.
        _licenciaState?.EnsureWritable();
        if (dto == null) throw new ArgumentNullException(nameof(dto));
        if (dto.Detalles == null || dto.Detalles.Count == 0)
        {
            throw new InvalidOperationException("La orden de compra debe incluir al menos una línea de detalle.");
        }
        // MontoTotalFactura is the caller's invoice total and is not recomputed from the lines.
        // Payment state and pending amount are measured against it.
        if (dto.MontoTotalFactura <= 0)
        {
            throw new InvalidOperationException("El monto total de la factura debe ser mayor a cero.");
        }
        // Mirrors the check in RegistrarPagoCompraMovimientoAsync, which only runs after commit,
        // so a payment that would fail there is refused before the order is saved. A payment with
        // lines but a zero total passes this check and is still posted in step 9.
        if (dto.PagoInicial != null && dto.PagoInicial.MontoTotal > 0 && (dto.PagoInicial.Detalles == null || dto.PagoInicial.Detalles.Count == 0))
        {
            throw new InvalidOperationException("El pago inicial requiere al menos un detalle de forma de pago.");
        }

        // User, role and cost-concept rows created by the helper methods during steps 1–8 are
        // saved inside this transaction, so a rollback removes them along with the order.
        using var transaction = await _context.Database.BeginTransactionAsync(cancellationToken);
        Compra compra;
        try
        {
            // 1. Calcular cantidades base por línea y validar
            var itemsValidos = new List<(DetalleCompraDTO DetalleDto, int CantidadBase, string NombreProd, string DescPres)>();
            for (int i = 0; i < dto.Detalles.Count; i++)
            {
                var detalleDto = dto.Detalles[i];
                // Each line costs two lookups. Both are untracked because only names and Unidades
                // are read here; step 8 reloads the rows with tracking when it changes stock or
                // prices.
                var producto = await _context.Productos.AsNoTracking()
                    .FirstOrDefaultAsync(p => p.IdProducto == detalleDto.Producto_Id, cancellationToken);
                if (producto == null)
                    throw new InvalidOperationException($"No existe el producto #{detalleDto.Producto_Id}.");

                var presentacion = await _context.PresentacionesProductos.AsNoTracking()
                    .FirstOrDefaultAsync(p => p.IdPresentacion == detalleDto.Presentacion_Id, cancellationToken);
                if (presentacion == null)
                    throw new InvalidOperationException($"No existe la presentación #{detalleDto.Presentacion_Id}.");

                // A presentation must belong to the line's product, otherwise the base-unit
                // conversion below would use another product's Unidades.
                if (presentacion.IdProducto != detalleDto.Producto_Id)
                    throw new InvalidOperationException($"La presentación #{detalleDto.Presentacion_Id} no pertenece al producto #{detalleDto.Producto_Id}.");

                // Base units are presentations times units per presentation. For example, 3 of a
                // presentation with Unidades 12 gives 36. A zero or negative quantity, or a
                // presentation with zero units, gives a non-positive result and is refused.
                int cantBase = detalleDto.CantidadPresentacion * presentacion.Unidades;
                if (cantBase <= 0)
                    throw new InvalidOperationException("La cantidad base calculada debe ser mayor a cero.");

                // Keeps request order, because step 8 pairs element i with
                // calculoPreview.Lineas[i] by position.
                itemsValidos.Add((detalleDto, cantBase, producto.NombreProducto, presentacion.Descripcion));
            }

            // 2. Validar proveedor
            var proveedorExists = await _context.Proveedores
                .AnyAsync(p => p.IdProveedor == dto.Proveedor_Id, cancellationToken);
            // The supplier is checked only after every line has passed, so line errors are
            // reported first.
            if (!proveedorExists)
                throw new InvalidOperationException($"El proveedor especificado (ID: {dto.Proveedor_Id}) no existe en la base de datos.");

            // 3. Determinar usuario válido
            int usuarioIdValido = await ObtenerOCrearUsuarioValidoIdAsync(dto.Usuario_Id, cancellationToken);

            // 4. Prorratear costos usando los pesos seleccionados
            var lineasInput = itemsValidos.Select((l, idx) => new LineaProrrateoInput
            {
                LineaId = idx + 1,
                ProductoId = l.DetalleDto.Producto_Id,
                NombreProducto = l.NombreProd,
                PresentacionId = l.DetalleDto.Presentacion_Id,
                DescripcionPresentacion = l.DescPres,
                CantidadPresentacion = l.DetalleDto.CantidadPresentacion,
                CantidadBase = l.CantidadBase,
                PrecioUnitarioFactura = l.DetalleDto.CostoUnitario,
                Alto = l.DetalleDto.Alto,
                Ancho = l.DetalleDto.Ancho,
                Largo = l.DetalleDto.Largo
            }).ToList();

            // LineaId and IdCosto are 1-based positions used only in this preview; later
            // recalculations use database ids instead. A blank category or method defaults to
            // ORIGEN and AUTOMATICO, the same defaults step 7 writes, so the preview matches the
            // stored cost rows.
            var caDtoLista = dto.CostosAdicionales;
            var costosInput = caDtoLista.Select((ca, idx) => new CostoAdicionalInput
            {
                IdCosto = idx + 1,
                Concepto = ca.Concepto,
                CategoriaCosto = string.IsNullOrWhiteSpace(ca.CategoriaCosto) ? "ORIGEN" : ca.CategoriaCosto,
                Monto = ca.Monto,
                MetodoProrrateo = string.IsNullOrWhiteSpace(ca.MetodoProrrateo) ? "AUTOMATICO" : ca.MetodoProrrateo,
                IdGasto = ca.IdGasto
            }).ToList();

            // A blank method falls back to VALOR. The value is stored on the order as
            // MetodoProrrateoPredeterminado, and CalcularLandedCostOrdenAsync passes it to every
            // later recalculation.
            string metodoGlobal = string.IsNullOrWhiteSpace(dto.MetodoProrrateo) ? "VALOR" : dto.MetodoProrrateo;

            // Computed from the request before anything is saved. Its MontoComisionCalculada goes
            // onto the order and into a cost row in step 7.1, and its per-line results become the
            // first prorated costs in step 8.
            var calculoPreview = _landedCostCalculator.CalcularLandedCost(
                lineasInput,
                costosInput,
                dto.PorcentajeComisionPlataforma,
                metodoGlobal);

            // 5. Determinar estado inicial y montos
            string estadoOrdenInicial = string.IsNullOrWhiteSpace(dto.EstadoOrden) || dto.EstadoOrden == "EMITIDA" 
                ? "PENDIENTE" 
                : dto.EstadoOrden.ToUpperInvariant();

            // The initial state turns blank or EMITIDA into PENDIENTE and upper-cases any other
            // value, with no list of allowed states. For example, "recibida" is stored as RECIBIDA
            // and adds stock in step 8.
            decimal montoPagadoInicial = 0m;
            // When payment lines are present, the initial paid amount is the sum of each line
            // converted at its own rate, with a non-positive rate treated as 1. Otherwise it falls
            // back to the payment's total (a positive one without lines was refused above), then to
            // dto.MontoPagado.
            if (dto.PagoInicial?.Detalles != null && dto.PagoInicial.Detalles.Count > 0)
            {
                // Each line's amount goes to the converter with its own rate, and a zero or
                // negative rate is replaced by 1.0. Step 9 converts each line the same way, so
                // both figures agree.
                montoPagadoInicial = dto.PagoInicial.Detalles.Sum(d => _conversor.ConvertirConTasa(d.Monto, d.TasaCambio > 0 ? d.TasaCambio : 1.0m));
            }
            else
            {
                montoPagadoInicial = dto.PagoInicial?.MontoTotal ?? dto.MontoPagado;
            }

            // An explicit dispatch date wins over the logistics block's departure date.
            var fechaDespacho = dto.FechaDespacho ?? dto.Logistica?.FechaSalida;
            var diasEstimados = dto.DiasEstimadosEntrega;
            // Arrival is taken from an explicit date first. Otherwise it is the dispatch date plus
            // the estimated days, so a dispatch plus 15 days lands 15 days later. Failing both, it
            // falls back to the logistics block's estimate. When only one of dispatch or days is
            // known, no date is derived.
            var fechaLlegada = dto.FechaEstimadaLlegada ?? (fechaDespacho.HasValue && diasEstimados.HasValue
                ? fechaDespacho.Value.AddDays(diasEstimados.Value)
                : dto.Logistica?.FechaLlegadaEstimada);

            // 6. Crear OC
            compra = new Compra
            {
                IdProveedor = dto.Proveedor_Id,
                IdUsuario = usuarioIdValido,
                TipoDocumento = string.IsNullOrWhiteSpace(dto.TipoDocumento) ? "Factura" : dto.TipoDocumento,
                NumeroDocumento = !string.IsNullOrWhiteSpace(dto.NumeroFactura) ? dto.NumeroFactura.Trim() : string.Empty,
                EstadoPago = montoPagadoInicial <= 0 ? "Pendiente" : (montoPagadoInicial >= dto.MontoTotalFactura ? "Pagado" : "Parcial"),
                EstadoOrden = estadoOrdenInicial,
                EmpresaEnvio = !string.IsNullOrWhiteSpace(dto.EmpresaEnvio) ? dto.EmpresaEnvio : dto.Logistica?.AgenciaTransporte,
                NumeroGuiaSeguimiento = !string.IsNullOrWhiteSpace(dto.NumeroGuiaSeguimiento) ? dto.NumeroGuiaSeguimiento : dto.Logistica?.NumeroGuia,
                FechaDespacho = fechaDespacho,
                DiasEstimadosEntrega = diasEstimados,
                FechaEstimadaLlegada = fechaLlegada,
                PaisOrigen = dto.PaisOrigen,
                PaisDestino = dto.PaisDestino,
                PorcentajeComisionPlataforma = dto.PorcentajeComisionPlataforma,
                MontoComisionPlataforma = calculoPreview.MontoComisionCalculada,
                MetodoProrrateoPredeterminado = metodoGlobal,
                Observaciones = dto.Observaciones,
                MontoTotalFactura = dto.MontoTotalFactura,
                MontoPagado = montoPagadoInicial,
                MontoPendiente = Math.Max(0m, dto.MontoTotalFactura - montoPagadoInicial),
                FechaVencimiento = dto.FechaVencimiento,
                FechaRecepcion = (estadoOrdenInicial == "RECIBIDA" || estadoOrdenInicial == "LIQUIDADA") ? DateTime.Now : null,
                FechaLiquidacion = (estadoOrdenInicial == "RECIBIDA" || estadoOrdenInicial == "LIQUIDADA") ? DateTime.Now : null,
                FechaRegistro = dto.FechaEmision != default ? dto.FechaEmision : DateTime.Now
            };

            // The payment state comes from the preview amount. Zero or less gives Pendiente, at
            // least the total gives Pagado, anything between gives Parcial. For example, a 1000
            // total with 400 paid gives Parcial with MontoPendiente 600, while 1200 paid gives
            // Pagado with MontoPendiente clamped to 0. Receipt and liquidation dates are stamped
            // only for RECIBIDA or LIQUIDADA. FechaRegistro uses FechaEmision unless it is
            // default.
            _context.Compras.Add(compra);
            // Saved here so that IdCompra is generated, because every row written below refers to
            // it.
            await _context.SaveChangesAsync(cancellationToken);

            // 7. Registrar costos adicionales iniciales si los hay
            var caDtoIniciales = dto.CostosAdicionales;
            // A null or empty list writes nothing here. Each row gets ModuloOrigen "COMPRA" and
            // the new IdCompra so that recalculations, listings and the PDF can find it.
            if (caDtoIniciales != null && caDtoIniciales.Count > 0)
            {
                foreach (var caDto in dto.CostosAdicionales)
                {
                    var idConcepto = caDto.IdConcepto;
                    // An explicit IdConcepto is kept as given. Otherwise a non-blank Concepto is
                    // looked up by name, ignoring case, and created if missing. A blank concept
                    // with no id leaves IdConcepto null.
                    if (idConcepto == null && !string.IsNullOrWhiteSpace(caDto.Concepto))
                    {
                        idConcepto = await GetOrCreateConceptoCostoIdAsync(caDto.Concepto, cancellationToken);
                    }

                    var costo = new CostoAdicional
                    {
                        ModuloOrigen = "COMPRA",
                        ReferenciaId = compra.IdCompra,
                        IdConcepto = idConcepto,
                        Concepto = caDto.Concepto,
                        CategoriaCosto = string.IsNullOrWhiteSpace(caDto.CategoriaCosto) ? "ORIGEN" : caDto.CategoriaCosto,
                        IdGasto = caDto.IdGasto,
                        MetodoProrrateo = string.IsNullOrWhiteSpace(caDto.MetodoProrrateo) ? "AUTOMATICO" : caDto.MetodoProrrateo,
                        Descripcion = caDto.Descripcion,
                        Monto = caDto.Monto
                    };
                    _context.CostosAdicionales.Add(costo);
                }
                // A single save writes all the cost rows added in the loop.
                await _context.SaveChangesAsync(cancellationToken);
            }

            // 7.1. Registrar automáticamente la comisión de plataforma como costo adicional
            if (calculoPreview.MontoComisionCalculada > 0m)
            {
                // The commission becomes an ordinary cost row with method VALOR, so later
                // recalculations that read costs from the database see it next to the other costs.
                int idConceptoComision = await GetOrCreateConceptoCostoIdAsync("Comisión de Plataforma / Pasarela", cancellationToken);
                var costoComision = new CostoAdicional
                {
                    ModuloOrigen = "COMPRA",
                    ReferenciaId = compra.IdCompra,
                    IdConcepto = idConceptoComision,
                    Concepto = "Comisión de Plataforma / Pasarela",
                    CategoriaCosto = "ORIGEN",
                    MetodoProrrateo = "VALOR",
                    Descripcion = $"Comisión {dto.PorcentajeComisionPlataforma:N2}% sobre compra y flete en origen",
                    Monto = calculoPreview.MontoComisionCalculada
                };
                _context.CostosAdicionales.Add(costoComision);
                await _context.SaveChangesAsync(cancellationToken);
            }

            // 7.2. Registrar automáticamente el envío de mercancía asociado (Logística)
            if (dto.Logistica != null || !string.IsNullOrWhiteSpace(compra.EmpresaEnvio))
            {
                // A shipment is created when a logistics block was sent or the order ended up with
                // a carrier name. The carrier is the order's EmpresaEnvio, else the logistics
                // carrier, else "Agencia #" with the agency id, else "SIN ESPECIFICAR". Its state
                // is RECIBIDO for RECIBIDA, EN_TRANSITO for EN_TRANSITO or EN_ADUANA, and
                // PENDIENTE for anything else, LIQUIDADA included.
                var envio = new EnvioMercancia
                {
                    ModuloOrigen = "COMPRA",
                    ReferenciaId = compra.IdCompra,
                    TipoEnvio = dto.Logistica?.TipoEnvio ?? "INTERNACIONAL",
                    AgenciaTransporte = !string.IsNullOrWhiteSpace(compra.EmpresaEnvio)
                        ? compra.EmpresaEnvio
                        : (!string.IsNullOrWhiteSpace(dto.Logistica?.AgenciaTransporte)
                            ? dto.Logistica.AgenciaTransporte
                            : (dto.Logistica?.Agencia_Id != null ? $"Agencia #{dto.Logistica.Agencia_Id}" : "SIN ESPECIFICAR")),
                    NumeroGuia = compra.NumeroGuiaSeguimiento ?? dto.Logistica?.NumeroGuia ?? string.Empty,
                    Descripcion = dto.Logistica?.DireccionDestino,
                    MontoTotalCostos = 0m,
                    Estado = estadoOrdenInicial == "RECIBIDA" ? "RECIBIDO" : (estadoOrdenInicial == "EN_TRANSITO" || estadoOrdenInicial == "EN_ADUANA" ? "EN_TRANSITO" : "PENDIENTE"),
                    FechaRegistro = DateTime.Now
                };
                _context.EnviosMercancia.Add(envio);
                await _context.SaveChangesAsync(cancellationToken);
            }

            // 8. Registrar detalles de compra prorrateados
            for (int i = 0; i < itemsValidos.Count; i++)
            {
                var item = itemsValidos[i];
                // Relies on the calculator returning one result per input line, in input order. A
                // shorter result list makes this indexer throw, which rolls the whole registration
                // back.
                var resLinea = calculoPreview.Lineas[i];
                var detalleDto = item.DetalleDto;

                // Cantidad is in base units, while PrecioCompraFactura is the invoiced price per
                // presentation; ObtenerDetalleProductosAsync divides it back down to a price per
                // base unit.
                var detalle = new DetalleCompra
                {
                    IdCompra = compra.IdCompra,
                    IdProducto = detalleDto.Producto_Id,
                    IdPresentacion = detalleDto.Presentacion_Id > 0 ? detalleDto.Presentacion_Id : null,
                    CantidadPresentacion = detalleDto.CantidadPresentacion,
                    Cantidad = item.CantidadBase,
                    PrecioCompraFactura = detalleDto.CostoUnitario,
                    // Desglose
                    CostoOrigenProrrateado = resLinea.CostoOrigenProrrateado,
                    CostoComisionProrrateado = resLinea.CostoComisionProrrateado,
                    CostoFleteInternacionalProrrateado = resLinea.CostoFleteInternacionalProrrateado,
                    CostoAduanaProrrateado = resLinea.CostoAduanaProrrateado,
                    CostoLocalProrrateado = resLinea.CostoLocalProrrateado,
                    CostoProrrateado = resLinea.CostoProrrateadoUnitario,
                    CostoLandedTotalUnitario = resLinea.CostoLandedTotalUnitario,
                    // Logística
                    Alto = detalleDto.Alto,
                    Ancho = detalleDto.Ancho,
                    Largo = detalleDto.Largo,
                    LinkAnuncio = detalleDto.LinkAnuncio
                };

                _context.DetallesCompra.Add(detalle);

                // Solo sumar al inventario si se registra directamente como RECIBIDA
                if (estadoOrdenInicial == "RECIBIDA")
                {
                    // Stock is added only when the initial state is exactly RECIBIDA. An order
                    // registered as LIQUIDADA gets its dates stamped above but no stock here.
                    // Products are reloaded with tracking so the final save writes the change, and
                    // a product that cannot be found is skipped.
                    var producto = await _context.Productos.FirstOrDefaultAsync(p => p.IdProducto == detalleDto.Producto_Id, cancellationToken);
                    if (producto != null)
                    {
                        // StockActual counts base units, so the 3 × 12 line from step 1 adds 36.
                        producto.StockActual += item.CantidadBase;
                    }

                    if (detalleDto.Presentacion_Id > 0)
                    {
                        var precioPresentacion = await _context.PresentacionesProductos.FirstOrDefaultAsync(p => p.IdPresentacion == detalleDto.Presentacion_Id, cancellationToken);
                        if (precioPresentacion != null)
                        {
                            // The presentation's purchase price is overwritten with the landed
                            // cost per base unit of this line times the presentation's units. When
                            // several lines share a presentation, the last one wins.
                            precioPresentacion.PrecioCompra = resLinea.CostoLandedTotalUnitario * precioPresentacion.Unidades;
                        }
                    }
                }
            }

            // One save writes the detail lines together with any stock and presentation-price
            // changes made in the loop, and only then is the transaction committed.
            await _context.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);
        }
        catch (Exception)
        {
            // The rollback discards every save since the transaction began, the order row
            // included, so no partial order remains. The original exception is rethrown.
            await transaction.RollbackAsync(cancellationToken);
            throw;
        }

        // 9. Registrar pago inicial si corresponde
        if (dto.PagoInicial != null && (dto.PagoInicial.MontoTotal > 0 || (dto.PagoInicial.Detalles != null && dto.PagoInicial.Detalles.Count > 0)))
        {
            // Runs outside the transaction. The finance movement is posted first, and its base
            // total then replaces MontoPagado rather than adding to it, so the preview amount from
            // step 5 is overwritten by the amount actually posted.
            decimal pagadoBase = await RegistrarPagoCompraMovimientoAsync(compra.IdCompra, dto.PagoInicial, cancellationToken);
            var compraTracking = await _context.Compras.FirstOrDefaultAsync(c => c.IdCompra == compra.IdCompra, cancellationToken);
            if (compraTracking != null)
            {
                compraTracking.MontoPagado = pagadoBase;
                compraTracking.MontoPendiente = Math.Max(0m, compraTracking.MontoTotalFactura - pagadoBase);
                // Pagado when nothing remains pending, otherwise Parcial. Pendiente is never
                // chosen at this point.
                compraTracking.EstadoPago = compraTracking.MontoPendiente <= 0 ? "Pagado" : "Parcial";
                await _context.SaveChangesAsync(cancellationToken);
            }
        }

        return compra.IdCompra;
    }

    /// <summary>
    /// Returns false for an unknown order and true otherwise, including when nothing changes.
    /// States are compared after upper-casing. A received or liquidated order may only move to
    /// ANULADA, and an ANULADA order may not move at all. All changes are written by one
    /// SaveChangesAsync at the end, with no explicit transaction.
    /// </summary>
    public async Task<bool> CambiarEstadoOrdenAsync(int idCompra, string nuevoEstado, CancellationToken cancellationToken = default)
    {
        _licenciaState?.EnsureWritable();
        var compra = await _context.Compras
            .Include(c => c.Detalles)
            .FirstOrDefaultAsync(c => c.IdCompra == idCompra, cancellationToken);

        if (compra == null) return false;

        string estadoAnterior = compra.EstadoOrden.ToUpperInvariant();
        nuevoEstado = nuevoEstado.ToUpperInvariant();

        // The same state returns early without touching stock, costs or the shipment.
        if (estadoAnterior == nuevoEstado) return true; // No hay cambio

        // Validaciones de inmutabilidad
        if ((estadoAnterior == "RECIBIDA" || estadoAnterior == "LIQUIDADA") && nuevoEstado != "ANULADA")
            throw new InvalidOperationException("La orden ya fue RECIBIDA y sus costos y stock fueron consolidados.");

        // ANULADA to ANULADA was already absorbed by the same-state return, so this throws only
        // for a different target.
        if (estadoAnterior == "ANULADA")
            throw new InvalidOperationException("Una orden ANULADA es inmutable.");

        // Actualizar estados
        if (nuevoEstado == "PENDIENTE")
        {
            // For PENDIENTE, EN_TRANSITO and EN_ADUANA, only the order's state and its shipment's
            // state change, and an order without a shipment just changes state. A target that
            // matches none of the branches falls through, changes nothing and still returns true.
            compra.EstadoOrden = "PENDIENTE";
            var envioExistente = await _context.EnviosMercancia
                .FirstOrDefaultAsync(e => e.ModuloOrigen == "COMPRA" && e.ReferenciaId == idCompra, cancellationToken);
            if (envioExistente != null) envioExistente.Estado = "PENDIENTE";
        }
        else if (nuevoEstado == "EN_TRANSITO")
        {
            compra.EstadoOrden = "EN_TRANSITO";
            var envioExistente = await _context.EnviosMercancia
                .FirstOrDefaultAsync(e => e.ModuloOrigen == "COMPRA" && e.ReferenciaId == idCompra, cancellationToken);
            if (envioExistente != null) envioExistente.Estado = "EN_TRANSITO";
        }
        else if (nuevoEstado == "EN_ADUANA")
        {
            compra.EstadoOrden = "EN_ADUANA";
            var envioExistente = await _context.EnviosMercancia
                .FirstOrDefaultAsync(e => e.ModuloOrigen == "COMPRA" && e.ReferenciaId == idCompra, cancellationToken);
            if (envioExistente != null) envioExistente.Estado = "EN_ADUANA";
        }
        else if (nuevoEstado == "RECIBIDA" || nuevoEstado == "LIQUIDADA")
        {
            if (estadoAnterior != "RECIBIDA" && estadoAnterior != "LIQUIDADA")
            {
                // 1. Ingresar stock al inventario
                foreach (var det in compra.Detalles)
                {
                    // Adds each line's base-unit Cantidad. The detail lines came with the order
                    // through Include, so only the products are queried here.
                    var prod = await _context.Productos.FirstOrDefaultAsync(p => p.IdProducto == det.IdProducto, cancellationToken);
                    if (prod != null) prod.StockActual += det.Cantidad;
                }
            }

            // 2. Recalcular landed cost y consolidar cifras finales y precios de compra
            var calculoFinal = await CalcularLandedCostOrdenAsync(idCompra, cancellationToken);

            // calculoFinal is recomputed from the saved lines and every saved cost row, including
            // costs added after registration. A result line is matched by product and
            // presentation, falling back to the same position. Two lines sharing product and
            // presentation both take the first match.
            for (int i = 0; i < compra.Detalles.Count; i++)
            {
                var det = compra.Detalles.ElementAt(i);
                var resLinea = calculoFinal.Lineas.FirstOrDefault(l => l.ProductoId == det.IdProducto && l.PresentacionId == det.IdPresentacion) 
                               ?? (i < calculoFinal.Lineas.Count ? calculoFinal.Lineas[i] : null);

                if (resLinea != null)
                {
                    det.CostoOrigenProrrateado = resLinea.CostoOrigenProrrateado;
                    det.CostoComisionProrrateado = resLinea.CostoComisionProrrateado;
                    det.CostoFleteInternacionalProrrateado = resLinea.CostoFleteInternacionalProrrateado;
                    det.CostoAduanaProrrateado = resLinea.CostoAduanaProrrateado;
                    det.CostoLocalProrrateado = resLinea.CostoLocalProrrateado;
                    det.CostoProrrateado = resLinea.CostoProrrateadoUnitario;
                    det.CostoLandedTotalUnitario = resLinea.CostoLandedTotalUnitario;

                    // Actualizar PrecioCompra de la presentación si corresponde
                    if (det.IdPresentacion.HasValue && det.IdPresentacion.Value > 0)
                    {
                        var precioPresentacion = await _context.PresentacionesProductos
                            .FirstOrDefaultAsync(p => p.IdPresentacion == det.IdPresentacion.Value, cancellationToken);
                        if (precioPresentacion != null)
                        {
                            // The presentation's purchase price becomes landed cost per base unit
                            // times its units. For example, 2.50 per unit with Unidades 12 gives
                            // 30.00. Lines without a presentation leave prices untouched.
                            precioPresentacion.PrecioCompra = resLinea.CostoLandedTotalUnitario * precioPresentacion.Unidades;
                        }
                    }
                }
            }

            compra.MontoComisionPlataforma = calculoFinal.MontoComisionCalculada;
            // A LIQUIDADA request is stored as RECIBIDA, and both the receipt and liquidation
            // dates take the current time.
            compra.EstadoOrden = "RECIBIDA"; // Cuando LIQUIDADA también se comporta igual en stock
            compra.FechaRecepcion = DateTime.Now;
            compra.FechaLiquidacion = DateTime.Now;

            // Actualizar estado del envío de mercancía
            var envioExistente = await _context.EnviosMercancia
                .FirstOrDefaultAsync(e => e.ModuloOrigen == "COMPRA" && e.ReferenciaId == idCompra, cancellationToken);
            if (envioExistente != null) envioExistente.Estado = "RECIBIDO";
        }
        else if (nuevoEstado == "ANULADA")
        {
            // Restar inventario si estaba recibida
            if (estadoAnterior == "RECIBIDA" || estadoAnterior == "LIQUIDADA")
            {
                // Subtracts each line's base-unit quantity only when the order had been received,
                // undoing the stock added at receipt.
                foreach (var det in compra.Detalles)
                {
                    var prod = await _context.Productos.FirstOrDefaultAsync(p => p.IdProducto == det.IdProducto, cancellationToken);
                    if (prod != null)
                    {
                        prod.StockActual -= det.Cantidad;
                    }
                }
            }
            compra.EstadoOrden = "ANULADA";
            // This path marks the payment state ANULADA but makes no finance call.
            // AnularCompraAsync, by contrast, also reverses the order's finance movements.
            compra.EstadoPago = "ANULADA";

            // Actualizar estado del envío de mercancía
            var envioExistente = await _context.EnviosMercancia
                .FirstOrDefaultAsync(e => e.ModuloOrigen == "COMPRA" && e.ReferenciaId == idCompra, cancellationToken);
            if (envioExistente != null) envioExistente.Estado = "CANCELADO";
        }

        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }

    /// <summary>
    /// Refuses only when the stored state is exactly "LIQUIDADA" or "ANULADA". Every other state,
    /// RECIBIDA included, accepts the cost and has the saved lines re-apportioned. Returns the new
    /// cost's id.
    /// </summary>
    public async Task<int> AgregarCostoAdicionalAOrdenAsync(int idCompra, CostoAdicionalDTO costoDto, CancellationToken cancellationToken = default)
    {
        _licenciaState?.EnsureWritable();
        var compra = await _context.Compras.FirstOrDefaultAsync(c => c.IdCompra == idCompra, cancellationToken);
        if (compra == null)
            throw new InvalidOperationException($"La orden de compra #{idCompra} no existe.");

        if (compra.EstadoOrden == "LIQUIDADA")
            throw new InvalidOperationException("No se pueden agregar costos a una orden que ya fue LIQUIDADA.");
        if (compra.EstadoOrden == "ANULADA")
            throw new InvalidOperationException("No se pueden agregar costos a una orden ANULADA.");

        // Concept resolution works as in registration step 7: an explicit id wins, otherwise a
        // non-blank name is found or created.
        int? idConceptoTarget = costoDto.IdConcepto;
        if (idConceptoTarget == null && !string.IsNullOrWhiteSpace(costoDto.Concepto))
        {
            idConceptoTarget = await GetOrCreateConceptoCostoIdAsync(costoDto.Concepto, cancellationToken);
        }

        var nuevoCosto = new CostoAdicional
        {
            ModuloOrigen = "COMPRA",
            ReferenciaId = idCompra,
            IdConcepto = idConceptoTarget,
            Concepto = costoDto.Concepto,
            CategoriaCosto = string.IsNullOrWhiteSpace(costoDto.CategoriaCosto) ? "ORIGEN" : costoDto.CategoriaCosto,
            IdGasto = costoDto.IdGasto,
            MetodoProrrateo = string.IsNullOrWhiteSpace(costoDto.MetodoProrrateo) ? "AUTOMATICO" : costoDto.MetodoProrrateo,
            Descripcion = costoDto.Descripcion,
            Monto = costoDto.Monto
        };

        // Saved before recalculating because CalcularLandedCostOrdenAsync reads costs from the
        // database, where an unsaved row would not appear.
        _context.CostosAdicionales.Add(nuevoCosto);
        await _context.SaveChangesAsync(cancellationToken);

        // Recalcular los costos de landed previews de las líneas para guardar en BD durante estado preliminar
        await RecalcularLineasCompraPreliminaresAsync(compra, cancellationToken);

        return nuevoCosto.IdCostoAdicional;
    }

    /// <summary>
    /// Returns false when the cost id is unknown. Refuses when the cost's order is RECIBIDA,
    /// LIQUIDADA or ANULADA. Also refuses when the cost is tied to an expense whose active finance
    /// movement belongs to a closed cash session. A linked expense is reversed in finance and
    /// marked inactive before the cost row is deleted and the remaining costs are re-apportioned.
    /// </summary>
    public async Task<bool> EliminarCostoAdicionalDeOrdenAsync(int idCostoAdicional, CancellationToken cancellationToken = default)
    {
        _licenciaState?.EnsureWritable();
        var costo = await _context.CostosAdicionales.FirstOrDefaultAsync(c => c.IdCostoAdicional == idCostoAdicional, cancellationToken);
        if (costo == null) return false;

        // The ModuloOrigen test reads the loaded cost, so a cost that is not from a purchase
        // matches no order. That skips both the state check and the later recalculation.
        var compra = await _context.Compras.FirstOrDefaultAsync(c => c.IdCompra == costo.ReferenciaId && costo.ModuloOrigen == "COMPRA", cancellationToken);
        if (compra != null)
        {
            if (compra.EstadoOrden == "RECIBIDA" || compra.EstadoOrden == "LIQUIDADA" || compra.EstadoOrden == "ANULADA")
            {
                throw new InvalidOperationException($"No se pueden eliminar costos de una orden en estado {compra.EstadoOrden}.");
            }
        }

        // Si el costo está vinculado a un movimiento financiero (caja), validar sesión abierta
        if (costo.IdGasto.HasValue)
        {
            var gasto = await _context.Gastos.FirstOrDefaultAsync(g => g.IdGasto == costo.IdGasto.Value, cancellationToken);
            if (gasto != null)
            {
                // Takes the first movement with Estado true for that expense. With none, the
                // session check is skipped, but the expense is still reversed below.
                var movimiento = (await _finanzas.ObtenerPorOrigenesAsync(ModuloOrigenFinanzas.GASTO, gasto.IdGasto, cancellationToken))
                    .FirstOrDefault(m => m.Estado);
                if (movimiento != null)
                {
                    if (movimiento.IdSesion.HasValue)
                    {
                        var sesion = await _cajaRepository.ObtenerSesionAsync(movimiento.IdSesion.Value, cancellationToken);
                        // A session that cannot be found does not block deletion; only a session
                        // reported as Cerrada does.
                        if (sesion != null && sesion.Estado == EstadoSesionCaja.Cerrada)
                        {
                            throw new InvalidOperationException(
                                $"No se puede eliminar el costo: la sesión de caja #{sesion.IdSesion} vinculada ya está CERRADA.");
                        }
                    }
                }

                // The reversal goes through the movement service before the cost is removed. The
                // expense's Estado = false is written by the save below.
                await _movimientoService.AnularPorOrigenAsync("GASTO", gasto.IdGasto, cancellationToken);
                gasto.Estado = false;
            }
        }

        _context.CostosAdicionales.Remove(costo);
        await _context.SaveChangesAsync(cancellationToken);

        // Recalcular costos preliminares si la orden está abierta
        if (compra != null)
        {
            // Re-apportions the remaining costs so the lines no longer carry the deleted amount.
            await RecalcularLineasCompraPreliminaresAsync(compra, cancellationToken);
        }

        return true;
    }

    /// <summary>
    /// Returns an empty result for an unknown order. Lines use IdDetalleCompra as LineaId, which
    /// RecalcularLineasCompraPreliminaresAsync matches on, and costs are every row tied to the
    /// order. The order is loaded with tracking, but this method saves nothing itself.
    /// </summary>
    public async Task<LandedCostCalculoResultado> CalcularLandedCostOrdenAsync(int idCompra, CancellationToken cancellationToken = default)
    {
        var compra = await _context.Compras
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Producto)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Presentacion)
            .FirstOrDefaultAsync(c => c.IdCompra == idCompra, cancellationToken);

        if (compra == null) return new LandedCostCalculoResultado();

        var costosBd = await _context.CostosAdicionales
            .Where(ca => ca.ModuloOrigen == "COMPRA" && ca.ReferenciaId == idCompra)
            .ToListAsync(cancellationToken);

        // Missing product or presentation names fall back to "Producto #id" and "UND"; these only
        // label the calculator's lines.
        var lineas = compra.Detalles.Select(d => new LineaProrrateoInput
        {
            LineaId = d.IdDetalleCompra,
            ProductoId = d.IdProducto,
            NombreProducto = d.Producto?.NombreProducto ?? $"Producto #{d.IdProducto}",
            PresentacionId = d.IdPresentacion,
            DescripcionPresentacion = d.Presentacion?.Descripcion ?? "UND",
            CantidadPresentacion = d.CantidadPresentacion,
            CantidadBase = d.Cantidad,
            PrecioUnitarioFactura = d.PrecioCompraFactura,
            Alto = d.Alto,
            Ancho = d.Ancho,
            Largo = d.Largo
        }).ToList();

        var costos = costosBd.Select(c => new CostoAdicionalInput
        {
            IdCosto = c.IdCostoAdicional,
            Concepto = c.Concepto,
            CategoriaCosto = c.CategoriaCosto,
            Monto = c.Monto,
            MetodoProrrateo = c.MetodoProrrateo,
            IdGasto = c.IdGasto
        }).ToList();

        // The commission percentage and default method are those stored on the order at
        // registration.
        return _landedCostCalculator.CalcularLandedCost(lineas, costos, compra.PorcentajeComisionPlataforma, compra.MetodoProrrateoPredeterminado);
    }

    /// <summary>
    /// Runs after a cost is added or removed. Result lines are matched to saved details by LineaId,
    /// falling back to position. Both the lines and the order's commission amount are saved. Stock
    /// and presentation purchase prices are left unchanged.
    /// </summary>
    private async Task RecalcularLineasCompraPreliminaresAsync(Compra compra, CancellationToken cancellationToken)
    {
        var resultado = await CalcularLandedCostOrdenAsync(compra.IdCompra, cancellationToken);
        var detallesBd = await _context.DetallesCompra.Where(d => d.IdCompra == compra.IdCompra).ToListAsync(cancellationToken);

        for (int i = 0; i < detallesBd.Count; i++)
        {
            var det = detallesBd[i];
            var resLinea = resultado.Lineas.FirstOrDefault(l => l.LineaId == det.IdDetalleCompra) 
                           ?? (i < resultado.Lineas.Count ? resultado.Lineas[i] : null);
            if (resLinea != null)
            {
                det.CostoOrigenProrrateado = resLinea.CostoOrigenProrrateado;
                det.CostoComisionProrrateado = resLinea.CostoComisionProrrateado;
                det.CostoFleteInternacionalProrrateado = resLinea.CostoFleteInternacionalProrrateado;
                det.CostoAduanaProrrateado = resLinea.CostoAduanaProrrateado;
                det.CostoLocalProrrateado = resLinea.CostoLocalProrrateado;
                det.CostoProrrateado = resLinea.CostoProrrateadoUnitario;
                det.CostoLandedTotalUnitario = resLinea.CostoLandedTotalUnitario;
            }
        }
        compra.MontoComisionPlataforma = resultado.MontoComisionCalculada;
        await _context.SaveChangesAsync(cancellationToken);
    }
    /// <summary>
    /// Each cost goes through AgregarCostoAdicionalAOrdenAsync, so each one re-checks the order
    /// state, saves and re-apportions on its own. With no shared transaction, a failure on the
    /// third cost leaves the first two saved. The category is fixed to LOGISTICA_INTERNACIONAL, the
    /// method defaults to AUTOMATICO, and the concept is found or created by name.
    /// </summary>
    public async Task AgregarCostosDiferidosAsync(int compraId, List<CostoEnvioDTO> costos, CancellationToken cancellationToken = default)
    {
        _licenciaState?.EnsureWritable();
        if (costos == null || costos.Count == 0) return;
        foreach (var c in costos)
        {
            await AgregarCostoAdicionalAOrdenAsync(compraId, new CostoAdicionalDTO
            {
                Concepto = c.Concepto,
                CategoriaCosto = "LOGISTICA_INTERNACIONAL",
                Monto = c.Monto
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Adds to MontoPagado, unlike registration step 9, which sets it. The movement is posted
    /// before the order is loaded, so for an unknown order id it is still posted and nothing else
    /// changes. For example, a 1000 total with 400 paid plus a 700 payment gives 1100 paid, 0
    /// pending and Pagado.
    /// </summary>
    public async Task RegistrarPagoCompraAsync(int compraId, RegistrarPagoCompraDTO pagoDto, CancellationToken cancellationToken = default)
    {
        _licenciaState?.EnsureWritable();
        decimal pagadoBase = await RegistrarPagoCompraMovimientoAsync(compraId, pagoDto, cancellationToken);
        var compra = await _context.Compras.FirstOrDefaultAsync(c => c.IdCompra == compraId, cancellationToken);
        if (compra != null)
        {
            compra.MontoPagado += pagadoBase;
            compra.MontoPendiente = Math.Max(0m, compra.MontoTotalFactura - compra.MontoPagado);
            compra.EstadoPago = compra.MontoPendiente <= 0 ? "Pagado" : "Parcial";
            await _context.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Creates or updates the order's shipment. A new one starts as EN_TRANSITO, with "GENERAL"
    /// when no carrier is given. On update, a blank carrier or destination and a null guide keep
    /// the old values, while TipoEnvio is always overwritten. Extra costs are added after the save
    /// through AgregarCostosDiferidosAsync. The order's own tracking fields are not changed here.
    /// </summary>
    public async Task ActualizarLogisticaCompraAsync(int compraId, RegistrarEnvioDTO logisticaDto, CancellationToken cancellationToken = default)
    {
        var envio = await _context.EnviosMercancia.FirstOrDefaultAsync(e => e.ModuloOrigen == "COMPRA" && e.ReferenciaId == compraId, cancellationToken);
        if (envio == null)
        {
            envio = new OBBETIX.StoreLogic.Entities.Logistica.EnvioMercancia
            {
                ModuloOrigen = "COMPRA",
                ReferenciaId = compraId,
                TipoEnvio = logisticaDto.TipoEnvio,
                AgenciaTransporte = string.IsNullOrWhiteSpace(logisticaDto.AgenciaTransporte) ? "GENERAL" : logisticaDto.AgenciaTransporte,
                NumeroGuia = logisticaDto.NumeroGuia ?? string.Empty,
                Descripcion = logisticaDto.DireccionDestino,
                Estado = "EN_TRANSITO",
                FechaRegistro = DateTime.Now,
                MontoTotalCostos = 0m
            };
            _context.EnviosMercancia.Add(envio);
        }
        else
        {
            envio.TipoEnvio = logisticaDto.TipoEnvio;
            envio.AgenciaTransporte = string.IsNullOrWhiteSpace(logisticaDto.AgenciaTransporte) ? envio.AgenciaTransporte : logisticaDto.AgenciaTransporte;
            envio.NumeroGuia = logisticaDto.NumeroGuia ?? envio.NumeroGuia;
            envio.Descripcion = string.IsNullOrWhiteSpace(logisticaDto.DireccionDestino) ? envio.Descripcion : logisticaDto.DireccionDestino;
        }
        await _context.SaveChangesAsync(cancellationToken);

        if (logisticaDto.CostosExtra != null && logisticaDto.CostosExtra.Count > 0)
        {
            await AgregarCostosDiferidosAsync(compraId, logisticaDto.CostosExtra, cancellationToken);
        }
    }

    /// <summary>
    /// Requires at least one payment line. Each forma de pago must exist, and each line is
    /// converted to base currency. The result is posted as one EGRESO movement under ModuloOrigen
    /// "COMPRA" and the order id, which is where ObtenerPagosCompraAsync and AnularCompraAsync find
    /// it. Returns the movement's MontoTotal as read after registration.
    /// </summary>
    private async Task<decimal> RegistrarPagoCompraMovimientoAsync(int idCompra, RegistrarPagoCompraDTO pagoDto, CancellationToken cancellationToken)
    {
        if (pagoDto.Detalles == null || pagoDto.Detalles.Count == 0)
        {
            throw new InvalidOperationException("El pago inicial requiere al menos un detalle de forma de pago.");
        }

        int usuarioIdValido = await ObtenerOCrearUsuarioValidoIdAsync(pagoDto.Usuario_Id, cancellationToken);
        // A null, zero or negative session id becomes null, so the movement is posted without a
        // cash session.
        int? idSesion = pagoDto.IdSesion != null && pagoDto.IdSesion.Value > 0 ? pagoDto.IdSesion : null;

        // Convertir los detalles de pago a DetalleMovimiento
        var lineas = new List<DetalleMovimiento>();
        foreach (var detalle in pagoDto.Detalles)
        {
            // An unknown forma de pago throws before any movement is registered, so from this side
            // a payment is posted whole or not at all.
            var fp = await _formaPagos.ObtenerPorIdAsync(detalle.FormaPago_Id, cancellationToken);
            if (fp == null)
            {
                throw new InvalidOperationException($"La forma de pago especificada (ID: {detalle.FormaPago_Id}) no existe en el catálogo.");
            }

            // A zero or negative rate falls back to 1.0000, as in registration step 5. Each line
            // keeps its original amount and currency, with BASE when blank, next to its base
            // amount.
            decimal tasa = detalle.TasaCambio > 0 ? detalle.TasaCambio : 1.0000m;
            decimal montoBase = _conversor.ConvertirConTasa(detalle.Monto, tasa);

            lineas.Add(new DetalleMovimiento
            {
                IdFormaPago = detalle.FormaPago_Id,
                Monto = detalle.Monto,
                Moneda = string.IsNullOrWhiteSpace(detalle.Moneda) ? "BASE" : detalle.Moneda,
                TasaCambio = tasa,
                MontoBase = montoBase,
                NumeroOperacion = detalle.NumeroOperacion ?? string.Empty,
                Estado = true
            });
        }

        // For example, two lines whose base amounts are 300 and 200 give 500, stored as both
        // MontoTotal and MontoRecibido with no change returned.
        decimal totalBase = lineas.Sum(l => l.MontoBase);

        var movimiento = new MovimientoFinanciero
        {
            IdSesion = idSesion,
            IdUsuario = usuarioIdValido,
            TipoMovimiento = "EGRESO",
            ModuloOrigen = "COMPRA",
            ReferenciaId = idCompra,
            Descripcion = string.IsNullOrWhiteSpace(pagoDto.Descripcion) ? $"Pago a proveedor de orden #{idCompra}" : pagoDto.Descripcion,
            MontoTotal = totalBase,
            MontoRecibido = totalBase,
            Vuelto = 0m,
            MonedaVuelto = "BASE",
            TasaVuelto = 1m,
            Estado = true,
            Fecha = DateTime.Now
        };

        await _movimientoService.RegistrarMovimientoAsync(movimiento, lineas, cancellationToken);
        return movimiento.MontoTotal;
    }

    /// <summary>
    /// Tries, in order: the proposed id if it is positive and exists, then whichever user the
    /// database returns first with no ordering given, then a new system user. That user gets the
    /// first existing role, or a role created for it. Rows are saved at once; during registration
    /// they share its transaction, while in the payment path there is none. The password column
    /// receives 64 hex characters from 32 random bytes.
    /// </summary>
    private async Task<int> ObtenerOCrearUsuarioValidoIdAsync(int usuarioIdPropuesto, CancellationToken cancellationToken)
    {
        if (usuarioIdPropuesto > 0)
        {
            bool userExists = await _context.Usuarios.AnyAsync(u => u.IdUsuario == usuarioIdPropuesto, cancellationToken);
            if (userExists)
            {
                return usuarioIdPropuesto;
            }
        }

        // Si el usuario no existe, intentamos encontrar al primer usuario registrado en Seguridad
        var primerUsuario = await _context.Usuarios.FirstOrDefaultAsync(cancellationToken);
        if (primerUsuario != null)
        {
            return primerUsuario.IdUsuario;
        }

        // Si la base de datos está completamente vacía de usuarios, creamos un Rol Administrador y un Usuario Maestro de sistema
        var rolAdmin = await _context.Roles.FirstOrDefaultAsync(cancellationToken);
        if (rolAdmin == null)
        {
            rolAdmin = new Rol
            {
                Descripcion = "Administrador",
                FechaRegistro = DateTime.Now
            };
            _context.Roles.Add(rolAdmin);
            await _context.SaveChangesAsync(cancellationToken);
        }

        var usuarioSistema = new Usuario
        {
            IdRol = rolAdmin.IdRol,
            NombreCompleto = "Usuario de Sistema",
            Documento = "00000000",
            Correo = "admin@obbetix.local",
            Contrasena = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
            Estado = true,
            FechaRegistro = DateTime.Now
        };

        _context.Usuarios.Add(usuarioSistema);
        await _context.SaveChangesAsync(cancellationToken);

        return usuarioSistema.IdUsuario;
    }

    /// <summary>
    /// A blank name becomes "FLETE GENERAL", and others are trimmed. The lookup compares
    /// lower-cased names, so " flete " finds an existing "FLETE". A new concept is saved
    /// immediately so its IdConcepto can be returned.
    /// </summary>
    private async Task<int> GetOrCreateConceptoCostoIdAsync(string nombre, CancellationToken cancellationToken)
    {
        string conceptoNombre = string.IsNullOrWhiteSpace(nombre) ? "FLETE GENERAL" : nombre.Trim();
        var concepto = await _context.ConceptosCostos.FirstOrDefaultAsync(c => c.Nombre.ToLower() == conceptoNombre.ToLower(), cancellationToken);
        if (concepto == null)
        {
            concepto = new ConceptoCosto { Nombre = conceptoNombre };
            _context.ConceptosCostos.Add(concepto);
            await _context.SaveChangesAsync(cancellationToken);
        }
        return concepto.IdConcepto;
    }

    /// <summary>
    /// Returns false for an unknown order. The five tracking fields on the order are overwritten
    /// with the given values, so nulls clear them, and arrival is derived as in registration when
    /// not given. The shipment, if one exists, takes carrier and guide only when they are
    /// non-blank; no shipment is created here.
    /// </summary>
    public async Task<bool> ActualizarTrackingOrdenAsync(
        int idCompra, 
        string empresaEnvio, 
        string numeroGuia, 
        DateTime? fechaDespacho, 
        int? diasEstimados, 
        DateTime? fechaEstimadaLlegada, 
        CancellationToken cancellationToken = default)
    {
        var compra = await _context.Compras.FirstOrDefaultAsync(c => c.IdCompra == idCompra, cancellationToken);
        if (compra == null) return false;

        compra.EmpresaEnvio = empresaEnvio;
        compra.NumeroGuiaSeguimiento = numeroGuia;
        compra.FechaDespacho = fechaDespacho;
        compra.DiasEstimadosEntrega = diasEstimados;
        compra.FechaEstimadaLlegada = fechaEstimadaLlegada ?? (fechaDespacho.HasValue && diasEstimados.HasValue 
            ? fechaDespacho.Value.AddDays(diasEstimados.Value) 
            : null);

        var envio = await _context.EnviosMercancia.FirstOrDefaultAsync(e => e.ModuloOrigen == "COMPRA" && e.ReferenciaId == idCompra, cancellationToken);
        if (envio != null)
        {
            if (!string.IsNullOrWhiteSpace(empresaEnvio)) envio.AgenciaTransporte = empresaEnvio;
            if (!string.IsNullOrWhiteSpace(numeroGuia)) envio.NumeroGuia = numeroGuia;
        }

        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }

    /// <summary>
    /// Merges a fixed suggestion list, the concept catalogue, and concepts used on any cost row,
    /// whatever its module. De-duplication ignores case and keeps the first spelling seen, so the
    /// fixed list wins over the catalogue and the catalogue over past costs. The merged list is
    /// then sorted with the default string comparer.
    /// </summary>
    public async Task<List<string>> GetConceptosCostosHistoricosAsync(CancellationToken cancellationToken = default)
    {
        var conceptosDesdeCostos = await _context.CostosAdicionales
            .Where(c => !string.IsNullOrWhiteSpace(c.Concepto))
            .Select(c => c.Concepto.Trim())
            .Distinct()
            .ToListAsync(cancellationToken);

        var conceptosDesdeTCatalogo = await _context.ConceptosCostos
            .Where(c => !string.IsNullOrWhiteSpace(c.Nombre))
            .Select(c => c.Nombre.Trim())
            .Distinct()
            .ToListAsync(cancellationToken);

        var conceptos = new List<string>
        {
            "Flete Proveedor", "Embalaje Fábrica", "Flete Puerta a Puerta", "Flete Internacional (Marítimo/Aéreo)",
            "Seguro de Carga", "Desaduanaje e Impuestos", "Aranceles Aduanales", "Caleteros y Descarga",
            "Transporte / Flete Local", "Almacenaje y Bodegaje"
        };

        conceptos.AddRange(conceptosDesdeTCatalogo);
        conceptos.AddRange(conceptosDesdeCostos);

        return conceptos
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(s => s)
            .ToList();
    }

    /// <summary>
    /// A null filter means no filters, with default paging. Filters combine with AND. Totals cover
    /// the whole filtered set before paging, and only the returned page is joined with its
    /// extra-cost sums.
    /// </summary>
    public async Task<VerComprasResultadoDTO> BuscarComprasAsync(VerComprasFiltroDTO filtro, CancellationToken cancellationToken = default)
    {
        if (filtro == null) filtro = new VerComprasFiltroDTO();

        var query = _context.Compras
            .Include(c => c.Proveedor).ThenInclude(p => p !.Pais)
            .Include(c => c.Usuario)
            .AsNoTracking();

        // Filtros
        if (!string.IsNullOrWhiteSpace(filtro.NumeroCompra))
        {
            var num = filtro.NumeroCompra.Trim();
            // For example, "OC-00042" gives cleanNum "42", matching IdCompra 42 as well as any
            // NumeroDocumento containing "OC-00042". "OC-000" strips to an empty string and
            // becomes "0". Input without the prefix is used unchanged for both comparisons.
            var cleanNum = num.StartsWith("OC-", StringComparison.OrdinalIgnoreCase) ? num.Substring(3).TrimStart('0') : num;
            if (string.IsNullOrEmpty(cleanNum)) cleanNum = "0";

            query = query.Where(c => 
                (c.NumeroDocumento != null && c.NumeroDocumento.Contains(num)) || 
                (c.IdCompra.ToString() == num) ||
                (c.IdCompra.ToString() == cleanNum));
        }
        if (filtro.IdProveedor.HasValue && filtro.IdProveedor.Value > 0)
        {
            query = query.Where(c => c.IdProveedor == filtro.IdProveedor.Value);
        }
        if (!string.IsNullOrWhiteSpace(filtro.EstadoOrden) && filtro.EstadoOrden != "TODOS")
        {
            if (filtro.EstadoOrden == "PENDIENTE")
            {
                query = query.Where(c => c.EstadoOrden == "PENDIENTE" || c.EstadoOrden == "EMITIDA");
            }
            else if (filtro.EstadoOrden == "RECIBIDA")
            {
                query = query.Where(c => c.EstadoOrden == "RECIBIDA" || c.EstadoOrden == "LIQUIDADA");
            }
            else
            {
                query = query.Where(c => c.EstadoOrden == filtro.EstadoOrden);
            }
        }
        if (filtro.SoloPagadas)
        {
            query = query.Where(c => c.EstadoPago == "Pagado");
        }
        // CRÉDITO, CREDITO or A CRÉDITO select Pendiente or Parcial, and CONTADO selects Pagado.
        // Any other value matches either the document type or the payment state literally.
        if (!string.IsNullOrWhiteSpace(filtro.DocumentoTipo) && filtro.DocumentoTipo != "TODOS")
        {
            var tipo = filtro.DocumentoTipo.Trim();
            if (tipo.Equals("CRÉDITO", StringComparison.OrdinalIgnoreCase) || 
                tipo.Equals("CREDITO", StringComparison.OrdinalIgnoreCase) ||
                tipo.Equals("A CRÉDITO", StringComparison.OrdinalIgnoreCase))
            {
                query = query.Where(c => c.EstadoPago == "Pendiente" || c.EstadoPago == "Parcial");
            }
            else if (tipo.Equals("CONTADO", StringComparison.OrdinalIgnoreCase))
            {
                query = query.Where(c => c.EstadoPago == "Pagado");
            }
            else
            {
                query = query.Where(c => c.TipoDocumento == tipo || c.EstadoPago == tipo);
            }
        }
        if (filtro.FechaInicio.HasValue)
        {
            var fInicio = filtro.FechaInicio.Value.Date;
            query = query.Where(c => c.FechaRegistro >= fInicio);
        }
        if (filtro.FechaFin.HasValue)
        {
            // The end date is inclusive to the last tick of that day, so an end on the 5th keeps
            // orders up to 23:59:59.9999999 on the 5th. The start date is cut to midnight.
            var fFin = filtro.FechaFin.Value.Date.AddDays(1).AddTicks(-1);
            query = query.Where(c => c.FechaRegistro <= fFin);
        }

        // Totales sobre consulta filtrada
        int total = await query.CountAsync(cancellationToken);
        
        decimal totalFactura = 0;
        decimal totalPagado = 0;
        decimal totalPendiente = 0;

        // The three sums run as separate aggregate queries, and only when some rows match;
        // otherwise they stay 0.
        if (total > 0)
        {
            totalFactura = await query.SumAsync(c => c.MontoTotalFactura, cancellationToken);
            totalPagado = await query.SumAsync(c => c.MontoPagado, cancellationToken);
            totalPendiente = await query.SumAsync(c => c.MontoPendiente, cancellationToken);
        }

        // Moneda base para consultas
        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        // The base currency's code serves as the symbol on every item and on the totals.
        string simboloBase = monedaBase.Codigo;

        // Ordenamiento
        string ordenarPor = filtro.OrdenarPor ?? "Fecha";

        // A null key means "Fecha". Descending sorts by supplier name, invoice total for
        // "TotalLanded" (extra costs excluded), pending amount, or else date. Ascending uses the
        // same keys, but an unknown key still sorts by date descending.
        if (filtro.OrdenDescendente)
        {
            switch (ordenarPor)
            {
                case "Proveedor": query = query.OrderByDescending(c => c.Proveedor != null ? c.Proveedor.RazonSocial : string.Empty); break;
                case "TotalLanded": query = query.OrderByDescending(c => c.MontoTotalFactura); break;
                case "Pendiente": query = query.OrderByDescending(c => c.MontoPendiente); break;
                default: query = query.OrderByDescending(c => c.FechaRegistro); break;
            }
        }
        else
        {
            switch (ordenarPor)
            {
                case "Proveedor": query = query.OrderBy(c => c.Proveedor != null ? c.Proveedor.RazonSocial : string.Empty); break;
                case "TotalLanded": query = query.OrderBy(c => c.MontoTotalFactura); break;
                case "Pendiente": query = query.OrderBy(c => c.MontoPendiente); break;
                case "Fecha": query = query.OrderBy(c => c.FechaRegistro); break;
                default: query = query.OrderByDescending(c => c.FechaRegistro); break;
            }
        }

        // Defaults are 25 rows per page and page 1. Page 3 with size 25 skips 50 rows and returns
        // rows 51–75.
        int pageSize = filtro.TamanoPagina > 0 ? filtro.TamanoPagina : 25;
        int pageIndex = filtro.Pagina > 0 ? filtro.Pagina : 1;

        var comprasPaginadas = await query
            .Skip((pageIndex - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync(cancellationToken);

        var compraIds = comprasPaginadas.Select(c => c.IdCompra).ToList();

        // One grouped query covers only the ids on this page. Orders without extra costs are
        // absent from the dictionary and count as 0 below.
        var costosAdicionalesPorCompra = await _context.CostosAdicionales
            .Where(ca => ca.ModuloOrigen == "COMPRA" && compraIds.Contains(ca.ReferenciaId))
            .GroupBy(ca => ca.ReferenciaId)
            .Select(g => new { IdCompra = g.Key, TotalCostos = g.Sum(c => c.Monto) })
            .ToDictionaryAsync(x => x.IdCompra, x => x.TotalCostos, cancellationToken);

        var items = new List<VerComprasItemDTO>();
        foreach (var c in comprasPaginadas)
        {
            decimal costosAdic = costosAdicionalesPorCompra.TryGetValue(c.IdCompra, out var cost) ? cost : 0m;
            // For example, an invoice of 1000 with 150 in extra costs gives 1150. TipoCompra shows
            // Contado only for Pagado; every other payment state, ANULADA included, shows Crédito.
            decimal granTotalLanded = c.MontoTotalFactura + costosAdic;

            items.Add(new VerComprasItemDTO
            {
                IdCompra = c.IdCompra,
                NumeroDocumento = c.NumeroDocumento ?? string.Empty,
                FechaRegistro = c.FechaRegistro,
                ProveedorNombre = c.Proveedor?.RazonSocial ?? "-",
                Origen = string.IsNullOrWhiteSpace(c.PaisOrigen) ? (c.Proveedor?.Pais?.Nombre ?? "Nacional") : c.PaisOrigen,
                TipoCompra = c.EstadoPago == "Pagado" ? "Contado" : "Crédito",
                EstadoOrden = c.EstadoOrden ?? "PENDIENTE",
                EstadoPago = c.EstadoPago ?? "Pendiente",
                MontoTotalFactura = c.MontoTotalFactura,
                TotalCostosAdicionales = costosAdic,
                GranTotalLanded = granTotalLanded,
                MontoPagado = c.MontoPagado,
                MontoPendiente = c.MontoPendiente,
                UsuarioNombre = c.Usuario?.NombreCompleto ?? "-",
                MonedaBase = simboloBase
            });
        }

        return new VerComprasResultadoDTO
        {
            Items = items,
            Totales = new VerComprasTotalesDTO
            {
                SubTotal = totalFactura,
                MontoPagado = totalPagado,
                MontoPendiente = totalPendiente,
                TotalRegistros = total,
                MonedaBase = simboloBase
            }
        };
    }

    /// <summary>
    /// CostoBaseUnitarioFactura turns the per-presentation price into a per-base-unit price. For
    /// example, 3 presentations at 24.00 over 36 base units give 72 / 36 = 2.00, and a zero
    /// quantity keeps the invoice price. Landed and prorated costs that are not positive show as
    /// null, meaning they have not been calculated.
    /// </summary>
    public async Task<List<VerComprasDetalleProductoDTO>> ObtenerDetalleProductosAsync(int idCompra, CancellationToken cancellationToken = default)
    {
        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        string simboloBase = monedaBase.Codigo;

        var detalles = await _context.DetallesCompra
            .Include(d => d.Producto)
            .Include(d => d.Presentacion)
            .Where(d => d.IdCompra == idCompra)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        return detalles.Select(d => new VerComprasDetalleProductoDTO
        {
            CodigoProducto = d.Producto?.Codigo ?? string.Empty,
            ProductoNombre = d.Producto?.NombreProducto ?? $"Producto #{d.IdProducto}",
            PresentacionDescripcion = d.Presentacion?.Descripcion ?? "Unidad",
            UnidadesPorPresentacion = d.Presentacion?.Unidades ?? 1,
            LinkAnuncio = d.LinkAnuncio,
            CantidadPresentacion = d.CantidadPresentacion,
            CantidadUnidadesBase = d.Cantidad,
            CostoUnitario = d.PrecioCompraFactura,
            CostoBaseUnitarioFactura = (d.Cantidad > 0 && d.CantidadPresentacion > 0) ? d.CantidadPresentacion * d.PrecioCompraFactura / d.Cantidad : d.PrecioCompraFactura,
            CBM = d.CBM,
            Subtotal = d.CantidadPresentacion * d.PrecioCompraFactura,
            CostoUnitarioRealLanded = d.CostoLandedTotalUnitario > 0 ? d.CostoLandedTotalUnitario : null,
            CostoProrrateado = d.CostoProrrateado > 0 ? d.CostoProrrateado : null,
            MonedaBase = simboloBase
        }).ToList();
    }

    /// <summary>
    /// Costs are listed by FechaRegistro. Each distinct linked expense costs one finance lookup and
    /// possibly one session lookup. PuedeEliminar mirrors EliminarCostoAdicionalDeOrdenAsync: it is
    /// blocked by order state RECIBIDA, LIQUIDADA or ANULADA, or by a closed session, and the order
    /// reason is shown first. An unknown order or a session that cannot be found blocks nothing.
    /// </summary>
    public async Task<List<VerComprasDetalleCostoDTO>> ObtenerCostosCompraAsync(int idCompra, CancellationToken cancellationToken = default)
    {
        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        string simboloBase = monedaBase.Codigo;

        var compra = await _context.Compras.AsNoTracking().FirstOrDefaultAsync(c => c.IdCompra == idCompra, cancellationToken);
        var costos = await _context.CostosAdicionales
            .Where(ca => ca.ModuloOrigen == "COMPRA" && ca.ReferenciaId == idCompra)
            .OrderBy(ca => ca.FechaRegistro)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // Resolver la sesión de caja de cada gasto vinculado
        var idGastos = costos.Where(c => c.IdGasto.HasValue).Select(c => c.IdGasto!.Value).Distinct().ToList();
        var sesionPorGasto = new Dictionary<int, (int? IdSesion, string? EstadoSesion)>();
        foreach (var idGasto in idGastos)
        {
            var movimiento = (await _finanzas.ObtenerPorOrigenesAsync(ModuloOrigenFinanzas.GASTO, idGasto, cancellationToken))
                .FirstOrDefault(m => m.Estado);
            int? idSesionGasto = movimiento?.IdSesion;
            string? estadoSesionGasto = null;
            if (idSesionGasto.HasValue)
            {
                var s = await _cajaRepository.ObtenerSesionAsync(idSesionGasto.Value, cancellationToken);
                estadoSesionGasto = s == null ? null : s.Estado == EstadoSesionCaja.Cerrada ? "CERRADA" : "ABIERTA";
            }
            sesionPorGasto[idGasto] = (idSesionGasto, estadoSesionGasto);
        }

        var result = new List<VerComprasDetalleCostoDTO>();
        foreach (var ca in costos)
        {
            int? idSesionResolved = null;
            string? estadoSesionResolved = null;
            if (ca.IdGasto.HasValue && sesionPorGasto.TryGetValue(ca.IdGasto.Value, out var sesionData))
            {
                idSesionResolved = sesionData.IdSesion;
                estadoSesionResolved = sesionData.EstadoSesion;
            }

            bool ordenBloqueada = compra != null && (compra.EstadoOrden == "RECIBIDA" || compra.EstadoOrden == "LIQUIDADA" || compra.EstadoOrden == "ANULADA");
            bool sesionBloqueada = ca.IdGasto.HasValue && estadoSesionResolved != null && string.Equals(estadoSesionResolved, "CERRADA", StringComparison.OrdinalIgnoreCase);
            bool puedeEliminar = !ordenBloqueada && !sesionBloqueada;

            string? motivoBloqueo = null;
            if (ordenBloqueada)
                motivoBloqueo = $"La orden está en estado {compra?.EstadoOrden} y no permite modificaciones.";
            else if (sesionBloqueada)
                motivoBloqueo = $"La sesión de caja #{idSesionResolved} vinculada a este gasto está CERRADA.";

            result.Add(new VerComprasDetalleCostoDTO
            {
                IdCostoAdicional = ca.IdCostoAdicional,
                Concepto = ca.Concepto,
                Descripcion = ca.Descripcion,
                CategoriaCosto = ca.CategoriaCosto,
                Monto = ca.Monto,
                FechaRegistro = ca.FechaRegistro,
                IdGasto = ca.IdGasto,
                IdSesionCaja = idSesionResolved,
                EstadoSesionCaja = estadoSesionResolved,
                PuedeEliminar = puedeEliminar,
                MotivoBloqueoEliminar = motivoBloqueo,
                MonedaBase = simboloBase
            });
        }

        return result;
    }

    /// <summary>
    /// Lists every movement the finance gateway returns for the order. Egress movements contribute
    /// their active DEBE lines and other movements their active HABER lines. The movement's own
    /// state is not filtered, only the line's. A blank currency shows as the base code and a
    /// missing payment method as "Efectivo".
    /// </summary>
    public async Task<List<VerComprasDetallePagoDTO>> ObtenerPagosCompraAsync(int idCompra, CancellationToken cancellationToken = default)
    {
        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        string simboloBase = monedaBase.Codigo;
        var resultado = new List<VerComprasDetallePagoDTO>();

        var movimientos = await _finanzas.ObtenerPorOrigenesAsync(ModuloOrigenFinanzas.COMPRA, idCompra, cancellationToken);
        foreach (var m in movimientos)
        {
            bool esEgreso = m.TipoMovimiento == TipoMovimientoFinanciero.EGRESO;
            var lado = esEgreso ? TipoLineaContable.DEBE : TipoLineaContable.HABER;
            foreach (var det in m.Detalles.Where(
                d => d.Estado && d.TipoLinea == lado))
            {
                resultado.Add(new VerComprasDetallePagoDTO
                {
                    IdMovimiento = m.IdMovimiento,
                    FechaPago = m.Fecha,
                    MontoOriginal = det.Monto,
                    MonedaOriginal = string.IsNullOrWhiteSpace(det.Moneda) ? simboloBase : det.Moneda,
                    TasaCambio = det.TasaCambio,
                    MontoBase = det.MontoBase,
                    FormaPago = det.FormaPago?.Nombre ?? "Efectivo",
                    NumeroOperacion = det.NumeroOperacion,
                    MonedaBase = simboloBase
                });
            }
        }
        return resultado;
    }

    /// <summary>
    /// Throws for an unknown order. The grand total is the invoice total plus all cost rows, as in
    /// the listing, and payments come from ObtenerPagosCompraAsync. Everything is loaded untracked,
    /// since nothing is written.
    /// </summary>
    public async Task<byte[]> ExportarCompraPdfAsync(int idCompra, CancellationToken cancellationToken = default)
    {
        var compra = await _context.Compras
            .Include(c => c.Proveedor)
            .Include(c => c.Usuario)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Producto)
            .Include(c => c.Detalles)
                .ThenInclude(d => d.Presentacion)
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.IdCompra == idCompra, cancellationToken);

        if (compra == null) throw new InvalidOperationException($"La orden de compra #{idCompra} no existe.");

        var monedaBase = await _conversor.ObtenerMonedaBaseAsync(cancellationToken);
        string simboloBase = monedaBase.Codigo;

        // Costos Adicionales
        var costos = await _context.CostosAdicionales
            .Where(ca => ca.ModuloOrigen == "COMPRA" && ca.ReferenciaId == idCompra)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        decimal totalCostos = costos.Sum(c => c.Monto);
        decimal granTotal = compra.MontoTotalFactura + totalCostos;

        // Pagos Registrados
        var todosPagos = await ObtenerPagosCompraAsync(idCompra, cancellationToken);

        return GenerarPdfOrdenCompra(compra, costos, todosPagos, totalCostos, granTotal, simboloBase);
    }

    /// <summary>
    /// Refuses an order already annulled in either its order or payment state. Stock is subtracted
    /// only when the order had been received. The finance reversal runs before the single save, so
    /// if it throws, this method saves neither the stock nor the state changes.
    /// </summary>
    public async Task AnularCompraAsync(int idCompra, string motivo, CancellationToken cancellationToken = default)
    {
        _licenciaState?.EnsureWritable();
        // The finance reversal writes through its own connection to the same SQLite file, so no
        // store transaction is open around it (it would hold the write lock); stock and state are
        // saved in one SaveChanges after it succeeds.
        var compra = await _context.Compras
            .Include(c => c.Detalles)
            .FirstOrDefaultAsync(c => c.IdCompra == idCompra, cancellationToken);

        if (compra == null)
            throw new InvalidOperationException($"La orden de compra #{idCompra} no existe.");

        if (compra.EstadoPago == "ANULADA" || compra.EstadoOrden == "ANULADA")
            throw new InvalidOperationException($"La orden de compra #{idCompra} ya se encuentra anulada.");

        // 1. Restar stock de productos si estaba recibida
        foreach (var det in compra.EstadoOrden is "RECIBIDA" or "LIQUIDADA" ? compra.Detalles : [])
        {
            // For any state other than RECIBIDA or LIQUIDADA, the loop runs over an empty
            // collection and stock is not touched.
            var prod = await _context.Productos.FirstOrDefaultAsync(p => p.IdProducto == det.IdProducto, cancellationToken);
            if (prod != null)
            {
                prod.StockActual -= det.Cantidad;
            }
        }

        // 2. Anular movimiento financiero vinculado
        await _finanzas.AnularPorOrigenAsync(ModuloOrigenFinanzas.COMPRA, idCompra, cancellationToken);

        // 3. Actualizar compra
        compra.EstadoPago = "ANULADA";
        compra.EstadoOrden = "ANULADA";

        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Works in two phases. First it builds a content stream of text operators; then it writes a
    /// minimal five-object PDF around it, with a cross-reference table of byte offsets. Text starts
    /// at (50, 790) on an A4 MediaBox measured in points, and each Td moves relative to the
    /// previous line start, with negative y moving down the page.
    /// </summary>
    private static byte[] GenerarPdfOrdenCompra(Compra compra, List<CostoAdicional> costos, List<VerComprasDetallePagoDTO> pagos, decimal totalCostos, decimal granTotal, string simboloBase)
    {
        var sb = new StringBuilder();
        sb.AppendLine("BT");
        sb.AppendLine("/F1 16 Tf");
        sb.AppendLine("50 790 Td");
        sb.AppendLine("(OBBETIX SOFT - COMPROBANTE DE COMPRA) Tj");
        sb.AppendLine("/F1 10 Tf");
        sb.AppendLine("0 -25 Td");
        sb.AppendLine($"({EscapePdfText($"Orden #{compra.IdCompra} - Documento: {compra.NumeroDocumento} ({compra.TipoDocumento})")}) Tj");
        sb.AppendLine("0 -15 Td");
        sb.AppendLine($"({EscapePdfText($"Fecha: {compra.FechaRegistro:dd/MM/yyyy HH:mm}   |   Operador: {compra.Usuario?.NombreCompleto ?? "-"}")}) Tj");
        sb.AppendLine("0 -15 Td");
        sb.AppendLine($"({EscapePdfText($"Proveedor: {compra.Proveedor?.RazonSocial ?? "-"}   |   Origen: {compra.PaisOrigen ?? "Nacional"}")}) Tj");
        sb.AppendLine("0 -15 Td");
        sb.AppendLine($"({EscapePdfText($"Estado Orden: {compra.EstadoOrden}   |   Estado Pago: {compra.EstadoPago}")}) Tj");
        
        sb.AppendLine("0 -25 Td");
        sb.AppendLine("/F1 11 Tf");
        sb.AppendLine("(DETALLE DE PRODUCTOS:) Tj");
        sb.AppendLine("/F1 9 Tf");
        sb.AppendLine("0 -15 Td");
        sb.AppendLine("(Producto                    Cant  FOB Unit    Landed Unit   Subtotal) Tj");
        sb.AppendLine("0 -12 Td");
        sb.AppendLine("(----------------------------------------------------------------------) Tj");

        int i = 0;
        foreach (var d in compra.Detalles)
        {
            // No second page is written, so detail lines past the twentieth are left out of the
            // document while the totals below still include them.
            if (i++ >= 20) break; // Limitar a las primeras 20 líneas por página

            string prodNombre = (d.Producto?.NombreProducto ?? "Item").PadRight(25);
            // Shorter names are padded to 25 characters, and longer ones are cut to 22 plus "..."
            // for the same 25.
            if (prodNombre.Length > 25) prodNombre = prodNombre.Substring(0, 22) + "...";

            string cant = d.CantidadPresentacion.ToString().PadLeft(5);
            string fob = $"{simboloBase} {d.PrecioCompraFactura:N2}".PadLeft(11);
            // When landed cost has not been calculated, the invoice price is shown in its place.
            string landed = $"{simboloBase} {(d.CostoLandedTotalUnitario > 0 ? d.CostoLandedTotalUnitario : d.PrecioCompraFactura):N2}".PadLeft(14);
            string sub = $"{simboloBase} {(d.CantidadPresentacion * d.PrecioCompraFactura):N2}".PadLeft(11);

            sb.AppendLine("0 -13 Td");
            sb.AppendLine($"({EscapePdfText($"{prodNombre} {cant} {fob} {landed} {sub}")}) Tj");
        }

        if (costos.Count > 0)
        {
            sb.AppendLine("0 -20 Td");
            sb.AppendLine("/F1 10 Tf");
            sb.AppendLine("(COSTOS ADICIONALES (LANDED COST):) Tj");
            sb.AppendLine("/F1 9 Tf");
            // Only the first five costs and, further down, the first five payments are printed,
            // while the totals include all of them.
            foreach (var ca in costos.Take(5))
            {
                sb.AppendLine("0 -12 Td");
                sb.AppendLine($"({EscapePdfText($" - {ca.Concepto}: {simboloBase} {ca.Monto:N2} (Prorrateo: {ca.MetodoProrrateo})")}) Tj");
            }
        }

        sb.AppendLine("0 -25 Td");
        sb.AppendLine("/F1 11 Tf");
        sb.AppendLine("(RESUMEN TOTALES:) Tj");
        sb.AppendLine("/F1 10 Tf");
        sb.AppendLine("0 -15 Td");
        sb.AppendLine($"({EscapePdfText($"Subtotal FOB: {simboloBase} {compra.MontoTotalFactura:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Costos Adicionales: {simboloBase} {totalCostos:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Gran Total Landed: {simboloBase} {granTotal:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Monto Pagado: {simboloBase} {compra.MontoPagado:N2}")}) Tj");
        sb.AppendLine("0 -13 Td");
        sb.AppendLine($"({EscapePdfText($"Monto Pendiente: {simboloBase} {compra.MontoPendiente:N2}")}) Tj");

        if (pagos.Count > 0)
        {
            sb.AppendLine("0 -20 Td");
            sb.AppendLine("/F1 10 Tf");
            sb.AppendLine("(PAGOS REGISTRADOS:) Tj");
            sb.AppendLine("/F1 9 Tf");
            foreach (var p in pagos.Take(5))
            {
                sb.AppendLine("0 -12 Td");
                sb.AppendLine($"({EscapePdfText($" - {p.FechaPago:dd/MM/yyyy}: {p.MontoOriginal:N2} {p.MonedaOriginal} -> {simboloBase} {p.MontoBase:N2} ({p.FormaPago})")}) Tj");
            }
        }

        sb.AppendLine("ET");

        var stream = sb.ToString();
        // EscapePdfText emits only printable ASCII and the fixed lines are ASCII too, so the byte
        // count equals the character count and the /Length written below matches.
        var bytes = Encoding.ASCII.GetBytes(stream);

        using var ms = new MemoryStream();
        using var writer = new StreamWriter(ms, Encoding.ASCII, leaveOpen: true);
        // A one-byte "\n" line end keeps each cross-reference entry at exactly 20 bytes.
        writer.NewLine = "\n";

        writer.WriteLine("%PDF-1.4");
        var offsets = new List<long>();

        // The writer buffers output, so it is flushed before ms.Position is read. Each recorded
        // position is where the next object begins, and the list order matches object numbers 1–5.
        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("1 0 obj");
        writer.WriteLine("<< /Type /Catalog /Pages 2 0 R >>");
        writer.WriteLine("endobj");

        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("2 0 obj");
        writer.WriteLine("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
        writer.WriteLine("endobj");

        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("3 0 obj");
        writer.WriteLine("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>");
        writer.WriteLine("endobj");

        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("4 0 obj");
        writer.WriteLine($"<< /Length {bytes.Length} >>");
        writer.WriteLine("stream");
        writer.Flush();
        // The content bytes go straight into the memory stream after a flush, so the writer
        // neither re-encodes nor reorders them.
        ms.Write(bytes, 0, bytes.Length);
        writer.WriteLine();
        writer.WriteLine("endstream");
        writer.WriteLine("endobj");

        writer.Flush();
        offsets.Add(ms.Position);
        writer.WriteLine("5 0 obj");
        writer.WriteLine("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
        writer.WriteLine("endobj");

        writer.Flush();
        var xrefPosition = ms.Position;
        writer.WriteLine("xref");
        writer.WriteLine("0 6");
        // Entry 0 is the free-list head with generation 65535. Each entry is a 10-digit offset, a
        // 5-digit generation, a flag and a trailing space, plus "\n", making 20 bytes.
        writer.WriteLine("0000000000 65535 f ");
        foreach (var offset in offsets)
        {
            writer.WriteLine($"{offset:D10} 00000 n ");
        }

        writer.WriteLine("trailer");
        // Size 6 covers objects 0 through 5, and startxref gives the offset of the "xref" keyword.
        writer.WriteLine("<< /Size 6 /Root 1 0 R >>");
        writer.WriteLine("startxref");
        writer.WriteLine(xrefPosition);
        writer.WriteLine("%%EOF");
        writer.Flush();

        return ms.ToArray();
    }

    /// <summary>
    /// Backslash-escapes parentheses and backslashes, keeps characters 32–126, and replaces
    /// everything else with '?'. For example, "Año (2)" becomes "A?o \(2\)". Null or empty input
    /// returns an empty string.
    /// </summary>
    private static string EscapePdfText(string? text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        var sb = new StringBuilder();
        foreach (char c in text)
        {
            if (c == '(' || c == ')')
            {
                sb.Append('\\').Append(c);
            }
            else if (c == '\\')
            {
                sb.Append("\\\\");
            }
            else if (c >= 32 && c <= 126)
            {
                sb.Append(c);
            }
            else
            {
                sb.Append('?');
            }
        }
        return sb.ToString();
    }
}
