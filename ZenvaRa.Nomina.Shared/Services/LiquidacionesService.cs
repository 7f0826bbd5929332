/*
 * Calculates and pays employee termination settlements, and records monthly benefit provisions.
 * Data is kept in the payroll repository, and when a finance service is injected the code also
 * posts balanced entries in the base currency. A settlement is first saved as Borrador, with
 * amounts derived from the contract's current base salary and the length of service. Paying it
 * later posts the net amount, marks it Pagada and deactivates the employee. The provisions method
 * totals the base salaries of active employees and posts one neutral entry. The read methods map
 * entities through MapToDto, which copes with an employee that was not loaded.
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
/// Implementación tecnológica y real del módulo de Liquidaciones, Prestaciones y Finiquitos en .NET 10.
/// Totalmente independiente de SQL.
/// </summary>
public class LiquidacionesService : ILiquidacionesService
{
    /// <summary>
    /// Required store for employees, contracts and settlements.
    /// </summary>
    private readonly INominaRepository _repository;
    /// <summary>
    /// Optional; when null, paying a settlement only changes repository state, and the provisions
    /// method returns 0.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;
    /// <summary>
    /// Optional; read only through ObtenerCodigoMonedaBaseAsync.
    /// </summary>
    private readonly IConversorMoneda? _conversorMoneda;

    public LiquidacionesService(INominaRepository repository, IMovimientoFinancieroService? finanzasService = null, IConversorMoneda? conversorMoneda = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _conversorMoneda = conversorMoneda;
    }

    /// <summary>
    /// Returns "USD" when no converter is registered or when the base currency has no usable code.
    /// Errors from the lookup propagate to the caller.
    /// </summary>
    private async Task<string> ObtenerCodigoMonedaBaseAsync()
    {
        if (_conversorMoneda != null)
        {
            var monedaBase = await _conversorMoneda.ObtenerMonedaBaseAsync(CancellationToken.None);
            if (monedaBase != null && !string.IsNullOrWhiteSpace(monedaBase.Codigo))
            {
                return monedaBase.Codigo;
            }
        }
        return "USD";
    }

    public async Task<List<LiquidacionFiniquitoDto>> ObtenerLiquidacionesAsync()
    {
        var liquidaciones = await _repository.GetLiquidacionesAsync();
        // In each DTO the employee fields fall back to placeholders when the repository did not
        // load the employee.
        return liquidaciones.Select(MapToDto).ToList();
    }

    public async Task<LiquidacionFiniquitoDto?> ObtenerLiquidacionPorIdAsync(long idLiquidacion)
    {
        var liq = await _repository.GetLiquidacionByIdAsync(idLiquidacion);
        // Returns null when the settlement is missing instead of throwing, unlike the calculation
        // and payment methods.
        return liq != null ? MapToDto(liq) : null;
    }

    /// <summary>
    /// The employee must exist (KeyNotFoundException) and have a contract
    /// (InvalidOperationException). Nothing is posted to finance here; the settlement is only saved
    /// as a draft.
    /// </summary>
    public async Task<LiquidacionFiniquitoDto> CalcularLiquidacionEmpleadoAsync(CalcularLiquidacionRequest request)
    {
        var emp = await _repository.GetEmpleadoByIdAsync(request.IdEmpleado)
            ?? throw new KeyNotFoundException($"Empleado {request.IdEmpleado} no encontrado.");

        var contrato = await _repository.GetContratoByEmpleadoIdAsync(request.IdEmpleado)
            ?? throw new InvalidOperationException($"El empleado {request.IdEmpleado} no tiene contrato registrado.");

        var salarioBaseActual = contrato.SalarioBaseActual;

        // Years of service are the elapsed days, floored at one day, divided by 365.25. Example:
        // 730.5 days give 2.0 years; an exit date on or before the hire date gives 1/365.25 years.
        double aniosAntiguedad = Math.Max(1.0, (request.FechaEgresoUtc.Date - emp.FechaIngreso.Date).TotalDays) / 365.25;
        // Accrued severance is one base salary per year of service. Example: a salary of 3,000
        // over 2.0 years gives 6,000.00.
        decimal cesantiasAcumuladas = Math.Round(salarioBaseActual * (decimal)aniosAntiguedad, 2);

        decimal indemnizacionDespido = 0.00m;
        if (request.MotivoSalida == MotivoSalidaEmpleado.DespidoInjustificado)
        {
            // The indemnity counts at least one full year, so a short tenure still yields one
            // salary. Example: a salary of 3,000 gives 3,000.00 over 0.5 years and 6,000.00 over
            // 2.0 years.
            indemnizacionDespido = Math.Round(salarioBaseActual * Math.Max(1.0m, (decimal)aniosAntiguedad), 2);
        }

        decimal totalHaberes = cesantiasAcumuladas + request.TotalVacacionesNoGozadas + indemnizacionDespido;
        // Pending deductions larger than the earnings clamp the net to 0 rather than letting it go
        // negative. Example: 6,000 + 500 vacation + 6,000 indemnity − 1,000 deductions = 11,500.
        decimal netoLiquidacion = Math.Max(0.00m, totalHaberes - request.TotalDeduccionesPendientes);

        var liquidacion = new LiquidacionFiniquito
        {
            IdEmpleado = request.IdEmpleado,
            FechaEgresoUtc = request.FechaEgresoUtc,
            MotivoSalida = request.MotivoSalida,
            TotalPrestacionesAcumuladas = cesantiasAcumuladas,
            TotalVacacionesNoGozadas = request.TotalVacacionesNoGozadas,
            TotalIndemnizacionDespido = indemnizacionDespido,
            TotalDeduccionesPendientes = request.TotalDeduccionesPendientes,
            NetoLiquidacion = netoLiquidacion,
            Estado = EstadoLiquidacion.Borrador,
            Observaciones = request.Observaciones
        };

        var guardada = await _repository.AddLiquidacionAsync(liquidacion);
        // The employee is attached after saving so that MapToDto fills in the name, document and
        // hire date.
        guardada.Empleado = emp;
        return MapToDto(guardada);
    }

    /// <summary>
    /// Paying a settlement that is already Pagada throws. Finance posting is skipped when no
    /// service exists or the net is 0, but the state change and the employee deactivation still
    /// happen.
    /// </summary>
    public async Task<LiquidacionFiniquitoDto> PagarLiquidacionAsync(PagarLiquidacionRequest request)
    {
        var liq = await _repository.GetLiquidacionByIdAsync(request.IdLiquidacion)
            ?? throw new KeyNotFoundException($"Liquidación {request.IdLiquidacion} no encontrada.");

        if (liq.Estado == EstadoLiquidacion.Pagada)
            throw new InvalidOperationException("La liquidación ya se encuentra pagada.");

        var emp = await _repository.GetEmpleadoByIdAsync(liq.IdEmpleado)
            ?? throw new KeyNotFoundException($"Empleado {liq.IdEmpleado} no encontrado.");

        if (_finanzasService != null && liq.NetoLiquidacion > 0)
        {
            var codigoBase = await ObtenerCodigoMonedaBaseAsync();

            var movimiento = new MovimientoFinanciero
            {
                Fecha = DateTime.UtcNow,
                Descripcion = $"Pago Liquidación Finiquito {emp.NombreCompleto} ({liq.MotivoSalida})",
                TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                ModuloOrigen = ModuloOrigen.NOMINA,
                ReferenciaId = (int)liq.IdLiquidacion,
                IdUsuario = 1,
                Detalles =
                [
                    new DetalleMovimiento
                    {
                        // Debits the provisions liability and credits the treasury account with
                        // the same net amount, so the entry balances.
                        IdCuentaFinanciera = request.IdCuentaPasivoProvisiones,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.DEBE,
                        Monto = liq.NetoLiquidacion,
                        Moneda = codigoBase,
                        TasaCambio = 1m
                    },
                    new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaBancariaTesoreria,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.HABER,
                        Monto = liq.NetoLiquidacion,
                        Moneda = codigoBase,
                        TasaCambio = 1m
                    }
                ]
            };

            var guardado = await _finanzasService.RegistrarAsync(movimiento);
            // IdMovimientoFinanzas is set only when an entry was actually posted.
            liq.IdMovimientoFinanzas = guardado.IdMovimiento;
        }

        // The treasury account is recorded even when no entry was posted.
        liq.IdCuentaBancariaPago = request.IdCuentaBancariaTesoreria;
        liq.Estado = EstadoLiquidacion.Pagada;

        // Paying a settlement also deactivates the employee; the employee is saved first, then the
        // settlement.
        emp.EstadoActivo = false;
        await _repository.UpdateEmpleadoAsync(emp);

        var actualizada = await _repository.UpdateLiquidacionAsync(liq);
        actualizada.Empleado = emp;
        return MapToDto(actualizada);
    }

    /// <summary>
    /// Returns the finance movement id, or 0 when the salary total is 0 or below, when the
    /// provision rounds to 0, or when no finance service is registered. Only active employees
    /// count.
    /// </summary>
    public async Task<int> CausarProvisionesMensualesAsync(CausarProvisionesMensualesRequest request)
    {
        var empleados = await _repository.GetEmpleadosAsync(soloActivos: true);

        decimal masaSalarialMensual = 0.00m;
        foreach (var emp in empleados)
        {
            // Uses the contract loaded with the employee when present, otherwise fetches it; an
            // employee without a contract adds nothing to the total.
            var contrato = emp.Contrato ?? await _repository.GetContratoByEmpleadoIdAsync(emp.IdEmpleado);
            if (contrato != null)
            {
                masaSalarialMensual += contrato.SalarioBaseActual;
            }
        }

        if (masaSalarialMensual <= 0.00m)
            return 0;

        // Example: base salaries of 4,000 and 6,000 give 10,000 × 0.2083 = 2,083.00.
        decimal provisionMensual = Math.Round(masaSalarialMensual * 0.2083m, 2);

        if (_finanzasService != null && provisionMensual > 0)
        {
            var codigoBase = await ObtenerCodigoMonedaBaseAsync();

            // The date is built from the first day of the requested month, plus one month, minus
            // one day; month 2 of a leap year therefore gives day 29. ReferenciaId uses the same
            // year*100+month packing as the withholdings entry, and the movement type is NEUTRAL.
            var movimiento = new MovimientoFinanciero
            {
                Fecha = new DateTime(request.Anio, request.Mes, 1).AddMonths(1).AddDays(-1), // Último día del mes
                Descripcion = $"Causación Provisión Beneficios Laborales {request.Anio}-{request.Mes:D2}",
                TipoMovimiento = TipoMovimientoFinanciero.NEUTRAL,
                ModuloOrigen = ModuloOrigen.NOMINA,
                ReferenciaId = request.Anio * 100 + request.Mes,
                IdUsuario = 1,
                Detalles =
                [
                    new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaGastoProvisiones,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.DEBE,
                        Monto = provisionMensual,
                        Moneda = codigoBase,
                        TasaCambio = 1m
                    },
                    new DetalleMovimiento
                    {
                        IdCuentaFinanciera = request.IdCuentaPasivoProvisiones,
                        IdFormaPago = 1,
                        TipoLinea = TipoLineaContable.HABER,
                        Monto = provisionMensual,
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

    /// <summary>
    /// When Empleado is not loaded, the DTO gets an empty document, the name "Empleado #" followed
    /// by the id, and DateTime.MinValue as the hire date.
    /// </summary>
    private static LiquidacionFiniquitoDto MapToDto(LiquidacionFiniquito l)
        => new(
            l.IdLiquidacion,
            l.IdEmpleado,
            l.Empleado?.DocumentoIdentidad ?? string.Empty,
            l.Empleado?.NombreCompleto ?? $"Empleado #{l.IdEmpleado}",
            l.Empleado?.FechaIngreso ?? DateTime.MinValue,
            l.FechaEgresoUtc,
            l.MotivoSalida,
            l.TotalPrestacionesAcumuladas,
            l.TotalVacacionesNoGozadas,
            l.TotalIndemnizacionDespido,
            l.TotalDeduccionesPendientes,
            l.NetoLiquidacion,
            l.IdCuentaBancariaPago,
            l.IdMovimientoFinanzas,
            l.Estado,
            l.Observaciones);
}
