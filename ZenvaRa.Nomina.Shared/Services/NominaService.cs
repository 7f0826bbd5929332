/*
 * Runs payroll: it keeps employees and their contracts, records payroll events (novedades), builds
 * pay slips for each period from active contracts and approved events, and moves a period through
 * Borrador, Calculado, Cerrado and Pagado, or Anulado. Every read and write goes through the
 * injected repository. The optional finance service, treasury repository and currency converter
 * add ledger entries, bank movements and the base currency code only when they are present. The
 * accrual entry id stored on the period (IdMovimientoFinanzasDevengo) is shared state:
 * calculation, closing and the monthly view post it only while it is empty, and recalculation and
 * annulment void it and clear it. Slip payments, whole or partial, raise MontoPagado, and a period
 * becomes Pagado once all its slips are paid.
 */
using ZenvaRa.Nomina.Shared.Entities;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Moneda.Shared.Ports;

namespace ZenvaRa.Nomina.Shared.Services;

public class NominaService : INominaService
{
    /// <summary>
    /// This is the one required dependency; every entity read and write in the class goes through
    /// it.
    /// </summary>
    private readonly INominaRepository _repository;
    /// <summary>
    /// When this is null, no ledger entry is posted or voided anywhere in the class, but periods
    /// and receipts still change state.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;
    /// <summary>
    /// When this is null, no bank movement is written, but payments still update MontoPagado and
    /// the receipt and period states.
    /// </summary>
    private readonly ITesoreriaRepository? _tesoreriaRepository;
    private readonly IConversorMoneda? _conversorMoneda;

    /// <summary>
    /// Only the repository is required. The other three parameters default to null, so each
    /// integration can be left out on its own.
    /// </summary>
    public NominaService(INominaRepository repository, IMovimientoFinancieroService? finanzasService = null, ITesoreriaRepository? tesoreriaRepository = null, IConversorMoneda? conversorMoneda = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _tesoreriaRepository = tesoreriaRepository;
        _conversorMoneda = conversorMoneda;
    }

    /// <summary>
    /// Returns the base currency code, or "USD" when there is no converter or the converter returns a
    /// null or blank code. Errors from the lookup propagate to the caller.
    /// </summary>
    private async Task<string> ObtenerCodigoMonedaBaseAsync(CancellationToken ct = default)
    {
        if (_conversorMoneda != null)
        {
            var monedaBase = await _conversorMoneda.ObtenerMonedaBaseAsync(ct);
            if (monedaBase != null && !string.IsNullOrWhiteSpace(monedaBase.Codigo))
                return monedaBase.Codigo;
        }
        return "USD";
    }

    // ==========================================
    // 1. GESTIÓN DE EMPLEADOS Y SALARIOS
    // ==========================================

    public async Task<List<EmpleadoDto>> ObtenerEmpleadosAsync(bool soloActivos = false)
    {
        // soloActivos is passed straight to the repository. A DTO carries its contract only when
        // the repository loaded it, because MapToDto maps a null Contrato to a null contract DTO.
        var empleados = await _repository.GetEmpleadosAsync(soloActivos);
        return empleados.Select(MapToDto).ToList();
    }

    public async Task<EmpleadoDto?> ObtenerEmpleadoPorIdAsync(long idEmpleado)
    {
        var emp = await _repository.GetEmpleadoByIdAsync(idEmpleado);
        // Returns null instead of throwing when the id is unknown.
        return emp != null ? MapToDto(emp) : null;
    }

    public async Task<EmpleadoDto> CrearEmpleadoAsync(RegistrarEmpleadoRequest request)
    {
        // 1. Verificar que el documento de identidad no esté registrado
        var existente = await _repository.GetEmpleadoByDocumentoAsync(request.DocumentoIdentidad);
        // A repeated document number is refused before anything is written, so a refused request
        // leaves no employee or contract behind.
        if (existente != null)
            throw new InvalidOperationException($"Ya existe un empleado con el documento {request.DocumentoIdentidad}.");

        // New employees always start active. The creation time is stamped here in UTC and is not
        // taken from the request.
        var empleado = new Empleado
        {
            DocumentoIdentidad = request.DocumentoIdentidad,
            NombreCompleto = request.NombreCompleto,
            Cargo = request.Cargo,
            Departamento = request.Departamento,
            FechaIngreso = request.FechaIngreso,
            Telefono = request.Telefono,
            Email = request.Email,
            EstadoActivo = true,
            FechaCreacionUtc = DateTime.UtcNow
        };

        // The base currency is read before anything is saved, so a failed lookup saves nothing.
        var codigoBaseLocal = await ObtenerCodigoMonedaBaseAsync();
        // The employee is saved first because the contract needs the IdEmpleado that the
        // repository assigns.
        var savedEmp = await _repository.AddEmpleadoAsync(empleado);

        // 2. Crear Contrato Laboral asociado
        var contrato = new ContratoLaboral
        {
            IdEmpleado = savedEmp.IdEmpleado,
            TipoContrato = request.TipoContrato,
            FrecuenciaPago = request.FrecuenciaPago,
            SalarioBaseActual = request.SalarioBaseActual,
            MonedaCodigo = string.IsNullOrWhiteSpace(request.MonedaCodigo) ? codigoBaseLocal : request.MonedaCodigo,
            IdCuentaBancariaPago = request.IdCuentaBancariaPago,
            FechaInicio = request.FechaIngreso
        };

        // The contract starts on the hiring date, and a blank MonedaCodigo in the request becomes
        // the base currency code read above.
        await _repository.SaveContratoAsync(contrato);
        // Attaching the contract in memory lets MapToDto include it without reading it back.
        savedEmp.Contrato = contrato;

        return MapToDto(savedEmp);
    }

    public async Task<EmpleadoDto> ActualizarEmpleadoAsync(ActualizarEmpleadoRequest request)
    {
        // Document number, hiring date and contract are not changed here. EstadoActivo is
        // overwritten from the request, so this call can also deactivate or reactivate an
        // employee.
        var emp = await _repository.GetEmpleadoByIdAsync(request.IdEmpleado)
            ?? throw new KeyNotFoundException($"Empleado {request.IdEmpleado} no encontrado.");

        emp.NombreCompleto = request.NombreCompleto;
        emp.Cargo = request.Cargo;
        emp.Departamento = request.Departamento;
        emp.Telefono = request.Telefono;
        emp.Email = request.Email;
        emp.EstadoActivo = request.EstadoActivo;

        var updated = await _repository.UpdateEmpleadoAsync(emp);
        return MapToDto(updated);
    }

    public async Task<EmpleadoDto> ToggleEstadoEmpleadoAsync(long idEmpleado)
    {
        var emp = await _repository.GetEmpleadoByIdAsync(idEmpleado)
            ?? throw new KeyNotFoundException($"Empleado {idEmpleado} no encontrado.");

        // This flips the flag. CalcularRecibosInternoAsync reads only active employees, so an
        // inactive one gets no receipt in the next calculation.
        emp.EstadoActivo = !emp.EstadoActivo;
        var updated = await _repository.UpdateEmpleadoAsync(emp);
        return MapToDto(updated);
    }

