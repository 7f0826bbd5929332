/*
 * Manages a company's partners (socios), its share-capital configuration and the capital
 * contributions partners make, keeping the partner repository, the finance ledger and, when
 * supplied, treasury in step. Reads map entities to DTOs and recompute each partner's percentage
 * against the configured total of issued shares. Registering or updating a partner checks that
 * active partners' shares stay within that total. Recording a contribution converts its amount to
 * the configuration currency and posts a two-line debit/credit entry in finance. It then saves the
 * contribution with that entry's id and adds a treasury income for bank or cash contributions.
 * Deleting or editing a contribution first annuls the linked finance entry and the treasury
 * movement that carries the same finance id, then removes or rewrites the contribution.
 */
using ZenvaRa.Socios.Shared.DTOs;
using ZenvaRa.Socios.Shared.Entities;
using ZenvaRa.Socios.Shared.Enums;
using ZenvaRa.Socios.Shared.Ports;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Enums;

namespace ZenvaRa.Socios.Shared.Services;

/// <summary>
/// Keeps no state between calls beyond the injected collaborators, and every method reloads the
/// configuration it needs, so a changed share total or currency takes effect on the next call.
/// </summary>
public class SociosService : ISociosService
{
    private readonly ISociosRepository _repository;
    private readonly IMovimientoFinancieroService _finanzasService;
    private readonly IConversorMoneda _conversorMoneda;
    /// <summary>
    /// Optional; when null, contributions are recorded only in the partner repository and finance,
    /// and deletions or edits skip the treasury reversal.
    /// </summary>
    private readonly ITesoreriaRepository? _tesoreriaRepository;
    /// <summary>
    /// Optional; when null, every finance line uses payment form id 2.
    /// </summary>
    private readonly IFormaPagoService? _formaPagoService;

    /// <summary>
    /// Overload without the treasury and payment-form services; both are passed as null, so the
    /// steps that depend on them are skipped.
    /// </summary>
    public SociosService(
        ISociosRepository repository,
        IMovimientoFinancieroService finanzasService,
        IConversorMoneda conversorMoneda)
        : this(repository, finanzasService, conversorMoneda, null, null)
    {
    }

    /// <summary>
    /// Overload with treasury but no payment-form service, so finance lines keep payment form id 2.
    /// </summary>
    public SociosService(
        ISociosRepository repository,
        IMovimientoFinancieroService finanzasService,
        IConversorMoneda conversorMoneda,
        ITesoreriaRepository? tesoreriaRepository)
        : this(repository, finanzasService, conversorMoneda, tesoreriaRepository, null)
    {
    }

