/*
 * Records dividend decrees and per-partner dividend payments. Each one is posted as a balanced
 * double-entry movement through the finance service, and only then is the decree or payment stored
 * through the partners repository. A decree fixes an amount per share from the company's
 * configured total of issued shares. A payment multiplies that amount by the partner's share
 * count, splits off a withholding percentage, and credits the net and the withheld parts to
 * separate accounts. Both paths read the company configuration for account ids, substituting fixed
 * ids for some configured values, and take a payment-method id from the optional payment-method
 * service.
 */
using ZenvaRa.Socios.Shared.DTOs;
using ZenvaRa.Socios.Shared.Entities;
using ZenvaRa.Socios.Shared.Enums;
using ZenvaRa.Socios.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;

namespace ZenvaRa.Socios.Shared.Services;

public class DividendosService : IDividendosService
{
    private readonly ISociosRepository _repository;
    private readonly IMovimientoFinancieroService _finanzasService;
    private readonly IFormaPagoService? _formaPagoService;

    /// <summary>
    /// The payment-method service defaults to null, so the class can be built without it, as
    /// AddSocios does when none is registered.
    /// </summary>
    public DividendosService(
        ISociosRepository repository,
        IMovimientoFinancieroService finanzasService,
        IFormaPagoService? formaPagoService = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _formaPagoService = formaPagoService;
    }

    /// <summary>
    /// Validates the input, derives the per-share amount, registers the ledger movement and then
    /// stores the decree. The movement must be registered first because the decree keeps its id.
    /// </summary>
    public async Task<DecretoDividendoDto> DecretarDividendosAsync(CrearDecretoDividendoDto dto, CancellationToken cancellationToken = default)
    {
        // Both checks run before any repository or ledger call, so rejected input leaves nothing
        // written.
        if (dto.MontoTotalDecretado <= 0)
        {
            throw new InvalidOperationException("El monto a decretar en dividendos debe ser mayor a cero.");
        }

        if (string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea))
        {
            throw new InvalidOperationException("Todo decreto de dividendos exige el número de acta de asamblea.");
        }

        // The configuration is fetched or created for the company. Zero or fewer issued shares
        // would leave the per-share division meaningless, so that case is rejected.
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(dto.IdEmpresa, cancellationToken);
        if (config.TotalAccionesEmitidas <= 0)
        {
            throw new InvalidOperationException("No se pueden decretar dividendos sin acciones emitidas configuradas.");
        }

        // Kept to six decimals so small per-share amounts are not lost: 1000 over 3 shares gives
        // 333.333333, and payments later round the product to cents.
        decimal montoPorAccion = Math.Round(dto.MontoTotalDecretado / config.TotalAccionesEmitidas, 6, MidpointRounding.AwayFromZero);
        // The same timestamp dates both the ledger movement and the decree. FechaCreacionUtc below
        // is always the current time.
        DateTime fechaOperacion = dto.Fecha ?? DateTime.UtcNow;

        // 1. Asiento Contable en el General Ledger (Decreto de Dividendos: Débito Utilidades Acumuladas, Crédito Dividendos por Pagar)
        int idFormaPagoEnSistema = await ObtenerIdFormaPagoAsync(cancellationToken);
        // A configured account id is used only when it is positive and differs from 4; otherwise
        // 12 is posted. For example, a configured 0 or 4 posts to 12, while a configured 30 posts
        // to 30.
        int idCuentaUtilidades = config.IdCuentaFinancieraUtilidadesAcumuladas > 0 && config.IdCuentaFinancieraUtilidadesAcumuladas != 4 ? config.IdCuentaFinancieraUtilidadesAcumuladas : 12; // Utilidades Acumuladas o Compensadora Ajuste
        // Same substitution for the liability account: a positive id other than 5 is kept,
        // anything else becomes 6. The payment path applies the identical rule, so the account
        // credited here is the one debited there.
        int idCuentaPasivo = config.IdCuentaFinancieraDividendosPorPagar > 0 && config.IdCuentaFinancieraDividendosPorPagar != 5 ? config.IdCuentaFinancieraDividendosPorPagar : 6; // Dividendos Por Pagar

