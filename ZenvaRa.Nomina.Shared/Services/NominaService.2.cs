/*
 * Runs the payroll cycle: employees with one labor contract, salary history, payroll novelties,
 * periods, per-employee slips, and the postings to the finance and treasury modules. A period is
 * created in Borrador and then calculated into slips, which moves it to Calculado. It can then be
 * recalculated, closed with an accrual entry, and paid in full; or its slips can be paid one
 * employee at a time until every slip is paid. Both optional collaborators may be null, and every
 * finance or treasury posting is skipped when its service is missing. Period totals are stored as
 * snapshot fields, and the ids of the finance entries are kept on the period so later calls can
 * find or void them.
 */
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Entities;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;

namespace ZenvaRa.Nomina.Shared.Services;

/// <summary>
/// Implements INominaService over one payroll repository. Finance and treasury integration is
/// optional and depends on which constructor arguments were supplied.
/// </summary>
public class NominaService : INominaService
{
    private readonly INominaRepository _repository;

    /// <summary>
    /// When null, the methods that post accounting entries skip those entries but still change
    /// payroll state, for example closing or paying a period.
    /// </summary>
    private readonly IMovimientoFinancieroService? _finanzasService;

    /// <summary>
    /// When null, no bank outflow movements are recorded, even when a request names a bank account.
    /// </summary>
    private readonly ZenvaRa.Tesoreria.Shared.Ports.ITesoreriaRepository? _tesoreriaRepository;

    public NominaService(INominaRepository repository, IMovimientoFinancieroService? finanzasService = null, ZenvaRa.Tesoreria.Shared.Ports.ITesoreriaRepository? tesoreriaRepository = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _tesoreriaRepository = tesoreriaRepository;
    }

    // ==========================================
    // 1. EMPLEADOS Y CONTRATOS LABORALES
    // ==========================================

    public async Task<List<EmpleadoDto>> ObtenerEmpleadosAsync(bool soloActivos = false)
    {
        // soloActivos is passed straight to the repository, so the default returns inactive
        // employees as well.
        var empleados = await _repository.GetEmpleadosAsync(soloActivos);
        return empleados.Select(MapToDto).ToList();
    }

    public async Task<EmpleadoDto?> ObtenerEmpleadoPorIdAsync(long idEmpleado)
    {
        var emp = await _repository.GetEmpleadoByIdAsync(idEmpleado);
        return emp == null ? null : MapToDto(emp);
    }

    public async Task<EmpleadoDto> CrearEmpleadoAsync(RegistrarEmpleadoRequest request)
    {
        // Rejects a duplicate identity document before anything is written, so a failed create
        // leaves no employee or contract behind.
        var existing = await _repository.GetEmpleadoByDocumentoAsync(request.DocumentoIdentidad);
        if (existing != null) throw new InvalidOperationException($"Ya existe un empleado con el documento {request.DocumentoIdentidad}.");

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

        // The employee is saved first because the contract needs the generated IdEmpleado.
        var saved = await _repository.AddEmpleadoAsync(empleado);

        // The contract starts on the hire date, and a blank currency code becomes "USD".
        var contrato = new ContratoLaboral
        {
            IdEmpleado = saved.IdEmpleado,
            TipoContrato = request.TipoContrato,
            FrecuenciaPago = request.FrecuenciaPago,
            SalarioBaseActual = request.SalarioBaseActual,
            MonedaCodigo = string.IsNullOrWhiteSpace(request.MonedaCodigo) ? "USD" : request.MonedaCodigo,
            IdCuentaBancariaPago = request.IdCuentaBancariaPago,
            FechaInicio = request.FechaIngreso
        };
        await _repository.SaveContratoAsync(contrato);
        // The saved contract is attached to the returned entity so the DTO includes contract data
        // without another read.
        saved.Contrato = contrato;

        return MapToDto(saved);
    }

    public async Task<EmpleadoDto> ActualizarEmpleadoAsync(ActualizarEmpleadoRequest request)
    {
        // Only contact, position and active-flag fields change here; the document, hire date and
        // contract are left as they were.
        var emp = await _repository.GetEmpleadoByIdAsync(request.IdEmpleado) ?? throw new KeyNotFoundException($"Empleado {request.IdEmpleado} no encontrado.");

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
        var emp = await _repository.GetEmpleadoByIdAsync(idEmpleado) ?? throw new KeyNotFoundException($"Empleado {idEmpleado} no encontrado.");
        // Flips the flag. Inactive employees are left out of any later slip calculation, because
        // CalcularRecibosInternoAsync loads only active employees.
        emp.EstadoActivo = !emp.EstadoActivo;
        var updated = await _repository.UpdateEmpleadoAsync(emp);
        return MapToDto(updated);
    }

    public async Task<HistorialSalarioDto> ModificarSalarioBaseAsync(AjustarSalarioRequest request)
    {
        var emp = await _repository.GetEmpleadoByIdAsync(request.IdEmpleado);
        if (emp == null) throw new KeyNotFoundException($"Empleado {request.IdEmpleado} no encontrado.");

        var contrato = await _repository.GetContratoByEmpleadoIdAsync(request.IdEmpleado);
        // An employee without a contract cannot get a salary change, because the current salary
        // lives on the contract.
        if (contrato == null) throw new InvalidOperationException($"El empleado {request.IdEmpleado} no tiene contrato registrado.");

        // The old salary is read before it is overwritten so the history row can record both
        // values. For example, 1000 → 1200 stores SalarioBaseAnterior 1000 and SalarioBaseNuevo
        // 1200.
        decimal salarioAnterior = contrato.SalarioBaseActual;
        contrato.SalarioBaseActual = request.SalarioBaseNuevo;
        // The new salary applies at once to any later calculation. FechaVigencia is only recorded
        // in the history and is not used by the slip calculation.
        await _repository.SaveContratoAsync(contrato);

        var historial = new HistorialSalario
        {
            IdEmpleado = request.IdEmpleado,
            FechaVigencia = request.FechaVigencia,
            SalarioBaseAnterior = salarioAnterior,
            SalarioBaseNuevo = request.SalarioBaseNuevo,
            MotivoAjuste = request.MotivoAjuste,
            IdUsuarioRegistro = request.IdUsuarioRegistro
        };
        var saved = await _repository.AddHistorialSalarioAsync(historial);

        return new HistorialSalarioDto(saved.IdHistorial, saved.IdEmpleado, saved.FechaVigencia, saved.SalarioBaseAnterior, saved.SalarioBaseNuevo, saved.MotivoAjuste, saved.IdUsuarioRegistro);
    }

    public async Task<List<HistorialSalarioDto>> ObtenerHistorialSalariosAsync(long idEmpleado)
    {
        var list = await _repository.GetHistorialSalariosAsync(idEmpleado);
        return list.Select(h => new HistorialSalarioDto(h.IdHistorial, h.IdEmpleado, h.FechaVigencia, h.SalarioBaseAnterior, h.SalarioBaseNuevo, h.MotivoAjuste, h.IdUsuarioRegistro)).ToList();
    }