    public async Task<HistorialSalarioDto> ModificarSalarioBaseAsync(AjustarSalarioRequest request)
    {
        // The employee and the contract must both exist. The contract is changed in place, so it
        // holds only the current salary and the history rows keep the earlier values.
        var emp = await _repository.GetEmpleadoByIdAsync(request.IdEmpleado);
        if (emp == null) throw new KeyNotFoundException($"Empleado {request.IdEmpleado} no encontrado.");

        var contrato = await _repository.GetContratoByEmpleadoIdAsync(request.IdEmpleado)
            ?? throw new InvalidOperationException($"El empleado {request.IdEmpleado} no tiene contrato registrado.");

        // The old amount is captured before it is overwritten so the history row can record both
        // amounts.
        decimal salarioAnterior = contrato.SalarioBaseActual;

        // Actualizar salario base en el contrato
        contrato.SalarioBaseActual = request.SalarioBaseNuevo;
        // The new salary is written to the contract at once, whatever FechaVigencia says. That
        // date is only stored on the history row, and the next receipt calculation uses the new
        // amount.
        await _repository.SaveContratoAsync(contrato);

        // Guardar registro en el historial de ajustes salariales
        var historial = new HistorialSalario
        {
            IdEmpleado = request.IdEmpleado,
            FechaVigencia = request.FechaVigencia,
            SalarioBaseAnterior = salarioAnterior,
            SalarioBaseNuevo = request.SalarioBaseNuevo,
            MotivoAjuste = request.MotivoAjuste,
            IdUsuarioRegistro = request.IdUsuarioRegistro
        };

        var savedHistorial = await _repository.AddHistorialSalarioAsync(historial);

        return new HistorialSalarioDto(
            savedHistorial.IdHistorial,
            savedHistorial.IdEmpleado,
            savedHistorial.FechaVigencia,
            savedHistorial.SalarioBaseAnterior,
            savedHistorial.SalarioBaseNuevo,
            savedHistorial.MotivoAjuste,
            savedHistorial.IdUsuarioRegistro
        );
    }

    public async Task<List<HistorialSalarioDto>> ObtenerHistorialSalariosAsync(long idEmpleado)
    {
        // History rows are mapped in the order the repository returns them.
        var lista = await _repository.GetHistorialSalariosAsync(idEmpleado);
        return lista.Select(h => new HistorialSalarioDto(
            h.IdHistorial,
            h.IdEmpleado,
            h.FechaVigencia,
            h.SalarioBaseAnterior,
            h.SalarioBaseNuevo,
            h.MotivoAjuste,
            h.IdUsuarioRegistro
        )).ToList();
    }

    // ==========================================
    // 2. NOVEDADES Y CALENDARIO NOMINAL
    // ==========================================

    public async Task<List<NovedadNominaDto>> ObtenerNovedadesAsync(long? idPeriodo = null)
    {
        List<NovedadNomina> novedades;
        // A null idPeriodo uses GetAllNovedadesAsync instead of filtering by period.
        if (idPeriodo.HasValue)
        {
            novedades = await _repository.GetNovedadesByPeriodoAsync(idPeriodo.Value);
        }
        else
        {
            novedades = await _repository.GetAllNovedadesAsync();
        }

        // When the employee navigation is not loaded, the name falls back to a placeholder such as
        // "Empleado #42".
        return novedades.Select(n => new NovedadNominaDto(
            n.IdNovedad,
            n.IdEmpleado,
            n.Empleado?.NombreCompleto ?? $"Empleado #{n.IdEmpleado}",
            n.IdPeriodo,
            n.TipoNovedad,
            n.HorasODias,
            n.MontoCalculado,
            n.Observaciones,
            n.Aprobado,
            n.FechaRegistroUtc
        )).ToList();
    }

    public async Task<NovedadNominaDto> RegistrarNovedadAsync(RegistrarNovedadRequest request)
    {
        // Only the employee is checked. The period id may be null, and CalcularRecibosInternoAsync
        // writes its own period id onto such a novedad when the novedad reaches it.
        var emp = await _repository.GetEmpleadoByIdAsync(request.IdEmpleado);
        if (emp == null) throw new KeyNotFoundException($"Empleado {request.IdEmpleado} no encontrado.");

        var novedad = new NovedadNomina
        {
            IdEmpleado = request.IdEmpleado,
            IdPeriodo = request.IdPeriodo,
            TipoNovedad = request.TipoNovedad,
            HorasODias = request.HorasODias,
            MontoCalculado = request.MontoCalculado,
            Observaciones = request.Observaciones,
            Aprobado = true, // Se aprueba automáticamente al registrar para el flujo BPM
            FechaRegistroUtc = DateTime.UtcNow
        };

        // Because Aprobado is set to true, the novedad passes the approval filter of the next
        // calculation. MontoCalculado is used exactly as given and is never derived from
        // HorasODias.
        var saved = await _repository.AddNovedadAsync(novedad);

        // The name comes from the employee loaded above, so the DTO does not depend on the saved
        // entity's navigation being loaded.
        return new NovedadNominaDto(
            saved.IdNovedad,
            saved.IdEmpleado,
            emp.NombreCompleto,
            saved.IdPeriodo,
            saved.TipoNovedad,
            saved.HorasODias,
            saved.MontoCalculado,
            saved.Observaciones,
            saved.Aprobado,
            saved.FechaRegistroUtc
        );
    }

    public async Task EliminarNovedadAsync(long idNovedad)
    {
        // Receipts already calculated keep the amount of the deleted novedad until the period is
        // recalculated.
        await _repository.DeleteNovedadAsync(idNovedad);
    }

    // ==========================================
    // 3. CAMPAÑAS DE NÓMINA Y CÁLCULOS
    // ==========================================

    public async Task<List<PeriodoNominaDto>> ObtenerPeriodosAsync()
    {
        // No count is passed, so MapToPeriodoDto uses the loaded Recibos collection, or 0 when
        // that collection is null.
        var periodos = await _repository.GetPeriodosAsync();
        return periodos.Select(p => MapToPeriodoDto(p)).ToList();
    }

    public async Task<PeriodoNominaDto?> ObtenerPeriodoPorIdAsync(long idPeriodo)
    {
        var p = await _repository.GetPeriodoByIdAsync(idPeriodo);
        // Passing 0 works the same way: the receipt count comes from p.Recibos.
        return p != null ? MapToPeriodoDto(p, 0) : null;
    }

    public async Task<PeriodoNominaDto> GenerarPeriodoNominaAsync(CrearPeriodoRequest request)
    {
        // Nothing here checks for an existing period with the same code or dates.
        // AbrirNominaMesAsync does that lookup before it calls this method.
        var periodo = new PeriodoNomina
        {
            CodigoPeriodo = request.CodigoPeriodo,
            FechaDesde = request.FechaDesde,
            FechaHasta = request.FechaHasta,
            Frecuencia = request.Frecuencia,
            Estado = EstadoPeriodoNomina.Borrador
        };

        // The Borrador state lasts only until the calculation below sets Calculado, so the
        // returned DTO already shows Calculado and its totals.
        var saved = await _repository.AddPeriodoAsync(periodo);

        // Procesar los cálculos automáticos del período de forma inmediata
        return await CalcularRecibosInternoAsync(saved.IdPeriodo);
    }

    public async Task<PeriodoNominaDto> RecalcularPeriodoAsync(long idPeriodo)
    {
        var periodo = await _repository.GetPeriodoByIdAsync(idPeriodo)
            ?? throw new KeyNotFoundException($"Período {idPeriodo} no encontrado.");

        // Any state other than Cerrado and Pagado can be recalculated, Anulado included.
        if (periodo.Estado == EstadoPeriodoNomina.Cerrado || periodo.Estado == EstadoPeriodoNomina.Pagado)
            throw new InvalidOperationException("No se puede recalcular un período que ya está cerrado o pagado.");

        // A posted accrual is voided so the next close or monthly view posts the new totals.
        if (_finanzasService != null && periodo.IdMovimientoFinanzasDevengo > 0)
        {
            // When the id is null, the lifted > 0 comparison is false, so nothing is voided. The
            // period is saved with the cleared id before the receipts are rebuilt.
            await _finanzasService.AnularAsientoPorIdAsync(periodo.IdMovimientoFinanzasDevengo.Value);
            periodo.IdMovimientoFinanzasDevengo = null;
            await _repository.UpdatePeriodoAsync(periodo);
        }

        return await CalcularRecibosInternoAsync(idPeriodo);
    }

