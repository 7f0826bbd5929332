/*
 * Manages a company's partners, its share-capital configuration and its capital contributions.
 * Partner share counts are kept within the issued total, and each contribution is posted to
 * finance and, when a treasury repository is available, to treasury. Apart from
 * ConfigurarCapitalSocialAsync, every method that needs the configuration gets it through
 * ObtenerConfiguracionSincronizadaAsync, which also aligns its currency code with the base
 * currency. A contribution passes through currency resolution, a two-line journal entry in
 * finance, an AporteCapital record holding that entry's id, and a treasury movement carrying the
 * same id. Deleting or editing a contribution uses that shared id to find and annul the earlier
 * records.
 */
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Socios.Shared.DTOs;
using ZenvaRa.Socios.Shared.Entities;
using ZenvaRa.Socios.Shared.Enums;
using ZenvaRa.Socios.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;

/// <summary>
/// Implementación del Servicio de Socios, Gobernanza y Capital Social en el backend.
/// Orquesta la generación de movimientos financieros mediante el IMovimientoFinancieroService.
/// </summary>
namespace ZenvaRa.Socios.Shared.Services;

/// <summary>
/// Implementa el servicio de orquestación de gobernanza, socios y partidas de aportes a capital.
/// </summary>
public class SociosService : ISociosService
{
    /// <summary>
    /// Source of partners, contributions and the per-company capital configuration; every public
    /// method reads or writes through it.
    /// </summary>
    private readonly ISociosRepository _repository;
    /// <summary>
    /// Receives the two-line journal entry for each contribution and annuls it on delete or edit.
    /// The IdMovimiento it returns is the link between a contribution and its treasury movement.
    /// </summary>
    private readonly ZenvaRa.Finanzas.Shared.Services.IMovimientoFinancieroService _finanzasService;
    /// <summary>
    /// Supplies the base currency for the configuration sync and for contributions, plus exchange
    /// rates and conversion of amounts.
    /// </summary>
    private readonly IConversorMoneda _conversorMoneda;
    /// <summary>
    /// When null, contributions are posted to finance only. No treasury account is searched or
    /// created, and no treasury movement is registered or annulled.
    /// </summary>
    private readonly ITesoreriaRepository? _tesoreriaRepository;
    /// <summary>
    /// When null, or when its lookup throws, every journal line uses the fallback payment-form id
    /// 2.
    /// </summary>
    private readonly ZenvaRa.Finanzas.Shared.Services.IFormaPagoService? _formaPagoService;

    /// <summary>
    /// Builds the service without treasury or payment-form integration by chaining to the
    /// five-argument constructor with both optional dependencies null.
    /// </summary>
    public SociosService(
        ISociosRepository repository,
        ZenvaRa.Finanzas.Shared.Services.IMovimientoFinancieroService finanzasService,
        IConversorMoneda conversorMoneda)
        : this(repository, finanzasService, conversorMoneda, null, null)
    {
    }

    /// <summary>
    /// Adds treasury integration but leaves payment-form lookup off, so journal lines keep the
    /// fallback payment form.
    /// </summary>
    public SociosService(
        ISociosRepository repository,
        ZenvaRa.Finanzas.Shared.Services.IMovimientoFinancieroService finanzasService,
        IConversorMoneda conversorMoneda,
        ITesoreriaRepository? tesoreriaRepository)
        : this(repository, finanzasService, conversorMoneda, tesoreriaRepository, null)
    {
    }