    // ==========================================
    // 2. NOVEDADES DE NÓMINA
    // ==========================================

    public async Task<List<NovedadNominaDto>> ObtenerNovedadesAsync(long? idPeriodo = null)
    {
        List<NovedadNomina> novedades;
        // With a period id, only that period's novelties are returned; otherwise all of them.
        if (idPeriodo.HasValue)
        {
            novedades = await _repository.GetNovedadesByPeriodoAsync(idPeriodo.Value);
        }
        else
        {
            novedades = await _repository.GetAllNovedadesAsync();
        }

        // When the employee navigation is not loaded, the name falls back to "Empleado #<id>".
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
        var emp = await _repository.GetEmpleadoByIdAsync(request.IdEmpleado);
        if (emp == null) throw new KeyNotFoundException($"Empleado {request.IdEmpleado} no encontrado.");

        // MontoCalculado is stored as supplied rather than computed here. Each novelty is approved
        // on creation, so the calculation, which uses only approved novelties, includes it.
        var novedad = new NovedadNomina
        {
            IdEmpleado = request.IdEmpleado,
            IdPeriodo = request.IdPeriodo,
            TipoNovedad = request.TipoNovedad,
            HorasODias = request.HorasODias,
            MontoCalculado = request.MontoCalculado,
            Observaciones = request.Observaciones,
            Aprobado = true,
            FechaRegistroUtc = DateTime.UtcNow
        };
        var saved = await _repository.AddNovedadAsync(novedad);

        return new NovedadNominaDto(saved.IdNovedad, saved.IdEmpleado, emp.NombreCompleto, saved.IdPeriodo, saved.TipoNovedad, saved.HorasODias, saved.MontoCalculado, saved.Observaciones, saved.Aprobado, saved.FechaRegistroUtc);
    }

    public async Task EliminarNovedadAsync(long idNovedad)
    {
        // Deletes by id with no check on whether the novelty was already used in a calculated
        // period.
        await _repository.DeleteNovedadAsync(idNovedad);
    }

    // ==========================================
    // 3. PERÍODOS Y CÁLCULO DE NÓMINA
    // ==========================================

    public async Task<List<PeriodoNominaDto>> ObtenerPeriodosAsync()
    {
        var list = await _repository.GetPeriodosAsync();
        return list.Select(p => MapToPeriodoDto(p)).ToList();
    }

    public async Task<PeriodoNominaDto?> ObtenerPeriodoPorIdAsync(long idPeriodo)
    {
        var p = await _repository.GetPeriodoByIdAsync(idPeriodo);
        return p == null ? null : MapToPeriodoDto(p);
    }

    public async Task<PeriodoNominaDto> GenerarPeriodoNominaAsync(CrearPeriodoRequest request)
    {
        // 1. Crear período en borrador
        var periodo = new PeriodoNomina
        {
            CodigoPeriodo = request.CodigoPeriodo,
            FechaDesde = request.FechaDesde,
            FechaHasta = request.FechaHasta,
            Frecuencia = request.Frecuencia,
            Estado = EstadoPeriodoNomina.Borrador
        };
        // The period is saved first so it has an id, and is then calculated at once; the returned
        // DTO therefore shows Calculado and the computed totals.
        var saved = await _repository.AddPeriodoAsync(periodo);

        // 2. Calcular recibos
        return await CalcularRecibosInternoAsync(saved.IdPeriodo);
    }

    public async Task<PeriodoNominaDto> RecalcularPeriodoAsync(long idPeriodo)
    {
        var periodo = await _repository.GetPeriodoByIdAsync(idPeriodo) ?? throw new KeyNotFoundException($"Período {idPeriodo} no encontrado.");
        // Closed and paid periods are frozen, since their accrual and payments are already posted.
        if (periodo.Estado == EstadoPeriodoNomina.Cerrado || periodo.Estado == EstadoPeriodoNomina.Pagado)
        {
            throw new InvalidOperationException("No se puede recalcular un período que ya está cerrado o pagado.");
        }

        // The existing accrual entry is voided and unlinked before recalculating, so a later close
        // or AsegurarDevengoFinanzasAsync posts a new one from the new totals.
        if (_finanzasService != null && periodo.IdMovimientoFinanzasDevengo.HasValue && periodo.IdMovimientoFinanzasDevengo > 0)
        {
            await _finanzasService.AnularAsientoPorIdAsync(periodo.IdMovimientoFinanzasDevengo.Value);
            periodo.IdMovimientoFinanzasDevengo = null;
            await _repository.UpdatePeriodoAsync(periodo);
        }

        return await CalcularRecibosInternoAsync(idPeriodo);
    }

