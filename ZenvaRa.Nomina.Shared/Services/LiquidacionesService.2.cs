/*
 * Computes, lists and pays employee final settlements and books monthly benefit provisions,
 * sending the money side to the finance service when one was injected. A calculation loads the
 * employee and contract, derives accrued benefits and an optional dismissal indemnity from years
 * of service, stores the result as a draft and maps it to a DTO. Paying reloads the settlement,
 * posts a two-line outflow when the net is positive, marks it paid, deactivates the employee and
 * saves both. Provisions add up the base salaries of active employees and post a fixed share as an
 * accrual.
 */
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Entities;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.Shared.Services;

public class LiquidacionesService : ILiquidacionesService
{
    private readonly INominaRepository _repository;
    /// <summary>
    /// When null, paying still marks the settlement paid and deactivates the employee, but
    /// IdMovimientoFinanzas is not set.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;

    public LiquidacionesService(INominaRepository repository, IMovimientoFinancieroService? finanzasService = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
    }

    public async Task<List<LiquidacionFiniquitoDto>> ObtenerLiquidacionesAsync()
    {
        var entities = await _repository.GetLiquidacionesAsync();
        // MapToDto fills employee data only when the repository loaded Empleado; otherwise it uses
        // placeholders.
        return entities.Select(MapToDto).ToList();
    }

    public async Task<LiquidacionFiniquitoDto?> ObtenerLiquidacionPorIdAsync(long idLiquidacion)
    {
        var l = await _repository.GetLiquidacionByIdAsync(idLiquidacion);
        return l != null ? MapToDto(l) : null;
    }

    public async Task<LiquidacionFiniquitoDto> CalcularLiquidacionEmpleadoAsync(CalcularLiquidacionRequest request)
    {
        var emp = await _repository.GetEmpleadoByIdAsync(request.IdEmpleado) 
                  ?? throw new KeyNotFoundException($"Empleado {request.IdEmpleado} no encontrado.");
        
        var contrato = await _repository.GetContratoByEmpleadoIdAsync(request.IdEmpleado) 
                       ?? throw new InvalidOperationException($"El empleado {request.IdEmpleado} no tiene contrato registrado.");

        // The contract's base salary is used unchanged as the multiplier for the years worked
        // below.
        decimal salarioDiario = contrato.SalarioBaseActual;
        // Days are floored at 1 before dividing by 365.25: 730.5 days give 2.0 years, while a
        // leaving date on or before the hire date gives 1/365.25, about 0.0027 years.
        decimal anosTrabajados = (decimal)(Math.Max(1d, (request.FechaEgresoUtc.Date - emp.FechaIngreso.Date).TotalDays) / 365.25d);

        // Cesantías legales = Salario * Años trabajados
        decimal prestacionesAcumuladas = Math.Round(salarioDiario * anosTrabajados, 2);

        // Indemnización si es despido injustificado
        decimal indemnizacionDespido = 0;
        // The indemnity counts at least one full year, so with salary 1000 and 0.5 years benefits
        // are 500.00 but the indemnity is 1000.00.
        if (request.MotivoSalida == MotivoSalidaEmpleado.DespidoInjustificado)
        {
            indemnizacionDespido = Math.Round(salarioDiario * Math.Max(1m, anosTrabajados), 2);
        }

        decimal netoCalculado = prestacionesAcumuladas + request.TotalVacacionesNoGozadas + indemnizacionDespido;
        // Pending deductions can reduce the net but never below zero: 500 + 200 + 1000 − 2000
        // gives −300, which becomes 0.
        decimal netoFinal = Math.Max(0, netoCalculado - request.TotalDeduccionesPendientes);

        var entity = new LiquidacionFiniquito
        {
            IdEmpleado = request.IdEmpleado,
            FechaEgresoUtc = request.FechaEgresoUtc,
            MotivoSalida = request.MotivoSalida,
            TotalPrestacionesAcumuladas = prestacionesAcumuladas,
            TotalVacacionesNoGozadas = request.TotalVacacionesNoGozadas,
            TotalIndemnizacionDespido = indemnizacionDespido,
            TotalDeduccionesPendientes = request.TotalDeduccionesPendientes,
            NetoLiquidacion = netoFinal,
            Estado = EstadoLiquidacion.Borrador,
            Observaciones = request.Observaciones
        };

        // The employee loaded above is attached to the stored entity so the DTO carries the real
        // name and identity document instead of placeholders.
        var added = await _repository.AddLiquidacionAsync(entity);
        added.Empleado = emp;
        return MapToDto(added);
    }