    /// <summary>
    /// Only constructor that assigns the fields; the shorter overloads pass null for what they
    /// lack. No argument is checked here, so a null required dependency shows up only when a method
    /// first uses it.
    /// </summary>
    public SociosService(
        ISociosRepository repository,
        ZenvaRa.Finanzas.Shared.Services.IMovimientoFinancieroService finanzasService,
        IConversorMoneda conversorMoneda,
        ITesoreriaRepository? tesoreriaRepository,
        ZenvaRa.Finanzas.Shared.Services.IFormaPagoService? formaPagoService)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _conversorMoneda = conversorMoneda;
        _tesoreriaRepository = tesoreriaRepository;
        _formaPagoService = formaPagoService;
    }

    /// <summary>
    /// Loads the company's configuration, creating it if the repository has none, and makes its
    /// MonedaCodigo match the base currency code. A blank code, or one that differs other than by
    /// letter case, is overwritten and saved; "usd" against "USD" is left alone. Errors from the
    /// currency lookup or the save are swallowed and the configuration is returned anyway; if the
    /// save throws, the returned object still carries the new code in memory. Errors from the
    /// initial load sit outside the try and propagate.
    /// </summary>
    private async Task<ConfiguracionCapitalSocial> ObtenerConfiguracionSincronizadaAsync(Guid? idEmpresa, CancellationToken cancellationToken = default)
    {
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(idEmpresa, cancellationToken);
        
        try
        {
            var monedaBase = await _conversorMoneda.ObtenerMonedaBaseAsync(cancellationToken);
            if (monedaBase != null && !string.IsNullOrWhiteSpace(monedaBase.Codigo))
            {
                if (string.IsNullOrWhiteSpace(config.MonedaCodigo) || !string.Equals(config.MonedaCodigo, monedaBase.Codigo, StringComparison.OrdinalIgnoreCase))
                {
                    config.MonedaCodigo = monedaBase.Codigo;
                    await _repository.ActualizarConfiguracionAsync(config, cancellationToken);
                }
            }
        }
        catch
        {
            // Ignorar errores temporales de sincronización de moneda base para no romper el flujo
        }

        return config;
    }

    /// <summary>
    /// Lists partners, optionally only active ones, with percentages recomputed against the current
    /// issued total rather than read from storage. The configuration is loaded after the partners,
    /// so each listing also runs the currency sync.
    /// </summary>
    public async Task<IReadOnlyList<SocioDto>> ObtenerSociosAsync(Guid? idEmpresa = default, bool soloActivos = true, CancellationToken cancellationToken = default)
    {
        var socios = await _repository.ObtenerSociosAsync(idEmpresa, soloActivos, cancellationToken);
        var config = await ObtenerConfiguracionSincronizadaAsync(idEmpresa, cancellationToken);

        return socios.Select(s => MapSocioToDto(s, config.TotalAccionesEmitidas)).ToList();
    }

    /// <summary>
    /// Returns null for an unknown id before any configuration is loaded. Otherwise the partner's
    /// own company decides which configuration supplies the share total.
    /// </summary>
    public async Task<SocioDto?> ObtenerSocioPorIdAsync(long idSocio, CancellationToken cancellationToken = default)
    {
        var socio = await _repository.ObtenerSocioPorIdAsync(idSocio, cancellationToken);
        if (socio == null) return null;

        var config = await ObtenerConfiguracionSincronizadaAsync(socio.IdEmpresa, cancellationToken);
        return MapSocioToDto(socio, config.TotalAccionesEmitidas);
    }

    /// <summary>
    /// Only active partners count toward the assigned total, so shares held by inactive partners do
    /// not block a new registration. The check runs before anything is written.
    /// </summary>
    public async Task<SocioDto> RegistrarSocioAsync(RegistrarSocioDto dto, CancellationToken cancellationToken = default)
    {
        var config = await ObtenerConfiguracionSincronizadaAsync(dto.IdEmpresa, cancellationToken);

        // Control de integridad: suma de acciones asignadas no puede exceder el total estatutario emitido
        var existentes = await _repository.ObtenerSociosAsync(dto.IdEmpresa, true, cancellationToken);
        var sumaAcciones = existentes.Sum(s => s.CantidadAcciones);
        
        // Strictly greater-than. Example: 1000 issued and active partners holding 700; a request
        // for 400 gives 1100 > 1000 and the message reports 300 available, while a request for
        // exactly 300 passes.
        if ((sumaAcciones + dto.CantidadAcciones) > config.TotalAccionesEmitidas)
        {
            var disponibles = config.TotalAccionesEmitidas - sumaAcciones;
            throw new InvalidOperationException($"La cantidad de acciones ({dto.CantidadAcciones}) excede las acciones disponibles ({disponibles}) de un total estatutario de {config.TotalAccionesEmitidas}.");
        }

        // Cálculo de participación porcentual
        decimal porcentaje = config.TotalAccionesEmitidas > 0
            ? Math.Round((dto.CantidadAcciones / config.TotalAccionesEmitidas) * 100m, 2, MidpointRounding.AwayFromZero)
            : 0m;

        // PorcentajeParticipacion comes from the calculation above: shares divided by the issued
        // total, times 100, rounded to two decimals away from zero, or 0 when the total is 0 or
        // less. Example: 1 of 3 shares is stored as 33.33, and 1 of 8 as 12.5. New partners always
        // start active.
        var entity = new Socio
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

        // The entity returned by the repository is mapped, not the one built here, so any key the
        // repository sets reaches the DTO.
        var registrado = await _repository.CrearSocioAsync(entity, cancellationToken);
        return MapSocioToDto(registrado, config.TotalAccionesEmitidas);
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id before any other work. The company, and
    /// therefore the configuration, comes from the stored partner, not from the DTO.
    /// </summary>
    public async Task<SocioDto> ActualizarSocioAsync(long idSocio, ActualizarSocioDto dto, CancellationToken cancellationToken = default)
    {
        var socio = await _repository.ObtenerSocioPorIdAsync(idSocio, cancellationToken);
        if (socio == null) throw new KeyNotFoundException($"Socio {idSocio} no encontrado.");

        var config = await ObtenerConfiguracionSincronizadaAsync(socio.IdEmpresa, cancellationToken);

        var sociosEmpresa = await _repository.ObtenerSociosAsync(socio.IdEmpresa, true, cancellationToken);
        // This partner's current shares are excluded, so only the other active partners limit its
        // new count. Example: 1000 issued, others hold 600; asking for 450 gives 1050 > 1000 and
        // reports 400 available. A currently inactive partner is not in the list at all, so
        // reactivating it is checked the same way.
        var sumaExceptoEste = sociosEmpresa.Where(s => s.IdSocio != idSocio).Sum(s => s.CantidadAcciones);
        
        if ((sumaExceptoEste + dto.CantidadAcciones) > config.TotalAccionesEmitidas)
        {
            var disponibles = config.TotalAccionesEmitidas - sumaExceptoEste;
            throw new InvalidOperationException($"La cantidad de acciones ({dto.CantidadAcciones}) excede las acciones disponibles ({disponibles}).");
        }

        decimal porcentaje = config.TotalAccionesEmitidas > 0
            ? Math.Round((dto.CantidadAcciones / config.TotalAccionesEmitidas) * 100m, 2, MidpointRounding.AwayFromZero)
            : 0m;

        // Every editable field is replaced from the DTO, including Activo, so passing false
        // deactivates the partner. IdEmpresa and FechaCreacionUtc keep their stored values.
        socio.IdentificacionFiscal = dto.IdentificacionFiscal;
        socio.NombreCompleto = dto.NombreCompleto;
        socio.CantidadAcciones = dto.CantidadAcciones;
        socio.PorcentajeParticipacion = porcentaje;
        socio.TieneDerechoVoto = dto.TieneDerechoVoto;
        socio.Email = dto.Email;
        socio.Telefono = dto.Telefono;
        socio.Direccion = dto.Direccion;
        socio.Activo = dto.Activo;
        socio.FechaModificacionUtc = DateTime.UtcNow;

        var updated = await _repository.ActualizarSocioAsync(socio, cancellationToken);
        return MapSocioToDto(updated, config.TotalAccionesEmitidas);
    }

    /// <summary>
    /// Combines the synchronised configuration with the active partners' DTOs. ObtenerSociosAsync
    /// loads the configuration again internally, so the currency sync runs twice per call.
    /// </summary>
    public async Task<EstructuraCapitalDto> ObtenerEstructuraCapitalAsync(Guid? idEmpresa = default, CancellationToken cancellationToken = default)
    {
        var config = await ObtenerConfiguracionSincronizadaAsync(idEmpresa, cancellationToken);
        var socios = await ObtenerSociosAsync(idEmpresa, true, cancellationToken);

        var totalAsignadas = socios.Sum(s => s.CantidadAcciones);
        // Clamped at zero, so an issued total lowered below the assigned sum shows 0 available
        // instead of a negative number.
        var totalDisponibles = Math.Max(0m, config.TotalAccionesEmitidas - totalAsignadas);
        // Sums the already-rounded per-partner percentages. Three partners with 1 of 3 shares each
        // therefore total 99.99, not 100.
        var porcentajeAsignado = socios.Sum(s => s.PorcentajeParticipacion);

        return new EstructuraCapitalDto(
            Configuracion: MapConfigToDto(config),
            Socios: socios,
            TotalAccionesAsignadas: totalAsignadas,
            TotalAccionesDisponibles: totalDisponibles,
            PorcentajeTotalAsignado: porcentajeAsignado
        );
    }

    /// <summary>
    /// Overwrites the configuration from the DTO through the repository directly, without the
    /// currency sync. A MonedaCodigo that differs from the base currency is replaced on the next
    /// call that synchronises. The row is found by IdEmpresa, and the DTO's IdConfiguracion is not
    /// used. The PorcentajeParticipacion stored on each partner is not rewritten; callers still see
    /// percentages that follow the new total because MapSocioToDto recomputes them on every read.
    /// </summary>
    public async Task<ConfiguracionCapitalSocialDto> ConfigurarCapitalSocialAsync(ConfiguracionCapitalSocialDto dto, CancellationToken cancellationToken = default)
    {
        var config = await _repository.ObtenerOInicializarConfiguracionAsync(dto.IdEmpresa, cancellationToken);
        
        config.CapitalSocialSuscrito = dto.CapitalSocialSuscrito;
        config.TotalAccionesEmitidas = dto.TotalAccionesEmitidas;
        config.ValorNominalPorAccion = dto.ValorNominalPorAccion;
        config.MonedaCodigo = dto.MonedaCodigo;
        config.IdCuentaFinancieraCapitalSocial = dto.IdCuentaFinancieraCapitalSocial;
        config.IdCuentaFinancieraUtilidadesAcumuladas = dto.IdCuentaFinancieraUtilidadesAcumuladas;
        config.IdCuentaFinancieraDividendosPorPagar = dto.IdCuentaFinancieraDividendosPorPagar;
        config.IdCuentaFinancieraRetencionesImpuesto = dto.IdCuentaFinancieraRetencionesImpuesto;

        var actualizado = await _repository.ActualizarConfiguracionAsync(config, cancellationToken);
        return MapConfigToDto(actualizado);
    }

    /// <summary>
    /// Posts a capital contribution in an order that matters: validation and currency resolution,
    /// then the journal entry, then the AporteCapital holding that entry's id, then, for bank or
    /// cash contributions, a treasury movement carrying the same id. The finance id must exist
    /// first because deletion and editing use it to find the treasury movement. Each step is saved
    /// as it runs, so an exception in a later step leaves the earlier records in place.
    /// </summary>
    public async Task<AporteCapitalDto> RegistrarAporteCapitalAsync(RegistrarAporteCapitalDto dto, CancellationToken cancellationToken = default)
    {
        // Zero or negative amounts are refused before any lookup or write.
        if (dto.Monto <= 0) throw new InvalidOperationException("El monto del aporte debe ser mayor a cero.");

        // A blank acta number is stored as "S/R"; any other value is trimmed. The description
        // texts further down test the raw DTO value, so both a blank value and a literal "S/R"
        // produce text without the Ref suffix.
        var nroActa = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "S/R" : dto.NumeroActaAsamblea.Trim();

        var socio = await _repository.ObtenerSocioPorIdAsync(dto.IdSocio, cancellationToken);
        if (socio == null) throw new KeyNotFoundException($"Socio {dto.IdSocio} no encontrado.");

        // Validación si es aporte en especie de activo fijo
        if (dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo)
        {
            // The appraisal value defaults to the amount, which is already known to be positive.
            // Without an appraisal, only a missing description triggers this error; an explicit
            // appraisal of zero or less fails as well.
            var valorBien = dto.ValorTasacionBien ?? dto.Monto;
            if (string.IsNullOrWhiteSpace(dto.DescripcionBienEspecie) || valorBien <= 0)
            {
                throw new InvalidOperationException("Los aportes en especie exigen la descripción del bien aportado.");
            }
        }

        var config = await ObtenerConfiguracionSincronizadaAsync(socio.IdEmpresa, cancellationToken);
        // A missing date defaults to the current UTC time. The same date goes to the journal
        // entry, the contribution and any treasury movement.
        var fecha = dto.Fecha ?? DateTime.UtcNow;

        // 1. Manejo de Moneda Multimonedas y Conversión a Moneda Base
        var monedaBase = await _conversorMoneda.ObtenerMonedaBaseAsync(cancellationToken);
        // A blank currency means the base currency; any other code is trimmed and upper-cased, so
        // " usd " becomes "USD".
        var moneda = string.IsNullOrWhiteSpace(dto.MonedaCodigo) ? monedaBase.Codigo : dto.MonedaCodigo.Trim().ToUpperInvariant();
        
        decimal tasaCambio = 1m;
        decimal montoBase = dto.Monto;

        // The rate is fixed in one of three ways. The base currency (compared case-insensitively)
        // or the literal "BASE" keeps rate 1 and the amount unchanged. Otherwise a positive manual
        // rate takes precedence, and failing that the converter looks up the rate for the code. A
        // manual rate of zero or less is ignored, not rejected. With "BASE", the contribution and
        // the debit line keep the code "BASE" while the credit line uses the real base code.
        if (string.Equals(moneda, monedaBase.Codigo, StringComparison.OrdinalIgnoreCase) || moneda == "BASE")
        {
            tasaCambio = 1m;
            montoBase = dto.Monto;
        }
        else if (dto.TasaCambioManual.HasValue && dto.TasaCambioManual.Value > 0)
        {
            tasaCambio = dto.TasaCambioManual.Value;
            // montoBase is whatever ConvertirConTasa returns for the amount and rate; both the
            // credit line and the stored MontoBase use it.
            montoBase = _conversorMoneda.ConvertirConTasa(dto.Monto, tasaCambio);
        }
        else
        {
            tasaCambio = await _conversorMoneda.ObtenerTasaCambioAsync(moneda, cancellationToken);
            montoBase = _conversorMoneda.ConvertirConTasa(dto.Monto, tasaCambio);
        }

        // 2. Registro del Movimiento Contable
        var moduloOrigen = dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? ModuloOrigen.APORTE_ESPECIE : ModuloOrigen.APORTE_CAPITAL;
        // Every contribution is posted under PATRIMONIO. In-kind contributions use the
        // APORTE_ESPECIE origin and a NEUTRAL type; all others use APORTE_CAPITAL and INGRESO.
        var grupoContable = "PATRIMONIO"; 
        var tipoMovimiento = dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? TipoMovimientoFinanciero.NEUTRAL : TipoMovimientoFinanciero.INGRESO;

        // Obtener la forma de pago dinámicamente para evitar violaciones de llaves foráneas
        int idFormaPagoValida = 2; // Fallback por defecto
        // Starts from the fallback 2. Active forms are preferred, but if none is active all forms
        // are searched. Cash contributions take the first form whose name contains EFECTIVO; other
        // types take the first containing TRANSFERENCIA or BANCO, ignoring case. With no name
        // match, the first form in the list is used. Example: active forms [Cheque, Efectivo] give
        // Efectivo for cash and Cheque for a bank contribution. An empty list or any exception
        // leaves 2.
        if (_formaPagoService != null)
        {
            try
            {
                var formasPago = await _formaPagoService.ObtenerTodasAsync(cancellationToken);
                var activas = formasPago.Where(f => f.Estado).ToList();
                if (!activas.Any()) activas = formasPago;
                
                if (dto.TipoAporte == TipoAporteCapital.Efectivo)
                {
                    var efectivo = activas.FirstOrDefault(f => f.Nombre.Contains("EFECTIVO", StringComparison.OrdinalIgnoreCase));
                    if (efectivo != null) idFormaPagoValida = efectivo.IdFormaPago;
                    else if (activas.Any()) idFormaPagoValida = activas.First().IdFormaPago;
                }
                else
                {
                    var transferencia = activas.FirstOrDefault(f => f.Nombre.Contains("TRANSFERENCIA", StringComparison.OrdinalIgnoreCase) || f.Nombre.Contains("BANCO", StringComparison.OrdinalIgnoreCase));
                    if (transferencia != null) idFormaPagoValida = transferencia.IdFormaPago;
                    else if (activas.Any()) idFormaPagoValida = activas.First().IdFormaPago;
                }
            }
            catch { }
        }

        // Uses the configured capital-social account unless it is 0 or less, or equal to 2; in
        // those cases 10 is used. Examples: configured 0 gives 10, configured 2 gives 10,
        // configured 7 gives 7.
        var cuentaCapitalCredito = config.IdCuentaFinancieraCapitalSocial > 0 && config.IdCuentaFinancieraCapitalSocial != 2
            ? config.IdCuentaFinancieraCapitalSocial 
            : 10;

        // The debit line carries the original amount in the contribution currency with its rate.
        // The credit line carries montoBase in the base currency at rate 1. Example: 100 at rate
        // 3.5 gives a debit of 100 at 3.5 and a credit of ConvertirConTasa(100, 3.5) in the base
        // code. The partner id is cast to int for ReferenciaId, and the user id is fixed at 1.
        var movimientoFinanciero = new ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero
        {
            IdUsuario = 1, // Usuario por defecto
            Fecha = fecha,
            TipoMovimiento = tipoMovimiento,
            GrupoContable = grupoContable,
            ModuloOrigen = moduloOrigen,
            ReferenciaId = (int)socio.IdSocio,
            Descripcion = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R"
                ? $"Aporte de Capital ({dto.TipoAporte}) - Socio: {socio.NombreCompleto}"
                : $"Aporte de Capital ({dto.TipoAporte}) - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
            Detalles = new List<ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento>
            {
                // Línea DEBE (Activo: Cuenta Banco/Efectivo)
                new ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento
                {
                    // Debits the caller's IdCuentaFinancieraDestino. Both lines carry the
                    // payment-form id chosen above.
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = dto.IdCuentaFinancieraDestino,
                    IdFormaPago = idFormaPagoValida,
                    Monto = dto.Monto,
                    Moneda = moneda,
                    TasaCambio = tasaCambio
                },
                // Línea HABER (Capital en Base / Patrimonio)
                new ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = cuentaCapitalCredito,
                    IdFormaPago = idFormaPagoValida,
                    Monto = montoBase,
                    Moneda = monedaBase.Codigo,
                    TasaCambio = 1m
                }
            }
        };

        // Registered before the contribution is saved because the returned IdMovimiento is stored
        // on the contribution and on any treasury movement.
        var movimientoRegistrado = await _finanzasService.RegistrarAsync(movimientoFinanciero, cancellationToken);

        // Registrar el aporte
        var aporte = new AporteCapital
        {
            IdSocio = dto.IdSocio,
            FechaAporteUtc = fecha,
            TipoAporte = dto.TipoAporte,
            Monto = dto.Monto,
            MonedaCodigo = moneda,
            TasaCambio = tasaCambio,
            MontoBase = montoBase,
            IdCuentaFinancieraDestino = dto.IdCuentaFinancieraDestino,
            DescripcionBienEspecie = dto.DescripcionBienEspecie,
            ValorTasacionBien = dto.ValorTasacionBien ?? (dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? dto.Monto : null),
            IdActivoFijoRef = dto.IdActivoFijoRef, // Enlace a Gestión de Activos Fijos
            NumeroActaAsamblea = nroActa,
            IdMovimientoFinanzasRef = movimientoRegistrado.IdMovimiento,
            IdCuentaBancariaDestino = dto.IdCuentaBancariaDestino,
            FechaCreacionUtc = DateTime.UtcNow
        };

        // ValorTasacionBien, set just above, falls back to the amount only for in-kind
        // contributions and stays null for other types when not supplied. The saved instance is
        // kept because the cash branch updates it again and the method maps it at the end.
        var registrado = await _repository.RegistrarAporteAsync(aporte, cancellationToken);

        // 3. Vinculación y registro automático en Gestión de Tesorería (Banco o Efectivo/Caja)
        if (_tesoreriaRepository != null)
        {
            // Only Banco and Efectivo contributions reach treasury; other types, such as
            // EspecieActivoFijo, get no treasury movement.
            if (dto.TipoAporte == TipoAporteCapital.Banco)
            {
                long? cuentaBancariaId;
                if (dto.IdCuentaBancariaDestino.HasValue)
                {
                    cuentaBancariaId = dto.IdCuentaBancariaDestino.Value;
                }
                else
                {
                    // Without an explicit account, the first choice is a company account whose
                    // number or bank name appears, case-sensitively, in DescripcionBienEspecie.
                    // Next comes the first account that is not FondoFijo, then any first account.
                    // Example: a description mentioning 0012345 picks the account with that number
                    // even if a FondoFijo account is listed first.
                    var cuentasTesoreria = await _tesoreriaRepository.ObtenerCuentasAsync(socio.IdEmpresa, false, cancellationToken);
                    var cuentaBancaria = cuentasTesoreria.FirstOrDefault(c =>
                        !string.IsNullOrWhiteSpace(dto.DescripcionBienEspecie) &&
                        (dto.DescripcionBienEspecie.Contains(c.NumeroCuenta) || dto.DescripcionBienEspecie.Contains(c.Banco))) ??
                        cuentasTesoreria.FirstOrDefault(c => c.TipoCuenta != TipoCuentaBancaria.FondoFijo) ??
                        cuentasTesoreria.FirstOrDefault();
                    // An empty account list leaves this null; then no treasury movement is written
                    // and the contribution exists in finance only.
                    cuentaBancariaId = cuentaBancaria?.IdCuenta;
                }

                // The account found by search is not written back to the contribution, which keeps
                // the caller's IdCuentaBancariaDestino.
                if (cuentaBancariaId.HasValue)
                {
                    // Mirrors the journal's amount, currency, rate and base amount, and carries
                    // its IdMovimientoFinanzasRef, which is the key later used to find and annul
                    // this movement. ReferenciaBancaria is the raw acta number, or
                    // "APORTE-CAPITAL" when that is blank.
                    var movimientoTesoreria = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
                    {
                        IdCuenta = cuentaBancariaId.Value,
                        FechaOperacion = fecha,
                        Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Ingreso,
                        Monto = dto.Monto,
                        Moneda = moneda,
                        TasaCambio = tasaCambio,
                        MontoBase = montoBase,
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "APORTE-CAPITAL" : dto.NumeroActaAsamblea,
                        BeneficiarioOrdenante = socio.NombreCompleto,
                        Concepto = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R"
                            ? $"Aporte de Capital - Socio: {socio.NombreCompleto}"
                            : $"Aporte de Capital - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = movimientoRegistrado.IdMovimiento,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };
                    await _tesoreriaRepository.RegistrarMovimientoAsync(movimientoTesoreria, cancellationToken);
                }
            }
            else if (dto.TipoAporte == TipoAporteCapital.Efectivo)
            {
                // The cash account is the first FondoFijo account; failing that, the first whose
                // bank name contains Efectivo or Caja in any letter case.
                var cuentasTesoreria = await _tesoreriaRepository.ObtenerCuentasAsync(socio.IdEmpresa, false, cancellationToken);
                var cajaEfectivo = cuentasTesoreria.FirstOrDefault(c => c.TipoCuenta == TipoCuentaBancaria.FondoFijo) ??
                                   cuentasTesoreria.FirstOrDefault(c => c.Banco.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || c.Banco.Contains("Caja", StringComparison.OrdinalIgnoreCase));

                if (cajaEfectivo == null)
                {
                    // With neither found, a FondoFijo account is created in the contribution's
                    // currency, so later calls can match it as FondoFijo.
                    cajaEfectivo = await _tesoreriaRepository.CrearCuentaAsync(new ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria
                    {
                        IdEmpresa = socio.IdEmpresa,
                        Banco = "Caja General / Efectivo Empresa",
                        TipoCuenta = TipoCuentaBancaria.FondoFijo,
                        NumeroCuenta = "EFECTIVO-CENTRAL",
                        Titular = "Efectivo Empresa (Custodia Central)",
                        MonedaCodigo = moneda,
                        PermiteSobregiro = false,
                        LimiteSobregiro = 0m,
                        IdCuentaFinanciera = 1,
                        Activo = true,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuarioCreacion = "1"
                    }, cancellationToken);
                }

                // If CrearCuentaAsync yields null, the contribution is left without a treasury
                // movement.
                if (cajaEfectivo != null)
                {
                    // The cash account is saved on the contribution before the movement is
                    // written, so deletion and editing later search this account's movements for
                    // the linked one.
                    registrado.IdCuentaBancariaDestino = cajaEfectivo.IdCuenta;
                    await _repository.ActualizarAporteAsync(registrado, cancellationToken);

                    // Same shape as the bank movement, with "APORTE-CAJA" as the blank-acta
                    // reference and a cash-specific concept text.
                    var movimientoCaja = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
                    {
                        IdCuenta = cajaEfectivo.IdCuenta,
                        FechaOperacion = fecha,
                        Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Ingreso,
                        Monto = dto.Monto,
                        Moneda = moneda,
                        TasaCambio = tasaCambio,
                        MontoBase = montoBase,
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "APORTE-CAJA" : dto.NumeroActaAsamblea,
                        BeneficiarioOrdenante = socio.NombreCompleto,
                        Concepto = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R"
                            ? $"Aporte de Capital (Efectivo/Caja) - Socio: {socio.NombreCompleto}"
                            : $"Aporte de Capital (Efectivo/Caja) - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = movimientoRegistrado.IdMovimiento,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };
                    await _tesoreriaRepository.RegistrarMovimientoAsync(movimientoCaja, cancellationToken);
                }
            }
        }

        // The name comes from the partner loaded above, not from a navigation property.
        return MapAporteToDto(registrado, socio.NombreCompleto);
    }

    /// <summary>
    /// Returns false for an unknown id without touching finance or treasury. Otherwise the journal
    /// entry is annulled first, then the treasury movement sharing its finance id, and last the
    /// contribution is deleted and the repository's result is returned. An error while annulling
    /// the finance entry propagates and stops the deletion; treasury errors are swallowed.
    /// </summary>
    public async Task<bool> EliminarAporteCapitalAsync(long idAporte, CancellationToken cancellationToken = default)
    {
        var aporte = await _repository.ObtenerAportePorIdAsync(idAporte, cancellationToken);
        if (aporte == null) return false;

        // Anular el movimiento contable asociado en Finanzas (si existe)
        if (aporte.IdMovimientoFinanzasRef.HasValue)
        {
            await _finanzasService.AnularAsientoPorIdAsync(aporte.IdMovimientoFinanzasRef.Value, cancellationToken);
        }

        // Anular el movimiento en Tesorería (Banco o Efectivo) vinculado mediante IdMovimientoFinanzasRef
        if (_tesoreriaRepository != null)
        {
            try
            {
                // The search covers only the account stored on the contribution, or id 0 when none
                // is stored. Only the first movement whose finance reference equals the
                // contribution's is annulled. If the contribution has no finance reference, a
                // movement whose reference is also null matches, because nullable equality treats
                // two nulls as equal.
                var idCuenta = aporte.IdCuentaBancariaDestino ?? 0;
                var movimientosTesoreria = await _tesoreriaRepository.ObtenerMovimientosAsync(idCuenta, null, null, null, cancellationToken);
                var existente = movimientosTesoreria.FirstOrDefault(m => m.IdMovimientoFinanzasRef == aporte.IdMovimientoFinanzasRef);
                if (existente != null)
                {
                    await _tesoreriaRepository.AnularMovimientoAsync(existente.IdMovimientoTesoreria, cancellationToken);
                }
            }
            catch { }
        }

        return await _repository.EliminarAporteAsync(idAporte, cancellationToken);
    }

    /// <summary>
    /// Edits a contribution by annulling its journal entry and treasury movement and posting new
    /// ones, rather than changing them in place. The record keeps its IdAporte but receives the new
    /// finance id. dto.IdSocio decides whose name, company and configuration are used, so the
    /// partner may change.
    /// </summary>
    public async Task<AporteCapitalDto> ActualizarAporteCapitalAsync(long idAporte, RegistrarAporteCapitalDto dto, CancellationToken cancellationToken = default)
    {
        var aporteExistente = await _repository.ObtenerAportePorIdAsync(idAporte, cancellationToken);
        // Unknown ids throw before any validation or annulment.
        aporteExistente = aporteExistente ?? throw new KeyNotFoundException($"Aporte {idAporte} no encontrado.");

        // The request is checked before the original records are annulled, so a refused edit
        // leaves them as they were.
        if (dto.Monto <= 0) throw new InvalidOperationException("El monto del aporte debe ser mayor a cero.");

        var nroActa = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "S/R" : dto.NumeroActaAsamblea.Trim();

        var socio = await _repository.ObtenerSocioPorIdAsync(dto.IdSocio, cancellationToken);
        if (socio == null) throw new KeyNotFoundException($"Socio {dto.IdSocio} no encontrado.");

        // Same in-kind rule as registration: a description is required, and the appraisal,
        // defaulting to the amount, must be positive.
        if (dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo)
        {
            var valorBien = dto.ValorTasacionBien ?? dto.Monto;
            if (string.IsNullOrWhiteSpace(dto.DescripcionBienEspecie) || valorBien <= 0)
            {
                throw new InvalidOperationException("Los aportes en especie exigen la descripción del bien aportado.");
            }
        }

        // Anular los registros asociados al aporte original
        if (aporteExistente.IdMovimientoFinanzasRef.HasValue)
        {
            // The old links are read from aporteExistente here, before its fields are overwritten
            // further down. From this point the original entry is annulled, so an exception in the
            // currency lookup or posting below leaves the contribution with no active entry.
            await _finanzasService.AnularAsientoPorIdAsync(aporteExistente.IdMovimientoFinanzasRef.Value, cancellationToken);
        }

        if (_tesoreriaRepository != null)
        {
            try
            {
                // As in deletion, the search uses the old stored account or 0, and treasury errors
                // are swallowed.
                var idCuenta = aporteExistente.IdCuentaBancariaDestino ?? 0;
                var movimientosTesoreria = await _tesoreriaRepository.ObtenerMovimientosAsync(idCuenta, null, null, null, cancellationToken);
                var existente = movimientosTesoreria.FirstOrDefault(m => m.IdMovimientoFinanzasRef == aporteExistente.IdMovimientoFinanzasRef);
                if (existente != null)
                {
                    await _tesoreriaRepository.AnularMovimientoAsync(existente.IdMovimientoTesoreria, cancellationToken);
                }
            }
            catch { }
        }

        // Aplicar edición y volver a registrar el aporte con los valores nuevos
        var config = await ObtenerConfiguracionSincronizadaAsync(socio.IdEmpresa, cancellationToken);
        // From here the registration path repeats: date default, currency and rate resolution,
        // payment form, credit account and a two-line journal entry.
        var fecha = dto.Fecha ?? DateTime.UtcNow;

        var monedaBase = await _conversorMoneda.ObtenerMonedaBaseAsync(cancellationToken);
        var moneda = string.IsNullOrWhiteSpace(dto.MonedaCodigo) ? monedaBase.Codigo : dto.MonedaCodigo.Trim().ToUpperInvariant();

        decimal tasaCambio = 1m;
        decimal montoBase = dto.Monto;

        // Same three-way rate choice as registration: the base currency or "BASE" gives 1, then a
        // positive manual rate, then the converter.
        if (string.Equals(moneda, monedaBase.Codigo, StringComparison.OrdinalIgnoreCase) || moneda == "BASE")
        {
            tasaCambio = 1m;
            montoBase = dto.Monto;
        }
        else if (dto.TasaCambioManual.HasValue && dto.TasaCambioManual.Value > 0)
        {
            tasaCambio = dto.TasaCambioManual.Value;
            montoBase = _conversorMoneda.ConvertirConTasa(dto.Monto, tasaCambio);
        }
        else
        {
            tasaCambio = await _conversorMoneda.ObtenerTasaCambioAsync(moneda, cancellationToken);
            montoBase = _conversorMoneda.ConvertirConTasa(dto.Monto, tasaCambio);
        }

        var moduloOrigen = dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? ModuloOrigen.APORTE_ESPECIE : ModuloOrigen.APORTE_CAPITAL;
        var grupoContable = "PATRIMONIO";
        var tipoMovimiento = dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? TipoMovimientoFinanciero.NEUTRAL : TipoMovimientoFinanciero.INGRESO;

        // Chosen with the same fallback 2 and the same name matching as registration.
        int idFormaPagoValida = 2;
        if (_formaPagoService != null)
        {
            try
            {
                var formasPago = await _formaPagoService.ObtenerTodasAsync(cancellationToken);
                var activas = formasPago.Where(f => f.Estado).ToList();
                if (!activas.Any()) activas = formasPago;
                
                if (dto.TipoAporte == TipoAporteCapital.Efectivo)
                {
                    var efectivo = activas.FirstOrDefault(f => f.Nombre.Contains("EFECTIVO", StringComparison.OrdinalIgnoreCase));
                    if (efectivo != null) idFormaPagoValida = efectivo.IdFormaPago;
                    else if (activas.Any()) idFormaPagoValida = activas.First().IdFormaPago;
                }
                else
                {
                    var transferencia = activas.FirstOrDefault(f => f.Nombre.Contains("TRANSFERENCIA", StringComparison.OrdinalIgnoreCase) || f.Nombre.Contains("BANCO", StringComparison.OrdinalIgnoreCase));
                    if (transferencia != null) idFormaPagoValida = transferencia.IdFormaPago;
                    else if (activas.Any()) idFormaPagoValida = activas.First().IdFormaPago;
                }
            }
            catch { }
        }

        // Same rule: the configured id unless it is 0 or less or equal to 2, otherwise 10.
        var cuentaCapitalCredito = config.IdCuentaFinancieraCapitalSocial > 0 && config.IdCuentaFinancieraCapitalSocial != 2
            ? config.IdCuentaFinancieraCapitalSocial 
            : 10;

        var movimientoFinanciero = new ZenvaRa.Finanzas.Shared.Entities.MovimientoFinanciero
        {
            IdUsuario = 1,
            Fecha = fecha,
            TipoMovimiento = tipoMovimiento,
            GrupoContable = grupoContable,
            ModuloOrigen = moduloOrigen,
            ReferenciaId = (int)socio.IdSocio,
            Descripcion = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R"
                ? $"Aporte de Capital ({dto.TipoAporte}) - Socio: {socio.NombreCompleto}"
                : $"Aporte de Capital ({dto.TipoAporte}) - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
            Detalles = new List<ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento>
            {
                new ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = dto.IdCuentaFinancieraDestino,
                    IdFormaPago = idFormaPagoValida,
                    Monto = dto.Monto,
                    Moneda = moneda,
                    TasaCambio = tasaCambio
                },
                new ZenvaRa.Finanzas.Shared.Entities.DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = cuentaCapitalCredito,
                    IdFormaPago = idFormaPagoValida,
                    Monto = montoBase,
                    Moneda = monedaBase.Codigo,
                    TasaCambio = 1m
                }
            }
        };

        // Posted before the record is updated so the new IdMovimiento can be stored on it.
        var movimientoRegistrado = await _finanzasService.RegistrarAsync(movimientoFinanciero, cancellationToken);

        // Every contribution field is replaced, including IdSocio, so an edit can move the
        // contribution to another partner. IdAporte and FechaCreacionUtc stay as they were.
        aporteExistente.IdSocio = dto.IdSocio;
        aporteExistente.FechaAporteUtc = fecha;
        aporteExistente.TipoAporte = dto.TipoAporte;
        aporteExistente.Monto = dto.Monto;
        aporteExistente.MonedaCodigo = moneda;
        aporteExistente.TasaCambio = tasaCambio;
        aporteExistente.MontoBase = montoBase;
        aporteExistente.IdCuentaFinancieraDestino = dto.IdCuentaFinancieraDestino;
        aporteExistente.DescripcionBienEspecie = dto.DescripcionBienEspecie;
        aporteExistente.ValorTasacionBien = dto.ValorTasacionBien ?? (dto.TipoAporte == TipoAporteCapital.EspecieActivoFijo ? dto.Monto : null);
        aporteExistente.IdActivoFijoRef = dto.IdActivoFijoRef;
        aporteExistente.NumeroActaAsamblea = nroActa;
        aporteExistente.IdMovimientoFinanzasRef = movimientoRegistrado.IdMovimiento;
        // Reset to the caller's value. A cash account recorded for the old version is dropped here
        // and set again only if the cash branch below runs.
        aporteExistente.IdCuentaBancariaDestino = dto.IdCuentaBancariaDestino;

        var registrado = await _repository.ActualizarAporteAsync(aporteExistente, cancellationToken);

        if (_tesoreriaRepository != null)
        {
            // Applies the same treasury rules as registration. Bank contributions use the given or
            // searched account; cash contributions use the FondoFijo or Efectivo/Caja account,
            // which is created if missing.
            if (dto.TipoAporte == TipoAporteCapital.Banco)
            {
                long? cuentaBancariaId;
                if (dto.IdCuentaBancariaDestino.HasValue)
                {
                    cuentaBancariaId = dto.IdCuentaBancariaDestino.Value;
                }
                else
                {
                    var cuentasTesoreria = await _tesoreriaRepository.ObtenerCuentasAsync(socio.IdEmpresa, false, cancellationToken);
                    var cuentaBancaria = cuentasTesoreria.FirstOrDefault(c =>
                        !string.IsNullOrWhiteSpace(dto.DescripcionBienEspecie) &&
                        (dto.DescripcionBienEspecie.Contains(c.NumeroCuenta) || dto.DescripcionBienEspecie.Contains(c.Banco))) ??
                        cuentasTesoreria.FirstOrDefault(c => c.TipoCuenta != TipoCuentaBancaria.FondoFijo) ??
                        cuentasTesoreria.FirstOrDefault();
                    cuentaBancariaId = cuentaBancaria?.IdCuenta;
                }

                if (cuentaBancariaId.HasValue)
                {
                    var movimientoTesoreria = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
                    {
                        IdCuenta = cuentaBancariaId.Value,
                        FechaOperacion = fecha,
                        Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Ingreso,
                        Monto = dto.Monto,
                        Moneda = moneda,
                        TasaCambio = tasaCambio,
                        MontoBase = montoBase,
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "APORTE-CAPITAL" : dto.NumeroActaAsamblea,
                        BeneficiarioOrdenante = socio.NombreCompleto,
                        Concepto = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R"
                            ? $"Aporte de Capital - Socio: {socio.NombreCompleto}"
                            : $"Aporte de Capital - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = movimientoRegistrado.IdMovimiento,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };
                    await _tesoreriaRepository.RegistrarMovimientoAsync(movimientoTesoreria, cancellationToken);
                }
            }
            else if (dto.TipoAporte == TipoAporteCapital.Efectivo)
            {
                var cuentasTesoreria = await _tesoreriaRepository.ObtenerCuentasAsync(socio.IdEmpresa, false, cancellationToken);
                ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria? cajaEfectivo = cuentasTesoreria.FirstOrDefault(c => c.TipoCuenta == TipoCuentaBancaria.FondoFijo) ??
                                                                                  cuentasTesoreria.FirstOrDefault(c => c.Banco.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || c.Banco.Contains("Caja", StringComparison.OrdinalIgnoreCase));

                if (cajaEfectivo == null)
                {
                    cajaEfectivo = await _tesoreriaRepository.CrearCuentaAsync(new ZenvaRa.Tesoreria.Shared.Entities.CuentaBancaria
                    {
                        IdEmpresa = socio.IdEmpresa,
                        Banco = "Caja General / Efectivo Empresa",
                        TipoCuenta = TipoCuentaBancaria.FondoFijo,
                        NumeroCuenta = "EFECTIVO-CENTRAL",
                        Titular = "Efectivo Empresa (Custodia Central)",
                        MonedaCodigo = moneda,
                        PermiteSobregiro = false,
                        LimiteSobregiro = 0m,
                        IdCuentaFinanciera = 1,
                        Activo = true,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuarioCreacion = "1"
                    }, cancellationToken);
                }

                if (cajaEfectivo != null)
                {
                    // The contribution is saved a second time with the cash account, so later
                    // edits and deletion search that account.
                    registrado.IdCuentaBancariaDestino = cajaEfectivo.IdCuenta;
                    await _repository.ActualizarAporteAsync(registrado, cancellationToken);

                    var movimientoCaja = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
                    {
                        IdCuenta = cajaEfectivo.IdCuenta,
                        FechaOperacion = fecha,
                        Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Ingreso,
                        Monto = dto.Monto,
                        Moneda = moneda,
                        TasaCambio = tasaCambio,
                        MontoBase = montoBase,
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) ? "APORTE-CAJA" : dto.NumeroActaAsamblea,
                        BeneficiarioOrdenante = socio.NombreCompleto,
                        Concepto = string.IsNullOrWhiteSpace(dto.NumeroActaAsamblea) || dto.NumeroActaAsamblea == "S/R"
                            ? $"Aporte de Capital (Efectivo/Caja) - Socio: {socio.NombreCompleto}"
                            : $"Aporte de Capital (Efectivo/Caja) - Socio: {socio.NombreCompleto} (Ref: {dto.NumeroActaAsamblea})",
                        IdMovimientoFinanzasRef = movimientoRegistrado.IdMovimiento,
                        EstaConciliado = false,
                        FechaCreacionUtc = DateTime.UtcNow,
                        IdUsuario = "1"
                    };
                    await _tesoreriaRepository.RegistrarMovimientoAsync(movimientoCaja, cancellationToken);
                }
            }
        }

        // Maps the record as saved, with the name of the partner named in the DTO.
        return MapAporteToDto(registrado, socio.NombreCompleto);
    }

    public async Task<IReadOnlyList<AporteCapitalDto>> ObtenerAportesAsync(Guid? idEmpresa = default, CancellationToken cancellationToken = default)
    {
        var aportes = await _repository.ObtenerAportesAsync(idEmpresa, cancellationToken);
        // When the Socio navigation is not loaded, the name falls back to "Socio #" followed by
        // the partner id.
        return aportes.Select(a => MapAporteToDto(a, a.Socio?.NombreCompleto ?? $"Socio #{a.IdSocio}")).ToList();
    }

    // --- Métodos privados de mapeo a DTOs ---

    private static SocioDto MapSocioToDto(Socio s, decimal totalAcciones)
    {
        // Recomputes the percentage from the given total instead of using the stored
        // PorcentajeParticipacion, so results follow later changes to TotalAccionesEmitidas.
        // Example: 250 shares of 1000 give 25.00; if the total becomes 2000, the same partner
        // shows 12.50 without being saved again. A total of zero or less yields 0.
        decimal porcentaje = totalAcciones > 0
            ? Math.Round((s.CantidadAcciones / totalAcciones) * 100m, 2, MidpointRounding.AwayFromZero)
            : 0m;

        return new SocioDto(
            IdSocio: s.IdSocio,
            IdEmpresa: s.IdEmpresa,
            IdentificacionFiscal: s.IdentificacionFiscal,
            NombreCompleto: s.NombreCompleto,
            CantidadAcciones: s.CantidadAcciones,
            PorcentajeParticipacion: porcentaje,
            TieneDerechoVoto: s.TieneDerechoVoto,
            Email: s.Email,
            Telefono: s.Telefono,
            Direccion: s.Direccion,
            Activo: s.Activo,
            FechaCreacionUtc: s.FechaCreacionUtc
        );
    }

    private static ConfiguracionCapitalSocialDto MapConfigToDto(ConfiguracionCapitalSocial c)
    {
        // Field-by-field copy; no value is recomputed.
        return new ConfiguracionCapitalSocialDto(
            IdConfiguracion: c.IdConfiguracion,
            IdEmpresa: c.IdEmpresa,
            CapitalSocialSuscrito: c.CapitalSocialSuscrito,
            TotalAccionesEmitidas: c.TotalAccionesEmitidas,
            ValorNominalPorAccion: c.ValorNominalPorAccion,
            MonedaCodigo: c.MonedaCodigo,
            IdCuentaFinancieraCapitalSocial: c.IdCuentaFinancieraCapitalSocial,
            IdCuentaFinancieraUtilidadesAcumuladas: c.IdCuentaFinancieraUtilidadesAcumuladas,
            IdCuentaFinancieraDividendosPorPagar: c.IdCuentaFinancieraDividendosPorPagar,
            IdCuentaFinancieraRetencionesImpuesto: c.IdCuentaFinancieraRetencionesImpuesto
        );
    }

    private static AporteCapitalDto MapAporteToDto(AporteCapital a, string nombreSocio)
    {
        // Copies the stored values. The partner name is passed in because callers take it from a
        // loaded partner or from the Socio navigation.
        return new AporteCapitalDto(
            IdAporte: a.IdAporte,
            IdSocio: a.IdSocio,
            NombreSocio: nombreSocio,
            Fecha: a.FechaAporteUtc,
            TipoAporte: a.TipoAporte,
            Monto: a.Monto,
            MonedaCodigo: a.MonedaCodigo,
            TasaCambio: a.TasaCambio,
            MontoBase: a.MontoBase,
            IdCuentaFinancieraDestino: a.IdCuentaFinancieraDestino,
            DescripcionBienEspecie: a.DescripcionBienEspecie,
            ValorTasacionBien: a.ValorTasacionBien,
            IdActivoFijoRef: a.IdActivoFijoRef,
            NumeroActaAsamblea: a.NumeroActaAsamblea,
            IdMovimientoFinanzasRef: a.IdMovimientoFinanzasRef,
            IdCuentaBancariaDestino: a.IdCuentaBancariaDestino
        );
    }
}
