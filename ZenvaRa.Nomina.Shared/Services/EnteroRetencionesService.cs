/*
 * Works out, for one calendar month, the payroll withholdings and employer contributions owed from
 * payroll periods in state Cerrado or Pagado. It can also post a single outflow entry to the
 * finance module to record paying them. The query loads every period from the repository, keeps
 * those whose FechaHasta falls in the requested year and month, and sums their stored snapshot
 * totals. The registration method reuses that query and rejects a month with nothing due. Only
 * when a finance service was injected does it build a three-line entry in the base currency;
 * otherwise it returns 0 and records nothing.
 */
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Entities;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.Nomina.Shared.Services;

/// <summary>
/// Implementación tecnológica y real del enterado de retenciones de ley (Seguridad Social y Fisco).
/// Totalmente independiente de SQL.
/// </summary>
public class EnteroRetencionesService : IEnteroRetencionesService
{
    /// <summary>
    /// Required source of the payroll periods and their snapshot totals.
    /// </summary>
    private readonly INominaRepository _repository;
    /// <summary>
    /// Optional; when null, the registration method saves nothing and returns 0.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;
    /// <summary>
    /// Optional; when null, every entry line keeps the default currency code.
    /// </summary>
    private readonly IConversorMoneda? _conversorMoneda;

    public EnteroRetencionesService(
        INominaRepository repository,
        IMovimientoFinancieroService? finanzasService = null,
        IConversorMoneda? conversorMoneda = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _conversorMoneda = conversorMoneda;
    }

    /// <summary>
    /// A period is assigned to a month only by its end date, so a period spanning two months counts
    /// entirely in the month it ends. With no matching periods both sums and TotalEnterar are 0.
    /// </summary>
    public async Task<EnteroRetencionesDto> ObtenerRetencionesPendientesEnterarAsync(int anio, int mes)
    {
        var periodos = await _repository.GetPeriodosAsync();

        var cerrados = periodos
            .Where(p => (p.Estado == EstadoPeriodoNomina.Cerrado || p.Estado == EstadoPeriodoNomina.Pagado) &&
                        p.FechaHasta.Year == anio && p.FechaHasta.Month == mes)
            .ToList();

        // Example: two closed periods ending in the month, with deductions 1,200 and 800 and
        // contributions 1,500 and 500, give 2,000 + 2,000 = 4,000 to pay.
        decimal retencionesEmpleados = cerrados.Sum(p => p.SnapshotTotalDeducciones);
        decimal aportesPatronales = cerrados.Sum(p => p.SnapshotTotalAportesPatronales);

        return new EnteroRetencionesDto(
            Anio: anio,
            Mes: mes,
            TotalRetencionesEmpleados: retencionesEmpleados,
            TotalAportesPatronales: aportesPatronales,
            TotalEnterar: retencionesEmpleados + aportesPatronales
        );
    }

    /// <summary>
    /// The total check runs before the finance-service check, so a month with nothing due throws
    /// even when no finance service is registered.
    /// </summary>
    public async Task<int> RegistrarPagoRetencionesSeguridadSocialAsync(EnteroRetencionesRequest request)
    {
        var liquidacionMes = await ObtenerRetencionesPendientesEnterarAsync(request.Anio, request.Mes);

        if (liquidacionMes.TotalEnterar <= 0)
        {
            throw new InvalidOperationException($"No hay retenciones ni aportes acumulados para enterar en el período {request.Anio}-{request.Mes:D2}.");
        }

        // Integración con el módulo de Finanzas:
        // 1. Débito al pasivo de Retenciones por Pagar Fisco (reducción de pasivo)
        // 2. Débito al gasto / pasivo de Aportes Patronales por Pagar Seguridad Social
        // 3. Crédito a la cuenta bancaria de salida (liquidación)
        if (_finanzasService != null)
        {
            // The default is "USD". It is replaced only by a non-blank base currency code; an
            // exception from the lookup propagates.
            string codigoBase = "USD";
            if (_conversorMoneda != null)
            {
                var monedaBase = await _conversorMoneda.ObtenerMonedaBaseAsync(CancellationToken.None);
                if (monedaBase != null && !string.IsNullOrWhiteSpace(monedaBase.Codigo))
                {
                    codigoBase = monedaBase.Codigo;
                }
            }

            // The two DEBE lines add up exactly to the HABER line because TotalEnterar is their
            // sum, so the entry balances. ReferenciaId packs year and month as Anio * 100 + Mes,
            // so month 7 of year yyyy becomes yyyy07. The entry date is the current UTC time, not
            // the period's.
            var movimiento = new MovimientoFinanciero
            {
                Fecha = DateTime.UtcNow,
                Descripcion = $"Entero Seguridad Social y Retenciones Fisco {request.Anio}-{request.Mes:D2} (Ref: {request.ReferenciaBancariaFisco})",
                TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                ModuloOrigen = ModuloOrigen.NOMINA,
                ReferenciaId = request.Anio * 100 + request.Mes,
                IdUsuario = 1,
                Detalles =
                [
                    new DetalleMovimiento
                    {
                        // Either DEBE amount may be 0 when the month has only deductions or only
                        // contributions; the line is still included.
                        IdCuentaFinanciera = request.IdCuentaPasivoRetenciones,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.DEBE, // Baja o salda el pasivo de retenciones
                        Monto = liquidacionMes.TotalRetencionesEmpleados,
                        Moneda = codigoBase,
                        TasaCambio = 1m
                    },
                    new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaPasivoAportes,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.DEBE, // Salda el pasivo de aportes / gasto seguridad social
                        Monto = liquidacionMes.TotalAportesPatronales,
                        Moneda = codigoBase,
                        TasaCambio = 1m
                    },
                    new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaBancariaTesoreria,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.HABER, // Salida de efectivo bancario
                        Monto = liquidacionMes.TotalEnterar,
                        Moneda = codigoBase,
                        TasaCambio = 1m
                    }
                ]
            };

            var guardado = await _finanzasService.RegistrarAsync(movimiento);
            return guardado.IdMovimiento;
        }

        return 0;
    }
}