    private async Task<PeriodoNominaDto> CalcularRecibosInternoAsync(long idPeriodo)
    {
        // Rebuilds every slip of a period from active employees, their contracts and the period's
        // approved novelties, and then rewrites the period totals.
        var periodo = await _repository.GetPeriodoByIdAsync(idPeriodo) ?? throw new KeyNotFoundException($"Período {idPeriodo} no encontrado.");
        
        var empleados = await _repository.GetEmpleadosAsync(soloActivos: true);
        var novedades = await _repository.GetNovedadesByPeriodoAsync(idPeriodo);

        // Obtener recibos existentes para preservar montos de pago parcial anteriores
        var recibosExistentes = await _repository.GetRecibosByPeriodoAsync(idPeriodo);
        // Amounts already paid are carried into the rebuilt slips, keyed by employee. ToDictionary
        // throws if two existing slips share an employee id.
        var pagosPrevios = recibosExistentes.ToDictionary(r => r.IdEmpleado, r => r.MontoPagado);

        var recibos = new List<ReciboNomina>();
        decimal totalBruto = 0m;
        decimal totalDeduc = 0m;
        decimal totalAportes = 0m;
        decimal totalNeto = 0m;

        foreach (var emp in empleados)
        {
            var contrato = emp.Contrato ?? await _repository.GetContratoByEmpleadoIdAsync(emp.IdEmpleado);
            // Employees without a contract get no slip. For the rest, base pay is prorated by the
            // period frequency. Example with a salary of 1000: Semanal gives 1000*12/52 = 230.769…
            // rounded to 230.77; Quincenal gives 500.00; Mensual and any other value give the full
            // 1000.
            if (contrato == null) continue;

            // 2.1 Calcular salario base proporcional según frecuencia del periodo
            decimal asignacionBase = periodo.Frecuencia switch
            {
                FrecuenciaPago.Semanal => Math.Round((contrato.SalarioBaseActual * 12m) / 52m, 2),
                FrecuenciaPago.Quincenal => Math.Round(contrato.SalarioBaseActual / 2m, 2),
                FrecuenciaPago.Mensual => contrato.SalarioBaseActual,
                _ => contrato.SalarioBaseActual
            };

            var recibo = new ReciboNomina
            {
                IdPeriodo = idPeriodo,
                IdEmpleado = emp.IdEmpleado,
                EstadoPago = EstadoPagoRecibo.Pendiente,
                Detalles = new List<DetalleReciboNomina>()
            };

            if (pagosPrevios.TryGetValue(emp.IdEmpleado, out var pPrevio))
            {
                // Only the paid amount is carried over; the payment state is re-derived further
                // down from the new net amount.
                recibo.MontoPagado = pPrevio;
            }


            // Añadir Detalle Salario Base
            recibo.Detalles.Add(new DetalleReciboNomina
            {
                TipoConcepto = TipoConceptoNomina.Asignacion,
                CodigoConcepto = "ASIG-SUELDO",
                Descripcion = "Sueldo Base del Período",
                BaseCalculo = contrato.SalarioBaseActual,
                CantidadHoras = periodo.Frecuencia == FrecuenciaPago.Quincenal ? 80 : (periodo.Frecuencia == FrecuenciaPago.Semanal ? 40 : 160),
                Monto = asignacionBase
            });

            // The base detail records nominal hours of 40, 80 or 160 for weekly, biweekly or
            // monthly periods. Allowances start from the prorated base, and each credit-type
            // novelty adds to them.
            decimal asignacionesTotales = asignacionBase;

            // Procesar novedades aprobadas del empleado para este período
            var empNovedades = novedades.Where(n => n.IdEmpleado == emp.IdEmpleado && n.Aprobado).ToList();
            // Only novelties of this employee that are approved affect the slip.
            foreach (var nov in empNovedades)
            {
                // Marcar novedad como consumida en el período actual si no tenía
                if (nov.IdPeriodo == null)
                {
                    // A novelty returned without a period is tied to this period and saved, so it
                    // is not picked up as unassigned again.
                    nov.IdPeriodo = idPeriodo;
                    await _repository.UpdateNovedadAsync(nov);
                }

                // Bono, HorasExtra, Comision and AjusteCreditoGeneral add allowance lines.
                // Absence, general discount and loan installments add deduction lines. Any other
                // novelty type adds no line.
                switch (nov.TipoNovedad)
                {
                    case TipoNovedadNomina.Bono:
                    case TipoNovedadNomina.HorasExtra:
                    case TipoNovedadNomina.Comision:
                    case TipoNovedadNomina.AjusteCreditoGeneral:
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
                        break;

                    // Deduction lines are not added to a running total here; they are summed from
                    // the details afterwards.
                    case TipoNovedadNomina.InasistenciaInjustificada:
                        recibo.Detalles.Add(new DetalleReciboNomina
                        {
                            TipoConcepto = TipoConceptoNomina.Deduccion,
                            CodigoConcepto = "DED-INASISTENCIA",
                            Descripcion = $"Inasistencia Injustificada {(string.IsNullOrWhiteSpace(nov.Observaciones) ? "" : $"({nov.Observaciones})")}".Trim(),
                            BaseCalculo = nov.MontoCalculado,
                            CantidadHoras = nov.HorasODias,
                            Monto = nov.MontoCalculado
                        });
                        break;

                    case TipoNovedadNomina.DescuentoGeneral:
                        recibo.Detalles.Add(new DetalleReciboNomina
                        {
                            TipoConcepto = TipoConceptoNomina.Deduccion,
                            CodigoConcepto = "DED-GENERAL",
                            Descripcion = $"Descuento {(string.IsNullOrWhiteSpace(nov.Observaciones) ? "General" : $"({nov.Observaciones})")}".Trim(),
                            BaseCalculo = nov.MontoCalculado,
                            CantidadHoras = nov.HorasODias,
                            Monto = nov.MontoCalculado
                        });
                        break;

                    case TipoNovedadNomina.PrestamoEmpleado:
                        recibo.Detalles.Add(new DetalleReciboNomina
                        {
                            TipoConcepto = TipoConceptoNomina.Deduccion,
                            CodigoConcepto = "DED-PRESTAMO",
                            Descripcion = $"Cuota Préstamo Empleado {(string.IsNullOrWhiteSpace(nov.Observaciones) ? "" : $"({nov.Observaciones})")}".Trim(),
                            BaseCalculo = nov.MontoCalculado,
                            CantidadHoras = 0,
                            Monto = nov.MontoCalculado
                        });
                        break;
                }
            }

            // Sums every deduction detail of this slip, so each deduction case above counts
            // exactly once.
            decimal deduccionesTotales = recibo.Detalles.Where(d => d.TipoConcepto == TipoConceptoNomina.Deduccion).Sum(d => d.Monto);

            // Deductions are capped at allowances so net pay never goes negative. Example:
            // allowances 500 and deductions 600 store TotalDeducciones 500 and NetoCobrar 0.
            if (deduccionesTotales > asignacionesTotales)
            {
                deduccionesTotales = asignacionesTotales;
            }

            decimal netoAPagar = Math.Max(0, asignacionesTotales - deduccionesTotales);

            recibo.TotalAsignaciones = asignacionesTotales;
            recibo.TotalDeducciones = deduccionesTotales;
            // No employer contributions are computed here, so these slips and the period snapshot
            // always carry zero contributions.
            recibo.TotalAportesPatronales = 0m;
            recibo.NetoCobrar = netoAPagar;

            // A slip whose carried-over payment already covers the new net is marked paid. A zero
            // net stays Pendiente even when nothing is owed.
            if (recibo.MontoPagado >= netoAPagar && netoAPagar > 0)
            {
                recibo.EstadoPago = EstadoPagoRecibo.Pagado;
            }

            // Period totals are accumulated from the capped values, so the snapshot gross equals
            // snapshot deductions plus snapshot net.
            recibos.Add(recibo);
            totalBruto += asignacionesTotales;
            totalDeduc += deduccionesTotales;
            totalAportes += 0m;
            totalNeto += netoAPagar;
        }

        // 2.3 Persistir recibos calculados
        await _repository.SaveRecibosAsync(idPeriodo, recibos);

        // 2.4 Actualizar snapshot del período
        periodo.SnapshotTotalBruto = totalBruto;
        periodo.SnapshotTotalDeducciones = totalDeduc;
        periodo.SnapshotTotalAportesPatronales = totalAportes;
        periodo.SnapshotTotalNetoPagar = totalNeto;
        // The slips have already been saved for this period; the period then takes the new totals
        // and moves to Calculado, even if it was recalculated from Calculado.
        periodo.Estado = EstadoPeriodoNomina.Calculado;

        var updated = await _repository.UpdatePeriodoAsync(periodo);
        // The count comes from this run's list, because the loaded period's Recibos collection may
        // be stale.
        return MapToPeriodoDto(updated, recibos.Count);
    }