    public async Task<LiquidacionFiniquitoDto> PagarLiquidacionAsync(PagarLiquidacionRequest request)
    {
        var liq = await _repository.GetLiquidacionByIdAsync(request.IdLiquidacion) 
                  ?? throw new KeyNotFoundException($"Liquidación {request.IdLiquidacion} no encontrada.");

        // Only the Pagada state is rejected, so a settlement in any other state can be paid.
        if (liq.Estado == EstadoLiquidacion.Pagada)
        {
            throw new InvalidOperationException("La liquidación ya se encuentra pagada.");
        }

        var emp = await _repository.GetEmpleadoByIdAsync(liq.IdEmpleado) 
                  ?? throw new KeyNotFoundException($"Empleado {liq.IdEmpleado} no encontrado.");

        // A zero net posts nothing, yet the settlement is still marked paid and the employee
        // deactivated below.
        if (_finanzasService != null && liq.NetoLiquidacion > 0)
        {
            // ReferenciaId carries the settlement id cast to int; the debit to the provisions
            // liability and the credit to the treasury account are both the full net, so the entry
            // balances.
            var mov = new MovimientoFinanciero
            {
                Fecha = DateTime.UtcNow,
                Descripcion = $"Pago Liquidación Finiquito {emp.NombreCompleto} ({liq.MotivoSalida})",
                TipoMovimiento = TipoMovimientoFinanciero.Egreso,
                ModuloOrigen = ModuloOrigen.Nomina,
                ReferenciaId = (int)liq.IdLiquidacion,
                IdUsuario = 1,
                Detalles = new List<DetalleMovimiento>
                {
                    new()
                    {
                        IdCuentaFinanciera = request.IdCuentaPasivoProvisiones,
                        TipoLinea = TipoLineaContable.Debito,
                        Monto = liq.NetoLiquidacion,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    },
                    new()
                    {
                        IdCuentaFinanciera = request.IdCuentaBancariaTesoreria,
                        TipoLinea = TipoLineaContable.Credito,
                        Monto = liq.NetoLiquidacion,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    }
                }
            };

            var movContable = await _finanzasService.RegistrarAsync(mov);
            // Links the settlement to the posted movement; if RegistrarAsync throws, nothing below
            // runs and no state changes are saved.
            liq.IdMovimientoFinanzas = movContable.IdMovimiento;
        }

        // Cambio de estado y desactivación del empleado
        liq.IdCuentaBancariaPago = request.IdCuentaBancariaTesoreria;
        liq.Estado = EstadoLiquidacion.Pagada;

        // The employee is deactivated and saved before the settlement update, so the two are
        // written as separate calls.
        emp.EstadoActivo = false;
        await _repository.UpdateEmpleadoAsync(emp);

        var saved = await _repository.UpdateLiquidacionAsync(liq);
        saved.Empleado = emp;

        return MapToDto(saved);
    }

    public async Task<int> CausarProvisionesMensualesAsync(CausarProvisionesMensualesRequest request)
    {
        // Only active employees count; a contract missing from the navigation property is fetched
        // per employee, and employees without a contract add nothing.
        var empleados = await _repository.GetEmpleadosAsync(soloActivos: true);
        decimal masaSalarialMensual = 0;

        foreach (var emp in empleados)
        {
            var contrato = emp.Contrato ?? await _repository.GetContratoByEmpleadoIdAsync(emp.IdEmpleado);
            if (contrato != null)
            {
                masaSalarialMensual += contrato.SalarioBaseActual;
            }
        }

        // With no active salaries the method returns 0 before computing or posting anything.
        if (masaSalarialMensual <= 0)
        {
            return 0;
        }

        // Provisión de beneficios (Cesantías + Prima + Vacaciones = ~20.83% de la masa salarial mensual)
        var montoProvision = Math.Round(masaSalarialMensual * 0.2083m, 2);

        // The provision is 20.83% of the monthly payroll rounded to cents, e.g. 10000 gives
        // 2083.00.
        if (_finanzasService != null && montoProvision > 0)
        {
            // Fecha is the last day of the requested month, e.g. month 2 of a leap year gives the
            // 29th; a month outside 1 to 12 makes the DateTime constructor throw. The debit goes
            // to the expense account and the credit to the provisions liability, both for the same
            // amount.
            var mov = new MovimientoFinanciero
            {
                Fecha = new DateTime(request.Anio, request.Mes, 1).AddMonths(1).AddDays(-1),
                Descripcion = $"Causación Provisión Beneficios Laborales {request.Anio}-{request.Mes:D2}",
                TipoMovimiento = TipoMovimientoFinanciero.Egreso,
                ModuloOrigen = ModuloOrigen.Nomina,
                ReferenciaId = (request.Anio * 100) + request.Mes,
                IdUsuario = 1,
                Detalles = new List<DetalleMovimiento>
                {
                    new()
                    {
                        IdCuentaFinanciera = request.IdCuentaGastoProvisiones,
                        TipoLinea = TipoLineaContable.Debito,
                        Monto = montoProvision,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    },
                    new()
                    {
                        IdCuentaFinanciera = request.IdCuentaPasivoProvisiones,
                        TipoLinea = TipoLineaContable.Credito,
                        Monto = montoProvision,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    }
                }
            };

            var movContable = await _finanzasService.RegistrarAsync(mov);
            // The finance movement id is the result, and 0 below means no service was injected.
            return movContable.IdMovimiento;
        }

        return 0;
    }

    /// <summary>
    /// Without a loaded employee the DTO gets an empty document, the text "Empleado #" plus the id
    /// as the name, and DateTime.MinValue as the hire date.
    /// </summary>
    private static LiquidacionFiniquitoDto MapToDto(LiquidacionFiniquito l) => new(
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
