/*
 * Totals, for one calendar month, what payroll withheld from employees and owes as employer
 * contributions, and books paying that total as a financial outflow. The query loads every payroll
 * period from the repository and keeps the closed or paid ones whose end date falls in that month.
 * Registration reuses the query, throws when the total is not positive, and posts a three-line
 * entry only when a finance service was injected; otherwise it returns 0 and posts nothing.
 */
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Entities;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.Shared.Services;

public class EnteroRetencionesService : IEnteroRetencionesService
{
    private readonly INominaRepository _repository;
    /// <summary>
    /// Optional; it defaults to null, and then registration validates the month but posts no
    /// movement.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;

    public EnteroRetencionesService(INominaRepository repository, IMovimientoFinancieroService? finanzasService = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
    }

    public async Task<EnteroRetencionesDto> ObtenerRetencionesPendientesEnterarAsync(int anio, int mes)
    {
        // Filtering runs in memory after loading all periods, and a period is assigned to the
        // month of its FechaHasta, so a period ending on the 3rd counts wholly for that month even
        // if it began in the previous one.
        var periodos = (await _repository.GetPeriodosAsync())
            .Where(p => (p.Estado == EstadoPeriodoNomina.Cerrado || p.Estado == EstadoPeriodoNomina.Pagado) &&
                        p.FechaHasta.Year == anio && p.FechaHasta.Month == mes)
            .ToList();

        // Both sums use the snapshot totals stored on each period, not figures recomputed from
        // payslips.
        var totalRetenciones = periodos.Sum(p => p.SnapshotTotalDeducciones);
        var totalAportes = periodos.Sum(p => p.SnapshotTotalAportesPatronales);

        return new EnteroRetencionesDto(anio, mes, totalRetenciones, totalAportes, totalRetenciones + totalAportes);
    }

    public async Task<int> RegistrarPagoRetencionesSeguridadSocialAsync(EnteroRetencionesRequest request)
    {
        var pendientes = await ObtenerRetencionesPendientesEnterarAsync(request.Anio, request.Mes);
        // A month with no matching periods sums to 0 and throws here before anything is posted.
        if (pendientes.TotalEnterar <= 0)
        {
            throw new InvalidOperationException($"No hay retenciones ni aportes acumulados para enterar en el período {request.Anio}-{request.Mes:D2}.");
        }

        if (_finanzasService != null)
        {
            // ReferenciaId is year times 100 plus month, so month 3 becomes the year followed by
            // 03 and each month gets its own number.
            var mov = new MovimientoFinanciero
            {
                Fecha = DateTime.UtcNow,
                Descripcion = $"Entero Seguridad Social y Retenciones Fisco {request.Anio}-{request.Mes:D2} (Ref: {request.ReferenciaBancariaFisco})",
                TipoMovimiento = TipoMovimientoFinanciero.Egreso,
                ModuloOrigen = ModuloOrigen.Nomina,
                ReferenciaId = (request.Anio * 100) + request.Mes,
                IdUsuario = 1,
                Detalles = new List<DetalleMovimiento>
                {
                    new()
                    {
                        // The two debits clear the withholding and contribution liability accounts
                        // by their own totals, and the credit takes their sum out of the treasury
                        // account, so debits equal the credit; every line is fixed to USD at rate
                        // 1.
                        IdCuentaFinanciera = request.IdCuentaPasivoRetenciones,
                        TipoLinea = TipoLineaContable.Debito,
                        Monto = pendientes.TotalRetencionesEmpleados,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    },
                    new()
                    {
                        IdCuentaFinanciera = request.IdCuentaPasivoAportes,
                        TipoLinea = TipoLineaContable.Debito,
                        Monto = pendientes.TotalAportesPatronales,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    },
                    new()
                    {
                        IdCuentaFinanciera = request.IdCuentaBancariaTesoreria,
                        TipoLinea = TipoLineaContable.Credito,
                        Monto = pendientes.TotalEnterar,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    }
                }
            };

            // The id the finance service assigns to the movement becomes the method's result.
            var movContable = await _finanzasService.RegistrarAsync(mov);
            return movContable.IdMovimiento;
        }

        // Reached only when no finance service was injected.
        return 0;
    }
}