    private async Task<PeriodoNominaDto> CalcularRecibosInternoAsync(long idPeriodo)
    {
        // The period is reloaded by id, so the same path serves a period that was just created and
        // one that is being recalculated.
        var periodo = await _repository.GetPeriodoByIdAsync(idPeriodo)
            ?? throw new KeyNotFoundException($"Período {idPeriodo} no encontrado.");

        // Only active employees get receipts in the new list.
        var empleados = await _repository.GetEmpleadosAsync(soloActivos: true);
        var novedades = await _repository.GetNovedadesByPeriodoAsync(idPeriodo);
        // Earlier receipts are read only to carry forward what was already paid on them.
        var recibosPrevios = await _repository.GetRecibosByPeriodoAsync(idPeriodo);

        // Mapear montos que ya se hayan pagado previamente (reliquidación)
        var pagosPrevios = recibosPrevios.ToDictionary(r => r.IdEmpleado, r => r.MontoPagado);

        // ToDictionary above throws on a repeated IdEmpleado, so at most one earlier receipt per
        // employee is expected in a period. The four running totals below add up over all receipts
        // built in this run and become the period snapshots.
        var recibosGenerados = new List<ReciboNomina>();
        decimal totalBruto = 0;
        decimal totalDeduc = 0;
        decimal totalAportes = 0;
        decimal totalNeto = 0;

        foreach (var emp in empleados)
        {
            // The loaded contract is used when present; otherwise it is read. An employee without
            // a contract is skipped and gets no receipt.
            var contrato = emp.Contrato ?? await _repository.GetContratoByEmpleadoIdAsync(emp.IdEmpleado);
            if (contrato == null) continue;

            // 1. Calcular Sueldo Proporcional según Frecuencia de Pago (Quincenal / Mensual)
            decimal sueldoPeriodo = periodo.Frecuencia switch
            {
                FrecuenciaPago.Semanal => Math.Round((contrato.SalarioBaseActual * 12m) / 52m, 2),
                FrecuenciaPago.Quincenal => Math.Round(contrato.SalarioBaseActual / 2m, 2),
                FrecuenciaPago.Mensual => contrato.SalarioBaseActual,
                _ => contrato.SalarioBaseActual
            };

            // The switch above rounds to 2 decimals. A base salary of 1000 gives 230.77 for a
            // weekly period (1000 × 12 / 52 = 230.769…), 500 for a biweekly one and 1000 for a
            // monthly one, and any other frequency gets the full salary. The period's frequency
            // decides this, not the contract's. Each run builds new receipt objects, and only
            // MontoPagado carries over.
            var recibo = new ReciboNomina
            {
                IdPeriodo = idPeriodo,
                IdEmpleado = emp.IdEmpleado,
                EstadoPago = EstadoPagoRecibo.Pendiente,
                Detalles = []
            };

            // Agregar pago previo si existe de una ejecución anterior del mismo período
            if (pagosPrevios.TryGetValue(emp.IdEmpleado, out var previo))
            {
                // Example: if 300 was paid before a recalculation, the new receipt starts with
                // MontoPagado 300. It stays Pendiente unless the new net is above 0 and at most
                // 300.
                recibo.MontoPagado = previo;
            }

            // Detalle: Salario Base Asignado
            recibo.Detalles.Add(new DetalleReciboNomina
            {
                TipoConcepto = TipoConceptoNomina.Asignacion,
                CodigoConcepto = "ASIG-SUELDO",
                Descripcion = "Sueldo Base del Período",
                BaseCalculo = contrato.SalarioBaseActual,
                CantidadHoras = periodo.Frecuencia == FrecuenciaPago.Quincenal ? 80 : (periodo.Frecuencia == FrecuenciaPago.Semanal ? 40 : 160),
                Monto = sueldoPeriodo
            });

            // The hour count on the base line depends only on the frequency (80 biweekly, 40
            // weekly, 160 otherwise) and is not used in any sum. Earnings start at the prorated
            // salary and grow with each earnings novedad.
            decimal asignacionesTotales = sueldoPeriodo;

            // 2. Cruzar Novedades Aprobadas (Horas Extras, Bonos, Descuentos, Faltas, Adelantos)
            var novsEmp = novedades.Where(n => n.IdEmpleado == emp.IdEmpleado && n.Aprobado).ToList();

            // Each approved novedad of this employee adds at most one line. Novedades of types
            // other than the seven handled below add nothing to the receipt but are still attached
            // to the period.
            foreach (var nov in novsEmp)
            {
                // Asignar al período si no lo estaba (para calendario nominal)
                if (nov.IdPeriodo == null)
                {
                    // The period id is written back so that later reads of this period's novedades
                    // find it.
                    nov.IdPeriodo = idPeriodo;
                    await _repository.UpdateNovedadAsync(nov);
                }

                // The concept code contains the enum name, so a Bono gives "ASIG-Bono". These
                // lines add to asignacionesTotales as they go, while deductions are summed from
                // the detail lines afterwards.
                if (nov.TipoNovedad is TipoNovedadNomina.HorasExtraDiurnas or TipoNovedadNomina.HorasExtraNocturnas or TipoNovedadNomina.Bono or TipoNovedadNomina.Comision)
                {
                    recibo.Detalles.Add(new DetalleReciboNomina
                    {
                        TipoConcepto = TipoConceptoNomina.Asignacion,
                        CodigoConcepto = $"ASIG-{nov.TipoNovedad}",
                        Descripcion = $"{nov.TipoNovedad} ({nov.Observaciones ?? "Novedad"})",
                        BaseCalculo = nov.MontoCalculado,
                        CantidadHoras = nov.HorasODias,
                        Monto = nov.MontoCalculado
                    });
                    asignacionesTotales += nov.MontoCalculado;
                }
                else if (nov.TipoNovedad == TipoNovedadNomina.InasistenciaInjustificada)
                {
                    // The deduction amount is MontoCalculado as given. Trim removes the trailing
                    // space left when Observaciones is blank, which gives "Inasistencia
                    // Injustificada".
                    recibo.Detalles.Add(new DetalleReciboNomina
                    {
                        TipoConcepto = TipoConceptoNomina.Deduccion,
                        CodigoConcepto = "DED-INASISTENCIA",
                        Descripcion = $"Inasistencia Injustificada {(!string.IsNullOrWhiteSpace(nov.Observaciones) ? $"({nov.Observaciones})" : "")}".Trim(),
                        BaseCalculo = nov.MontoCalculado,
                        CantidadHoras = nov.HorasODias,
                        Monto = nov.MontoCalculado
                    });
                }
                else if (nov.TipoNovedad == TipoNovedadNomina.DescuentoGeneral)
                {
                    // Blank Observaciones give "Descuento General". Otherwise the note goes in
                    // brackets, for example "Descuento (uniforme)".
                    recibo.Detalles.Add(new DetalleReciboNomina
                    {
                        TipoConcepto = TipoConceptoNomina.Deduccion,
                        CodigoConcepto = "DED-GENERAL",
                        Descripcion = $"Descuento {(!string.IsNullOrWhiteSpace(nov.Observaciones) ? $"({nov.Observaciones})" : "General")}".Trim(),
                        BaseCalculo = nov.MontoCalculado,
                        CantidadHoras = nov.HorasODias,
                        Monto = nov.MontoCalculado
                    });
                }
                else if (nov.TipoNovedad == TipoNovedadNomina.PrestamoEmpleado)
                {
                    // Loan installments record 0 hours, whatever HorasODias holds.
                    recibo.Detalles.Add(new DetalleReciboNomina
                    {
                        TipoConcepto = TipoConceptoNomina.Deduccion,
                        CodigoConcepto = "DED-PRESTAMO",
                        Descripcion = $"Cuota Préstamo Empleado {(!string.IsNullOrWhiteSpace(nov.Observaciones) ? $"({nov.Observaciones})" : "")}".Trim(),
                        BaseCalculo = nov.MontoCalculado,
                        CantidadHoras = 0,
                        Monto = nov.MontoCalculado
                    });
                }
            }

            // 3. Totales del recibo (sin aportes patronales calculados)
            decimal aporteSociedadMonto = 0;
            // This sums every deduction line on the receipt, which at this point are only the
            // novedad deductions, because the base salary line is an earning.
            decimal deduccionesTotales = recibo.Detalles.Where(d => d.TipoConcepto == TipoConceptoNomina.Deduccion).Sum(d => d.Monto);

            // Las deducciones no pueden exceder el total devengado
            if (deduccionesTotales > asignacionesTotales) deduccionesTotales = asignacionesTotales;
            // Example: earnings of 500 and deductions of 700 cap the deductions at 500 and give a
            // net of 0.
            decimal netoCalculado = Math.Max(0, asignacionesTotales - deduccionesTotales);

            // TotalDeducciones stores the capped value, so the detail lines can add up to more
            // than the total shown.
            recibo.TotalAsignaciones = asignacionesTotales;
            recibo.TotalDeducciones = deduccionesTotales;
            // Employer contributions stay 0 in this calculation, so the contributions snapshot
            // built here is 0.
            recibo.TotalAportesPatronales = aporteSociedadMonto;
            recibo.NetoCobrar = netoCalculado;

            // Si el monto pagado previamente cubre o excede el nuevo neto, se marca como pagado
            if (recibo.MontoPagado >= netoCalculado && netoCalculado > 0)
            {
                // A net of zero never marks the receipt Pagado, even with an earlier payment; the
                // receipt stays Pendiente.
                recibo.EstadoPago = EstadoPagoRecibo.Pagado;
            }

            recibosGenerados.Add(recibo);

            // Because the deductions are capped, each receipt's net equals its earnings minus its
            // deductions, so totalBruto − totalDeduc equals totalNeto.
            totalBruto += asignacionesTotales;
            totalDeduc += deduccionesTotales;
            totalAportes += aporteSociedadMonto;
            totalNeto += netoCalculado;
        }

        // All receipts are saved in one call after the loop, and the period row is updated only
        // after that.
        await _repository.SaveRecibosAsync(idPeriodo, recibosGenerados);

        // Actualizar Snapshots del Período
        periodo.SnapshotTotalBruto = totalBruto;
        periodo.SnapshotTotalDeducciones = totalDeduc;
        periodo.SnapshotTotalAportesPatronales = totalAportes;
        periodo.SnapshotTotalNetoPagar = totalNeto;
        // The state becomes Calculado on every run, including a recalculation of an Anulado
        // period.
        periodo.Estado = EstadoPeriodoNomina.Calculado;

        var updated = await _repository.UpdatePeriodoAsync(periodo);
        // The count passed is the number of receipts built in this run.
        return MapToPeriodoDto(updated, recibosGenerados.Count);
    }

