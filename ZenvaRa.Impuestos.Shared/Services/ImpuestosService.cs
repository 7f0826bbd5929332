/*
 * Manages a company's tax setup, tax rates, withholding vouchers, periodic tax returns and the
 * sales and purchase books. Each public method reads and writes entities through the repository
 * and hands back DTOs built by the static MapToDto helpers at the end of the class. Tax on a
 * single document is computed by the injected calculator. Liquidating a return or paying in
 * withheld amounts can also post a balanced journal entry through the optional finance service.
 * When that service is absent, those steps are skipped and only the tax records are stored. The
 * service keeps no state between calls beyond its three dependencies.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvaRa.Impuestos.Shared.Ports;
using ZenvaRa.Impuestos.Shared.Entities;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Impuestos.Shared.Services;

public class ImpuestosService : IImpuestosService
{
    private readonly IImpuestosRepository _repository;
    private readonly IImpuestosCalculator _calculator;
    /// <summary>
    /// Optional dependency. When it is null, LiquidarPeriodoFiscalAsync saves the return without a
    /// journal entry, and EnterarRetencionesAcumuladasAsync stamps 0 as the movement reference on
    /// the vouchers and returns 0.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;

    public ImpuestosService(
        IImpuestosRepository repository,
        IImpuestosCalculator calculator,
        IMovimientoFinancieroService? finanzasService = null)
    {
        // The repository and calculator are stored as given; nothing here checks them for null.
        _repository = repository;
        _calculator = calculator;
        _finanzasService = finanzasService;
    }

    // ==========================================================
    // Configuración Fiscal
    // ==========================================================
    public async Task<Dtos.ConfiguracionFiscalDto?> ObtenerConfiguracionFiscalAsync(Guid idEmpresa)
    {
        // Returns null when the company has no tax configuration yet, rather than an empty DTO.
        var config = await _repository.GetConfiguracionAsync(idEmpresa);
        return config != null ? MapToDto(config) : null;
    }

    public async Task<Dtos.ConfiguracionFiscalDto> GuardarConfiguracionFiscalAsync(Dtos.GuardarConfiguracionFiscalRequest request)
    {
        // Works as an upsert: an existing configuration is edited in place, otherwise a new one is
        // created. FechaCreacion is set only on creation, so re-saving keeps the original value.
        var config = await _repository.GetConfiguracionAsync(request.IdEmpresa);
        if (config == null)
        {
            config = new ConfiguracionFiscal
            {
                IdEmpresa = request.IdEmpresa,
                FechaCreacion = DateTime.UtcNow
            };
        }

        // Every field is overwritten from the request, nulls included. CreadoPor takes the current
        // user on every save, not just the first.
        config.TipoContribuyente = request.TipoContribuyente;
        config.EsAgenteRetencion = request.EsAgenteRetencion;
        config.PorcentajeRetencionIvaDefecto = request.PorcentajeRetencionIvaDefecto;
        config.CalendarioRetenciones = request.CalendarioRetenciones;
        config.RIF_NIT_Fiscal = request.RIF_NIT_Fiscal;
        config.RazonSocial = request.RazonSocial;
        config.DireccionFiscal = request.DireccionFiscal;
        config.CreadoPor = request.IdUsuario;

        // The entity the repository returns is the one mapped, so an id it assigns appears in the
        // DTO.
        var saved = await _repository.SaveConfiguracionAsync(config);
        return MapToDto(saved);
    }

    // ==========================================================
    // Tasas Impositivas
    // ==========================================================
    public async Task<List<Dtos.TasaImpositivaDto>> ObtenerTasasAsync(Guid idEmpresa, bool soloActivas = true)
    {
        // soloActivas defaults to true, so callers see inactive rates only when they pass false.
        var tasas = await _repository.GetTasasAsync(idEmpresa, soloActivas);
        return tasas.Select(MapToDto).ToList();
    }

    public async Task<Dtos.TasaImpositivaDto> CrearTasaAsync(Dtos.CrearTasaImpositivaRequest request)
    {
        // The duplicate check uses the code trimmed and upper-cased, as it is stored below.
        var existing = await _repository.GetTasaByCodigoAsync(request.IdEmpresa, request.Codigo.Trim().ToUpperInvariant());
        if (existing != null)
        {
            // The message shows the code exactly as sent, before trimming and upper-casing.
            throw new InvalidOperationException($"Ya existe una tasa con el código '{request.Codigo}'.");
        }

        // New rates always start active, and FechaCreacion is recorded in UTC.
        var tasa = new TasaImpositiva
        {
            IdEmpresa = request.IdEmpresa,
            Codigo = request.Codigo.Trim().ToUpperInvariant(),
            Descripcion = request.Descripcion,
            Porcentaje = request.Porcentaje,
            Tipo = request.Tipo,
            EsRetencion = request.EsRetencion,
            IdCuentaFinancieraPasivo = request.IdCuentaFinancieraPasivo,
            IdCuentaFinancieraCredito = request.IdCuentaFinancieraCredito,
            Activo = true,
            CreadoPor = request.IdUsuario,
            FechaCreacion = DateTime.UtcNow
        };

        var added = await _repository.AddTasaAsync(tasa);
        return MapToDto(added);
    }

    public async Task<Dtos.TasaImpositivaDto> ActualizarTasaAsync(Dtos.ActualizarTasaImpositivaRequest request)
    {
        // An unknown id throws KeyNotFoundException instead of returning null.
        var tasa = await _repository.GetTasaByIdAsync(request.IdTasa) 
            ?? throw new System.Collections.Generic.KeyNotFoundException($"Tasa impositiva {request.IdTasa} no encontrada.");

        // Only these five fields can change. Codigo, Tipo, EsRetencion and IdEmpresa stay as
        // created, and setting Activo can deactivate or reactivate a rate.
        tasa.Descripcion = request.Descripcion;
        tasa.Porcentaje = request.Porcentaje;
        tasa.IdCuentaFinancieraPasivo = request.IdCuentaFinancieraPasivo;
        tasa.IdCuentaFinancieraCredito = request.IdCuentaFinancieraCredito;
        tasa.Activo = request.Activo;

        var updated = await _repository.UpdateTasaAsync(tasa);
        return MapToDto(updated);
    }

    public async Task<Dtos.ResultadoCalculoImpuestoDto> CalcularImpuestosDocumentoAsync(Dtos.CalculoImpuestoRequest request)
    {
        // Only active rates reach the calculator. The configuration may be null and is passed on
        // unchanged.
        var tasas = await _repository.GetTasasAsync(request.IdEmpresa, true);
        var config = await _repository.GetConfiguracionAsync(request.IdEmpresa);
        return _calculator.CalcularImpuestosDocumento(request, tasas, config);
    }

    // ==========================================================
    // Comprobantes de Retención
    // ==========================================================
    public async Task<List<Dtos.ComprobanteRetencionDto>> ObtenerComprobantesAsync(Guid idEmpresa, DateTime? periodo = null, TipoOperacionRetencion? operacion = null)
    {
        // The optional period and operation filters go straight to the repository, which decides
        // what a null filter means.
        var comprobantes = await _repository.GetComprobantesAsync(idEmpresa, periodo, operacion);
        return comprobantes.Select(MapToDto).ToList();
    }

    public async Task<Dtos.ComprobanteRetencionDto?> ObtenerComprobantePorIdAsync(long idComprobante)
    {
        var c = await _repository.GetComprobanteByIdAsync(idComprobante);
        return c != null ? MapToDto(c) : null;
    }

    public async Task<Dtos.ComprobanteRetencionDto> CrearComprobanteRetencionAsync(Dtos.CrearComprobanteRetencionRequest request)
    {
        // An empty invoice list is rejected before a correlative is drawn, so no number is used up
        // for a voucher that is never stored.
        if (request.Facturas.Count == 0)
        {
            throw new InvalidOperationException("El comprobante de retención debe incluir al menos una factura u operación.");
        }

        // The correlative is requested per company and per period.
        var nextCorr = await _repository.ObtenerSiguienteCorrelativoAsync(request.IdEmpresa, request.PeriodoFecha);
        // The string is the period as six yyyyMM digits followed by the correlative padded to
        // eight digits, so correlative 42 adds 00000042. A correlative above eight digits would
        // make the string longer than fourteen characters.
        var compStr = $"{request.PeriodoFecha:yyyyMM}{nextCorr:D8}"; // formato AAAAMMNNNNNNNN

        decimal totalBase = 0m;
        decimal totalRetenido = 0m;
        var detalles = new List<DetalleComprobanteRetencion>();

        foreach (var f in request.Facturas)
        {
            // The withheld amount is the invoice's tax times the withholding percentage, rounded
            // to cents with halves away from zero. For example, tax 44.45 at 75% gives 33.3375,
            // which becomes 33.34.
            var montoRet = Math.Round(f.MontoImpuesto * (f.PorcentajeRetencion / 100m), 2, MidpointRounding.AwayFromZero);
            detalles.Add(new DetalleComprobanteRetencion
            {
                IdDocumentoOrigen = f.IdDocumentoOrigen,
                TipoDocumentoOrigen = f.TipoDocumentoOrigen,
                NumeroFacturaAfectada = f.NumeroFacturaAfectada,
                NumeroControlFactura = f.NumeroControlFactura,
                FechaFactura = f.FechaFactura,
                MontoTotalFactura = f.MontoTotalFactura,
                BaseImponible = f.BaseImponible,
                PorcentajeAlicuota = f.PorcentajeAlicuota,
                MontoImpuesto = f.MontoImpuesto,
                PorcentajeRetencion = f.PorcentajeRetencion,
                MontoRetenido = montoRet
            });
            // Bases are added exactly as sent. Withheld amounts are added after rounding, so the
            // header total always equals the sum of its detail lines.
            totalBase += f.BaseImponible;
            totalRetenido += montoRet;
        }

        // PeriodoFecha is cut to day 1 of its month, while FechaEmision is kept as sent. A new
        // voucher always starts in the Emitido state.
        var comprobante = new ComprobanteRetencion
        {
            IdEmpresa = request.IdEmpresa,
            NumeroComprobanteFiscal = compStr,
            TipoRetencion = request.TipoRetencion,
            TipoOperacion = request.TipoOperacion,
            IdTercero = request.IdTercero,
            NombreTercero = request.NombreTercero,
            RifTercero = request.RifTercero,
            FechaEmision = request.FechaEmision,
            PeriodoFecha = new DateTime(request.PeriodoFecha.Year, request.PeriodoFecha.Month, 1),
            BaseImponibleTotal = totalBase,
            MontoTotalRetenido = totalRetenido,
            Estado = EstadoComprobanteRetencion.Emitido,
            CreadoPor = request.IdUsuario,
            FechaCreacion = DateTime.UtcNow,
            Detalles = detalles
        };

        // Header and details are added in a single repository call, and the returned entity is
        // mapped so its assigned ids appear in the DTO.
        var added = await _repository.AddComprobanteAsync(comprobante);
        return MapToDto(added);
    }

    public async Task<Dtos.ComprobanteRetencionDto> AnularComprobanteRetencionAsync(long idComprobante)
    {
        // An unknown id throws KeyNotFoundException.
        var c = await _repository.GetComprobanteByIdAsync(idComprobante)
            ?? throw new System.Collections.Generic.KeyNotFoundException($"Comprobante de retención {idComprobante} no encontrado.");

        // Only a declared voucher is refused. A voucher that is already annulled passes this check
        // and is saved again as Anulado.
        if (c.Estado == EstadoComprobanteRetencion.Declarado)
        {
            throw new InvalidOperationException("No se puede anular un comprobante de retención que ya ha sido declarado ante el fisco.");
        }

        // Annulling only changes the state. The correlative is not given back and no journal entry
        // is touched here.
        c.Estado = EstadoComprobanteRetencion.Anulado;
        var updated = await _repository.UpdateComprobanteAsync(c);
        return MapToDto(updated);
    }

    // ==========================================================
    // Declaraciones Fiscales (Liquidaciones y Pagos)
    // ==========================================================
    public async Task<List<Dtos.DeclaracionFiscalDto>> ObtenerDeclaracionesAsync(Guid idEmpresa, int? anio = null)
    {
        // The optional year filter goes straight to the repository.
        var decs = await _repository.GetDeclaracionesAsync(idEmpresa, anio);
        return decs.Select(MapToDto).ToList();
    }

    public async Task<Dtos.DeclaracionFiscalDto?> ObtenerDeclaracionPorIdAsync(long idDeclaracion)
    {
        var d = await _repository.GetDeclaracionByIdAsync(idDeclaracion);
        return d != null ? MapToDto(d) : null;
    }

    public async Task<Dtos.DeclaracionFiscalDto> LiquidarPeriodoFiscalAsync(Dtos.LiquidarPeriodoFiscalRequest request)
    {
        // Any day of a month becomes that month's day 1, so every call for the same month finds
        // the same stored return.
        var periodoNormalizado = new DateTime(request.PeriodoFecha.Year, request.PeriodoFecha.Month, 1);

        // A return is identified by company, normalized period, tax type and fortnight.
        var declaracionExistente = await _repository.GetDeclaracionPeriodoAsync(
            request.IdEmpresa, 
            periodoNormalizado, 
            request.TipoImpuesto, 
            request.Quincena);

        // Only a paid return blocks a new liquidation. A return that is Presentada or SaldoAFavor
        // is recalculated and overwritten in place.
        if (declaracionExistente != null && declaracionExistente.Estado == EstadoDeclaracionFiscal.Pagada)
        {
            throw new InvalidOperationException("Ya existe una declaración pagada para este período fiscal.");
        }

        // Cálculo de débito y crédito
        decimal creditoTotal = request.CreditoFiscalTotal + request.RemanenteCreditoPeriodoAnterior + request.RetencionesSoportadasPeriodo;
        // Credit combines this period's credit, the carried-over remainder and the withholdings
        // suffered. For example, debit 1000 against 600 + 100 + 50 = 750 leaves 250 to pay and 0
        // in favor. With debit 500, nothing is due and 250 is in favor. At most one of the two
        // results is positive.
        decimal saldoAPagar = Math.Max(0m, request.DebitoFiscalTotal - creditoTotal);
        decimal saldoAFavorNuevo = Math.Max(0m, creditoTotal - request.DebitoFiscalTotal);

        // Reusing the stored entity keeps its id, creator and creation date, so the later branch
        // updates it instead of inserting a new one.
        var declaracion = declaracionExistente ?? new DeclaracionFiscal
        {
            IdEmpresa = request.IdEmpresa,
            PeriodoFecha = periodoNormalizado,
            TipoImpuesto = request.TipoImpuesto,
            Quincena = request.Quincena,
            CreadoPor = request.IdUsuario,
            FechaCreacion = DateTime.UtcNow
        };

        declaracion.DebitoFiscalTotal = request.DebitoFiscalTotal;
        declaracion.CreditoFiscalTotal = request.CreditoFiscalTotal;
        declaracion.RemanenteCreditoPeriodoAnterior = request.RemanenteCreditoPeriodoAnterior;
        declaracion.RetencionesSoportadasPeriodo = request.RetencionesSoportadasPeriodo;
        declaracion.SaldoAPagar = saldoAPagar;
        declaracion.SaldoAFavorSiguientePeriodo = saldoAFavorNuevo;
        // The filing date is reset to the current UTC time on every liquidation, including
        // re-liquidations.
        declaracion.FechaPresentacion = DateTime.UtcNow;
        declaracion.NumeroCertificadoDeclaracion = request.NumeroCertificadoDeclaracion;
        declaracion.ModificadoPor = request.IdUsuario;
        // A positive amount to pay gives Presentada. Zero gives SaldoAFavor, even when debit and
        // credit are exactly equal and both balances are 0.
        declaracion.Estado = saldoAPagar > 0m ? EstadoDeclaracionFiscal.Presentada : EstadoDeclaracionFiscal.SaldoAFavor;

        // Registro contable en el ERP de Finanzas
        if (_finanzasService != null)
        {
            // A return liquidated again voids the entry of its earlier liquidation, so the period
            // is booked once.
            if (declaracion.IdMovimientoFinanzasRef > 0)
            {
                await _finanzasService.AnularAsientoPorIdAsync(declaracion.IdMovimientoFinanzasRef.Value);
                // Clearing the reference means that if no new entry is posted below, the return
                // does not point to the voided entry.
                declaracion.IdMovimientoFinanzasRef = null;
            }

            // Every line is in USD at rate 1, and lines with a zero amount are never added.
            var detallesFinanzas = new List<DetalleMovimiento>();

            // Amount-due case. The debit side is the whole fiscal debit. The credit side is each
            // credit component plus saldoAPagar, which balances because saldoAPagar is debit minus
            // total credit. For example, 1000 = 600 + 100 + 50 + 250.
            if (saldoAPagar > 0m)
            {
                // Liquidación con pago neto a Fisco
                detallesFinanzas.Add(new DetalleMovimiento
                {
                    IdCuentaFinanciera = request.IdCuentaPasivoDebitoFiscal,
                    TipoLinea = TipoLineaContable.DEBE, // Salda el Pasivo de IVA por Pagar
                    Monto = request.DebitoFiscalTotal,
                    Moneda = "USD",
                    TasaCambio = 1.0m
                });

                // Each credit component is written only when it is positive, so no zero-amount
                // lines appear.
                if (request.CreditoFiscalTotal > 0m)
                {
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaActivoCreditoFiscal,
                        TipoLinea = TipoLineaContable.HABER, // Crédito Fiscal Soportado (Activo disminuye)
                        Monto = request.CreditoFiscalTotal,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }

                if (request.RemanenteCreditoPeriodoAnterior > 0m)
                {
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaActivoRemanenteAnterior,
                        TipoLinea = TipoLineaContable.HABER, // Remanente de IVA a favor liquidado (Activo disminuye)
                        Monto = request.RemanenteCreditoPeriodoAnterior,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }

                if (request.RetencionesSoportadasPeriodo > 0m)
                {
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaActivoRetencionesSoportadas,
                        TipoLinea = TipoLineaContable.HABER, // Retenciones soportadas sufridas (Activo disminuye)
                        Monto = request.RetencionesSoportadasPeriodo,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }

                // La contrapartida final que nivela el debe/haber es el engreso representado por el Impuesto a Enterar al SEDAT (Pasivo de Pago)
                detallesFinanzas.Add(new DetalleMovimiento
                {
                    IdCuentaFinanciera = request.IdCuentaPasivoImpuestoPorPagarOBanco,
                    TipoLinea = TipoLineaContable.HABER, // Aumento del pasivo con el fisco o crédito de banco
                    Monto = saldoAPagar,
                    Moneda = "USD",
                    TasaCambio = 1.0m
                });
            }
            else
            {
                // Generación de Saldo a Favor (El crédito era mayor al débito)
                if (request.DebitoFiscalTotal > 0m)
                {
                    // Balance-in-favor case. The debit side is the fiscal debit plus the new
                    // carry-forward, and the credit side is the three credit components. For
                    // example, 500 + 250 = 600 + 100 + 50. When debit and credit are both 0, no
                    // line is added.
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaPasivoDebitoFiscal,
                        TipoLinea = TipoLineaContable.DEBE, // Salda el Pasivo de Débito
                        Monto = request.DebitoFiscalTotal,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }

                if (saldoAFavorNuevo > 0m)
                {
                    // The new carry-forward goes to IdCuentaActivoRemanenteSiguiente, a separate
                    // account from the one used for the remainder brought in from the previous
                    // period.
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaActivoRemanenteSiguiente,
                        TipoLinea = TipoLineaContable.DEBE, // Registra el activo de IVA a favor remanente
                        Monto = saldoAFavorNuevo,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }

                if (request.CreditoFiscalTotal > 0m)
                {
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaActivoCreditoFiscal,
                        TipoLinea = TipoLineaContable.HABER, // Liquidar Crédito Absorbido
                        Monto = request.CreditoFiscalTotal,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }

                if (request.RemanenteCreditoPeriodoAnterior > 0m)
                {
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaActivoRemanenteAnterior,
                        TipoLinea = TipoLineaContable.HABER,
                        Monto = request.RemanenteCreditoPeriodoAnterior,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }

                if (request.RetencionesSoportadasPeriodo > 0m)
                {
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaActivoRetencionesSoportadas,
                        TipoLinea = TipoLineaContable.HABER,
                        Monto = request.RetencionesSoportadasPeriodo,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }
            }

            // The list is empty only when every amount is zero. Then no entry is posted and the
            // return keeps a null reference.
            if (detallesFinanzas.Count > 0)
            {
                // The lines carry no payment method of their own: they take method 1, as the
                // Finanzas recipes do; 0 names no FormaPago and the foreign key refuses it.
                foreach (var linea in detallesFinanzas) linea.IdFormaPago = 1;
                // ReferenciaId encodes the period as year times 100 plus month, so month 7 of year
                // Y gives Y*100 + 7. The description repeats the tax type and the period.
                var asientoFinanzas = new MovimientoFinanciero
                {
                    Fecha = DateTime.UtcNow,
                    Descripcion = $"Liquidación Declaración {request.TipoImpuesto} Período {periodoNormalizado:yyyy-MM}",
                    TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                    ModuloOrigen = ModuloOrigen.IMPUESTO,
                    ReferenciaId = (periodoNormalizado.Year * 100) + periodoNormalizado.Month,
                    IdUsuario = (int)request.IdUsuario,
                    Detalles = detallesFinanzas
                };

                // The entry is posted before the return is stored, so the saved return can carry
                // the new movement id.
                var savedFinanzas = await _finanzasService.RegistrarAsync(asientoFinanzas);
                declaracion.IdMovimientoFinanzasRef = savedFinanzas.IdMovimiento;
            }
        }

        DeclaracionFiscal resultado;
        // An id of 0 marks an entity that has not been stored yet, so it is added. Otherwise the
        // existing return is updated.
        if (declaracion.IdDeclaracion == 0)
        {
            resultado = await _repository.AddDeclaracionAsync(declaracion);
        }
        else
        {
            resultado = await _repository.UpdateDeclaracionAsync(declaracion);
        }

        return MapToDto(resultado);
    }

    public async Task<int> EnterarRetencionesAcumuladasAsync(Dtos.EnterarRetencionesAcumuladasRequest request)
    {
        // Obtenemos los comprobantes emitidos no declarados de ese mes/tipo
        var emitidos = await _repository.GetComprobantesAsync(request.IdEmpresa, request.PeriodoFecha, TipoOperacionRetencion.Emitida);
        // The repository filters by period and by withholdings the company issued. Only vouchers
        // still in the Emitido state and of the requested withholding type count here, so annulled
        // or already declared vouchers are left out.
        var emitidosSinDeclarar = emitidos.Where(c => c.Estado == EstadoComprobanteRetencion.Emitido && c.TipoRetencion == request.TipoRetencion).ToList();

        // The total is the sum of the vouchers' header totals. An empty selection sums to 0 and
        // throws, like a non-positive total.
        decimal acumulado = emitidosSinDeclarar.Sum(c => c.MontoTotalRetenido);
        if (acumulado <= 0m)
        {
            throw new InvalidOperationException("No hay retenciones emitidas pendientes por enterar en este período.");
        }

        // Stays 0 when there is no finance service, and that 0 is what the vouchers get as their
        // reference.
        int idMov = 0;
        if (_finanzasService != null)
        {
            // A two-line entry with equal amounts: it debits the withholdings liability and
            // credits the treasury bank account, so it always balances.
            var asiento = new MovimientoFinanciero
            {
                Fecha = DateTime.UtcNow,
                Descripcion = $"Entero {request.TipoRetencion} al Fisco Período {request.PeriodoFecha:yyyy-MM} (Ref: {request.ReferenciaBancaria})",
                TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                ModuloOrigen = ModuloOrigen.IMPUESTO,
                ReferenciaId = (request.PeriodoFecha.Year * 100) + request.PeriodoFecha.Month,
                IdUsuario = (int)request.IdUsuario,
                Detalles = new List<DetalleMovimiento>
                {
                    new()
                    {
                        // Payment method 1 is set here directly for the same reason the
                        // liquidation sets it on its lines.
                        IdCuentaFinanciera = request.IdCuentaPasivoRetenciones,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.DEBE, // Salda el Pasivo acumulado en SEDAT
                        Monto = acumulado,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    },
                    new()
                    {
                        IdCuentaFinanciera = request.IdCuentaBancariaTesoreria,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.HABER, // Crédito a Banco de salida
                        Monto = acumulado,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    }
                }
            };

            var savedAsiento = await _finanzasService.RegistrarAsync(asiento);
            idMov = savedAsiento.IdMovimiento;
        }

        // Marcar todos los comprobantes emitidos de ese tipo y mes como declarados
        foreach (var c in emitidosSinDeclarar)
        {
            // Each voucher is saved with its own repository call after the entry is posted. Once
            // Declarado, a voucher can no longer be annulled by AnularComprobanteRetencionAsync.
            c.Estado = EstadoComprobanteRetencion.Declarado;
            c.IdMovimientoFinanzasRef = idMov;
            await _repository.UpdateComprobanteAsync(c);
        }

        // Returns the id of the posted movement, or 0 when none was posted.
        return idMov;
    }

    // ==========================================================
    // Libros Fiscales
    // ==========================================================
    public async Task<Dtos.LibroFiscalDto> GenerarLibroVentasAsync(Guid idEmpresa, DateTime periodoFecha)
    {
        // The period is normalized to day 1 before the lookup. Each total is the sum over the
        // rows, so an empty book gives all zeros and no rows.
        var periodoNormalizado = new DateTime(periodoFecha.Year, periodoFecha.Month, 1);
        var registros = await _repository.GetLibroFiscalAsync(idEmpresa, periodoNormalizado, esLibroVentas: true);

        return new Dtos.LibroFiscalDto(
            IdEmpresa: idEmpresa,
            PeriodoFecha: periodoNormalizado,
            EsLibroVentas: true,
            TotalVentasOCompras: registros.Sum(r => r.TotalDocumento),
            TotalExento: registros.Sum(r => r.MontoExento),
            TotalBaseImponible: registros.Sum(r => r.BaseImponible),
            TotalIva: registros.Sum(r => r.MontoIva),
            TotalIvaRetenido: registros.Sum(r => r.IvaRetenido),
            Renglones: registros.Select(MapToRenglonDto).ToList()
        );
    }

    /// <summary>
    /// Works the same way as the sales book, except that it asks the repository for the purchase
    /// side through the flag.
    /// </summary>
    public async Task<Dtos.LibroFiscalDto> GenerarLibroComprasAsync(Guid idEmpresa, DateTime periodoFecha)
    {
        var periodoNormalizado = new DateTime(periodoFecha.Year, periodoFecha.Month, 1);
        var registros = await _repository.GetLibroFiscalAsync(idEmpresa, periodoNormalizado, esLibroVentas: false);

        return new Dtos.LibroFiscalDto(
            IdEmpresa: idEmpresa,
            PeriodoFecha: periodoNormalizado,
            EsLibroVentas: false,
            TotalVentasOCompras: registros.Sum(r => r.TotalDocumento),
            TotalExento: registros.Sum(r => r.MontoExento),
            TotalBaseImponible: registros.Sum(r => r.BaseImponible),
            TotalIva: registros.Sum(r => r.MontoIva),
            TotalIvaRetenido: registros.Sum(r => r.IvaRetenido),
            Renglones: registros.Select(MapToRenglonDto).ToList()
        );
    }

    // ==========================================================
    // Métodos de Mapeo Privados
    // ==========================================================
    private static Dtos.ConfiguracionFiscalDto MapToDto(ConfiguracionFiscal c)
    {
        // These overloads are chosen by parameter type, which lets the public methods pass
        // MapToDto as a method group to Select.
        return new Dtos.ConfiguracionFiscalDto(
            c.IdConfiguracion, c.IdEmpresa, c.TipoContribuyente, c.EsAgenteRetencion,
            c.PorcentajeRetencionIvaDefecto, c.CalendarioRetenciones, c.RIF_NIT_Fiscal,
            c.RazonSocial, c.DireccionFiscal);
    }

    private static Dtos.TasaImpositivaDto MapToDto(TasaImpositiva t)
    {
        return new Dtos.TasaImpositivaDto(
            t.IdTasa, t.IdEmpresa, t.Codigo, t.Descripcion, t.Porcentaje,
            t.Tipo, t.EsRetencion, t.IdCuentaFinancieraPasivo,
            t.IdCuentaFinancieraCredito, t.Activo);
    }

    private static Dtos.ComprobanteRetencionDto MapToDto(ComprobanteRetencion c)
    {
        // The voucher's Detalles must be loaded and non-null, since each detail is mapped into its
        // own DTO inside the voucher DTO.
        return new Dtos.ComprobanteRetencionDto(
            c.IdComprobanteRetencion, c.IdEmpresa, c.NumeroComprobanteFiscal,
            c.TipoRetencion, c.TipoOperacion, c.IdTercero, c.NombreTercero,
            c.RifTercero, c.FechaEmision, c.PeriodoFecha, c.BaseImponibleTotal,
            c.MontoTotalRetenido, c.IdMovimientoFinanzasRef, c.Estado,
            c.Detalles.Select(d => new Dtos.DetalleComprobanteRetencionDto(
                d.IdDetalle, d.IdComprobanteRetencion, d.IdDocumentoOrigen,
                d.TipoDocumentoOrigen, d.NumeroFacturaAfectada, d.NumeroControlFactura,
                d.FechaFactura, d.MontoTotalFactura, d.BaseImponible, d.PorcentajeAlicuota,
                d.MontoImpuesto, d.PorcentajeRetencion, d.MontoRetenido
            )).ToList()
        );
    }

    private static Dtos.DeclaracionFiscalDto MapToDto(DeclaracionFiscal d)
    {
        // The movement reference is mapped as well, so callers can see which journal entry backs
        // the return.
        return new Dtos.DeclaracionFiscalDto(
            d.IdDeclaracion, d.IdEmpresa, d.PeriodoFecha, d.TipoImpuesto, d.Quincena,
            d.DebitoFiscalTotal, d.CreditoFiscalTotal, d.RemanenteCreditoPeriodoAnterior,
            d.RetencionesSoportadasPeriodo, d.SaldoAPagar, d.SaldoAFavorSiguientePeriodo,
            d.FechaPresentacion, d.NumeroCertificadoDeclaracion, d.IdMovimientoFinanzasRef,
            d.Estado
        );
    }

    private static Dtos.RenglonLibroFiscalDto MapToRenglonDto(LibroFiscalRegistro r)
    {
        // One book row is mapped field for field, including the number of the withholding voucher
        // linked to that row.
        return new Dtos.RenglonLibroFiscalDto(
            r.IdRegistro, r.NumeroOperacion, r.FechaDocumento, r.RifTercero, r.NombreTercero,
            r.NumeroFactura, r.NumeroControl, r.TipoDocumento, r.TotalDocumento,
            r.MontoExento, r.BaseImponible, r.PorcentajeAlicuota, r.MontoIva,
            r.IvaRetenido, r.NumeroComprobanteRetencion
        );
    }
}