    /// <summary>
    /// Stores the collaborators as given, without null checks; only the last two are declared
    /// nullable and tested before use.
    /// </summary>
    public SociosService(
        ISociosRepository repository,
        IMovimientoFinancieroService finanzasService,
        IConversorMoneda conversorMoneda,
        ITesoreriaRepository? tesoreriaRepository,
        IFormaPagoService? formaPagoService)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _conversorMoneda = conversorMoneda;
        _tesoreriaRepository = tesoreriaRepository;
        _formaPagoService = formaPagoService;
    }

    public async Task<IReadOnlyList<SocioDto>> ObtenerSociosAsync(Guid? idEmpresa = null, bool soloActivos = true, CancellationToken cancellationToken = default)
    {
        // The returned percentages come from MapSocioToDto using the configuration's current share
        // total, not from the value stored when each partner was saved.
        var socios = await _repository.ObtenerSociosAsync(idEmpresa, soloActivos, cancellationToken);
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(idEmpresa, cancellationToken);

        return socios.Select(s => MapSocioToDto(s, config.TotalAccionesEmitidas)).ToList();
    }

    public async Task<SocioDto?> ObtenerSocioPorIdAsync(long idSocio, CancellationToken cancellationToken = default)
    {
        var socio = await _repository.ObtenerSocioPorIdAsync(idSocio, cancellationToken);
        // A missing partner returns null before the configuration is touched.
        if (socio is null) return null;

        // Loads the configuration of the partner's own company so the percentage uses that
        // company's total.
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(socio.IdEmpresa, cancellationToken);
        return MapSocioToDto(socio, config.TotalAccionesEmitidas);
    }

    public async Task<SocioDto> RegistrarSocioAsync(RegistrarSocioDto dto, CancellationToken cancellationToken = default)
    {
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(dto.IdEmpresa, cancellationToken);
        
        // Validar que las acciones no superen el total estatutario
        var sociosActuales = await _repository.ObtenerSociosAsync(dto.IdEmpresa, true, cancellationToken);
        // Only active partners count, because the list was requested with soloActivos set to true,
        // so inactive partners' shares don't reduce availability.
        var accionesSuscritas = sociosActuales.Sum(s => s.CantidadAcciones);
        
        // With a total of 1000, 800 already subscribed and a request for 250, 1050 > 1000 throws
        // and reports 200 available; a request for exactly 200 passes because equality is allowed.
        if (accionesSuscritas + dto.CantidadAcciones > config.TotalAccionesEmitidas)
        {
            var disponibles = config.TotalAccionesEmitidas - accionesSuscritas;
            throw new InvalidOperationException($"La cantidad de acciones ({dto.CantidadAcciones}) excede las acciones disponibles ({disponibles}) de un total estatutario de {config.TotalAccionesEmitidas}.");
        }

        // The stored percentage is rounded to two decimals with halves away from zero: 250 of 1000
        // gives 25.00. A zero total yields 0 instead of dividing by zero.
        var porcentaje = config.TotalAccionesEmitidas > 0 
            ? Math.Round((dto.CantidadAcciones / config.TotalAccionesEmitidas) * 100m, 2, MidpointRounding.AwayFromZero) 
            : 0m;

        var newSocio = new Socio
        {
            IdEmpresa = dto.IdEmpresa,
            IdentificacionFiscal = dto.IdentificacionFiscal,
            NombreCompleto = dto.NombreCompleto,
            CantidadAcciones = dto.CantidadAcciones,
            PorcentajeParticipacion = porcentaje,
            TieneDerechoVoto = dto.TieneDerechoVoto,
            Email = dto.Email,
            Telefono = dto.Telefono,
            Direccion = dto.Direccion,
            Activo = true,
            FechaCreacionUtc = DateTime.UtcNow
        };

        // The DTO is built from the entity the repository returns, not from newSocio.
        var created = await _repository.CrearSocioAsync(newSocio, cancellationToken);
        return MapSocioToDto(created, config.TotalAccionesEmitidas);
    }

    public async Task<SocioDto> ActualizarSocioAsync(long idSocio, ActualizarSocioDto dto, CancellationToken cancellationToken = default)
    {
        // A missing partner throws KeyNotFoundException before any share check runs.
        var socio = await _repository.ObtenerSocioPorIdAsync(idSocio, cancellationToken)
            ?? throw new KeyNotFoundException($"Socio {idSocio} no encontrado.");

        var config = await _repository.ObtenerOInicializarConfiguracionAsync(socio.IdEmpresa, cancellationToken);
        
        var sociosActuales = await _repository.ObtenerSociosAsync(socio.IdEmpresa, true, cancellationToken);
        // Excludes the partner being edited so its old share count isn't counted twice. With a
        // total of 1000, others holding 700 and this partner moving from 200 to 300, the check is
        // 700 + 300 = 1000, which passes.
        var accionesOtros = sociosActuales.Where(s => s.IdSocio != idSocio).Sum(s => s.CantidadAcciones);

        if (accionesOtros + dto.CantidadAcciones > config.TotalAccionesEmitidas)
        {
            var disponibles = config.TotalAccionesEmitidas - accionesOtros;
            throw new InvalidOperationException($"La cantidad de acciones ({dto.CantidadAcciones}) excede las acciones disponibles ({disponibles}).");
        }

        // Recomputed from the new share count with the same rounding rule as registration.
        var porcentaje = config.TotalAccionesEmitidas > 0 
            ? Math.Round((dto.CantidadAcciones / config.TotalAccionesEmitidas) * 100m, 2, MidpointRounding.AwayFromZero) 
            : 0m;

        socio.IdentificacionFiscal = dto.IdentificacionFiscal;
        socio.NombreCompleto = dto.NombreCompleto;
        socio.CantidadAcciones = dto.CantidadAcciones;
        socio.PorcentajeParticipacion = porcentaje;
        socio.TieneDerechoVoto = dto.TieneDerechoVoto;
        socio.Email = dto.Email;
        socio.Telefono = dto.Telefono;
        socio.Direccion = dto.Direccion;
        // Activo comes from the DTO, so this call can also deactivate a partner, who then drops
        // out of the share sums used by later checks.
        socio.Activo = dto.Activo;
        socio.FechaModificacionUtc = DateTime.UtcNow;

        var updated = await _repository.ActualizarSocioAsync(socio, cancellationToken);
        return MapSocioToDto(updated, config.TotalAccionesEmitidas);
    }

    public async Task<EstructuraCapitalDto> ObtenerEstructuraCapitalAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(idEmpresa, cancellationToken);
        // Uses the public ObtenerSociosAsync so partners arrive already mapped with current
        // percentages; this loads the configuration a second time.
        var socios = await ObtenerSociosAsync(idEmpresa, true, cancellationToken);

        var accionesSuscritas = socios.Sum(s => s.CantidadAcciones);
        // Clamped at zero so that, if the total was lowered below what partners hold, availability
        // reads 0 rather than a negative number.
        var accionesDisponibles = Math.Max(0, config.TotalAccionesEmitidas - accionesSuscritas);
        // Sums the rounded DTO percentages, so the result can miss 100 slightly: three partners
        // with 1 share each of a total of 3 get 33.33 each, for 99.99 in total.
        var porcentajeTotal = socios.Sum(s => s.PorcentajeParticipacion);

        return new EstructuraCapitalDto(
            MapConfigToDto(config),
            socios,
            accionesSuscritas,
            accionesDisponibles,
            porcentajeTotal
        );
    }

    public async Task<ConfiguracionCapitalSocialDto> ConfigurarCapitalSocialAsync(ConfiguracionCapitalSocialDto dto, CancellationToken cancellationToken = default)
    {
        // Loads the configuration for dto.IdEmpresa, not for any id carried in the DTO, and then
        // overwrites every editable field.
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(dto.IdEmpresa, cancellationToken);

        config.CapitalSocialSuscrito = dto.CapitalSocialSuscrito;
        // Stored partner percentages are not rewritten here, but every read recomputes them from
        // this new total.
        config.TotalAccionesEmitidas = dto.TotalAccionesEmitidas;
        config.ValorNominalPorAccion = dto.ValorNominalPorAccion;
        config.MonedaCodigo = dto.MonedaCodigo;
        config.IdCuentaFinancieraCapitalSocial = dto.IdCuentaFinancieraCapitalSocial;
        config.IdCuentaFinancieraUtilidadesAcumuladas = dto.IdCuentaFinancieraUtilidadesAcumuladas;
        config.IdCuentaFinancieraDividendosPorPagar = dto.IdCuentaFinancieraDividendosPorPagar;
        config.IdCuentaFinancieraRetencionesImpuesto = dto.IdCuentaFinancieraRetencionesImpuesto;

        var updated = await _repository.ActualizarConfiguracionAsync(config, cancellationToken);
        return MapConfigToDto(updated);
    }

    public async Task<AporteCapitalDto> RegistrarAporteCapitalAsync(RegistrarAporteCapitalDto dto, CancellationToken cancellationToken = default)
    {
        // Zero and negative amounts are rejected before any lookup or write.
        if (dto.Monto <= 0)
        {
            throw new InvalidOperationException("El monto del aporte debe ser mayor a cero.");
        }

        // A blank minutes number is stored as "S/R"; any other value is stored trimmed.
        var numeroActa = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "S/R" : dto.NumeroActaAsamblea.Trim();

        var socio = await _repository.ObtenerSocioPorIdAsync(dto.IdSocio, cancellationToken)
            ?? throw new KeyNotFoundException($"Socio {dto.IdSocio} no encontrado.");

        if (dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo)
        {
            // The appraisal defaults to the amount, which is already positive here. The value
            // check can therefore fail only when an explicit appraisal of zero or less is given.
            // That case and a blank description throw the same message.
            var valorTasacion = dto.ValorTasacionBien ?? dto.Monto;
            if (string.IsNullOrWhiteSpace(dto.DescripcionBienEspecie) || valorTasacion <= 0)
            {
                throw new InvalidOperationException("Los aportes en especie exigen la descripción del bien aportado.");
            }
        }

        var config = await _repository.ObtenerOInicializarConfiguracionAsync(socio.IdEmpresa, cancellationToken);

        // --- Conversión de Moneda ---
        var fecha = dto.Fecha ?? DateTime.UtcNow;
        // A manual rate wins even when the currencies match. Without one, the rate starts at 1,
        // which stands whenever the contribution currency equals the configuration currency.
        var tasaCambio = dto.TasaCambioManual ?? 1m;
        
        if (dto.MonedaCodigo != config.MonedaCodigo && dto.TasaCambioManual is null)
        {
            var tasaOrigen = await _conversorMoneda.ObtenerTasaCambioAsync(dto.MonedaCodigo, cancellationToken);
            var tasaBase = await _conversorMoneda.ObtenerTasaCambioAsync(config.MonedaCodigo, cancellationToken);
            // The rate is the converter's value for the contribution currency divided by its value
            // for the configuration currency: 40 and 1 give 40. A zero base value falls back to 1.
            tasaCambio = tasaBase != 0 ? tasaOrigen / tasaBase : 1m;
        }

        // Amount expressed in the configuration currency: 100 at rate 40 gives 4000.
        var montoBase = dto.Monto * tasaCambio;

        // --- Registrar en Finanzas (Partida Doble) ---
        // Débito: Ingreso a Banco/Caja (Cuenta Financiera Destino)
        // Crédito: Aumento de Capital Social (Patrimonio)
        var moduloOrigen = dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? ModuloOrigen.ActivosFijos : ModuloOrigen.Tesoreria;
        var grupoContable = "PATRIMONIO";
        // In-kind fixed-asset contributions are posted as ApoyoDonacion from the ActivosFijos
        // module. Every other type is posted as Ingreso from Tesoreria, always under the
        // PATRIMONIO group.
        var tipoMovimientoFinanciero = dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? TipoMovimientoFinanciero.ApoyoDonacion : TipoMovimientoFinanciero.Ingreso;

        // Resolver dinámicamente la forma de pago: Banco o Caja/Efectivo
        var idFormaPagoFinanzas = 2;
        // Payment form id 2 stays when no service is injected or when nothing is found.
        if (_formaPagoService is not null)
        {
            try
            {
                var todasFormas = await _formaPagoService.ObtenerTodasAsync(cancellationToken);
                var activas = todasFormas.Where(f => f.Estado).ToList();
                // Active forms are preferred; if none is active, the search runs over all forms.
                var target = activas.Count > 0 ? activas : todasFormas;
                
                // Any non-cash type, including bank and in-kind, looks for a name containing
                // TRANSFERENCIA or BANCO, ignoring case, and otherwise takes the first form in the
                // list.
                if (dto.TipoAporte != TipoAporteCapital.Efectivo)
                {
                    var fBanco = target.FirstOrDefault(f => f.Nombre.Contains("TRANSFERENCIA", StringComparison.OrdinalIgnoreCase) || f.Nombre.Contains("BANCO", StringComparison.OrdinalIgnoreCase));
                    if (fBanco is not null)
                        idFormaPagoFinanzas = fBanco.IdFormaPago;
                    else if (target.Any())
                        idFormaPagoFinanzas = target.First().IdFormaPago;
                }
                else
                {
                    // Cash contributions look for a name containing EFECTIVO, ignoring case, and
                    // otherwise take the first form in the list.
                    var fEfectivo = target.FirstOrDefault(f => f.Nombre.Contains("EFECTIVO", StringComparison.OrdinalIgnoreCase));
                    if (fEfectivo is not null)
                        idFormaPagoFinanzas = fEfectivo.IdFormaPago;
                    else if (target.Any())
                        idFormaPagoFinanzas = target.First().IdFormaPago;
                }
            }
            catch
            {
                // Ante cualquier error del servicio, se mantiene la forma de pago por defecto
            }
        }

        // Resolver la cuenta financiera de capital social
        var idCuentaCapitalSocial = config.IdCuentaFinancieraCapitalSocial <= 0 || config.IdCuentaFinancieraCapitalSocial == 2
            ? 10
            : config.IdCuentaFinancieraCapitalSocial;

        // The credit account is the configured capital-social account unless it is zero, negative
        // or 2, in which case 10 is used. The description adds the minutes reference only when the
        // raw DTO value is neither blank nor exactly "S/R".
        var movimiento = new MovimientoFinanciero
        {
            IdUsuario = 1,
            Fecha = fecha,
            TipoMovimiento = tipoMovimientoFinanciero,
            GrupoContable = grupoContable,
            ModuloOrigen = moduloOrigen,
            ReferenciaId = (int)socio.IdSocio,
            Descripcion = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R" ? $"Aporte de Capital ({dto.TipoAporte}) - Socio: {socio.NombreCompleto}" : $"Aporte de Capital ({dto.TipoAporte}) - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
            Detalles = new List<DetalleMovimiento>
            {
                // Línea 1: Débito a Cuenta Destino (Caja/Banco)
                new DetalleMovimiento
                {
                    // The debit keeps the original amount and currency with the rate, while the
                    // credit carries montoBase in the configuration currency at rate 1. Both sides
                    // therefore agree in base terms: 100 at 40 on the debit and 4000 on the
                    // credit.
                    TipoLinea = TipoLineaContable.Debito,
                    IdCuentaFinanciera = dto.IdCuentaFinancieraDestino,
                    IdFormaPago = idFormaPagoFinanzas,
                    Monto = dto.Monto,
                    Moneda = dto.MonedaCodigo,
                    TasaCambio = tasaCambio
                },
                // Línea 2: Crédito a Cuenta Capital Social
                new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.Credito,
                    IdCuentaFinanciera = idCuentaCapitalSocial,
                    IdFormaPago = idFormaPagoFinanzas,
                    Monto = montoBase,
                    Moneda = config.MonedaCodigo,
                    TasaCambio = 1m
                }
            }
        };

        // Posted before the contribution is saved because its IdMovimiento is stored on the
        // contribution and on the treasury movement. If this call throws, nothing is written to
        // the partner repository or to treasury.
        var finanzasRecord = await _finanzasService.RegistrarAsync(movimiento, cancellationToken);

        // --- Registrar Aporte en Socios ---
        var aporte = new AporteCapital
        {
            IdSocio = dto.IdSocio,
            FechaAporteUtc = fecha,
            TipoAporte = dto.TipoAporte,
            Monto = dto.Monto,
            MonedaCodigo = dto.MonedaCodigo,
            TasaCambio = tasaCambio,
            MontoBase = montoBase,
            IdCuentaFinancieraDestino = dto.IdCuentaFinancieraDestino,
            DescripcionBienEspecie = dto.DescripcionBienEspecie,
            ValorTasacionBien = dto.ValorTasacionBien ?? (dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? dto.Monto : null),
            IdActivoFijoRef = dto.IdActivoFijoRef,
            NumeroActaAsamblea = numeroActa,
            IdMovimientoFinanzasRef = finanzasRecord.IdMovimiento,
            IdCuentaBancariaDestino = dto.IdCuentaBancariaDestino,
            FechaCreacionUtc = DateTime.UtcNow
        };

        // The saved entity is what the cash branch updates and what the method returns.
        // ValorTasacionBien defaults to the amount for in-kind contributions and stays null for
        // other types when not given.
        var created = await _repository.RegistrarAporteAsync(aporte, cancellationToken);

        // --- Registrar Ingreso en Tesorería (Caja/Efectivo/Banco) ---
        if (_tesoreriaRepository is not null)
        {
            // Only bank and cash contributions reach treasury; in-kind and any other type end
            // after the partner record.
            if (dto.TipoAporte == TipoAporteCapital.Banco)
            {
                // Transferencia Bancaria: Si no viene seleccionada una cuenta bancaria, buscar la respectiva o elegir la primera bancaria de la empresa.
                var idCuentaBancaria = dto.IdCuentaBancariaDestino;
                // Without a selected account, the method picks the first account whose number or
                // bank name appears in the free-text description. Failing that it takes the first
                // non-cash account, then the first account of any kind.
                if (idCuentaBancaria is null)
                {
                    var cuentasEmpresa = await _tesoreriaRepository.ObtenerCuentasAsync(socio.IdEmpresa, false, cancellationToken);
                    var cuentaTransf = cuentasEmpresa.FirstOrDefault(c => !string.IsNullOrWhiteSpace(dto.DescripcionBienEspecie) && (dto.DescripcionBienEspecie.Contains(c.NumeroCuenta) || dto.DescripcionBienEspecie.Contains(c.Banco)));
                    idCuentaBancaria = cuentaTransf?.IdCuenta ?? cuentasEmpresa.FirstOrDefault(c => c.TipoCuenta != TipoCuentaBancaria.Efectivo)?.IdCuenta ?? cuentasEmpresa.FirstOrDefault()?.IdCuenta;
                }

                // With no accounts at all, the id stays null and no treasury movement is written,
                // but the finance entry and the contribution remain.
                if (idCuentaBancaria is not null)
                {
                    // The reference is the untrimmed minutes number or APORTE-CAPITAL. The finance
                    // id carried here is the key the reversal matches on.
                    var movTesoreria = new MovimientoTesoreria
                    {
                        IdCuenta = idCuentaBancaria.Value,
                        FechaOperacion = fecha,
                        Tipo = TipoMovimientoTesoreria.Ingreso,
                        Monto = dto.Monto,
                        Moneda = dto.MonedaCodigo,
                        TasaCambio = tasaCambio,
                        MontoBase = montoBase,
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "APORTE-CAPITAL" : dto.NumeroActaAsamblea,
                        BeneficiarioOrdenante = socio.NombreCompleto,
                        Concepto = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R" ? $"Aporte de Capital - Socio: {socio.NombreCompleto}" : $"Aporte de Capital - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = finanzasRecord.IdMovimiento,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };

                    // This is awaited without a try, so an exception here surfaces after the
                    // finance entry and the contribution were already saved.
                    await _tesoreriaRepository.RegistrarMovimientoAsync(movTesoreria, cancellationToken);
                }
            }
            else if (dto.TipoAporte == TipoAporteCapital.Efectivo)
            {
                // Aporte en Efectivo: Resolver o Crear cuenta de Caja/Efectivo
                var cuentasEmpresa = await _tesoreriaRepository.ObtenerCuentasAsync(socio.IdEmpresa, false, cancellationToken);
                // The method prefers an account typed Efectivo, then one whose bank name contains
                // Efectivo or Caja, ignoring case.
                var cuentaEfectivo = cuentasEmpresa.FirstOrDefault(c => c.TipoCuenta == TipoCuentaBancaria.Efectivo)
                    ?? cuentasEmpresa.FirstOrDefault(c => c.Banco.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || c.Banco.Contains("Caja", StringComparison.OrdinalIgnoreCase));

                // When no cash account exists, one is created for the company in the contribution
                // currency, or USD if that is null, with no overdraft. Later cash contributions
                // find it by its Efectivo type.
                if (cuentaEfectivo is null)
                {
                    var newCaja = new CuentaBancaria
                    {
                        IdEmpresa = socio.IdEmpresa,
                        Banco = "Caja General / Efectivo Empresa",
                        TipoCuenta = TipoCuentaBancaria.Efectivo,
                        NumeroCuenta = "EFECTIVO-CENTRAL",
                        Titular = "Efectivo Empresa (Custodia Central)",
                        MonedaCodigo = dto.MonedaCodigo ?? "USD",
                        PermiteSobregiro = false,
                        LimiteSobregiro = 0m,
                        IdCuentaFinanciera = 1,
                        Activo = true,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuarioCreacion = "1"
                    };
                    // The created account supplies the IdCuenta used below for the link and the
                    // movement.
                    cuentaEfectivo = await _tesoreriaRepository.CrearCuentaAsync(newCaja, cancellationToken);
                }

                if (cuentaEfectivo != null)
                {
                    // Vincular la cuenta en el aporte de socios para el reverso
                    created.IdCuentaBancariaDestino = cuentaEfectivo.IdCuenta;
                    // Saved before the movement because the reversal looks up treasury movements
                    // by this stored account id. Without the link, the cash movement could not be
                    // found when the contribution is deleted or edited.
                    await _repository.ActualizarAporteAsync(created, cancellationToken);

                    var movTesoreria = new MovimientoTesoreria
                    {
                        IdCuenta = cuentaEfectivo.IdCuenta,
                        FechaOperacion = fecha,
                        Tipo = TipoMovimientoTesoreria.Ingreso,
                        Monto = dto.Monto,
                        Moneda = dto.MonedaCodigo,
                        TasaCambio = tasaCambio,
                        MontoBase = montoBase,
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "APORTE-CAJA" : dto.NumeroActaAsamblea,
                        BeneficiarioOrdenante = socio.NombreCompleto,
                        Concepto = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R" ? $"Aporte de Capital (Efectivo/Caja) - Socio: {socio.NombreCompleto}" : $"Aporte de Capital (Efectivo/Caja) - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = finanzasRecord.IdMovimiento,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };
                    // Uses the APORTE-CAJA reference when no minutes number is given, and
                    // otherwise the same fields as the bank branch.
                    await _tesoreriaRepository.RegistrarMovimientoAsync(movTesoreria, cancellationToken);
                }
            }
        }

        // Maps the saved entity, which for cash contributions now carries the resolved cash
        // account.
        return MapAporteToDto(created, socio.NombreCompleto);
    }

    /// <summary>
    /// Returns false only when the contribution doesn't exist; otherwise it returns whatever the
    /// repository's delete reports.
    /// </summary>
    public async Task<bool> EliminarAporteCapitalAsync(long idAporte, CancellationToken cancellationToken = default)
    {
        var aporteExistente = await _repository.ObtenerAportePorIdAsync(idAporte, cancellationToken);
        if (aporteExistente is null)
        {
            return false;
        }

        // 1. Anular el asiento de Finanzas relacionado
        if (aporteExistente.IdMovimientoFinanzasRef.HasValue)
        {
            // This is not inside a try, so a failing annulment stops the method before treasury or
            // the deletion is touched.
            await _finanzasService.AnularAsientoPorIdAsync(aporteExistente.IdMovimientoFinanzasRef.Value, cancellationToken);
        }

        // 2. Anular el registro de Tesorería sincronizado
        if (_tesoreriaRepository != null)
        {
            try
            {
                // Buscar movimiento por el Id de la cuenta de destino y padre finanzas
                var cuentaDestino = aporteExistente.IdCuentaBancariaDestino ?? 0;

                var movs = await _tesoreriaRepository.ObtenerMovimientosAsync(cuentaDestino, cancellationToken: cancellationToken);
                // Within that account's movements, only the first one tied to the same finance
                // entry is annulled.
                var movMatch = movs.FirstOrDefault(m => m.IdMovimientoFinanzasRef == aporteExistente.IdMovimientoFinanzasRef);
                if (movMatch != null)
                {
                    await _tesoreriaRepository.AnularMovimientoAsync(movMatch.IdMovimientoTesoreria, cancellationToken);
                }
            }
            catch
            {
                // Si falla la anulación en tesorería, continuamos con la eliminación en módulo socios de todos modos
            }
        }

        // 3. Eliminar el registro en el módulo de socios
        return await _repository.EliminarAporteAsync(idAporte, cancellationToken);
    }

    /// <summary>
    /// Reverses the old entries, validates the new data and then repeats the registration flow. It
    /// rewrites the existing record in place, so IdAporte stays the same while the finance link
    /// moves to the new entry. A missing contribution throws rather than returning null.
    /// </summary>
    public async Task<AporteCapitalDto?> ActualizarAporteCapitalAsync(long idAporte, RegistrarAporteCapitalDto dto, CancellationToken cancellationToken = default)
    {
        // 1. Validar existencia del aporte
        var aporteExistente = await _repository.ObtenerAportePorIdAsync(idAporte, cancellationToken)
            ?? throw new KeyNotFoundException($"Aporte {idAporte} no encontrado.");

        // 2. Revertir/eliminar asiento previo en finanzas y tesorería
        if (aporteExistente.IdMovimientoFinanzasRef.HasValue)
        {
            // Annuls the old finance entry first, as in deletion, with no try around it.
            await _finanzasService.AnularAsientoPorIdAsync(aporteExistente.IdMovimientoFinanzasRef.Value, cancellationToken);
        }
        if (_tesoreriaRepository != null)
        {
            try
            {
                // Finds the old treasury movement the same way deletion does: by the stored
                // account, or 0, and by the old finance id.
                var cuentaDestino = aporteExistente.IdCuentaBancariaDestino ?? 0;
                var movs = await _tesoreriaRepository.ObtenerMovimientosAsync(cuentaDestino, cancellationToken: cancellationToken);
                var movMatch = movs.FirstOrDefault(m => m.IdMovimientoFinanzasRef == aporteExistente.IdMovimientoFinanzasRef);
                if (movMatch != null)
                {
                    await _tesoreriaRepository.AnularMovimientoAsync(movMatch.IdMovimientoTesoreria, cancellationToken);
                }
            }
            catch
            {
                // No bloqueante
            }
        }

        // 3. Validaciones del DTO nuevo
        if (dto.Monto <= 0)
        {
            throw new InvalidOperationException("El monto del aporte debe ser mayor a cero.");
        }
        // Blank minutes numbers become "S/R", as in registration.
        var numeroActa = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "S/R" : dto.NumeroActaAsamblea.Trim();
        var socio = await _repository.ObtenerSocioPorIdAsync(dto.IdSocio, cancellationToken)
            ?? throw new KeyNotFoundException($"Socio {dto.IdSocio} no encontrado.");

        if (dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo)
        {
            var valorTasacion = dto.ValorTasacionBien ?? dto.Monto;
            if (string.IsNullOrWhiteSpace(dto.DescripcionBienEspecie) || valorTasacion <= 0)
            {
                throw new InvalidOperationException("Los aportes en especie exigen la descripción del bien aportado.");
            }
        }

        // The configuration comes from the company of the partner named in the DTO, which may
        // differ from the original partner.
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(socio.IdEmpresa, cancellationToken);

        // 4. Conversión de moneda
        var fecha = dto.Fecha ?? DateTime.UtcNow;
        // The same conversion as in registration: a manual rate wins, otherwise the converter
        // ratio is used with a fallback of 1.
        var tasaCambio = dto.TasaCambioManual ?? 1m;
        if (dto.MonedaCodigo != config.MonedaCodigo && dto.TasaCambioManual is null)
        {
            var tasaOrigen = await _conversorMoneda.ObtenerTasaCambioAsync(dto.MonedaCodigo, cancellationToken);
            var tasaBase = await _conversorMoneda.ObtenerTasaCambioAsync(config.MonedaCodigo, cancellationToken);
            tasaCambio = tasaBase != 0 ? tasaOrigen / tasaBase : 1m;
        }
        var montoBase = dto.Monto * tasaCambio;

        // 5. Registrar nuevo asiento de finanzas (mismo patrón que RegistrarAporteCapitalAsync)
        var moduloOrigen = dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? ModuloOrigen.ActivosFijos : ModuloOrigen.Tesoreria;
        var grupoContable = "PATRIMONIO";
        var tipoMovimientoFinanciero = dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? TipoMovimientoFinanciero.ApoyoDonacion : TipoMovimientoFinanciero.Ingreso;

        // Payment form selection mirrors registration; the empty catch keeps whatever id was set
        // before the failure.
        var idFormaPagoFinanzas = 2;
        if (_formaPagoService is not null)
        {
            try
            {
                var todasFormas = await _formaPagoService.ObtenerTodasAsync(cancellationToken);
                var activas = todasFormas.Where(f => f.Estado).ToList();
                var target = activas.Count > 0 ? activas : todasFormas;
                if (dto.TipoAporte != TipoAporteCapital.Efectivo)
                {
                    var fBanco = target.FirstOrDefault(f => f.Nombre.Contains("TRANSFERENCIA", StringComparison.OrdinalIgnoreCase) || f.Nombre.Contains("BANCO", StringComparison.OrdinalIgnoreCase));
                    if (fBanco is not null) idFormaPagoFinanzas = fBanco.IdFormaPago;
                    else if (target.Any()) idFormaPagoFinanzas = target.First().IdFormaPago;
                }
                else
                {
                    var fEfectivo = target.FirstOrDefault(f => f.Nombre.Contains("EFECTIVO", StringComparison.OrdinalIgnoreCase));
                    if (fEfectivo is not null) idFormaPagoFinanzas = fEfectivo.IdFormaPago;
                    else if (target.Any()) idFormaPagoFinanzas = target.First().IdFormaPago;
                }
            }
            catch { }
        }

        // The same credit-account substitution as in registration: zero, negative or 2 becomes 10.
        var idCuentaCapitalSocial = config.IdCuentaFinancieraCapitalSocial <= 0 || config.IdCuentaFinancieraCapitalSocial == 2
            ? 10
            : config.IdCuentaFinancieraCapitalSocial;

        var movimiento = new MovimientoFinanciero
        {
            IdUsuario = 1,
            Fecha = fecha,
            TipoMovimiento = tipoMovimientoFinanciero,
            GrupoContable = grupoContable,
            ModuloOrigen = moduloOrigen,
            ReferenciaId = (int)socio.IdSocio,
            Descripcion = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R" ? $"Aporte de Capital ({dto.TipoAporte}) - Socio: {socio.NombreCompleto}" : $"Aporte de Capital ({dto.TipoAporte}) - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
            Detalles = new List<DetalleMovimiento>
            {
                new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.Debito,
                    IdCuentaFinanciera = dto.IdCuentaFinancieraDestino,
                    IdFormaPago = idFormaPagoFinanzas,
                    Monto = dto.Monto,
                    Moneda = dto.MonedaCodigo,
                    TasaCambio = tasaCambio
                },
                new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.Credito,
                    IdCuentaFinanciera = idCuentaCapitalSocial,
                    IdFormaPago = idFormaPagoFinanzas,
                    Monto = montoBase,
                    Moneda = config.MonedaCodigo,
                    TasaCambio = 1m
                }
            }
        };

        // The new entry's id replaces the old link below.
        var finanzasRecord = await _finanzasService.RegistrarAsync(movimiento, cancellationToken);

        // 6. Actualizar el record de aporte de capital en socios
        aporteExistente.IdSocio = dto.IdSocio;
        aporteExistente.FechaAporteUtc = fecha;
        aporteExistente.TipoAporte = dto.TipoAporte;
        aporteExistente.Monto = dto.Monto;
        aporteExistente.MonedaCodigo = dto.MonedaCodigo;
        aporteExistente.TasaCambio = tasaCambio;
        aporteExistente.MontoBase = montoBase;
        aporteExistente.IdCuentaFinancieraDestino = dto.IdCuentaFinancieraDestino;
        aporteExistente.DescripcionBienEspecie = dto.DescripcionBienEspecie;
        aporteExistente.ValorTasacionBien = dto.ValorTasacionBien ?? (dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? dto.Monto : null);
        aporteExistente.IdActivoFijoRef = dto.IdActivoFijoRef;
        aporteExistente.NumeroActaAsamblea = numeroActa;
        // Pointing at the new entry means a later deletion annuls this entry rather than the one
        // already annulled above.
        aporteExistente.IdMovimientoFinanzasRef = finanzasRecord.IdMovimiento;
        // Taken from the DTO; for cash contributions it is replaced below with the resolved cash
        // account.
        aporteExistente.IdCuentaBancariaDestino = dto.IdCuentaBancariaDestino;

        var updated = await _repository.ActualizarAporteAsync(aporteExistente, cancellationToken);

        // 7. Re-registrar nuevo movimiento de tesorería (mismo patrón de RegistrarAporteCapitalAsync)
        if (_tesoreriaRepository is not null)
        {
            // Treasury re-registration follows the same account-resolution rules as registration
            // for bank and cash types.
            if (dto.TipoAporte == TipoAporteCapital.Banco)
            {
                var idCuentaBancaria = dto.IdCuentaBancariaDestino;
                if (idCuentaBancaria is null)
                {
                    var cuentasEmpresa = await _tesoreriaRepository.ObtenerCuentasAsync(socio.IdEmpresa, false, cancellationToken);
                    var cuentaTransf = cuentasEmpresa.FirstOrDefault(c => !string.IsNullOrWhiteSpace(dto.DescripcionBienEspecie) && (dto.DescripcionBienEspecie.Contains(c.NumeroCuenta) || dto.DescripcionBienEspecie.Contains(c.Banco)));
                    idCuentaBancaria = cuentaTransf?.IdCuenta ?? cuentasEmpresa.FirstOrDefault(c => c.TipoCuenta != TipoCuentaBancaria.Efectivo)?.IdCuenta ?? cuentasEmpresa.FirstOrDefault()?.IdCuenta;
                }

                if (idCuentaBancaria is not null)
                {
                    var movTesoreria = new MovimientoTesoreria
                    {
                        IdCuenta = idCuentaBancaria.Value,
                        FechaOperacion = fecha,
                        Tipo = TipoMovimientoTesoreria.Ingreso,
                        Monto = dto.Monto,
                        Moneda = dto.MonedaCodigo,
                        TasaCambio = tasaCambio,
                        MontoBase = montoBase,
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "APORTE-CAPITAL" : dto.NumeroActaAsamblea,
                        BeneficiarioOrdenante = socio.NombreCompleto,
                        Concepto = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R" ? $"Aporte de Capital - Socio: {socio.NombreCompleto}" : $"Aporte de Capital - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = finanzasRecord.IdMovimiento,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };
                    await _tesoreriaRepository.RegistrarMovimientoAsync(movTesoreria, cancellationToken);
                }
            }
            else if (dto.TipoAporte == TipoAporteCapital.Efectivo)
            {
                var cuentasEmpresa = await _tesoreriaRepository.ObtenerCuentasAsync(socio.IdEmpresa, false, cancellationToken);
                var cuentaEfectivo = cuentasEmpresa.FirstOrDefault(c => c.TipoCuenta == TipoCuentaBancaria.Efectivo)
                    ?? cuentasEmpresa.FirstOrDefault(c => c.Banco.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || c.Banco.Contains("Caja", StringComparison.OrdinalIgnoreCase));

                if (cuentaEfectivo is null)
                {
                    var newCaja = new CuentaBancaria
                    {
                        IdEmpresa = socio.IdEmpresa,
                        Banco = "Caja General / Efectivo Empresa",
                        TipoCuenta = TipoCuentaBancaria.Efectivo,
                        NumeroCuenta = "EFECTIVO-CENTRAL",
                        Titular = "Efectivo Empresa (Custodia Central)",
                        MonedaCodigo = dto.MonedaCodigo ?? "USD",
                        PermiteSobregiro = false,
                        LimiteSobregiro = 0m,
                        IdCuentaFinanciera = 1,
                        Activo = true,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuarioCreacion = "1"
                    };
                    cuentaEfectivo = await _tesoreriaRepository.CrearCuentaAsync(newCaja, cancellationToken);
                }

                if (cuentaEfectivo != null)
                {
                    // Saved again with the cash account so the next edit or deletion can find this
                    // movement.
                    updated.IdCuentaBancariaDestino = cuentaEfectivo.IdCuenta;
                    await _repository.ActualizarAporteAsync(updated, cancellationToken);

                    var movTesoreria = new MovimientoTesoreria
                    {
                        IdCuenta = cuentaEfectivo.IdCuenta,
                        FechaOperacion = fecha,
                        Tipo = TipoMovimientoTesoreria.Ingreso,
                        Monto = dto.Monto,
                        Moneda = dto.MonedaCodigo,
                        TasaCambio = tasaCambio,
                        MontoBase = montoBase,
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "APORTE-CAJA" : dto.NumeroActaAsamblea,
                        BeneficiarioOrdenante = socio.NombreCompleto,
                        Concepto = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R" ? $"Aporte de Capital (Efectivo/Caja) - Socio: {socio.NombreCompleto}" : $"Aporte de Capital (Efectivo/Caja) - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = finanzasRecord.IdMovimiento,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };
                    await _tesoreriaRepository.RegistrarMovimientoAsync(movTesoreria, cancellationToken);
                }
            }
        }

        // Maps the entity returned by the first update, with the cash account set on it in the
        // cash case.
        return MapAporteToDto(updated, socio.NombreCompleto);
    }

    public async Task<IReadOnlyList<AporteCapitalDto>> ObtenerAportesAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        var aportes = await _repository.ObtenerAportesAsync(idEmpresa, cancellationToken);
        
        // Uses the partner name when the entity carries its partner, and otherwise falls back to
        // "Socio #" plus the id.
        return aportes.Select(a => MapAporteToDto(a, a.Socio?.NombreCompleto ?? $"Socio #{a.IdSocio}")).ToList();
    }

    // --- Mapeadores Helpers ---
    private static SocioDto MapSocioToDto(Socio s, decimal totalAcciones)
    {
        // The stored PorcentajeParticipacion is ignored and the percentage is recomputed from the
        // given total. 300 shares of 1200 give 25.00, and a zero total gives 0.
        var porcentajeVigente = totalAcciones > 0 
            ? Math.Round((s.CantidadAcciones / totalAcciones) * 100m, 2, MidpointRounding.AwayFromZero) 
            : 0m;

        return new SocioDto(
            s.IdSocio,
            s.IdEmpresa,
            s.IdentificacionFiscal,
            s.NombreCompleto,
            s.CantidadAcciones,
            porcentajeVigente,
            s.TieneDerechoVoto,
            s.Email,
            s.Telefono,
            s.Direccion,
            s.Activo,
            s.FechaCreacionUtc
        );
    }

    private static ConfiguracionCapitalSocialDto MapConfigToDto(ConfiguracionCapitalSocial c)
    {
        // Copies every field straight across with no computation.
        return new ConfiguracionCapitalSocialDto(
            c.IdConfiguracion,
            c.IdEmpresa,
            c.CapitalSocialSuscrito,
            c.TotalAccionesEmitidas,
            c.ValorNominalPorAccion,
            c.MonedaCodigo,
            c.IdCuentaFinancieraCapitalSocial,
            c.IdCuentaFinancieraUtilidadesAcumuladas,
            c.IdCuentaFinancieraDividendosPorPagar,
            c.IdCuentaFinancieraRetencionesImpuesto
        );
    }

    /// <summary>
    /// The partner name is passed in because callers resolve it differently: from a loaded partner
    /// or from the partner used in the operation.
    /// </summary>
    private static AporteCapitalDto MapAporteToDto(AporteCapital a, string nombreSocio)
    {
        return new AporteCapitalDto(
            a.IdAporte,
            a.IdSocio,
            nombreSocio,
            a.FechaAporteUtc,
            a.TipoAporte,
            a.Monto,
            a.MonedaCodigo,
            a.TasaCambio,
            a.MontoBase,
            a.IdCuentaFinancieraDestino,
            a.DescripcionBienEspecie,
            a.ValorTasacionBien,
            a.IdActivoFijoRef,
            a.NumeroActaAsamblea,
            a.IdMovimientoFinanzasRef,
            a.IdCuentaBancariaDestino
        );
    }
}