        var movimiento = new MovimientoFinanciero
        {
            IdUsuario = 1,
            Fecha = fechaOperacion,
            TipoMovimiento = TipoMovimientoFinanciero.NEUTRAL,
            ModuloOrigen = ModuloOrigen.APORTE_CAPITAL,
            ReferenciaId = 0,
            Descripcion = $"Decreto de Dividendos - Período: {dto.PeriodoFiscal} (Acta: {dto.NumeroActaAsamblea})",
            Detalles = new List<DetalleMovimiento>
            {
                new()
                {
                    // Debit and credit carry the same total and currency at a fixed rate of 1, so
                    // the entry balances without conversion.
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = idCuentaUtilidades,
                    IdFormaPago = idFormaPagoEnSistema,
                    Monto = dto.MontoTotalDecretado,
                    Moneda = dto.MonedaCodigo,
                    TasaCambio = 1.00m
                },
                new()
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = idCuentaPasivo,
                    IdFormaPago = idFormaPagoEnSistema,
                    Monto = dto.MontoTotalDecretado,
                    Moneda = dto.MonedaCodigo,
                    TasaCambio = 1.00m
                }
            }
        };

        // The returned movement's IdMovimiento links the decree to the ledger entry.
        var movGuardado = await _finanzasService.RegistrarAsync(movimiento, cancellationToken);

        // 2. Guardar decreto
        var decreto = new DecretoDividendo
        {
            IdEmpresa = dto.IdEmpresa,
            NumeroActaAsamblea = dto.NumeroActaAsamblea,
            FechaDecretoUtc = fechaOperacion,
            PeriodoFiscal = dto.PeriodoFiscal,
            MontoTotalDecretado = dto.MontoTotalDecretado,
            MontoDividendoPorAccion = montoPorAccion,
            MonedaCodigo = dto.MonedaCodigo,
            TasaCambio = 1.00m,
            IdMovimientoFinanzasRef = movGuardado.IdMovimiento,
            Estado = EstadoDecretoDividendo.Decretado,
            FechaCreacionUtc = DateTime.UtcNow
        };

        // The repository returns the stored entity, so the DTO carries the id that was assigned on
        // save.
        var creado = await _repository.CrearDecretoAsync(decreto, cancellationToken);
        return MapDecretoToDto(creado);
    }

    /// <summary>
    /// A null company id is passed to the repository unchanged. The records are mapped into a new
    /// list of DTOs.
    /// </summary>
    public async Task<IReadOnlyList<DecretoDividendoDto>> ObtenerDecretosAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        var records = await _repository.ObtenerDecretosAsync(idEmpresa, cancellationToken);
        return records.Select(MapDecretoToDto).ToList();
    }

    /// <summary>
    /// Checks the withholding range, loads the decree and the partner, and refuses a second paid
    /// payment for the same pair. It then computes gross, withheld and net amounts, posts a two- or
    /// three-line movement, and stores the payment.
    /// </summary>
    public async Task<PagoDividendoDto> PagarDividendoSocioAsync(PagarDividendoRequest request, CancellationToken cancellationToken = default)
    {
        // Both bounds are allowed. At 0 there is no withholding line. At 100 the net is zero and
        // the whole gross is credited to the withholding account.
        if (request.PorcentajeRetencion < 0 || request.PorcentajeRetencion > 100)
        {
            throw new InvalidOperationException("El porcentaje de retención debe estar entre 0 y 100.");
        }

        // A missing decree or partner raises KeyNotFoundException before any ledger work.
        var decreto = await _repository.ObtenerDecretoPorIdAsync(request.IdDecreto, cancellationToken)
                      ?? throw new KeyNotFoundException($"Decreto {request.IdDecreto} no encontrado.");

        var socio = await _repository.ObtenerSocioPorIdAsync(request.IdSocio, cancellationToken)
                    ?? throw new KeyNotFoundException($"Socio {request.IdSocio} no encontrado.");

        var pagosExistentes = await _repository.ObtenerPagosPorDecretoAsync(request.IdDecreto, cancellationToken);
        // Only payments in the Pagado state block a new one; an earlier payment for this partner
        // in any other state does not.
        if (pagosExistentes.Any(p => p.IdSocio == request.IdSocio && p.Estado == EstadoPagoDividendo.Pagado))
        {
            throw new InvalidOperationException($"El socio {request.IdSocio} ya tiene un pago registrado para el decreto {request.IdDecreto}.");
        }

        // The configuration is read for the decree's company rather than from the request, so
        // account ids follow the company that issued the decree.
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(decreto.IdEmpresa, cancellationToken);

        // Example: 333.333333 per share times 10 shares is 3333.33333, rounded away from zero to
        // 3333.33.
        decimal montoBruto = Math.Round(decreto.MontoDividendoPorAccion * socio.CantidadAcciones, 2, MidpointRounding.AwayFromZero);
        // At 10 percent, 3333.33 times 0.10 is 333.333, which rounds to 333.33. The net is then
        // 3000.00, and deriving it by subtraction keeps net plus withheld exactly equal to gross.
        decimal montoRetenido = Math.Round(montoBruto * (request.PorcentajeRetencion / 100m), 2, MidpointRounding.AwayFromZero);
        decimal netoPagado = montoBruto - montoRetenido;

        DateTime fechaOperacion = request.Fecha ?? DateTime.UtcNow;

        // 1. Asiento Contable en el General Ledger (Pago de Dividendos real)
        int idFormaPagoEnSistema = await ObtenerIdFormaPagoAsync(cancellationToken);
        int idCuentaPasivo = config.IdCuentaFinancieraDividendosPorPagar > 0 && config.IdCuentaFinancieraDividendosPorPagar != 5 ? config.IdCuentaFinancieraDividendosPorPagar : 6; // Dividendos por Pagar
        // A configured withholding account is kept when it is positive and differs from 6;
        // otherwise 7 is used.
        int idCuentaRetenciones = config.IdCuentaFinancieraRetencionesImpuesto > 0 && config.IdCuentaFinancieraRetencionesImpuesto != 6 ? config.IdCuentaFinancieraRetencionesImpuesto : 7;

        // The gross is debited to the liability and the net credited to the caller's source
        // account. With the withholding credit, the credits add back to the gross: 3000.00 plus
        // 333.33 is 3333.33.
        var detalles = new List<DetalleMovimiento>
        {
            new()
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = idCuentaPasivo,
                IdFormaPago = idFormaPagoEnSistema,
                Monto = montoBruto,
                Moneda = decreto.MonedaCodigo,
                TasaCambio = 1.00m
            },
            new()
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = request.IdCuentaFinancieraOrigen,
                IdFormaPago = idFormaPagoEnSistema,
                Monto = netoPagado,
                Moneda = decreto.MonedaCodigo,
                TasaCambio = 1.00m
            }
        };

        // The withholding line is added only when something was withheld, so a zero percentage
        // gives a two-line entry.
        if (montoRetenido > 0 && idCuentaRetenciones > 0)
        {
            detalles.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = idCuentaRetenciones,
                IdFormaPago = idFormaPagoEnSistema,
                Monto = montoRetenido,
                Moneda = decreto.MonedaCodigo,
                TasaCambio = 1.00m
            });
        }

        // ReferenciaId holds the partner id cast to int, tying this movement to the partner.
        var movimiento = new MovimientoFinanciero
        {
            IdUsuario = 1,
            Fecha = fechaOperacion,
            TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
            ModuloOrigen = ModuloOrigen.APORTE_CAPITAL,
            ReferenciaId = (int)socio.IdSocio,
            Descripcion = $"Pago Dividendos - Socio: {socio.NombreCompleto} (Decreto: {decreto.NumeroActaAsamblea})",
            Detalles = detalles
        };

        // The movement is saved before the payment so that the payment can hold the movement's id.
        var movGuardado = await _finanzasService.RegistrarAsync(movimiento, cancellationToken);

        // 2. Guardar pago
        var pago = new PagoDividendo
        {
            IdDecreto = request.IdDecreto,
            IdSocio = request.IdSocio,
            CantidadAccionesAlCorte = socio.CantidadAcciones,
            MontoBrutoDividendo = montoBruto,
            PorcentajeRetencion = request.PorcentajeRetencion,
            MontoRetenidoImpuesto = montoRetenido,
            NetoPagado = netoPagado,
            IdCuentaFinancieraOrigen = request.IdCuentaFinancieraOrigen,
            FechaPagoUtc = fechaOperacion,
            ReferenciaPago = request.ReferenciaPago,
            IdMovimientoFinanzasRef = movGuardado.IdMovimiento,
            Estado = EstadoPagoDividendo.Pagado
        };

        // The partner name comes from the partner already loaded, not from the stored payment.
        var pagoCreado = await _repository.RegistrarPagoDividendoAsync(pago, cancellationToken);
        return MapPagoToDto(pagoCreado, socio.NombreCompleto);
    }

    public async Task<IReadOnlyList<PagoDividendoDto>> ObtenerPagosPorDecretoAsync(long idDecreto, CancellationToken cancellationToken = default)
    {
        var pagos = await _repository.ObtenerPagosPorDecretoAsync(idDecreto, cancellationToken);
        // A stored payment whose Socio is not loaded is labelled with its partner id instead of a
        // name.
        var dtos = pagos.Select(p => MapPagoToDto(p, p.Socio?.NombreCompleto ?? $"Socio #{p.IdSocio}")).ToList();
        // The decree is liquidated to each active partner: one not paid yet shows as a pending
        // payout of its gross share, which PagarDividendoSocioAsync then pays.
        var decreto = await _repository.ObtenerDecretoPorIdAsync(idDecreto, cancellationToken);
        // Partners with no stored payment in any state get a row built in memory and never saved.
        // Its gross uses the same formula and rounding as PagarDividendoSocioAsync, and its unset
        // fields keep their default values.
        foreach (var socio in (await _repository.ObtenerSociosAsync(decreto.IdEmpresa, true, cancellationToken)).Where(s => pagos.All(p => p.IdSocio != s.IdSocio)))
            dtos.Add(MapPagoToDto(new PagoDividendo { IdDecreto = idDecreto, IdSocio = socio.IdSocio, CantidadAccionesAlCorte = socio.CantidadAcciones, MontoBrutoDividendo = Math.Round(decreto.MontoDividendoPorAccion * socio.CantidadAcciones, 2, MidpointRounding.AwayFromZero) }, socio.NombreCompleto));
        return dtos;
    }

    /// <summary>
    /// Returns the first payment method whose Estado is true, else the first method of any state.
    /// It returns 2 when the service is absent, returns an empty list, or throws.
    /// </summary>
    private async Task<int> ObtenerIdFormaPagoAsync(CancellationToken cancellationToken)
    {
        if (_formaPagoService != null)
        {
            try
            {
                var formasPago = await _formaPagoService.ObtenerTodasAsync(cancellationToken);
                var formaTransferencia = formasPago.FirstOrDefault(f => f.Estado) ?? formasPago.FirstOrDefault();
                if (formaTransferencia != null)
                {
                    return formaTransferencia.IdFormaPago;
                }
            }
            catch
            {
                // Se ignora el error y se aplica el fallback a ID 2 (Transferencia)
            }
        }
        return 2; // Transferencia ID Default
    }

    /// <summary>
    /// The mapping is positional, so the argument order must match the DTO constructor.
    /// </summary>
    private static DecretoDividendoDto MapDecretoToDto(DecretoDividendo d) => new(
        d.IdDecreto, d.IdEmpresa, d.NumeroActaAsamblea, d.FechaDecretoUtc, d.PeriodoFiscal,
        d.MontoTotalDecretado, d.MontoDividendoPorAccion, d.MonedaCodigo, d.TasaCambio,
        d.IdMovimientoFinanzasRef, d.Estado);

    /// <summary>
    /// The name is passed in because callers take it from different sources.
    /// </summary>
    private static PagoDividendoDto MapPagoToDto(PagoDividendo p, string nombreSocio) => new(
        p.IdPagoDividendo, p.IdDecreto, p.IdSocio, nombreSocio, p.CantidadAccionesAlCorte,
        p.MontoBrutoDividendo, p.PorcentajeRetencion, p.MontoRetenidoImpuesto, p.NetoPagado,
        p.IdCuentaFinancieraOrigen, p.FechaPagoUtc, p.ReferenciaPago, p.IdMovimientoFinanzasRef, p.Estado);
}