    public async Task<PeriodoNominaDto> CerrarPeriodoNominaAsync(CierrePeriodoRequest request)
    {
        var periodo = await _repository.GetPeriodoByIdAsync(request.IdPeriodo)
            ?? throw new KeyNotFoundException($"Período {request.IdPeriodo} no encontrado.");

        // Closing is allowed from any state other than Cerrado and Pagado. The receipts are summed
        // again here, not recalculated.
        if (periodo.Estado == EstadoPeriodoNomina.Cerrado || periodo.Estado == EstadoPeriodoNomina.Pagado)
            throw new InvalidOperationException("El período ya se encuentra cerrado o pagado.");

        var recibos = await _repository.GetRecibosByPeriodoAsync(request.IdPeriodo);
        // An empty receipt list is refused, so this method never closes a period that has no
        // receipts.
        if (recibos.Count == 0)
            throw new InvalidOperationException("No se puede cerrar un período sin recibos de nómina generados.");

        // Recalcular snapshots finales basados en los recibos actuales
        periodo.SnapshotTotalBruto = recibos.Sum(r => r.TotalAsignaciones);
        periodo.SnapshotTotalDeducciones = recibos.Sum(r => r.TotalDeducciones);
        periodo.SnapshotTotalAportesPatronales = recibos.Sum(r => r.TotalAportesPatronales);
        periodo.SnapshotTotalNetoPagar = recibos.Sum(r => r.NetoCobrar);

        // Interfaz contable con Finanzas NIIF: Registrar Asiento de Devengo de Nómina
        if (_finanzasService != null && (periodo.IdMovimientoFinanzasDevengo == null || periodo.IdMovimientoFinanzasDevengo == 0))
        {
            // The accrual is posted only when no accrual id is stored, so an entry already posted
            // by AsegurarDevengoFinanzasAsync is kept and not posted twice.
            var codigoBase = await ObtenerCodigoMonedaBaseAsync();
            // The accrual is dated at the earlier of the period end and today: a period ending
            // after today is accrued today, and one that has already ended is accrued on its end
            // date.
            var fechaDevengoCausacion = periodo.FechaHasta <= DateTime.Today ? periodo.FechaHasta : DateTime.Today;
            // The debits are gross plus contributions, and the credits are deductions,
            // contributions and net. Because net is gross minus deductions, the two sides match:
            // gross 1200, deductions 100, contributions 0 and net 1100 give 1200 on each side.
            // Zero-amount lines are included here.
            var asiento = new MovimientoFinanciero
            {
                Fecha = fechaDevengoCausacion.ToUniversalTime(),
                Descripcion = $"Devengo Nómina Período {periodo.CodigoPeriodo}",
                TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                ModuloOrigen = ModuloOrigen.NOMINA,
                ReferenciaId = (int)periodo.IdPeriodo,
                MontoTotal = periodo.SnapshotTotalBruto + periodo.SnapshotTotalAportesPatronales,
                IdUsuario = 1,
                Detalles = new List<DetalleMovimiento>
                {
                    // Débito: Gasto Sueldos y Salarios
                    new() { IdCuentaFinanciera = request.IdCuentaGastoSueldos, TipoLinea = TipoLineaContable.DEBE, Monto = periodo.SnapshotTotalBruto, Moneda = codigoBase, TasaCambio = 1.0m },
                    // Débito: Gasto Aportes Patronales (Costo)
                    new() { IdCuentaFinanciera = request.IdCuentaGastoAportes, TipoLinea = TipoLineaContable.DEBE, Monto = periodo.SnapshotTotalAportesPatronales, Moneda = codigoBase, TasaCambio = 1.0m },
                    
                    // Crédito: Pasivo Retenciones Laborales por Pagar
                    new() { IdCuentaFinanciera = request.IdCuentaPasivoRetenciones, TipoLinea = TipoLineaContable.HABER, Monto = periodo.SnapshotTotalDeducciones, Moneda = codigoBase, TasaCambio = 1.0m },
                    // Crédito: Pasivo Aportes Patronales por Pagar
                    new() { IdCuentaFinanciera = request.IdCuentaPasivoAportes, TipoLinea = TipoLineaContable.HABER, Monto = periodo.SnapshotTotalAportesPatronales, Moneda = codigoBase, TasaCambio = 1.0m },
                    // Crédito: Pasivo Sueldos por Pagar Neto
                    new() { IdCuentaFinanciera = request.IdCuentaPasivoSueldos, TipoLinea = TipoLineaContable.HABER, Monto = periodo.SnapshotTotalNetoPagar, Moneda = codigoBase, TasaCambio = 1.0m }
                }
            };

            // The returned id is stored on the period, so later calls skip posting and annulment
            // can void this entry.
            var registrado = await _finanzasService.RegistrarAsync(asiento);
            periodo.IdMovimientoFinanzasDevengo = registrado.IdMovimiento;
        }

        // The state and the close time are set even when no finance service is configured.
        periodo.Estado = EstadoPeriodoNomina.Cerrado;
        periodo.FechaCierreUtc = DateTime.UtcNow;

        var updated = await _repository.UpdatePeriodoAsync(periodo);
        return MapToPeriodoDto(updated, recibos.Count);
    }