    public async Task<PeriodoNominaDto> CerrarPeriodoNominaAsync(CierrePeriodoRequest request)
    {
        // Closes a calculated period. The snapshot is recomputed from the stored slips, and an
        // accrual entry is posted only if none is linked yet.
        var periodo = await _repository.GetPeriodoByIdAsync(request.IdPeriodo) ?? throw new KeyNotFoundException($"Período {request.IdPeriodo} no encontrado.");
        if (periodo.Estado == EstadoPeriodoNomina.Cerrado || periodo.Estado == EstadoPeriodoNomina.Pagado)
        {
            throw new InvalidOperationException("El período ya se encuentra cerrado o pagado.");
        }

        var recibos = await _repository.GetRecibosByPeriodoAsync(request.IdPeriodo);
        // A period with no slips cannot be closed, so no accrual is ever posted with zero amounts
        // from here.
        if (recibos.Count == 0)
        {
            throw new InvalidOperationException("No se puede cerrar un período sin recibos de nómina generados.");
        }

        periodo.SnapshotTotalBruto = recibos.Sum(r => r.TotalAsignaciones);
        periodo.SnapshotTotalDeducciones = recibos.Sum(r => r.TotalDeducciones);
        periodo.SnapshotTotalAportesPatronales = recibos.Sum(r => r.TotalAportesPatronales);
        periodo.SnapshotTotalNetoPagar = recibos.Sum(r => r.NetoCobrar);

        // INTEGRACIÓN CONTABLE: Registrar asiento de Devengo en Finanzas
        if (_finanzasService != null && (!periodo.IdMovimientoFinanzasDevengo.HasValue || periodo.IdMovimientoFinanzasDevengo == 0))
        {
            // The accrual is dated at the period end, or today if the period ends in the future.
            var fechaAsiento = periodo.FechaHasta <= DateTime.Today ? periodo.FechaHasta : DateTime.Today;
            var devengoMov = new MovimientoFinanciero
            {
                Fecha = fechaAsiento.ToUniversalTime(),
                Descripcion = $"Devengo Nómina Período {periodo.CodigoPeriodo}",
                TipoMovimiento = TipoMovimientoFinanciero.Egreso,
                ModuloOrigen = ModuloOrigen.Nomina,
                ReferenciaId = (int)periodo.IdPeriodo,
                MontoTotal = periodo.SnapshotTotalBruto + periodo.SnapshotTotalAportesPatronales,
                IdUsuario = 1,
                Detalles = new List<DetalleMovimiento>
                {
                    new DetalleMovimiento 
                    { 
                        // The lines balance because each slip keeps gross = deductions + net.
                        // Example: gross 1000, deductions 150, net 850, contributions 0 give
                        // debits 1000+0 and credits 150+0+850 = 1000. The accounts come from the
                        // request.
                        IdCuentaFinanciera = request.IdCuentaGastoSueldos, 
                        TipoLinea = TipoLineaContable.Debito, 
                        Monto = periodo.SnapshotTotalBruto, 
                        Moneda = "USD", 
                        TasaCambio = 1.0m 
                    },
                    new DetalleMovimiento 
                    { 
                        IdCuentaFinanciera = request.IdCuentaGastoAportes, 
                        TipoLinea = TipoLineaContable.Debito, 
                        Monto = periodo.SnapshotTotalAportesPatronales, 
                        Moneda = "USD", 
                        TasaCambio = 1.0m 
                    },
                    new DetalleMovimiento 
                    { 
                        IdCuentaFinanciera = request.IdCuentaPasivoRetenciones, 
                        TipoLinea = TipoLineaContable.Credito, 
                        Monto = periodo.SnapshotTotalDeducciones, 
                        Moneda = "USD", 
                        TasaCambio = 1.0m 
                    },
                    new DetalleMovimiento 
                    { 
                        IdCuentaFinanciera = request.IdCuentaPasivoAportes, 
                        TipoLinea = TipoLineaContable.Credito, 
                        Monto = periodo.SnapshotTotalAportesPatronales, 
                        Moneda = "USD", 
                        TasaCambio = 1.0m 
                    },
                    new DetalleMovimiento 
                    { 
                        IdCuentaFinanciera = request.IdCuentaPasivoSueldos, 
                        TipoLinea = TipoLineaContable.Credito, 
                        Monto = periodo.SnapshotTotalNetoPagar, 
                        Moneda = "USD", 
                        TasaCambio = 1.0m 
                    }
                }
            };
            var savedDevengo = await _finanzasService.RegistrarAsync(devengoMov);
            // The entry id is stored so recalculation or voiding can reverse this exact entry.
            periodo.IdMovimientoFinanzasDevengo = savedDevengo.IdMovimiento;
        }

        periodo.Estado = EstadoPeriodoNomina.Cerrado;
        periodo.FechaCierreUtc = DateTime.UtcNow;

        var updated = await _repository.UpdatePeriodoAsync(periodo);
        return MapToPeriodoDto(updated, recibos.Count);
    }

