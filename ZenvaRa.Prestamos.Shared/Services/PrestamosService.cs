/*
 * Manages loans received by a company: it simulates a French amortization schedule, creates the
 * loan with its instalments, records instalment payments, voids or deletes loans and payments, and
 * builds a portfolio summary. Each write goes first to the loan repository and then to the finance
 * service as a double-entry record whose debit lines and credit line carry the same total. A
 * treasury row is also written when the request names a treasury account and a treasury repository
 * was supplied. Pending late fee, interest and principal are always recomputed as programmed
 * amounts minus what the stored payment records already applied. Payment-method lookups, currency
 * conversions and treasury writes swallow their exceptions and fall back to defaults, while
 * repository and finance failures propagate to the caller.
 */
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Ports;
using ZenvaRa.Prestamos.Shared.Entities;
using ZenvaRa.Prestamos.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.Prestamos.Shared.Services;

/// <summary>
/// Servicio principal para el ciclo de vida de préstamos pasivos.
/// Acopla la simulación francés, asientos financieros duales y la tesorería.
/// </summary>
public class PrestamosService : IPrestamosService
{
    /// <summary>
    /// Loan, instalment and payment storage; every public method except the simulation reads or
    /// writes through it.
    /// </summary>
    private readonly IPrestamosRepository _repository;
    /// <summary>
    /// Builds the amortization table used both for the preview and for the instalments stored at
    /// creation.
    /// </summary>
    private readonly IAmortizacionCalculator _calculator;
    /// <summary>
    /// Receives the double-entry records for disbursements and payments, and voids them either by
    /// origin module plus reference id or by the record's own id.
    /// </summary>
    private readonly IMovimientoFinancieroService _finanzasService;
    /// <summary>
    /// Supplies the base currency code and converts amounts into it, used only by the portfolio
    /// summary.
    /// </summary>
    private readonly IConversorMoneda _conversorMoneda;
    /// <summary>
    /// Optional; when null, no treasury cash-flow row is written on disbursement or payment.
    /// </summary>
    private readonly ZenvaRa.Tesoreria.Shared.Ports.ITesoreriaRepository? _tesoreriaRepository;
    /// <summary>
    /// Optional; when null, the disbursement uses payment method 1 and a payment keeps the id from
    /// its request, or 1 if that id is not positive.
    /// </summary>
    private readonly IFormaPagoService? _formaPagoService;

    /// <summary>
    /// The last two dependencies default to null, so the service can run with only the repository,
    /// calculator, finance and currency ports.
    /// </summary>
    public PrestamosService(
        IPrestamosRepository repository,
        IAmortizacionCalculator calculator,
        IMovimientoFinancieroService finanzasService,
        IConversorMoneda conversorMoneda,
        ZenvaRa.Tesoreria.Shared.Ports.ITesoreriaRepository? tesoreriaRepository = null,
        IFormaPagoService? formaPagoService = null)
    {
        _repository = repository;
        _calculator = calculator;
        _finanzasService = finanzasService;
        _conversorMoneda = conversorMoneda;
        _tesoreriaRepository = tesoreriaRepository;
        _formaPagoService = formaPagoService;
    }

    /// <summary>
    /// Preview only: nothing is saved and no input is validated, unlike creation, which rejects a
    /// non-positive principal or instalment count before it calls the same calculator.
    /// </summary>
    public TablaAmortizacionSimuladaDto SimularAmortizacion(SimularAmortizacionRequest request)
    {
        return _calculator.CalcularTabla(request);
    }