    public async Task<PeriodoNominaDto> PagarPeriodoNominaAsync(PagarPeriodoRequest request)
    {
        var periodo = await _repository.GetPeriodoByIdAsync(request.IdPeriodo)
            ?? throw new KeyNotFoundException($"Período {request.IdPeriodo} no encontrado.");

        // Only a Cerrado period can be paid in bulk. PagarReciboEmpleadoAsync pays single receipts
        // without checking the period state.
        if (periodo.Estado != EstadoPeriodoNomina.Cerrado)
            throw new InvalidOperationException("Solo se pueden pagar períodos en estado Cerrado.");

        var recibos = await _repository.GetRecibosByPeriodoAsync(request.IdPeriodo);
        // Example for the sum below: a receipt with net 1000 and 400 paid and a receipt with net
        // 500 fully paid leave 600 pending. An overpaid receipt counts as 0, not as a negative
        // amount.
        var codigoBaseLocal = await ObtenerCodigoMonedaBaseAsync();
        // Slips already paid one by one are not disbursed again.
        var netoPendiente = recibos.Sum(r => Math.Max(0m, r.NetoCobrar - r.MontoPagado));

        // 1. Interfaz con Tesorería (Generar Dispersión de Salida Bancaria Masiva)
        if (_tesoreriaRepository != null && request.IdCuentaBancariaTesoreria > 0 && netoPendiente > 0)
        {
            // One bank movement in the base currency at rate 1 covers all pending receipts. It is
            // skipped when no positive treasury account id is given.
            var dispersionNomina = new MovimientoTesoreria
            {
                IdCuenta = request.IdCuentaBancariaTesoreria,
                Tipo = TipoMovimientoTesoreria.Egreso,
                Monto = netoPendiente,
                Moneda = codigoBaseLocal,
                TasaCambio = 1.0m,
                MontoBase = netoPendiente,
                FechaOperacion = DateTime.UtcNow,
                BeneficiarioOrdenante = $"Dispersión Nómina {periodo.CodigoPeriodo} ({recibos.Count} colaboradores)",
                Concepto = $"Pago y Dispersión de Nómina Período {periodo.CodigoPeriodo}",
                ReferenciaBancaria = $"NOMINA-{periodo.CodigoPeriodo}",
                EstaConciliado = false,
                IdUsuario = "1"
            };

            await _tesoreriaRepository.RegistrarMovimientoAsync(dispersionNomina);
        }

        // 2. Interfaz contable NIIF: Registrar Asiento Contable de Salida Tesorería (Debitar Pasivo Sueldos por Pagar / Acreditar Banco)
        if (_finanzasService != null && netoPendiente > 0)
        {
            // This entry is posted whenever a finance service exists and something is pending,
            // even if no bank movement was written above. The treasury account id is reused as the
            // credit ledger account.
            var asientoPago = new MovimientoFinanciero
            {
                Fecha = DateTime.UtcNow,
                Descripcion = $"Dispersión Pago de Nómina Período {periodo.CodigoPeriodo}",
                TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                ModuloOrigen = ModuloOrigen.NOMINA,
                ReferenciaId = (int)periodo.IdPeriodo,
                MontoTotal = netoPendiente,
                IdUsuario = 1,
                Detalles = new List<DetalleMovimiento>
                {
                    // Débito: Disminuye el Pasivo de Sueldos por Pagar (Cumplimiento de obligación laboral)
                    new() { IdCuentaFinanciera = request.IdCuentaPasivoSueldos, TipoLinea = TipoLineaContable.DEBE, Monto = netoPendiente, Moneda = codigoBaseLocal, TasaCambio = 1.0m },
                    // Crédito: Disminuye el Banco o Caja Chica
                    new() { IdCuentaFinanciera = (int)request.IdCuentaBancariaTesoreria, TipoLinea = TipoLineaContable.HABER, Monto = netoPendiente, Moneda = codigoBaseLocal, TasaCambio = 1.0m }
                }
            };

            var registradoPago = await _finanzasService.RegistrarAsync(asientoPago);
            // IdMovimientoFinanzasPago is set only here; single receipt payments leave it
            // unchanged.
            periodo.IdMovimientoFinanzasPago = registradoPago.IdMovimiento;
        }

        // Receipts are marked Pagado and their MontoPagado covers their net.
        foreach (var r in recibos)
        {
            // Math.Max keeps any overpayment instead of lowering MontoPagado. With nothing
            // pending, the receipts and the period are still marked paid, but no movement or entry
            // is written.
            r.MontoPagado = Math.Max(r.MontoPagado, r.NetoCobrar);
            r.EstadoPago = EstadoPagoRecibo.Pagado;
        }

        await _repository.SaveRecibosAsync(request.IdPeriodo, recibos);

        periodo.Estado = EstadoPeriodoNomina.Pagado;
        periodo.FechaPagoUtc = DateTime.UtcNow;

        var updated = await _repository.UpdatePeriodoAsync(periodo);
        return MapToPeriodoDto(updated, recibos.Count);
    }

    public async Task<PeriodoNominaDto> AnularPeriodoAsync(long idPeriodo)
    {
        var periodo = await _repository.GetPeriodoByIdAsync(idPeriodo)
            ?? throw new KeyNotFoundException($"Período {idPeriodo} no encontrado.");

        // Only Pagado is refused, so Calculado and Cerrado periods can be voided. Receipts and any
        // payments already made on them are left as they are.
        if (periodo.Estado == EstadoPeriodoNomina.Pagado)
            throw new InvalidOperationException("No se puede anular un período que ya ha sido pagado y dispersado.");

        // Anular el asiento contable en Finanzas si ya se había causado el gasto
        if (_finanzasService != null && periodo.IdMovimientoFinanzasDevengo != null)
        {
            // The accrual is voided by its own id: receipt payments share the module and use the
            // receipt id as their reference.
            await _finanzasService.AnularAsientoPorIdAsync(periodo.IdMovimientoFinanzasDevengo.Value);
            periodo.IdMovimientoFinanzasDevengo = null;
        }

        // RecalcularPeriodoAsync accepts an Anulado period, so a voided period can later return to
        // Calculado.
        periodo.Estado = EstadoPeriodoNomina.Anulado;

        var updated = await _repository.UpdatePeriodoAsync(periodo);
        return MapToPeriodoDto(updated, 0);
    }

    public async Task<List<ReciboNominaDto>> ObtenerRecibosPorPeriodoAsync(long idPeriodo)
    {
        var recibos = await _repository.GetRecibosByPeriodoAsync(idPeriodo);
        return recibos.Select(MapToReciboDto).ToList();
    }

    public async Task<ReciboNominaDto?> ObtenerReciboPorIdAsync(long idRecibo)
    {
        // Returns null for an unknown id.
        var r = await _repository.GetReciboByIdAsync(idRecibo);
        return r != null ? MapToReciboDto(r) : null;
    }

    public async Task<PeriodoNominaDto?> ObtenerPeriodoPorMesAnoAsync(int anio, int mes)
    {
        var periodos = await _repository.GetPeriodosAsync();
        // The month is zero-padded, so March gives a code ending in "-03".
        var codigo = $"{anio}-{mes:D2}";
        // A period matches by its code or by the year and month of its start date. When several
        // match, the first in repository order wins, which can be a non-monthly period that starts
        // in that month.
        var existente = periodos.FirstOrDefault(x => x.CodigoPeriodo == codigo || (x.FechaDesde.Year == anio && x.FechaDesde.Month == mes));
        if (existente == null) return null;

        // The receipts are counted here so the DTO does not depend on the Recibos navigation being
        // loaded.
        var recibos = await _repository.GetRecibosByPeriodoAsync(existente.IdPeriodo);
        return MapToPeriodoDto(existente, recibos.Count);
    }