    public async Task<PeriodoNominaDto> PagarPeriodoNominaAsync(PagarPeriodoRequest request)
    {
        var periodo = await _repository.GetPeriodoByIdAsync(request.IdPeriodo) ?? throw new KeyNotFoundException($"Período {request.IdPeriodo} no encontrado.");
        // Only Cerrado periods can be paid in bulk; paying slip by slip has no such requirement.
        if (periodo.Estado != EstadoPeriodoNomina.Cerrado)
        {
            throw new InvalidOperationException("Solo se pueden pagar períodos en estado Cerrado.");
        }

        var recibos = await _repository.GetRecibosByPeriodoAsync(request.IdPeriodo);

        // Only what is still unpaid is disbursed. Example: slips with net 800 paid 300 and net 500
        // paid 500 give 500 + 0 = 500.
        var netoPendiente = recibos.Sum(r => Math.Max(0m, r.NetoCobrar - r.MontoPagado));

        if (_tesoreriaRepository != null && request.IdCuentaBancariaTesoreria > 0 && netoPendiente > 0)
        {
            // One treasury outflow covers the whole pending amount for the period. It is recorded
            // only when the repository exists, an account id is positive and something is pending.
            var movDispersion = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
            {
                IdCuenta = request.IdCuentaBancariaTesoreria,
                Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Egreso,
                Monto = netoPendiente,
                Moneda = "USD",
                TasaCambio = 1.0m,
                MontoBase = netoPendiente,
                FechaOperacion = DateTime.UtcNow,
                BeneficiarioOrdenante = $"Dispersión Nómina {periodo.CodigoPeriodo} ({recibos.Count} colaboradores)",
                Concepto = $"Pago y Dispersión de Nómina Período {periodo.CodigoPeriodo}",
                ReferenciaBancaria = $"NOMINA-{periodo.CodigoPeriodo}",
                EstaConciliado = false,
                IdUsuario = "1"
            };
            await _tesoreriaRepository.RegistrarMovimientoAsync(movDispersion);
        }

        // INTEGRACIÓN CONTABLE: Registrar asiento de Pago/Dispersión en Finanzas
        if (_finanzasService != null && netoPendiente > 0)
        {
            // The payment entry debits the payable-salaries account from the request and credits
            // the account id given as the treasury bank account, cast to int, both for the pending
            // amount.
            var pagoMov = new MovimientoFinanciero
            {
                Fecha = DateTime.UtcNow,
                Descripcion = $"Dispersión Pago de Nómina Período {periodo.CodigoPeriodo}",
                TipoMovimiento = TipoMovimientoFinanciero.EgresoIncluyeIva,
                ModuloOrigen = ModuloOrigen.Nomina,
                ReferenciaId = (int)periodo.IdPeriodo,
                MontoTotal = netoPendiente,
                IdUsuario = 1,
                Detalles = new List<DetalleMovimiento>
                {
                    new DetalleMovimiento 
                    { 
                        IdCuentaFinanciera = request.IdCuentaPasivoSueldos, 
                        TipoLinea = TipoLineaContable.Debito, 
                        Monto = netoPendiente, 
                        Moneda = "USD", 
                        TasaCambio = 1.0m
                    },
                    new DetalleMovimiento 
                    { 
                        IdCuentaFinanciera = (int)request.IdCuentaBancariaTesoreria, 
                        TipoLinea = TipoLineaContable.Credito, 
                        Monto = netoPendiente, 
                        Moneda = "USD", 
                        TasaCambio = 1.0m
                    }
                }
            };
            var savedPago = await _finanzasService.RegistrarAsync(pagoMov);
            periodo.IdMovimientoFinanzasPago = savedPago.IdMovimiento;
        }

        // Marcar todos los recibos como pagados
        foreach (var r in recibos)
        {
            // Every slip ends paid with at least its net recorded. This runs even when no finance
            // or treasury posting was made.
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
        var periodo = await _repository.GetPeriodoByIdAsync(idPeriodo) ?? throw new KeyNotFoundException($"Período {idPeriodo} no encontrado.");
        if (periodo.Estado == EstadoPeriodoNomina.Pagado)
        {
            throw new InvalidOperationException("No se puede anular un período que ya ha sido pagado y dispersado.");
        }

        // Reversar asiento de devengo en Finanzas
        if (_finanzasService != null && periodo.IdMovimientoFinanzasDevengo.HasValue)
        {
            // The accrual is voided by its own id: slip payments share the module and use the slip
            // id as their reference.
            await _finanzasService.AnularAsientoPorIdAsync(periodo.IdMovimientoFinanzasDevengo.Value);
            periodo.IdMovimientoFinanzasDevengo = null;
        }

        // Any state except Pagado can be voided, including Cerrado. Slips, novelties and recorded
        // slip payments are left unchanged; only the accrual link and the state change.
        periodo.Estado = EstadoPeriodoNomina.Anulado;
        var updated = await _repository.UpdatePeriodoAsync(periodo);
        return MapToPeriodoDto(updated);
    }

    // ==========================================
    // 4. RECIBOS DE PAGO (DESPRENDIBLES)
    // ==========================================

    public async Task<List<ReciboNominaDto>> ObtenerRecibosPorPeriodoAsync(long idPeriodo)
    {
        var list = await _repository.GetRecibosByPeriodoAsync(idPeriodo);
        // Maps each stored slip with its details; no recalculation happens on read.
        return list.Select(MapToReciboDto).ToList();
    }

    public async Task<ReciboNominaDto?> ObtenerReciboPorIdAsync(long idRecibo)
    {
        var r = await _repository.GetReciboByIdAsync(idRecibo);
        return r == null ? null : MapToReciboDto(r);
    }

    // ====================== PAGOS POR EMPLEADO (Vista Mensual) ======================

    public async Task<PeriodoNominaDto?> ObtenerPeriodoPorMesAnoAsync(int anio, int mes)
    {
        var periodos = await _repository.GetPeriodosAsync();
        // The month is formatted with two digits, so mes 3 becomes "03". This matches the code
        // that AbrirNominaMesAsync gives to the periods it creates.
        var codigo = $"{anio}-{mes:D2}";
        // A period matches either by that code or by a start date in the same month, and the first
        // match in repository order wins.
        var periodo = periodos.FirstOrDefault(x => x.CodigoPeriodo == codigo || (x.FechaDesde.Year == anio && x.FechaDesde.Month == mes));
        if (periodo == null) return null;

        var recibos = await _repository.GetRecibosByPeriodoAsync(periodo.IdPeriodo);
        return MapToPeriodoDto(periodo, recibos.Count);
    }

    public async Task<PeriodoNominaDto> AbrirNominaMesAsync(int anio, int mes)
    {
        // An existing period for the month is reused rather than duplicated; only its accrual is
        // ensured.
        var existente = await ObtenerPeriodoPorMesAnoAsync(anio, mes);
        if (existente != null)
        {
            await AsegurarDevengoFinanzasAsync(existente.IdPeriodo);
            var updated = await _repository.GetPeriodoByIdAsync(existente.IdPeriodo);
            var countUpd = (await _repository.GetRecibosByPeriodoAsync(existente.IdPeriodo)).Count;
            // If the reload returns null, a minimal period with only id and code is mapped, so
            // totals and state show default values.
            return MapToPeriodoDto(updated ?? new PeriodoNomina { IdPeriodo = existente.IdPeriodo, CodigoPeriodo = existente.CodigoPeriodo }, countUpd);
        }

        // Crear periodo mensual automático
        var fi = new DateTime(anio, mes, 1);
        // The period spans day 1 to the month's last day; DaysInMonth handles 28–31. An invalid
        // month makes the DateTime constructor throw.
        var ff = new DateTime(anio, mes, DateTime.DaysInMonth(anio, mes));
        var request = new CrearPeriodoRequest($"{anio}-{mes:D2}", fi, ff, FrecuenciaPago.Mensual);
        // Creating the period also calculates it, so the accrual check that follows sees slips and
        // totals.
        var nuevo = await GenerarPeriodoNominaAsync(request);
        
        await AsegurarDevengoFinanzasAsync(nuevo.IdPeriodo);
        var pActualizado = await _repository.GetPeriodoByIdAsync(nuevo.IdPeriodo);
        var count = (await _repository.GetRecibosByPeriodoAsync(nuevo.IdPeriodo)).Count;
        
        return MapToPeriodoDto(pActualizado ?? new PeriodoNomina { IdPeriodo = nuevo.IdPeriodo, CodigoPeriodo = nuevo.CodigoPeriodo }, count);
    }

    /// <summary>
    /// Builds the monthly per-employee payment view. It returns an empty list when no period
    /// matches, and calculates a Borrador period that has no slips yet before reading it.
    /// </summary>
    public async Task<List<NominaEmpleadoMesDto>> ObtenerNominaMensualAsync(int anio, int mes)
    {
        var periodo = await ObtenerPeriodoPorMesAnoAsync(anio, mes);
        if (periodo == null) return new List<NominaEmpleadoMesDto>();

        var recibos = await _repository.GetRecibosByPeriodoAsync(periodo.IdPeriodo);
        if (recibos.Count == 0 && periodo.Estado == EstadoPeriodoNomina.Borrador)
        {
            await CalcularRecibosInternoAsync(periodo.IdPeriodo);
            recibos = await _repository.GetRecibosByPeriodoAsync(periodo.IdPeriodo);
        }

        // Asegurar asiento de devengo en libros financieros
        if (recibos.Count > 0 && (!periodo.IdMovimientoFinanzasDevengo.HasValue || periodo.IdMovimientoFinanzasDevengo == 0))
        {
            await AsegurarDevengoFinanzasAsync(periodo.IdPeriodo);
        }

        var lista = new List<NominaEmpleadoMesDto>();
        foreach (var r in recibos)
        {
            // Calcular sueldo devengado y deducciones directas (excluyendo seguridad social)
            var sueldo = r.Detalles.FirstOrDefault(d => d.CodigoConcepto == "ASIG-SUELDO")?.Monto ?? r.TotalAsignaciones;
            // Deductions here leave out details coded "DED-SEG-SOC", so this figure can differ
            // from the slip's TotalDeducciones.
            var deduc = r.Detalles
                .Where(d => d.TipoConcepto == TipoConceptoNomina.Deduccion && d.CodigoConcepto != "DED-SEG-SOC")
                .Sum(d => d.Monto);

            var difNetoDevengado = Math.Max(0m, r.TotalAsignaciones - deduc);
            var yaPagado = r.MontoPagado;
            // Pending is recomputed from allowances minus these deductions minus amounts paid,
            // floored at zero. Example: allowances 1000, deductions 100 and paid 400 give 500.
            var pendiente = Math.Max(0m, difNetoDevengado - yaPagado);

            lista.Add(new NominaEmpleadoMesDto(
                r.IdRecibo,
                r.IdPeriodo,
                r.IdEmpleado,
                r.Empleado?.DocumentoIdentidad ?? string.Empty,
                r.Empleado?.NombreCompleto ?? $"Empleado #{r.IdEmpleado}",
                r.Empleado?.Cargo ?? string.Empty,
                sueldo,
                deduc,
                yaPagado,
                pendiente,
                r.EstadoPago
            ));
        }
        return lista;
    }

    /// <summary>
    /// Pays part or all of one slip. It records treasury outflows and one finance entry, then adds
    /// the amount to the slip and marks the period paid once all of its slips are paid.
    /// </summary>
    public async Task<ReciboNominaDto> PagarReciboEmpleadoAsync(PagarReciboEmpleadoRequest request)
    {
        var recibo = await _repository.GetReciboByIdAsync(request.IdRecibo) ?? throw new KeyNotFoundException($"Recibo {request.IdRecibo} no encontrado.");

        // MontoAPagar must be positive even when itemized Pagos are supplied and it is not used
        // for the amount.
        if (request.MontoAPagar <= 0) throw new InvalidOperationException("El monto a pagar debe ser mayor a cero.");

        var pendienteNeto = Math.Max(0m, recibo.NetoCobrar - recibo.MontoPagado);
        if (pendienteNeto <= 0)
        {
            throw new InvalidOperationException("El recibo de este colaborador ya se encuentra completamente pagado.");
        }

        // With itemized payments, each one counts its base-currency amount when positive and its
        // face amount otherwise; without them, MontoAPagar is the amount.
        decimal totalMovimientoBruto = request.Pagos != null && request.Pagos.Count > 0
            ? request.Pagos.Sum(p => p.MontoBase > 0 ? p.MontoBase : p.Monto)
            : request.MontoAPagar;

        // Itemized totals may exceed what is pending by at most 0.01. A single MontoAPagar is
        // never rejected for being too large; it is clamped below.
        if (request.Pagos != null && request.Pagos.Count > 0 && totalMovimientoBruto > pendienteNeto + 0.01m)
        {
            throw new InvalidOperationException("El total de los pagos supera el monto pendiente del recibo.");
        }

        // The amount applied never exceeds what is pending. Example: pending 300 with MontoAPagar
        // 500 applies 300; pending 300 with items totaling 300.005 also applies 300.
        var montoEfectivo = Math.Min(totalMovimientoBruto, pendienteNeto);

        // The employee and period are used only for descriptions and for the final period-state
        // check; a missing period skips that check.
        var emp = recibo.Empleado ?? await _repository.GetEmpleadoByIdAsync(recibo.IdEmpleado);
        var periodo = await _repository.GetPeriodoByIdAsync(recibo.IdPeriodo);
        var fechaOperacion = request.Fecha ?? DateTime.UtcNow;

        // 1. Registrar EGRESOS BANCARIOS en ZenvaRa.Tesoreria (1 fila por cada transferencia / cuenta origen)
        if (_tesoreriaRepository != null)
        {
            if (request.Pagos != null && request.Pagos.Count > 0)
            {
                // Each itemized payment with a positive account and a positive amount becomes its
                // own treasury outflow in its own currency. Items without an account are skipped
                // here but still count toward the applied amount.
                foreach (var p in request.Pagos.Where(pg => pg.IdCuentaBancaria > 0 && pg.Monto > 0))
                {
                    var mov = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
                    {
                        IdCuenta = p.IdCuentaBancaria,
                        Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Egreso,
                        Monto = p.Monto,
                        Moneda = string.IsNullOrWhiteSpace(p.MonedaCodigo) ? "USD" : p.MonedaCodigo,
                        TasaCambio = p.TasaCambio > 0 ? p.TasaCambio : 1.0m,
                        MontoBase = p.MontoBase > 0 ? p.MontoBase : p.Monto,
                        FechaOperacion = fechaOperacion,
                        BeneficiarioOrdenante = $"Pago de Sueldo - {emp?.NombreCompleto ?? $"Empleado #{recibo.IdEmpleado}"}",
                        Concepto = $"Pago de Sueldo ({p.FormaPagoNombre}) - Período {periodo?.CodigoPeriodo}: {request.Observaciones ?? "Pago de sueldo"}",
                        ReferenciaBancaria = string.IsNullOrWhiteSpace(p.Referencia) ? $"REC-{recibo.IdRecibo}" : p.Referencia,
                        EstaConciliado = false,
                        IdUsuario = "1"
                    };
                    await _tesoreriaRepository.RegistrarMovimientoAsync(mov);
                }
            }
            else if (request.IdCuentaBancariaTesoreria > 0)
            {
                // Without itemized payments, one USD outflow for the applied amount is recorded,
                // if an account id was given. The Total/Parcial label is worked out before the
                // slip is updated.
                var mov = new ZenvaRa.Tesoreria.Shared.Entities.MovimientoTesoreria
                {
                    IdCuenta = request.IdCuentaBancariaTesoreria,
                    Tipo = ZenvaRa.Tesoreria.Shared.Enums.TipoMovimientoTesoreria.Egreso,
                    Monto = montoEfectivo,
                    Moneda = "USD",
                    TasaCambio = 1.0m,
                    MontoBase = montoEfectivo,
                    FechaOperacion = fechaOperacion,
                    BeneficiarioOrdenante = $"Pago de Sueldo - {emp?.NombreCompleto ?? $"Empleado #{recibo.IdEmpleado}"}",
                    Concepto = $"Pago de Sueldo {(recibo.MontoPagado + montoEfectivo >= recibo.NetoCobrar ? "Total" : "Parcial")} - Período {periodo?.CodigoPeriodo}: {request.Observaciones ?? "Pago de sueldo"}",
                    ReferenciaBancaria = $"REC-{recibo.IdRecibo}",
                    EstaConciliado = false,
                    IdUsuario = "1"
                };
                await _tesoreriaRepository.RegistrarMovimientoAsync(mov);
            }
        }

        // Integración Contable: Asiento de PAGO con una línea de crédito por cada transferencia
        if (_finanzasService != null)
        {
            var pagosDetalladosList = request.Pagos;
            // The first positive payment-method id among the items is used as the default;
            // otherwise the Transferencia enum value is used.
            int fPagoGlobal = pagosDetalladosList?.FirstOrDefault(p => p.IdFormaPago > 0)?.IdFormaPago ?? (int)ZenvaRa.Finanzas.Shared.Enums.FormaPago.Transferencia;
            // The debit always goes to the ProvisionSueldos account, whatever account ids the
            // request carries.
            int cPasivoGlobal = (int)ZenvaRa.Finanzas.Shared.Enums.CuentaContable.ProvisionSueldos;
            
            // Línea 1: Débito a Pasivo de Sueldos por Pagar (Cancelación de Pasivo / Ajuste a Devengado)
            var detalles = new List<DetalleMovimiento>
            {
                new DetalleMovimiento
                {
                    IdCuentaFinanciera = cPasivoGlobal,
                    IdFormaPago = fPagoGlobal,
                    TipoLinea = TipoLineaContable.Debito,
                    Monto = montoEfectivo,
                    Moneda = "USD",
                    TasaCambio = 1.0m
                }
            };

            // Líneas N: Crédito a EFECTIVO o BCO_NACIONAL global según el medio de pago real de sus dispersiones
            if (request.Pagos != null && request.Pagos.Count > 0)
            {
                foreach (var p in request.Pagos.Where(pg => pg.IdCuentaBancaria > 0 && pg.Monto > 0))
                {
                    // Items whose payment-method name equals "EFECTIVO", ignoring case, credit the
                    // cash account; all others credit BancoNacional. Each credit uses the same
                    // base-or-face amount as the total above.
                    int cFinanciera = p.FormaPagoNombre.Equals("EFECTIVO", StringComparison.OrdinalIgnoreCase)
                        ? (int)ZenvaRa.Finanzas.Shared.Enums.CuentaContable.Efectivo
                        : (int)ZenvaRa.Finanzas.Shared.Enums.CuentaContable.BancoNacional;
                    
                    // An item's own payment-method id wins; otherwise the default chosen above is
                    // used.
                    int fPago = p.IdFormaPago > 0 ? p.IdFormaPago : fPagoGlobal;

                    detalles.Add(new DetalleMovimiento
                    {
                        IdCuentaFinanciera = cFinanciera,
                        IdFormaPago = fPago,
                        TipoLinea = TipoLineaContable.Credito,
                        Monto = p.MontoBase > 0 ? p.MontoBase : p.Monto,
                        Moneda = "USD",
                        TasaCambio = 1.0m
                    });
                }
            }
            else
            {
                // With no itemized payments, a single BancoNacional credit mirrors the debit, so
                // the entry balances.
                detalles.Add(new DetalleMovimiento
                {
                    IdCuentaFinanciera = (int)ZenvaRa.Finanzas.Shared.Enums.CuentaContable.BancoNacional,
                    IdFormaPago = fPagoGlobal,
                    TipoLinea = TipoLineaContable.Credito,
                    Monto = montoEfectivo,
                    Moneda = "USD",
                    TasaCambio = 1.0m
                });
            }

            // ReferenciaId here is the slip id, not the period id as in the period-level entries.
            var pagoMov = new MovimientoFinanciero
            {
                Fecha = fechaOperacion,
                Descripcion = $"Pago Sueldo {(recibo.MontoPagado + montoEfectivo >= recibo.NetoCobrar ? "Total" : "Parcial")} a {emp?.NombreCompleto ?? $"Empleado #{recibo.IdEmpleado}"} ({periodo?.CodigoPeriodo})",
                TipoMovimiento = TipoMovimientoFinanciero.EgresoIncluyeIva,
                GrupoContable = "PASIVO",
                ModuloOrigen = ModuloOrigen.Nomina,
                ReferenciaId = (int)recibo.IdRecibo,
                MontoTotal = montoEfectivo,
                IdUsuario = 1,
                Detalles = detalles
            };
            await _finanzasService.RegistrarAsync(pagoMov);
        }

        // Aplicar pago y actualizar acumuladores
        recibo.MontoPagado += montoEfectivo;
        // The slip becomes Pagado once the cumulative paid amount reaches its net; partial
        // payments leave it Pendiente.
        if (recibo.MontoPagado >= recibo.NetoCobrar)
        {
            recibo.EstadoPago = EstadoPagoRecibo.Pagado;
        }

        var updatedRecibo = await _repository.UpdateReciboAsync(recibo);

        // Si todos los recibos del periodo están pagados, marcar el periodo como Pagado
        if (periodo != null)
        {
            var recibosPeriodo = await _repository.GetRecibosByPeriodoAsync(periodo.IdPeriodo);
            // The period becomes Pagado when every one of its slips is paid, whatever its current
            // state, including Calculado.
            if (recibosPeriodo.All(r => r.EstadoPago == EstadoPagoRecibo.Pagado))
            {
                periodo.Estado = EstadoPeriodoNomina.Pagado;
                periodo.FechaPagoUtc = DateTime.UtcNow;
                await _repository.UpdatePeriodoAsync(periodo);
            }
        }

        // Returns the slip as saved by the repository.
        return MapToReciboDto(updatedRecibo);
    }

    // ==========================================
    // DTO MAPPERS
    // ==========================================

    private static EmpleadoDto MapToDto(Empleado emp)
    {
        ContratoLaboralDto? cDto = null;
        if (emp.Contrato != null)
        {
            cDto = new ContratoLaboralDto(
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
            cDto
        );
    }

    /// <summary>
    /// cantidadRecibos wins when positive; otherwise the loaded Recibos collection is counted, and
    /// 0 is used if it is null.
    /// </summary>
    private static PeriodoNominaDto MapToPeriodoDto(PeriodoNomina p, int cantidadRecibos = 0)
    {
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
            cantidadRecibos > 0 ? cantidadRecibos : (p.Recibos?.Count ?? 0)
        );
    }

    private static ReciboNominaDto MapToReciboDto(ReciboNomina r)
    {
        var detalles = r.Detalles.Select(d => new DetalleReciboNominaDto(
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
        )).ToList();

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
            detalles,
            r.MontoPagado
        );
    }