    /// <inheritdoc />
    public async Task<PrestamoDto> CrearPrestamoAsync(CrearPrestamoRequest request, CancellationToken cancellationToken = default)
    {
        // 1. Validar entradas
        if (request.MontoPrincipal <= 0)
            throw new InvalidOperationException("El monto principal debe ser mayor a cero.");

        // Both checks run before any call to the calculator or repository, so a rejected request
        // writes nothing.
        if (request.CantidadCuotasTotal <= 0)
            throw new InvalidOperationException("La cantidad de cuotas debe ser mayor a cero.");


        // 2. Generar tabla de simulación
        var simReq = new SimularAmortizacionRequest(
            request.MontoPrincipal,
            request.TasaInteresPorcentual,
            request.Periodicidad,
            request.CantidadCuotasTotal,
            request.FechaPrimerVencimiento
        );
        // The table is built from principal, rate, periodicity, instalment count and first due
        // date; the disbursement date plays no part in the schedule.
        var tabla = _calculator.CalcularTabla(simReq);

        // 3. Registrar asiento de desembolso en Finanzas (Múltiples Monedas & Múltiples Formas de Pago)
        int idPrincipal = request.IdCuentaFinancieraPrincipal > 0 ? request.IdCuentaFinancieraPrincipal : 6;
        // Account ids fall back to fixed defaults when the request sends zero or a negative value,
        // and the interest and late-fee accounts share one default. These resolved ids, not the
        // raw request values, are stored on the loan and reused when payments are recorded.
        int idIntereses = request.IdCuentaFinancieraIntereses > 0 ? request.IdCuentaFinancieraIntereses : 9;
        int idMora = request.IdCuentaFinancieraMora > 0 ? request.IdCuentaFinancieraMora : 9;
        int idBanco = request.IdCuentaFinancieraBanco > 0 ? request.IdCuentaFinancieraBanco : 2;

        // The counterparty label prefers the external name, then the third-party id; for example
        // IdTercero 15 with no name gives "Tercero #15", and neither gives "General".
        string contraparte = request.NombreContraparteExterno ?? (request.IdTercero.HasValue ? $"Tercero #{request.IdTercero}" : "General");
        string conceptoDesembolso = $"Desembolso Préstamo Pasivo de {contraparte} (Principal: {request.MontoPrincipal:N2} {request.MonedaCodigo})";

        // Preparar líneas del asiento de desembolso
        int idFormaPagoDesembolso = 1; // Default 1
        // Picks the first active payment method, or the first one of any state if none is active;
        // on an exception or an empty list the id stays 1.
        if (_formaPagoService != null)
        {
            try
            {
                var formas = await _formaPagoService.ObtenerTodasAsync(cancellationToken);
                var fPref = formas.FirstOrDefault(f => f.Estado) ?? formas.FirstOrDefault();
                if (fPref != null) idFormaPagoDesembolso = fPref.IdFormaPago;
            }
            catch { }
        }

        // Two lines with the same amount and a rate of 1 keep the entry balanced: a debit to the
        // bank account and a credit to the principal account.
        var detallesAsiento = new List<ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento>
        {
            // Débito a Caja/Banco (Ingreso real de fondos en Multimoneda y con Forma de Pago)
            new()
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = idBanco,
                IdFormaPago = idFormaPagoDesembolso,
                Monto = request.MontoPrincipal,
                Moneda = request.MonedaCodigo,
                TasaCambio = 1m
            },
            // Crédito a Préstamos y Créditos por Pagar (Deuda incluyendo su Forma de Pago/Origen)
            new()
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = idPrincipal, // 6 (Préstamos y Créditos por Pagar)
                IdFormaPago = idFormaPagoDesembolso,
                Monto = request.MontoPrincipal,
                Moneda = request.MonedaCodigo,
                TasaCambio = 1m
            }
        };

        // The loan is always stored as received, nominal-rate, French-method and Activo, whatever
        // else the request holds.
        var prestamo = new Prestamo
        {
            IdEmpresa = request.IdEmpresa,
            TipoPrestamo = TipoPrestamo.Recibido,
            IdTercero = request.IdTercero,
            NombreContraparteExterno = request.NombreContraparteExterno,
            MontoPrincipal = request.MontoPrincipal,
            MonedaCodigo = request.MonedaCodigo,
            TipoTasa = TipoTasaInteres.Nominal,
            TasaInteresAnualPorcentual = request.TasaInteresPorcentual,
            MetodoAmortizacion = MetodoAmortizacion.Frances,
            Periodicidad = request.Periodicidad,
            CantidadCuotasTotal = request.CantidadCuotasTotal,
            FechaDesembolsoUtc = request.FechaDesembolsoUtc,
            FechaPrimerVencimiento = request.FechaPrimerVencimiento,
            Estado = EstadoPrestamo.Activo,
            IdCuentaFinancieraPrincipal = idPrincipal,
            IdCuentaFinancieraIntereses = idIntereses,
            IdCuentaFinancieraMora = idMora,
            IdCuentaFinancieraBanco = idBanco,
            Observaciones = request.Observaciones,
            FechaCreacionUtc = DateTime.UtcNow
        };

        // Adjuntar cuotas simuladas
        foreach (var cuotaSim in tabla.Cuotas)
        {
            // Each simulated row becomes an unpaid instalment with no fees or late fee; its
            // SaldoInsolutoRestante starts at the simulated value and later falls by the principal
            // applied to it.
            prestamo.Cuotas.Add(new CuotaAmortizacion
            {
                NumeroCuota = cuotaSim.NumeroCuota,
                FechaVencimiento = cuotaSim.FechaVencimiento,
                MontoCapitalProgramado = cuotaSim.MontoCapital,
                MontoInteresProgramado = cuotaSim.MontoInteres,
                MontoComisionYSeguro = 0,
                CuotaTotalProgramada = cuotaSim.CuotaTotal,
                MontoMoraAcumulado = 0,
                TotalPagadoAcumulado = 0,
                SaldoInsolutoRestante = cuotaSim.SaldoInsolutoRestante,
                EstaPagada = false
            });
        }

        // Guardar préstamo
        var guardado = await _repository.GuardarPrestamoAsync(prestamo, cancellationToken);

        // Registrar Asiento Financiero
        var movimientoFinanzas = await _finanzasService.RegistrarAsync(new ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero
        {
            IdUsuario = 1, // System
            Fecha = request.FechaDesembolsoUtc,
            TipoMovimiento = TipoMovimientoFinanciero.INGRESO,
            GrupoContable = "PASIVO",
            ModuloOrigen = ModuloOrigen.PRESTAMO,
            ReferenciaId = (int)guardado.IdPrestamo,
            Descripcion = conceptoDesembolso,
            MontoTotal = request.MontoPrincipal,
            Detalles = detallesAsiento
        }, cancellationToken);

        // Actualizar préstamo con la referencia del asiento de finanzas
        guardado.IdMovimientoFinanzasDesembolso = movimientoFinanzas.IdMovimiento;
        // A second save is needed because the finance record references the loan id, which exists
        // only after the first save, while the loan in turn stores the finance record id.
        await _repository.ActualizarPrestamoAsync(guardado, cancellationToken);

        // 6. Registrar flujo de caja en Tesorería (si tiene cuenta bancaria)
        if (request.IdCuentaBancariaTesoreria.HasValue && _tesoreriaRepository != null)
        {
            // A treasury exception is swallowed, so the loan and its finance entry stay recorded
            // even if this write fails.
            try
            {
                // MontoBase equals the principal because the exchange rate is fixed at 1 for the
                // disbursement.
                var mov = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
                {
                    IdCuenta = request.IdCuentaBancariaTesoreria.Value,
                    FechaOperacion = request.FechaDesembolsoUtc,
                    Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Ingreso,
                    Monto = request.MontoPrincipal,
                    Moneda = request.MonedaCodigo,
                    TasaCambio = 1m,
                    MontoBase = request.MontoPrincipal,
                    Concepto = $"Desembolso Préstamo Pasivo #{guardado.IdPrestamo} ({contraparte})",
                    ReferenciaBancaria = $"PRESTAMO-PASIVO-{guardado.IdPrestamo}",
                    IdMovimientoFinanzasRef = movimientoFinanzas.IdMovimiento,
                    EstaConciliado = false,
                    FechaCreacionUtc = DateTime.UtcNow,
                    IdUsuario = "1"
                };
                await _tesoreriaRepository.RegistrarMovimientoAsync(mov, cancellationToken);
            }
            catch
            {
                // No interrumpir
            }
        }

        // The DTO comes from the saved entity; MapToDto derives its capital balance from whatever
        // payment records it carries.
        return MapToDto(guardado);
    }

    /// <inheritdoc />
    public async Task<PrestamoDto?> ObtenerPrestamoPorIdAsync(long idPrestamo, CancellationToken cancellationToken = default)
    {
        var prestamo = await _repository.ObtenerPrestamoPorIdAsync(idPrestamo, cancellationToken);
        // A missing loan becomes a null result here rather than the KeyNotFoundException thrown by
        // the payment and void methods.
        return prestamo != null ? MapToDto(prestamo) : null;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<PrestamoDto>> ObtenerPrestamosAsync(Guid? idEmpresa = null, EstadoPrestamo? estado = null, CancellationToken cancellationToken = default)
    {
        var prestamos = await _repository.ObtenerPrestamosAsync(idEmpresa, estado, cancellationToken);
        // Filters are passed through unchanged; a null company or state is handed to the
        // repository as is.
        return prestamos.Select(MapToDto).ToList();
    }

    /// <inheritdoc />
    public async Task<PagoCuotaDto> RegistrarPagoCuotaAsync(RegistrarPagoCuotaRequest request, CancellationToken cancellationToken = default)
    {
        // Only the sign is checked, with no upper limit, because any excess over the pending total
        // is later applied to principal.
        if (request.MontoPago <= 0)
            throw new InvalidOperationException("El monto de pago debe ser mayor a cero.");

        // 1. Obtener cuota y préstamo
        var cuota = await _repository.ObtenerCuotaPorIdAsync(request.IdCuota, cancellationToken)
                    ?? throw new KeyNotFoundException($"Cuota {request.IdCuota} no encontrada.");

        // The loan is found through the instalment's IdPrestamo, not from any id in the request.
        var prestamo = await _repository.ObtenerPrestamoPorIdAsync(cuota.IdPrestamo, cancellationToken)
                       ?? throw new KeyNotFoundException($"Préstamo {cuota.IdPrestamo} no encontrado.");

        // A fully paid instalment rejects any further payment, so no extra manual late fee can be
        // added to it through this method.
        if (cuota.EstaPagada)
            throw new InvalidOperationException("La cuota ya se encuentra totalmente liquidada.");

        // 2. Desglose de Pago Prioritario (Mora -> Interés -> Capital)
        decimal saldoPago = request.MontoPago;

        // Mora
        decimal moraPendiente = Math.Max(0, (cuota.MontoMoraAcumulado + request.MontoMoraManual) - (cuota.Pagos?.Sum(p => p.MontoMoraAplicado) ?? 0m));
        // Allocation order is late fee, then interest, then principal. Pending late fee includes
        // this request's manual late fee, minus what earlier payments applied, and a null Pagos
        // counts as nothing paid.
        decimal moraAplicada = Math.Min(saldoPago, moraPendiente);
        saldoPago -= moraAplicada;

        // Interés
        decimal interesPendiente = Math.Max(0, cuota.MontoInteresProgramado - (cuota.Pagos?.Sum(p => p.MontoInteresAplicado) ?? 0m));
        decimal interesAplicado = Math.Min(saldoPago, interesPendiente);
        saldoPago -= interesAplicado;

        // Capital
        decimal capitalPendiente = Math.Max(0, cuota.MontoCapitalProgramado - (cuota.Pagos?.Sum(p => p.MontoCapitalAplicado) ?? 0m));
        decimal capitalAplicado = Math.Min(saldoPago, capitalPendiente);
        saldoPago -= capitalAplicado;

        // Si al final queda saldo > 0 (sobrepago inusual), lo mandamos a Capital
        if (saldoPago > 0)
        {
            // Example: with pending late fee 10, interest 30 and principal 100, a payment of 150
            // applies 10, 30 and 100 and leaves 10, which is added here so the principal applied
            // becomes 110.
            capitalAplicado += saldoPago;
            saldoPago = 0;
        }

        // The manual late fee joins the stored total only after allocation, because the pending
        // figure above already included it; adding it earlier would count it twice.
        if (request.MontoMoraManual > 0)
        {
            cuota.MontoMoraAcumulado += request.MontoMoraManual;
        }

        // 3. Registrar asiento de pago en Finanzas con Múltiples Monedas y Formas de Pago
        int idPrincipal = prestamo.IdCuentaFinancieraPrincipal > 0 ? prestamo.IdCuentaFinancieraPrincipal : 6;
        // Same fallbacks as at creation, read from the stored loan; the bank account prefers the
        // request, then the loan, then the fixed default.
        int idIntereses = prestamo.IdCuentaFinancieraIntereses > 0 ? prestamo.IdCuentaFinancieraIntereses : 9;
        int idMora = prestamo.IdCuentaFinancieraMora > 0 ? prestamo.IdCuentaFinancieraMora : 9;
        int idCuentaBancariaFinanzas = request.IdCuentaBancaria > 0 ? request.IdCuentaBancaria : (prestamo.IdCuentaFinancieraBanco > 0 ? prestamo.IdCuentaFinancieraBanco : 2);
        
        // The requested method is kept only if it exists and is active; otherwise the first active
        // method, or the first of any state, replaces it. If the lookup throws, the requested or
        // default id is used unchecked.
        int idFormaPago = request.IdFormaPago > 0 ? request.IdFormaPago : 1; // Default 1
        if (_formaPagoService != null)
        {
            try
            {
                var formas = await _formaPagoService.ObtenerTodasAsync(cancellationToken);
                if (!formas.Any(f => f.IdFormaPago == idFormaPago && f.Estado))
                {
                    var fPref = formas.FirstOrDefault(f => f.Estado) ?? formas.FirstOrDefault();
                    if (fPref != null) idFormaPago = fPref.IdFormaPago;
                }
            }
            catch { }
        }

        // Debit lines are added only for non-zero parts, so the entry has one to three debits plus
        // one credit. The debits add up to MontoPago because the allocation always spends the
        // whole payment.
        var detallesAsiento = new List<ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento>();

        // Débitos de imputación: Mora, Interés, Capital (cancelación de pasivo)
        if (capitalAplicado > 0)
        {
            detallesAsiento.Add(new()
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = idPrincipal,
                IdFormaPago = idFormaPago,
                Monto = capitalAplicado,
                Moneda = request.MonedaCodigo,
                TasaCambio = request.TasaCambioManual ?? 1m
            });
        }
        if (interesAplicado > 0)
        {
            detallesAsiento.Add(new()
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = idIntereses,
                IdFormaPago = idFormaPago,
                Monto = interesAplicado,
                Moneda = request.MonedaCodigo,
                TasaCambio = request.TasaCambioManual ?? 1m
            });
        }
        if (moraAplicada > 0)
        {
            detallesAsiento.Add(new()
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = idMora,
                IdFormaPago = idFormaPago,
                Monto = moraAplicada,
                Moneda = request.MonedaCodigo,
                TasaCambio = request.TasaCambioManual ?? 1m
            });
        }

        // Crédito de salida de caja / salida bancaria
        detallesAsiento.Add(new()
        {
            TipoLinea = TipoLineaContable.HABER,
            IdCuentaFinanciera = idCuentaBancariaFinanzas,
            IdFormaPago = idFormaPago,
            Monto = request.MontoPago,
            Moneda = request.MonedaCodigo,
            TasaCambio = request.TasaCambioManual ?? 1m
        });

        // With no external name the label falls back to the loan number, not to the third-party id
        // as at creation.
        string contraparte = prestamo.NombreContraparteExterno ?? $"Préstamo #{prestamo.IdPrestamo}";
        string conceptoPago = $"Pago Cuota #{cuota.NumeroCuota} Préstamo Pasivo #{prestamo.IdPrestamo} ({contraparte})";

        // ReferenciaId is the instalment id, which is what deletion later matches when it voids
        // payment entries by origin.
        var movFinanzas = await _finanzasService.RegistrarAsync(new ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero
        {
            IdUsuario = 1,
            Fecha = request.FechaPago ?? DateTime.UtcNow,
            TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
            GrupoContable = "PASIVO",
            ModuloOrigen = ModuloOrigen.AMORTIZACION_PRESTAMO,
            ReferenciaId = (int)cuota.IdCuota,
            Descripcion = conceptoPago,
            MontoTotal = request.MontoPago,
            Detalles = detallesAsiento
        }, cancellationToken);

        // 5. Guardar rastro del pago
        var pago = new PagoCuotaPrestamo
        {
            IdCuota = cuota.IdCuota,
            IdPrestamo = prestamo.IdPrestamo,
            FechaPagoUtc = request.FechaPago ?? DateTime.UtcNow,
            MontoTotalPagado = request.MontoPago,
            MontoCapitalAplicado = capitalAplicado,
            MontoInteresAplicado = interesAplicado,
            MontoMoraAplicado = moraAplicada,
            MontoComisionAplicado = 0,
            MonedaCodigo = request.MonedaCodigo,
            TasaCambio = request.TasaCambioManual ?? 1m,
            IdCuentaBancaria = idCuentaBancariaFinanzas,
            IdMovimientoFinanzasRef = movFinanzas.IdMovimiento,
            ReferenciaPago = request.ReferenciaPago,
            Observaciones = request.Observaciones,
            FechaCreacionUtc = DateTime.UtcNow,
            IdUsuarioCreacion = "1"
        };

        // The stored split is what later payments, reversals and the loan view sum to find amounts
        // already applied.
        var pagoGuardado = await _repository.GuardarPagoAsync(pago, cancellationToken);

        // 6. Actualizar control de liquidación en la cuota
        cuota.TotalPagadoAcumulado += request.MontoPago;
        // Outstanding principal drops by the applied principal, including any overpayment, and is
        // floored at zero.
        cuota.SaldoInsolutoRestante = Math.Max(0, cuota.SaldoInsolutoRestante - capitalAplicado);

        // The instalment counts as paid once the accumulated total reaches the programmed total
        // plus the accumulated late fee; for example, programmed 140 and late fee 10 close after
        // payments of 100 and 50.
        decimal valorTotalCuota = cuota.CuotaTotalProgramada + cuota.MontoMoraAcumulado;
        if (cuota.TotalPagadoAcumulado >= valorTotalCuota)
        {
            cuota.EstaPagada = true;
            cuota.FechaLiquidacionTotal = DateTime.UtcNow;
        }

        // Saved before the loan check below, because that check reloads the instalments from the
        // repository.
        await _repository.ActualizarCuotaAsync(cuota, cancellationToken);

        // 7. Verificar si el préstamo completo está liquidado
        bool prestamoLiquidado = (await _repository.ObtenerCuotasPorPrestamoAsync(prestamo.IdPrestamo, cancellationToken))
                                    .All(c => c.EstaPagada);

        // The loan becomes Cancelado only when every reloaded instalment is paid; an empty
        // instalment list also makes All true.
        if (prestamoLiquidado)
        {
            prestamo.Estado = EstadoPrestamo.Cancelado;
            await _repository.ActualizarPrestamoAsync(prestamo, cancellationToken);
        }

        // 8. Registrar flujo en Tesorería (si hay cuenta bancaria)
        if (request.IdCuentaBancariaTesoreria.HasValue && _tesoreriaRepository != null)
        {
            try
            {
                // Without a manual rate, 1 is used and MontoBase equals the payment; a rate of 3.5
                // on a payment of 100 gives a base of 350.
                decimal tasaAplicada = request.TasaCambioManual ?? 1m;
                var mov = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
                {
                    IdCuenta = request.IdCuentaBancariaTesoreria.Value,
                    FechaOperacion = request.FechaPago ?? DateTime.UtcNow,
                    Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Egreso,
                    Monto = request.MontoPago,
                    Moneda = request.MonedaCodigo,
                    TasaCambio = tasaAplicada,
                    MontoBase = request.MontoPago * tasaAplicada,
                    Concepto = conceptoPago,
                    ReferenciaBancaria = request.ReferenciaPago,
                    IdMovimientoFinanzasRef = movFinanzas.IdMovimiento,
                    EstaConciliado = false,
                    FechaCreacionUtc = DateTime.UtcNow,
                    IdUsuario = "1"
                };
                // Any exception here is swallowed after the finance entry and payment record are
                // already stored.
                await _tesoreriaRepository.RegistrarMovimientoAsync(mov, cancellationToken);
            }
            catch
            {
                // No interrumpir flujo financiero principal
            }
        }

        // The DTO comes from the record the repository returned, so it carries the assigned
        // payment id.
        return MapPagoToDto(pagoGuardado);
    }

    /// <inheritdoc />
    public async Task<ResumenCarteraPrestamosDto> ObtenerResumenCarteraAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        // Loans in every state are loaded; the loop below only counts those in Activo.
        var prestamos = await _repository.ObtenerPrestamosAsync(idEmpresa, null, cancellationToken);

        // USD is used when the base currency lookup throws or returns a blank code.
        string codigoBase = "USD";
        try
        {
            var baseDivisa = await _conversorMoneda.ObtenerMonedaBaseAsync(cancellationToken);
            if (!string.IsNullOrWhiteSpace(baseDivisa?.Codigo)) codigoBase = baseDivisa.Codigo;
        }
        catch { }

        // Amounts are summed in the base currency; the two counters hold active loans and active
        // loans with at least one overdue instalment.
        decimal totalDeudaPasiva = 0;
        decimal totalCuotasMesPorPagar = 0;
        int activos = 0;
        int mora = 0;

        var hoy = DateTime.Today;
        // The window runs from day 1 to the last day of the current month, compared by date only,
        // so both ends are inclusive.
        var inicioMes = new DateTime(hoy.Year, hoy.Month, 1);
        var finMes = inicioMes.AddMonths(1).AddDays(-1);

        foreach (var p in prestamos)
        {
            if (p.Estado == EstadoPrestamo.Activo)
            {
                activos++;
                // Deuda de capital restante
                decimal capitalYaPagado = p.Pagos?.Sum(x => x.MontoCapitalAplicado) ?? 0m;
                // The principal balance comes from the payment records, not from instalment
                // balances, and is floored at zero.
                decimal saldoCapital = Math.Max(0, p.MontoPrincipal - capitalYaPagado);
                
                decimal saldoCapitalBase = saldoCapital;
                try
                {
                    // If conversion throws, the amount in the loan's own currency is added
                    // instead.
                    saldoCapitalBase = await _conversorMoneda.ConvertirAMonedaBaseAsync(saldoCapital, p.MonedaCodigo, cancellationToken);
                }
                catch { saldoCapitalBase = saldoCapital; }

                totalDeudaPasiva += saldoCapitalBase;

                // Revisar vencimientos y mora
                bool prestamoTieneMora = false;
                if (p.Cuotas != null)
                {
                    foreach (var cuota in p.Cuotas)
                    {
                        if (!cuota.EstaPagada)
                        {
                            // One overdue unpaid instalment is enough to count the loan once,
                            // however many are overdue.
                            if (cuota.FechaVencimiento.Date < hoy)
                            {
                                prestamoTieneMora = true;
                            }

                            if (!cuota.EstaPagada && cuota.FechaVencimiento.Date >= inicioMes && cuota.FechaVencimiento.Date <= finMes)
                            {
                                // Pending amount for an instalment due this month is the
                                // programmed total plus late fee minus paid, floored at zero; for
                                // example 140 + 10 - 100 = 50.
                                decimal pendienteCuota = Math.Max(0, cuota.CuotaTotalProgramada + cuota.MontoMoraAcumulado - cuota.TotalPagadoAcumulado);
                                decimal pendienteCuotaBase = pendienteCuota;
                                try
                                {
                                    pendienteCuotaBase = await _conversorMoneda.ConvertirAMonedaBaseAsync(pendienteCuota, p.MonedaCodigo, cancellationToken);
                                }
                                catch { pendienteCuotaBase = pendienteCuota; }

                                totalCuotasMesPorPagar += pendienteCuotaBase;
                            }
                        }
                    }
                }

                if (prestamoTieneMora) mora++;
            }
        }

        // Totals are reported with the base currency code chosen above.
        return new ResumenCarteraPrestamosDto(totalDeudaPasiva, totalCuotasMesPorPagar, activos, mora, codigoBase);
    }

    /// <inheritdoc />
    public async Task<bool> AnularPrestamoAsync(long idPrestamo, string? motivo = null, CancellationToken cancellationToken = default)
    {
        var prestamo = await _repository.ObtenerPrestamoPorIdAsync(idPrestamo, cancellationToken)
                       ?? throw new KeyNotFoundException($"Préstamo {idPrestamo} no encontrado.");

        // A loan that is already cancelled, whether paid off or voided earlier, returns true
        // without touching finance.
        if (prestamo.Estado == EstadoPrestamo.Cancelado)
            return true;

        // Anular asiento financiero del desembolso si lo tiene; si falla, el préstamo no cambia
        if (prestamo.IdMovimientoFinanzasDesembolso.HasValue)
        {
            // The disbursement entry is voided by origin and loan id, then by its own stored id.
            await _finanzasService.AnularPorOrigenAsync(ModuloOrigen.PRESTAMO, (int)prestamo.IdPrestamo, cancellationToken);
            await _finanzasService.AnularAsientoPorIdAsync(prestamo.IdMovimientoFinanzasDesembolso.Value, cancellationToken);
        }

        prestamo.Estado = EstadoPrestamo.Cancelado;
        // The reason is appended after existing remarks with a separator; for example, remarks
        // "nota" and no reason give "nota | Anulado: Por usuario".
        prestamo.Observaciones = string.IsNullOrWhiteSpace(prestamo.Observaciones)
            ? "Anulado: " + (motivo ?? "Por usuario")
            : prestamo.Observaciones + " | Anulado: " + (motivo ?? "Por usuario");

        await _repository.ActualizarPrestamoAsync(prestamo, cancellationToken);

        // Returns true on every path that does not throw.
        return true;
    }

    /// <inheritdoc />
    public async Task<bool> EliminarPrestamoAsync(long idPrestamo, CancellationToken cancellationToken = default)
    {
        var prestamo = await _repository.ObtenerPrestamoPorIdAsync(idPrestamo, cancellationToken)
                       ?? throw new KeyNotFoundException($"Préstamo {idPrestamo} no encontrado.");

        // Anular asientos de pagos
        if (prestamo.Pagos != null && prestamo.Pagos.Any())
        {
            foreach (var pago in prestamo.Pagos)
            {
                // Each payment's entry is voided by origin and its instalment id, matching the
                // ReferenciaId used when it was recorded; several payments on one instalment
                // repeat the same call.
                await _finanzasService.AnularPorOrigenAsync(ModuloOrigen.AMORTIZACION_PRESTAMO, (int)pago.IdCuota, cancellationToken);
            }
        }

        // Anular asiento de desembolso
        await _finanzasService.AnularPorOrigenAsync(ModuloOrigen.PRESTAMO, (int)prestamo.IdPrestamo, cancellationToken);
        // The disbursement is voided by origin even when no id is stored, and then also by its
        // stored id when one is present.
        if (prestamo.IdMovimientoFinanzasDesembolso.HasValue)
        {
            await _finanzasService.AnularAsientoPorIdAsync(prestamo.IdMovimientoFinanzasDesembolso.Value, cancellationToken);
        }

        // The loan is deleted after the voids. A void that fails stops the deletion.
        return await _repository.EliminarPrestamoAsync(idPrestamo, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> AnularPagoCuotaAsync(long idPagoCuota, string? motivo = null, CancellationToken cancellationToken = default)
    {
        var pago = await _repository.ObtenerPagoPorIdAsync(idPagoCuota, cancellationToken)
                   ?? throw new KeyNotFoundException($"Pago {idPagoCuota} no encontrado.");

        var cuota = await _repository.ObtenerCuotaPorIdAsync(pago.IdCuota, cancellationToken)
                   ?? throw new KeyNotFoundException($"Cuota {pago.IdCuota} no encontrada.");

        // The loan is found through the payment's IdPrestamo, and its instalment list feeds the
        // paid-off check below.
        var prestamo = await _repository.ObtenerPrestamoPorIdAsync(pago.IdPrestamo, cancellationToken)
                       ?? throw new KeyNotFoundException($"Préstamo {pago.IdPrestamo} no encontrado.");

        // Anular asiento financiero del pago buscando por Origen y Referencia
        if (pago.IdMovimientoFinanzasRef.HasValue)
        {
            // Only this payment's own entry is voided; the instalment's other payments keep theirs.
            await _finanzasService.AnularAsientoPorIdAsync(pago.IdMovimientoFinanzasRef.Value, cancellationToken);
        }

        // Only a loan that was paid off is reactivated below; a loan voided by the user stays
        // cancelled.
        bool prestamoLiquidado = prestamo.Cuotas.All(c => c.EstaPagada);

        // Revertir control de liquidación de la cuota
        cuota.TotalPagadoAcumulado = Math.Max(0, cuota.TotalPagadoAcumulado - pago.MontoTotalPagado);
        // Reversal mirrors the payment: the paid amount and principal are given back. The paid
        // total is floored at zero, but outstanding principal is not capped. Accrued fees stay
        // owed: the fees a payment covered are read from the payments, and this one is deleted.
        cuota.SaldoInsolutoRestante += pago.MontoCapitalAplicado;

        // Paid status is recomputed against the current late-fee total; for example, programmed
        // 140, late fee 10 and paid 150 minus a reversed 50 leaves 100, so the instalment reopens.
        decimal valorTotalCuota = cuota.CuotaTotalProgramada + cuota.MontoMoraAcumulado;
        cuota.EstaPagada = cuota.TotalPagadoAcumulado >= valorTotalCuota;
        if (!cuota.EstaPagada)
        {
            // Only instalments that remain fully paid keep a settlement date.
            cuota.FechaLiquidacionTotal = null;
        }

        // The instalment is saved before the loan status changes and before the payment row is
        // deleted.
        await _repository.ActualizarCuotaAsync(cuota, cancellationToken);

        // Reactivar préstamo si estaba cancelado
        if (prestamo.Estado == EstadoPrestamo.Cancelado && prestamoLiquidado)
        {
            // Reactivation relies on the paid-off check taken before this reversal changed the
            // instalment.
            prestamo.Estado = EstadoPrestamo.Activo;
            await _repository.ActualizarPrestamoAsync(prestamo, cancellationToken);
        }

        // Eliminar el pago de la base de datos
        await _repository.EliminarPagoAsync(idPagoCuota, cancellationToken);

        // Returns true whenever no lookup, void or write throws.
        return true;
    }

    /// <summary>
    /// Builds the loan view: capital balance, interest paid and late fee paid are sums over payment
    /// records, and null collections give zeros and empty lists.
    /// </summary>
    private static PrestamoDto MapToDto(Prestamo p)
    {
        var hoy = DateTime.Today;
        decimal capitalPagado = p.Pagos?.Sum(x => x.MontoCapitalAplicado) ?? 0m;
        decimal saldoCapital = Math.Max(0, p.MontoPrincipal - capitalPagado);
        decimal interesPagado = p.Pagos?.Sum(x => x.MontoInteresAplicado) ?? 0m;
        decimal moraPagada = p.Pagos?.Sum(x => x.MontoMoraAplicado) ?? 0m;

        int cuotasPagadas = p.Cuotas?.Count(c => c.EstaPagada) ?? 0;

        var cuotasDto = p.Cuotas?
            .OrderBy(c => c.NumeroCuota)
            .Select(c =>
            {
                // The label is Pagada when paid, Vencida when unpaid with a due date before today,
                // and Pendiente otherwise.
                string estadoLabel = c.EstaPagada ? "Pagada" : (c.FechaVencimiento.Date < hoy ? "Vencida" : "Pendiente");
                return new CuotaAmortizacionDto(
                    c.IdCuota, c.IdPrestamo, c.NumeroCuota, c.FechaVencimiento,
                    c.MontoCapitalProgramado, c.MontoInteresProgramado, c.CuotaTotalProgramada,
                    c.MontoMoraAcumulado, c.TotalPagadoAcumulado, c.SaldoInsolutoRestante,
                    c.EstaPagada, c.FechaLiquidacionTotal, estadoLabel
                );
            })
            .ToList() ?? new List<CuotaAmortizacionDto>();

        // Payments are listed newest first, while instalments are listed by number.
        var pagosDto = p.Pagos?
            .OrderByDescending(x => x.FechaPagoUtc)
            .Select(MapPagoToDto)
            .ToList() ?? new List<PagoCuotaDto>();

        return new PrestamoDto(
            p.IdPrestamo, p.IdEmpresa, p.IdTercero, p.NombreContraparteExterno,
            p.MontoPrincipal, saldoCapital, interesPagado, moraPagada,
            p.MonedaCodigo, p.TasaInteresAnualPorcentual, p.Periodicidad,
            p.CantidadCuotasTotal, cuotasPagadas, p.FechaDesembolsoUtc,
            p.FechaPrimerVencimiento, p.Estado, p.IdMovimientoFinanzasDesembolso,
            p.IdCuentaFinancieraPrincipal, p.IdCuentaFinancieraIntereses,
            p.IdCuentaFinancieraMora, p.IdCuentaFinancieraBanco,
            p.Observaciones, p.FechaCreacionUtc, cuotasDto, pagosDto
        );
    }

    /// <summary>
    /// A field-for-field copy of a payment record, with no derived values.
    /// </summary>
    private static PagoCuotaDto MapPagoToDto(PagoCuotaPrestamo p)
    {
        return new PagoCuotaDto(
            p.IdPagoCuota, p.IdCuota, p.IdPrestamo, p.FechaPagoUtc,
            p.MontoTotalPagado, p.MontoCapitalAplicado, p.MontoInteresAplicado, p.MontoMoraAplicado,
            p.MonedaCodigo, p.TasaCambio, p.IdCuentaBancaria,
            p.IdMovimientoFinanzasRef, p.ReferenciaPago, p.Observaciones
        );
    }
}