    public async Task<PeriodoNominaDto> AbrirNominaMesAsync(int anio, int mes)
    {
        // For a month that already has a period, nothing new is created: the accrual is posted
        // only if it is missing, and the period is read again to show its current state.
        var existente = await ObtenerPeriodoPorMesAnoAsync(anio, mes);
        if (existente != null)
        {
            await AsegurarDevengoFinanzasAsync(existente.IdPeriodo);
            var updated = await _repository.GetPeriodoByIdAsync(existente.IdPeriodo);
            var rcbs = await _repository.GetRecibosByPeriodoAsync(existente.IdPeriodo);
            // If that read finds nothing, a stub with only the id and code is mapped, so totals,
            // dates and state come back as defaults.
            return MapToPeriodoDto(updated ?? new PeriodoNomina { IdPeriodo = existente.IdPeriodo, CodigoPeriodo = existente.CodigoPeriodo }, rcbs.Count);
        }

        // DaysInMonth gives the real last day, such as 28 or 29 for February. A month outside 1 to
        // 12 throws here, before anything is saved.
        var fechaDesde = new DateTime(anio, mes, 1);
        var fechaHasta = new DateTime(anio, mes, DateTime.DaysInMonth(anio, mes));
        var request = new CrearPeriodoRequest($"{anio}-{mes:D2}", fechaDesde, fechaHasta, FrecuenciaPago.Mensual);
        // This creates and calculates the period in one step and then posts the accrual. The
        // period is read again because the DTO from GenerarPeriodoNominaAsync was built before the
        // accrual id existed.
        var nuevo = await GenerarPeriodoNominaAsync(request);
        await AsegurarDevengoFinanzasAsync(nuevo.IdPeriodo);
        var pActualizado = await _repository.GetPeriodoByIdAsync(nuevo.IdPeriodo);
        var recs = await _repository.GetRecibosByPeriodoAsync(nuevo.IdPeriodo);
        return MapToPeriodoDto(pActualizado ?? new PeriodoNomina { IdPeriodo = nuevo.IdPeriodo, CodigoPeriodo = nuevo.CodigoPeriodo }, recs.Count);
    }

    public async Task<List<NominaEmpleadoMesDto>> ObtenerNominaMensualAsync(int anio, int mes)
    {
        var periodo = await ObtenerPeriodoPorMesAnoAsync(anio, mes);
        // With no matching period, an empty list is returned; this method does not create one, as
        // AbrirNominaMesAsync does.
        if (periodo == null)
            return [];

        var recibos = await _repository.GetRecibosByPeriodoAsync(periodo.IdPeriodo);
        // Receipts are calculated here only for a Borrador period that has none. Calculated,
        // closed and paid periods are shown as stored.
        if (recibos.Count == 0 && periodo.Estado == EstadoPeriodoNomina.Borrador)
        {
            await CalcularRecibosInternoAsync(periodo.IdPeriodo);
            recibos = await _repository.GetRecibosByPeriodoAsync(periodo.IdPeriodo);
        }

        // This check uses the DTO read before any calculation. AsegurarDevengoFinanzasAsync reads
        // the period again and repeats the check, so a stored accrual is not posted twice.
        if (recibos.Count > 0 && (periodo.IdMovimientoFinanzasDevengo == null || periodo.IdMovimientoFinanzasDevengo == 0))
        {
            await AsegurarDevengoFinanzasAsync(periodo.IdPeriodo);
        }

        var nominaList = new List<NominaEmpleadoMesDto>();
        foreach (var r in recibos)
        {
            // The salary column shows only the base salary line. The pending amount uses all
            // earnings minus deductions other than "DED-SEG-SOC". Example: salary 1000, bonus 200
            // and discount 100 give 1100, like NetoCobrar.
            var sueldoBaseDev = r.Detalles.FirstOrDefault(d => d.CodigoConcepto == "ASIG-SUELDO")?.Monto ?? r.TotalAsignaciones;
            // Lines coded "DED-SEG-SOC" are left out of both the deductions shown and the pending
            // amount. CalcularRecibosInternoAsync creates no line with that code.
            var deduccionesSinSS = r.Detalles.Where(d => d.TipoConcepto == TipoConceptoNomina.Deduccion && d.CodigoConcepto != "DED-SEG-SOC").Sum(d => d.Monto);
            // Unlike NetoCobrar, these deductions are not capped at earnings, but Math.Max keeps
            // the result at zero or above.
            var netoAPagarCalculado = Math.Max(0, r.TotalAsignaciones - deduccionesSinSS);
            var pagado = r.MontoPagado;
            // Example: a net of 1100 with 400 paid leaves 700 pending, and an overpaid receipt
            // shows 0.
            var pendiente = Math.Max(0, netoAPagarCalculado - pagado);

            nominaList.Add(new NominaEmpleadoMesDto(
                r.IdRecibo,
                r.IdPeriodo,
                r.IdEmpleado,
                r.Empleado?.DocumentoIdentidad ?? string.Empty,
                r.Empleado?.NombreCompleto ?? $"Empleado #{r.IdEmpleado}",
                r.Empleado?.Cargo ?? string.Empty,
                sueldoBaseDev,
                deduccionesSinSS,
                pagado,
                pendiente,
                r.EstadoPago
            ));
        }

        return nominaList;
    }