    /// <summary>
    /// Posts the period accrual to finance if one is not linked yet. It is idempotent: it returns
    /// without posting when there is no finance service, no period, an existing positive entry id,
    /// or no slips.
    /// </summary>
    private async Task AsegurarDevengoFinanzasAsync(long idPeriodo)
    {
        if (_finanzasService == null) return;

        var periodo = await _repository.GetPeriodoByIdAsync(idPeriodo);
        if (periodo == null || (periodo.IdMovimientoFinanzasDevengo.HasValue && periodo.IdMovimientoFinanzasDevengo > 0)) return;

        var recibos = await _repository.GetRecibosByPeriodoAsync(idPeriodo);
        if (recibos.Count == 0) return;

        // Each amount uses the period snapshot when it is positive and otherwise sums the slips,
        // so a period whose snapshot was never filled still gets amounts.
        var monBruto = periodo.SnapshotTotalBruto > 0 ? periodo.SnapshotTotalBruto : recibos.Sum(r => r.TotalAsignaciones);
        var monDed = periodo.SnapshotTotalDeducciones > 0 ? periodo.SnapshotTotalDeducciones : recibos.Sum(r => r.TotalDeducciones);
        var monAport = periodo.SnapshotTotalAportesPatronales > 0 ? periodo.SnapshotTotalAportesPatronales : recibos.Sum(r => r.TotalAportesPatronales);
        var monNeto = periodo.SnapshotTotalNetoPagar > 0 ? periodo.SnapshotTotalNetoPagar : recibos.Sum(r => r.NetoCobrar);

        // Nothing is posted when both gross and net are zero or negative.
        if (monBruto <= 0 && monNeto <= 0) return;

        int cGastoSueldos = (int)ZenvaRa.Finanzas.Shared.Enums.CuentaContable.GastoSueldos;
        // Deductions, contributions and net are all credited to ProvisionSueldos, and both debits
        // go to GastoSueldos, unlike CerrarPeriodoNominaAsync, which takes its accounts from the
        // request.
        int cPasivoRetenciones = (int)ZenvaRa.Finanzas.Shared.Enums.CuentaContable.ProvisionSueldos;
        int fPagoGlobal = 1;

        // Same date rule as on close: the period end, or today if the period ends later.
        var fechaDevengo = periodo.FechaHasta <= DateTime.Today ? periodo.FechaHasta : DateTime.Today;
        var devengoMov = new MovimientoFinanciero
        {
            Fecha = fechaDevengo.ToUniversalTime(),
            Descripcion = $"Devengo Nómina Período {periodo.CodigoPeriodo}",
            TipoMovimiento = TipoMovimientoFinanciero.Egreso,
            GrupoContable = "GASTO",
            ModuloOrigen = ModuloOrigen.Nomina,
            ReferenciaId = (int)periodo.IdPeriodo,
            MontoTotal = monBruto + monAport,
            IdUsuario = 1,
            Detalles = new List<DetalleMovimiento>()
        };

        // Lines are added only for positive amounts, so zero contributions add neither a debit nor
        // a credit.
        if (monBruto > 0)
        {
            devengoMov.Detalles.Add(new DetalleMovimiento 
            { 
                IdCuentaFinanciera = cGastoSueldos, 
                IdFormaPago = fPagoGlobal,
                TipoLinea = TipoLineaContable.Debito, 
                Monto = monBruto, 
                Moneda = "USD", 
                TasaCambio = 1.0m 
            });
        }

        if (monAport > 0)
        {
            devengoMov.Detalles.Add(new DetalleMovimiento 
            { 
                IdCuentaFinanciera = cGastoSueldos, 
                IdFormaPago = fPagoGlobal,
                TipoLinea = TipoLineaContable.Debito, 
                Monto = monAport, 
                Moneda = "USD", 
                TasaCambio = 1.0m 
            });
        }

        if (monDed > 0)
        {
            devengoMov.Detalles.Add(new DetalleMovimiento 
            { 
                IdCuentaFinanciera = cPasivoRetenciones, 
                IdFormaPago = fPagoGlobal,
                TipoLinea = TipoLineaContable.Credito, 
                Monto = monDed, 
                Moneda = "USD", 
                TasaCambio = 1.0m 
            });
        }

        if (monAport > 0)
        {
            devengoMov.Detalles.Add(new DetalleMovimiento 
            { 
                IdCuentaFinanciera = cPasivoRetenciones, 
                IdFormaPago = fPagoGlobal,
                TipoLinea = TipoLineaContable.Credito, 
                Monto = monAport, 
                Moneda = "USD", 
                TasaCambio = 1.0m 
            });
        }

        if (monNeto > 0)
        {
            devengoMov.Detalles.Add(new DetalleMovimiento 
            { 
                IdCuentaFinanciera = cPasivoRetenciones, 
                IdFormaPago = fPagoGlobal,
                TipoLinea = TipoLineaContable.Credito, 
                Monto = monNeto, 
                Moneda = "USD", 
                TasaCambio = 1.0m 
            });
        }

        // Debits are gross plus contributions and credits are deductions, contributions and net.
        // Example: gross 1000, deductions 150, net 850 give 1000 on each side, so the entry is
        // posted.
        var sumDebs = devengoMov.Detalles.Where(d => d.TipoLinea == TipoLineaContable.Debito).Sum(d => d.Monto);
        var sumCreds = devengoMov.Detalles.Where(d => d.TipoLinea == TipoLineaContable.Credito).Sum(d => d.Monto);

        // An entry whose sides differ by more than 0.01 is not posted and no id is stored. A later
        // call will try again from the same figures.
        if (Math.Abs(sumDebs - sumCreds) <= 0.01m)
        {
            var savedDevengo = await _finanzasService.RegistrarAsync(devengoMov);
            periodo.IdMovimientoFinanzasDevengo = savedDevengo.IdMovimiento;
            await _repository.UpdatePeriodoAsync(periodo);
        }
    }
}