    public async Task<ReciboNominaDto> PagarReciboEmpleadoAsync(PagarReciboEmpleadoRequest request)
    {
        var recibo = await _repository.GetReciboByIdAsync(request.IdRecibo)
            ?? throw new KeyNotFoundException($"Recibo {request.IdRecibo} no encontrado.");

        // MontoAPagar must be positive even when a breakdown is given, although the breakdown
        // total then sets the amount.
        if (request.MontoAPagar <= 0)
            throw new InvalidOperationException("El monto a pagar debe ser mayor a cero.");

        // A receipt that is fully paid or overpaid is refused before any movement is written.
        decimal pendienteReal = Math.Max(0, recibo.NetoCobrar - recibo.MontoPagado);
        if (pendienteReal <= 0)
            throw new InvalidOperationException("El recibo de este colaborador ya se encuentra completamente pagado.");

        // With a breakdown, the amount is the sum of its MontoBase values (Monto when MontoBase is 0),
        // including lines skipped later by the account filter.
        decimal totalDesgloseBase = (request.Pagos != null && request.Pagos.Count > 0) ? request.Pagos.Sum(p => p.MontoBase > 0 ? p.MontoBase : p.Monto) : request.MontoAPagar;
        // A breakdown above the pending amount (beyond 0.01 of rounding) is rejected before any
        // bank movement is written.
        if (request.Pagos != null && request.Pagos.Count > 0 && totalDesgloseBase > pendienteReal + 0.01m)
            throw new InvalidOperationException("El total de los pagos supera el monto pendiente del recibo.");
        // Example with 1000 pending: a breakdown line of Monto 20 at rate 25 with MontoBase 500,
        // plus a line of Monto 300 with no MontoBase, totals 800, so 800 is applied. Without a
        // breakdown, a MontoAPagar of 1500 is capped to 1000 instead of being refused.
        decimal montoEfectivo = Math.Min(totalDesgloseBase, pendienteReal);

        var emp = recibo.Empleado ?? await _repository.GetEmpleadoByIdAsync(recibo.IdEmpleado);
        // The period may be missing. Its code then prints empty, and the period state update at
        // the end is skipped.
        var periodo = await _repository.GetPeriodoByIdAsync(recibo.IdPeriodo);

        // 1. Interfaz contable con Tesorería (Ejecutar Salida de Fondos Bancaria)
        var fechaOperacion = request.Fecha ?? DateTime.UtcNow;
        // The operation date defaults to now and is used for the bank movements and for the ledger
        // entry.
        var codigoBase = await ObtenerCodigoMonedaBaseAsync();
        if (_tesoreriaRepository != null)
        {
            if (request.Pagos != null && request.Pagos.Count > 0)
            {
                // Each line that passes the filter becomes its own movement in its own currency
                // and rate. A blank currency means the base currency, and a rate of 0 or less
                // means 1.
                foreach (var pago in request.Pagos.Where(p => p.IdCuentaBancaria > 0 && p.Monto > 0))
                {
                    var dispersionBancaria = new MovimientoTesoreria
                    {
                        IdCuenta = pago.IdCuentaBancaria,
                        Tipo = TipoMovimientoTesoreria.Egreso,
                        Monto = pago.Monto,
                        Moneda = !string.IsNullOrWhiteSpace(pago.MonedaCodigo) ? pago.MonedaCodigo : codigoBase,
                        TasaCambio = pago.TasaCambio > 0 ? pago.TasaCambio : 1.0m,
                        MontoBase = pago.MontoBase > 0 ? pago.MontoBase : pago.Monto,
                        FechaOperacion = fechaOperacion,
                        BeneficiarioOrdenante = $"Pago de Sueldo - {emp?.NombreCompleto ?? $"Empleado #{recibo.IdEmpleado}"}",
                        Concepto = $"Pago de Sueldo ({pago.FormaPagoNombre}) - Período {periodo?.CodigoPeriodo}: {(request.Observaciones ?? "Pago de sueldo")}",
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(pago.Referencia) ? $"REC-{recibo.IdRecibo}" : pago.Referencia,
                        EstaConciliado = false,
                        IdUsuario = "1"
                    };
                    // A blank line reference falls back to "REC-" plus the receipt id, such as
                    // "REC-15".
                    await _tesoreriaRepository.RegistrarMovimientoAsync(dispersionBancaria);
                }
            }
            else if (request.IdCuentaBancariaTesoreria > 0)
            {
                // Without a breakdown, one base-currency movement for the applied amount is
                // written, and only when a treasury account id is given. Its concept says Total or
                // Parcial by comparing the new paid sum with NetoCobrar.
                var dispersionBancaria = new MovimientoTesoreria
                {
                    IdCuenta = request.IdCuentaBancariaTesoreria,
                    Tipo = TipoMovimientoTesoreria.Egreso,
                    Monto = montoEfectivo,
                    Moneda = codigoBase,
                    TasaCambio = 1.0m,
                    MontoBase = montoEfectivo,
                    FechaOperacion = fechaOperacion,
                    BeneficiarioOrdenante = $"Pago de Sueldo - {emp?.NombreCompleto ?? $"Empleado #{recibo.IdEmpleado}"}",
                    Concepto = $"Pago de Sueldo {(recibo.MontoPagado + montoEfectivo >= recibo.NetoCobrar ? "Total" : "Parcial")} - Período {periodo?.CodigoPeriodo}: {(request.Observaciones ?? "Pago de sueldo")}",
                    ReferenciaBancaria = $"REC-{recibo.IdRecibo}",
                    EstaConciliado = false,
                    IdUsuario = "1"
                };
                await _tesoreriaRepository.RegistrarMovimientoAsync(dispersionBancaria);
            }
        }

        // 2. Interfaz con Finanzas: Asiento de Dispersión Contable
        if (_finanzasService != null)
        {
            // The first breakdown line with a positive IdFormaPago supplies the payment-method id
            // for the debit line; with no such line, 2 is used.
            var primerFP = request.Pagos?.FirstOrDefault(p => p.IdFormaPago > 0)?.IdFormaPago ?? 2;
            // The debit account id is fixed at 6, the same id AsegurarDevengoFinanzasAsync credits
            // with the net.
            int idCuentaActivoPago = 6;
            
            var detallesFinanzas = new List<DetalleMovimiento>();

            // Débito: Disminuye el Pasivo de Sueldos por Pagar (Cumplimiento de obligación laboral)
            detallesFinanzas.Add(new DetalleMovimiento
            {
                IdCuentaFinanciera = idCuentaActivoPago,
                IdFormaPago = primerFP,
                TipoLinea = TipoLineaContable.DEBE,
                Monto = montoEfectivo,
                Moneda = codigoBase,
                TasaCambio = 1.0m
            });

            if (request.Pagos != null && request.Pagos.Count > 0)
            {
                // The credit lines use the same filter as the bank movements. A FormaPagoNombre of
                // "EFECTIVO" in any letter case selects account 1, and any other name selects
                // account 2. Amounts are in base currency (MontoBase, or Monto when MontoBase is
                // 0) at rate 1.
                foreach (var pago in request.Pagos.Where(p => p.IdCuentaBancaria > 0 && p.Monto > 0))
                {
                    int idCuentaGL = pago.FormaPagoNombre.Equals("EFECTIVO", StringComparison.OrdinalIgnoreCase) ? 1 : 2;
                    int idFP = pago.IdFormaPago > 0 ? pago.IdFormaPago : primerFP;
                    
                    detallesFinanzas.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = idCuentaGL,
                        IdFormaPago = idFP,
                        TipoLinea = TipoLineaContable.HABER,
                        Monto = pago.MontoBase > 0 ? pago.MontoBase : pago.Monto,
                        Moneda = codigoBase,
                        TasaCambio = 1.0m
                    });
                }
            }
            else
            {
                // Without a breakdown, a single credit to account 2 for the applied amount matches
                // the debit.
                detallesFinanzas.Add(new DetalleMovimiento
                {
                    IdCuentaFinanciera = 2,
                    IdFormaPago = primerFP,
                    TipoLinea = TipoLineaContable.HABER,
                    Monto = montoEfectivo,
                    Moneda = codigoBase,
                    TasaCambio = 1.0m
                });
            }

            // ReferenciaId holds the receipt id here, while accrual entries hold the period id.
            // Total or Parcial is decided before MontoPagado is raised below.
            var asientoContable = new MovimientoFinanciero
            {
                Fecha = fechaOperacion,
                Descripcion = $"Pago Sueldo {(recibo.MontoPagado + montoEfectivo >= recibo.NetoCobrar ? "Total" : "Parcial")} a {emp?.NombreCompleto ?? $"Empleado #{recibo.IdEmpleado}"} ({periodo?.CodigoPeriodo})",
                TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                GrupoContable = "PASIVO",
                ModuloOrigen = ModuloOrigen.NOMINA,
                ReferenciaId = (int)recibo.IdRecibo,
                MontoTotal = montoEfectivo,
                IdUsuario = 1,
                Detalles = detallesFinanzas
            };
            await _finanzasService.RegistrarAsync(asientoContable);
        }

        // 3. Aplicar el pago y actualizar el saldo pendiente
        recibo.MontoPagado += montoEfectivo;
        // Example: with a net of 1000 and 600 already paid, applying 400 reaches 1000 and marks
        // the receipt Pagado; applying 300 would leave it Pendiente.
        if (recibo.MontoPagado >= recibo.NetoCobrar)
        {
            recibo.EstadoPago = EstadoPagoRecibo.Pagado;
        }

        var updatedRecibo = await _repository.UpdateReciboAsync(recibo);

        if (periodo != null)
        {
            // All receipts of the period are read again after the update. Once every one is Pagado
            // the period becomes Pagado, and this check does not look at the period's current
            // state.
            var todosRecibos = await _repository.GetRecibosByPeriodoAsync(periodo.IdPeriodo);
            var todosPagados = todosRecibos.All(r => r.EstadoPago == EstadoPagoRecibo.Pagado);
            if (todosPagados)
            {
                periodo.Estado = EstadoPeriodoNomina.Pagado;
                periodo.FechaPagoUtc = DateTime.UtcNow;
                await _repository.UpdatePeriodoAsync(periodo);
            }
        }

        return MapToReciboDto(updatedRecibo);
    }

    // ==========================================
    // MAPEADORES
    // ==========================================

    private static EmpleadoDto MapToDto(Empleado emp)
    {
        // A null Contrato maps to a null contract DTO rather than raising an error.
        ContratoLaboralDto? contratoDto = null;
        if (emp.Contrato != null)
        {
            contratoDto = new ContratoLaboralDto(
                emp.Contrato.IdContrato,
                emp.Contrato.IdEmpleado,
                emp.Contrato.TipoContrato,
                emp.Contrato.FrecuenciaPago,
                emp.Contrato.SalarioBaseActual,
                emp.Contrato.MonedaCodigo,
                emp.Contrato.IdCuentaBancariaPago,
                emp.Contrato.FechaInicio,
                emp.Contrato.FechaFin
            );
        }

        return new EmpleadoDto(
            emp.IdEmpleado,
            emp.DocumentoIdentidad,
            emp.NombreCompleto,
            emp.Cargo,
            emp.Departamento,
            emp.FechaIngreso,
            emp.Telefono,
            emp.Email,
            emp.EstadoActivo,
            emp.FechaCreacionUtc,
            contratoDto
        );
    }

    private static PeriodoNominaDto MapToPeriodoDto(PeriodoNomina p, int cantidadRecibos = 0)
    {
        // A cantidadRecibos of 0 or less counts as not given, so the loaded Recibos count is used,
        // or 0 when that collection is null. A real count of 0 therefore also falls back to
        // p.Recibos.
        return new PeriodoNominaDto(
            p.IdPeriodo,
            p.CodigoPeriodo,
            p.FechaDesde,
            p.FechaHasta,
            p.Frecuencia,
            p.SnapshotTotalBruto,
            p.SnapshotTotalDeducciones,
            p.SnapshotTotalAportesPatronales,
            p.SnapshotTotalNetoPagar,
            p.Estado,
            p.IdMovimientoFinanzasDevengo,
            p.IdMovimientoFinanzasPago,
            p.FechaCierreUtc,
            p.FechaPagoUtc,
            cantidadRecibos > 0 ? cantidadRecibos : p.Recibos?.Count ?? 0
        );
    }

    private static ReciboNominaDto MapToReciboDto(ReciboNomina r)
    {
        // A missing employee navigation gives an empty document and position and a placeholder
        // name. Detalles is enumerated directly, so it must not be null.
        return new ReciboNominaDto(
            r.IdRecibo,
            r.IdPeriodo,
            r.IdEmpleado,
            r.Empleado?.DocumentoIdentidad ?? string.Empty,
            r.Empleado?.NombreCompleto ?? $"Empleado #{r.IdEmpleado}",
            r.Empleado?.Cargo ?? string.Empty,
            r.TotalAsignaciones,
            r.TotalDeducciones,
            r.TotalAportesPatronales,
            r.NetoCobrar,
            r.EstadoPago,
            r.Detalles.Select(d => new DetalleReciboNominaDto(
                d.IdDetalle,
                d.IdRecibo,
                d.TipoConcepto,
                d.CodigoConcepto,
                d.Descripcion,
                d.BaseCalculo,
                d.CantidadHoras,
                d.Monto,
                d.IdPrestamoRef,
                d.IdCuotaPrestamoRef
            )).ToList(),
            r.MontoPagado
        );
    }

    /// <summary>
    /// Posts the period's accrual entry when none is stored, using the period snapshots, or the
    /// receipt sums where a snapshot is 0. Each early return is silent: no finance service, unknown
    /// period, accrual already stored, no receipts, or nothing to accrue.
    /// </summary>
    private async Task AsegurarDevengoFinanzasAsync(long idPeriodo)
    {
        if (_finanzasService == null) return;

        var periodo = await _repository.GetPeriodoByIdAsync(idPeriodo);
        if (periodo == null) return;
        if (periodo.IdMovimientoFinanzasDevengo != null && periodo.IdMovimientoFinanzasDevengo > 0) return;

        var recibos = await _repository.GetRecibosByPeriodoAsync(idPeriodo);
        if (recibos.Count == 0) return;

        // Each total is chosen on its own. For example, a gross snapshot of 0 with receipts of 500
        // and 700 gives a gross of 1200.
        decimal totalBruto = periodo.SnapshotTotalBruto > 0 ? periodo.SnapshotTotalBruto : recibos.Sum(r => r.TotalAsignaciones);
        decimal totalDeduc = periodo.SnapshotTotalDeducciones > 0 ? periodo.SnapshotTotalDeducciones : recibos.Sum(r => r.TotalDeducciones);
        decimal totalAportes = periodo.SnapshotTotalAportesPatronales > 0 ? periodo.SnapshotTotalAportesPatronales : recibos.Sum(r => r.TotalAportesPatronales);
        decimal totalNeto = periodo.SnapshotTotalNetoPagar > 0 ? periodo.SnapshotTotalNetoPagar : recibos.Sum(r => r.NetoCobrar);

        // Nothing is posted when both gross and net are zero or less.
        if (totalBruto <= 0 && totalNeto <= 0) return;

        int idCuentaGastoSueldos = 9; // Gasto Sueldos y Salarios NIIF
        int idCuentaPasivoSueldos = 6; // Sueldos por Pagar NIIF
        // The entry is dated like the close, at the earlier of the period end and today.
        var fechaDevengoCausacion = periodo.FechaHasta <= DateTime.Today ? periodo.FechaHasta : DateTime.Today;
        var codigoBase = await ObtenerCodigoMonedaBaseAsync();

        // Unlike the close, this entry uses fixed account ids instead of request values, sets
        // GrupoContable, and gives every line payment-method id 1.
        var asiento = new MovimientoFinanciero
        {
            Fecha = fechaDevengoCausacion.ToUniversalTime(),
            Descripcion = $"Devengo Nómina Período {periodo.CodigoPeriodo}",
            TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
            GrupoContable = "GASTO",
            ModuloOrigen = ModuloOrigen.NOMINA,
            ReferenciaId = (int)periodo.IdPeriodo,
            MontoTotal = totalBruto + totalAportes,
            IdUsuario = 1,
            Detalles = new List<DetalleMovimiento>()
        };

        // Only positive amounts get a line, so a period without contributions gets at most three
        // lines: the gross debit, the deductions credit and the net credit.
        if (totalBruto > 0)
        {
            asiento.Detalles.Add(new DetalleMovimiento { IdCuentaFinanciera = idCuentaGastoSueldos, IdFormaPago = 1, TipoLinea = TipoLineaContable.DEBE, Monto = totalBruto, Moneda = codigoBase, TasaCambio = 1.0m });
        }

        // Contributions debit the same account as salaries and credit the same account as the net.
        if (totalAportes > 0)
        {
            asiento.Detalles.Add(new DetalleMovimiento { IdCuentaFinanciera = idCuentaGastoSueldos, IdFormaPago = 1, TipoLinea = TipoLineaContable.DEBE, Monto = totalAportes, Moneda = codigoBase, TasaCambio = 1.0m });
        }

        if (totalDeduc > 0)
        {
            asiento.Detalles.Add(new DetalleMovimiento { IdCuentaFinanciera = idCuentaPasivoSueldos, IdFormaPago = 1, TipoLinea = TipoLineaContable.HABER, Monto = totalDeduc, Moneda = codigoBase, TasaCambio = 1.0m });
        }

        if (totalAportes > 0)
        {
            asiento.Detalles.Add(new DetalleMovimiento { IdCuentaFinanciera = idCuentaPasivoSueldos, IdFormaPago = 1, TipoLinea = TipoLineaContable.HABER, Monto = totalAportes, Moneda = codigoBase, TasaCambio = 1.0m });
        }

        if (totalNeto > 0)
        {
            asiento.Detalles.Add(new DetalleMovimiento { IdCuentaFinanciera = idCuentaPasivoSueldos, IdFormaPago = 1, TipoLinea = TipoLineaContable.HABER, Monto = totalNeto, Moneda = codigoBase, TasaCambio = 1.0m });
        }

        // Example: gross 1200, contributions 0, deductions 100 and net 1100 give 1200 in debits
        // and 1200 in credits, so the entry is posted.
        var debitos = asiento.Detalles.Where(d => d.TipoLinea == TipoLineaContable.DEBE).Sum(d => d.Monto);
        var creditos = asiento.Detalles.Where(d => d.TipoLinea == TipoLineaContable.HABER).Sum(d => d.Monto);

        // If the two sides differ by more than 0.01, nothing is posted and no error is raised. The
        // period keeps no accrual id, so the next call tries again.
        if (Math.Abs(debitos - creditos) <= 0.01m)
        {
            var registrado = await _finanzasService.RegistrarAsync(asiento);
            periodo.IdMovimientoFinanzasDevengo = registrado.IdMovimiento;
            // Saving the id makes later calls return early and lets recalculation and annulment
            // void this entry.
            await _repository.UpdatePeriodoAsync(periodo);
        }
    }
}
