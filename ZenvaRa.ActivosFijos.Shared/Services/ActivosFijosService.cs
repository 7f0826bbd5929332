/*
 * Records fixed assets and their accounting effects. Each purchase, monthly depreciation run,
 * disposal and sale is posted as a balanced debit/credit movement through the finance service, and
 * the asset side is saved through the repository. Depreciation is a fixed monthly quota: the
 * preview works out each active asset's amount from its history, and the execution reruns that
 * preview, posts one consolidated entry, then writes per-asset history rows that carry that
 * entry's id. Accumulated depreciation, book value, months depreciated and the summary are all
 * sums or counts over those history rows. Wherever a saved record needs a finance movement id, the
 * movement is registered first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenvaRa.ActivosFijos.Shared.Ports;
using ZenvaRa.ActivosFijos.Shared.Entities;
using ZenvaRa.ActivosFijos.Shared.DTOs;
using ZenvaRa.ActivosFijos.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.ActivosFijos.Shared.Services
{
    /// <summary>
    /// Implementación de la lógica de negocio y orquestación de activos fijos.
    /// </summary>
    public class ActivosFijosService : IActivosFijosService
    {
        /// <summary>
        /// Persistence port for categories, assets and depreciation history; every read and write
        /// of this module's own data goes through it.
        /// </summary>
        private readonly IActivosFijosRepository _repository;
        /// <summary>
        /// Finance module entry point; each accounting entry built here is handed to its
        /// RegistrarAsync, whose returned IdMovimiento is stored on the asset or history rows.
        /// </summary>
        private readonly IMovimientoFinancieroService _finanzasService;

        /// <summary>
        /// Both collaborators are injected and kept for the lifetime of the service; no other state
        /// is held between calls.
        /// </summary>
        public ActivosFijosService(
            IActivosFijosRepository repository,
            IMovimientoFinancieroService finanzasService)
        {
            _repository = repository;
            _finanzasService = finanzasService;
        }

        /// <summary>
        /// Copies the request into a new category that is always created active, including the six
        /// account ids that later purchase, depreciation, disposal and sale entries read from the
        /// category.
        /// </summary>
        public async Task<CategoriaActivoFijoDto> CrearCategoriaAsync(CrearCategoriaActivoDto dto, CancellationToken cancellationToken = default)
        {
            var categoria = new CategoriaActivoFijo
            {
                IdEmpresa = dto.IdEmpresa,
                Nombre = dto.Nombre,
                MetodoDepreciacion = dto.MetodoDepreciacion,
                VidaUtilMeses = dto.VidaUtilMeses,
                PorcentajeDepreciacionAnual = dto.PorcentajeDepreciacionAnual,
                Activo = true,
                IdCuentaFinancieraActivo = dto.IdCuentaFinancieraActivo,
                IdCuentaFinancieraDeprecGasto = dto.IdCuentaFinancieraDeprecGasto,
                IdCuentaFinancieraDeprecAcum = dto.IdCuentaFinancieraDeprecAcum,
                IdCuentaFinancieraPerdidaBaja = dto.IdCuentaFinancieraPerdidaBaja,
                IdCuentaFinancieraGananciaVenta = dto.IdCuentaFinancieraGananciaVenta,
                IdCuentaFinancieraPerdidaVenta = dto.IdCuentaFinancieraPerdidaVenta
            };

            var guardada = await _repository.GuardarCategoriaAsync(categoria, cancellationToken);
            return MapCategoriaToDto(guardada);
        }

        /// <summary>
        /// Pass-through query; filtering by company and active flag is left to the repository, and
        /// results are only mapped to DTOs.
        /// </summary>
        public async Task<IReadOnlyList<CategoriaActivoFijoDto>> ObtenerCategoriasAsync(
            Guid? idEmpresa = null, 
            bool soloActivos = true, 
            CancellationToken cancellationToken = default)
        {
            var items = await _repository.ObtenerCategoriasAsync(idEmpresa, soloActivos, cancellationToken);
            return items.Select(MapCategoriaToDto).ToList();
        }

        /// <summary>
        /// The order is validate, load the category, post the purchase entry, then save the asset.
        /// The asset is saved last because it stores the finance movement id returned by the
        /// posting.
        /// </summary>
        public async Task<ActivoFijoDto> RegistrarActivoAsync(RegistrarActivoFijoRequest request, CancellationToken cancellationToken = default)
        {
            // Rejects zero and negative costs before anything is posted, so no finance entry is
            // created for an invalid request.
            if (request.CostoAdquisicion <= 0)
                throw new InvalidOperationException("El costo de adquisición debe ser mayor a cero.");

            if (string.IsNullOrWhiteSpace(request.CodigoPlacaSerial))
                throw new InvalidOperationException("El código de placa o serial es obligatorio.");

            // 1. Obtener configuración contable de la categoría
            var categoria = await _repository.ObtenerCategoriaPorIdAsync(request.IdCategoria, cancellationToken);
            // The category is required because its IdCuentaFinancieraActivo is the debit account
            // of the purchase entry.
            if (categoria == null)
                throw new KeyNotFoundException($"Categoría {request.IdCategoria} no encontrada.");

            // A custom life overrides the category's. If the chosen value is zero or negative it
            // becomes 60, e.g. no custom value and a category life of 0 gives 60 months.
            var vidaUtil = request.MesesVidaUtilPersonalizado ?? categoria.VidaUtilMeses;
            if (vidaUtil <= 0) vidaUtil = 60; // Default 5 años (60 meses)

            // 2. Integración con Finanzas: Asiento Contable automático
            var tipoMovimiento = request.CondicionCompra == CondicionCompra.Contado 
                ? TipoMovimientoFinanciero.EGRESO 
                : TipoMovimientoFinanciero.EGRESO;

            // Two lines with the same amount, debiting the category's asset account and crediting
            // the account the request says was paid from, so the entry balances by construction.
            var lineasContables = new List<DetalleMovimiento>
            {
                // Carga al Activo Fijo (Debe)
                new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = categoria.IdCuentaFinancieraActivo,
                    IdFormaPago = 1,
                    Monto = request.CostoAdquisicion,
                    Moneda = request.MonedaCodigo,
                    TasaCambio = 1m
                },
                // Salida de Caja / Cuentas por Pagar (Haber)
                new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = request.IdCuentaOrigenPago,
                    IdFormaPago = 1,
                    Monto = request.CostoAdquisicion,
                    Moneda = request.MonedaCodigo,
                    TasaCambio = 1m
                }
            };

            var movimientoFinanciero = new MovimientoFinanciero
            {
                IdUsuario = 1,
                Fecha = request.FechaAdquisicion,
                TipoMovimiento = tipoMovimiento,
                ModuloOrigen = ModuloOrigen.ACTIVO_FIJO,
                ReferenciaId = 0,
                Descripcion = $"Adquisición de Activo Fijo: {request.Descripcion} (Placa: {request.CodigoPlacaSerial})",
                Detalles = lineasContables
            };

            // Posted before the asset exists; the returned IdMovimiento is written into
            // IdMovimientoFinanzasCompra below.
            var movFinanzasResultado = await _finanzasService.RegistrarAsync(movimientoFinanciero, cancellationToken);

            // 3. Registrar el Activo Fijo en el Submódulo
            var activo = new ActivoFijo
            {
                IdEmpresa = request.IdEmpresa,
                CodigoPlacaSerial = request.CodigoPlacaSerial,
                Descripcion = request.Descripcion,
                MarcaModelo = request.MarcaModelo,
                IdCategoria = request.IdCategoria,
                FechaAdquisicion = request.FechaAdquisicion,
                CostoAdquisicion = request.CostoAdquisicion,
                ValorResidualEstimado = request.ValorResidualEstimado,
                MonedaCodigo = request.MonedaCodigo,
                MesesVidaUtilTotal = vidaUtil,
                CondicionCompra = request.CondicionCompra,
                IdCuentaOrigenPago = request.IdCuentaOrigenPago,
                Ubicacion = request.Ubicacion,
                CustodioResponsable = request.CustodioResponsable,
                Estado = EstadoActivoFijo.Activo,
                IdMovimientoFinanzasCompra = movFinanzasResultado.IdMovimiento,
                FechaCreacionUtc = DateTime.UtcNow
            };

            // The saved entity, not the local object, is mapped so that repository-assigned values
            // such as IdActivo reach the DTO.
            var guardado = await _repository.GuardarActivoAsync(activo, cancellationToken);
            return MapActivoToDto(guardado);
        }

        /// <summary>
        /// Returns null instead of throwing when the repository finds nothing.
        /// </summary>
        public async Task<ActivoFijoDto?> ObtenerActivoPorIdAsync(long idActivo, CancellationToken cancellationToken = default)
        {
            var activo = await _repository.ObtenerActivoPorIdAsync(idActivo, cancellationToken);
            return activo == null ? null : MapActivoToDto(activo);
        }

        /// <summary>
        /// All three filters are optional and passed straight to the repository.
        /// </summary>
        public async Task<IReadOnlyList<ActivoFijoDto>> ObtenerActivosAsync(
            Guid? idEmpresa = null, 
            long? idCategoria = null, 
            EstadoActivoFijo? estado = null, 
            CancellationToken cancellationToken = default)
        {
            var items = await _repository.ObtenerActivosAsync(idEmpresa, idCategoria, estado, cancellationToken);
            return items.Select(MapActivoToDto).ToList();
        }

        /// <summary>
        /// Computes, without saving anything, the depreciation each active asset would take for the
        /// month containing periodoFecha. EjecutarCierreDepreciacionPeriodoAsync reruns it so the
        /// posted figures match the preview.
        /// </summary>
        public async Task<PrevisualizacionCierreDepreciacionDto> PrevisualizarCierreDepreciacionAsync(DateTime periodoFecha, Guid? idEmpresa = null, CancellationToken cancellationToken = default)
        {
            // Any day in the month maps to its first day, so the 1st and the 28th of a month
            // preview the same period and match the same history rows.
            var periodoNormalizado = new DateTime(periodoFecha.Year, periodoFecha.Month, 1);

            // Only assets in state Activo are considered; fully depreciated, disposed and sold
            // assets never get a line.
            var activos = await _repository.ObtenerActivosAsync(idEmpresa, null, EstadoActivoFijo.Activo, cancellationToken);
            
            var lineas = new List<LineaDepreciacionLoteDto>();

            foreach (var activo in activos)
            {
                // Skips assets whose depreciation starts after the period, e.g. bought on the 20th
                // of March and previewed for March: the start is April 1, so no line.
                var inicioDepreciacion = CalcularInicioDepreciacion(activo.FechaAdquisicion);
                if (inicioDepreciacion > periodoNormalizado) continue;

                // Guards against depreciating an asset twice in one month. Once the execution
                // writes history for a period, a rerun for that period skips those assets.
                bool yaDepreciadoEsteMes = await _repository.ExisteDepreciacionPeriodoAsync(activo.IdActivo, periodoNormalizado, cancellationToken);
                if (yaDepreciadoEsteMes) continue;

                // Prior depreciation is the sum of all history quotas; a null history counts as
                // zero.
                var depreciacionPrevia = activo.HistoricoDepreciaciones?.Sum(h => h.CuotaMensualDepreciada) ?? 0m;
                var valorEnLibrosBase = activo.CostoAdquisicion - depreciacionPrevia;
                // Remaining depreciable amount, floored at zero. Cost 1000 and residual 100 with
                // 899.99 already taken leaves 0.01.
                var valorMaximoDepreciable = Math.Max(0m, activo.CostoAdquisicion - activo.ValorResidualEstimado - depreciacionPrevia);

                if (valorMaximoDepreciable <= 0m) continue;

                // Fixed quota of (cost − residual) / months, rounded to cents away from zero. Cost
                // 1000, residual 100, 7 months gives 900 / 7 = 128.5714… → 128.57; a life of zero
                // yields no quota.
                var cuotaCalculada = activo.MesesVidaUtilTotal > 0 
                    ? Math.Round((activo.CostoAdquisicion - activo.ValorResidualEstimado) / activo.MesesVidaUtilTotal, 2, MidpointRounding.AwayFromZero)
                    : 0m;

                // Caps the quota at what remains. In the 7-month example, seven months of 128.57
                // leave 0.01 still above the residual, so an eighth month takes 0.01 and lands
                // exactly on the residual value of 100.
                var cuotaFinalMes = Math.Min(cuotaCalculada, valorMaximoDepreciable);
                if (cuotaFinalMes <= 0m) continue;

                // Book value here is cost minus prior depreciation without a floor, and the
                // execution compares it with the residual value to decide full depreciation.
                var nuevoValorEnLibros = valorEnLibrosBase - cuotaFinalMes;

                // Without a loaded category the line is labelled "General" and uses the two
                // fallback account constants declared below.
                var categoria = activo.Categoria;
                lineas.Add(new LineaDepreciacionLoteDto(
                    IdActivo: activo.IdActivo,
                    CodigoPlacaSerial: activo.CodigoPlacaSerial,
                    Descripcion: activo.Descripcion,
                    Categoria: categoria?.Nombre ?? "General",
                    CostoAdquisicion: activo.CostoAdquisicion,
                    DepreciacionPrevia: depreciacionPrevia,
                    ValorEnLibrosPrevio: valorEnLibrosBase,
                    CuotaDepreciacionMes: cuotaFinalMes,
                    NuevoValorEnLibros: nuevoValorEnLibros,
                    IdCuentaGasto: categoria?.IdCuentaFinancieraDeprecGasto ?? FinanzasCuentasGastoDef,
                    IdCuentaDeprecAcum: categoria?.IdCuentaFinancieraDeprecAcum ?? FinanzasCuentasAcumDef
                ));
            }

            // Totals are derived from the lines themselves, so the count and amount always agree
            // with the detail.
            return new PrevisualizacionCierreDepreciacionDto(
                PeriodoFecha: periodoNormalizado,
                TotalActivosADepreciar: lineas.Count,
                TotalMontoDepreciacion: lineas.Sum(l => l.CuotaDepreciacionMes),
                Lineas: lineas
            );
        }

        /// <summary>
        /// Fallback expense and accumulated-depreciation accounts, used only when an asset in the
        /// preview has no Categoria loaded.
        /// </summary>
        private const int FinanzasCuentasGastoDef = 501;
        private const int FinanzasCuentasAcumDef = 159;

        /// <summary>
        /// Runs the preview again, posts one consolidated finance entry, writes a history row per
        /// line linked to that entry, then marks assets that reached their residual value. The
        /// entry is posted before the history so each row can carry its IdMovimiento.
        /// </summary>
        public async Task<ResultadoCierreDepreciacionDto> EjecutarCierreDepreciacionPeriodoAsync(EjecutarCierreDepreciacionRequest request, CancellationToken cancellationToken = default)
        {
            // Recomputing rather than accepting figures from the caller means the posted amounts
            // reflect the repository's data at execution time.
            var previsualizacion = await PrevisualizarCierreDepreciacionAsync(request.PeriodoFecha, request.IdEmpresa, cancellationToken);
            
            // With nothing to depreciate, no finance entry is posted and the result carries zero
            // counts and a null movement id.
            if (!previsualizacion.Lineas.Any())
                return new ResultadoCierreDepreciacionDto(previsualizacion.PeriodoFecha, 0, 0m, null);

            // 1. Agrupar líneas por cuenta de gasto y acumulado para armar el comprobante contable dinámico
            var detallesContables = new List<DetalleMovimiento>();
            // One debit/credit pair per distinct expense account, accumulated account and asset
            // currency, so assets that share accounts and currency are posted as a single summed
            // amount. Each pair is balanced on its own, so the whole entry balances.
            var monedaPorActivo = (await _repository.ObtenerActivosAsync(request.IdEmpresa, null, EstadoActivoFijo.Activo, cancellationToken))
                .ToDictionary(a => a.IdActivo, a => a.MonedaCodigo);
            // Currency is looked up per asset from a second query with the same company and state
            // filters as the preview. Lines sharing expense account, accumulated account and
            // currency are summed into one group; each group then yields one debit and one credit
            // of equal amount.
            var lineasAgrupadas = previsualizacion.Lineas.GroupBy(l => new { l.IdCuentaGasto, l.IdCuentaDeprecAcum, Moneda = monedaPorActivo[l.IdActivo] });

            foreach (var grupo in lineasAgrupadas)
            {
                // E.g. two assets with quotas 128.57 and 50.00 sharing accounts and currency give
                // a single debit and credit of 178.57.
                var montoDebeGrupo = grupo.Sum(x => x.CuotaDepreciacionMes);
                detallesContables.Add(new DetalleMovimiento 
                { 
                    TipoLinea = TipoLineaContable.DEBE, 
                    IdCuentaFinanciera = grupo.Key.IdCuentaGasto,
                    IdFormaPago = 1,
                    Monto = montoDebeGrupo,
                    Moneda = grupo.Key.Moneda,
                    TasaCambio = 1m
                });
                detallesContables.Add(new DetalleMovimiento 
                { 
                    TipoLinea = TipoLineaContable.HABER, 
                    IdCuentaFinanciera = grupo.Key.IdCuentaDeprecAcum,
                    IdFormaPago = 1,
                    Monto = montoDebeGrupo,
                    Moneda = grupo.Key.Moneda,
                    TasaCambio = 1m
                });
            }

            // 2. Registrar Asiento Contable en el modulo de Finanzas (Comprobante Consolidado de Depreciación)
            var movimientoFinanciero = new MovimientoFinanciero
            {
                IdUsuario = 1,
                Fecha = previsualizacion.PeriodoFecha,
                TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                ModuloOrigen = ModuloOrigen.ACTIVO_FIJO,
                ReferenciaId = 0,
                Descripcion = $"Cierre Depreciación Período {previsualizacion.PeriodoFecha:yyyy-MM} ({previsualizacion.TotalActivosADepreciar} activos)",
                Detalles = detallesContables
            };

            // Registered before the history rows because each row stores this movement id as its
            // audit link.
            var movFinanzasResultado = await _finanzasService.RegistrarAsync(movimientoFinanciero, cancellationToken);

            // 3. Generar el histórico auditable por cada activo en el submódulo
            var historicosCreados = new List<HistoricoDepreciacion>();
            // One history row per preview line, not per group, so each asset keeps its own quota
            // and cut-off values.
            foreach (var linea in previsualizacion.Lineas)
            {
                historicosCreados.Add(new HistoricoDepreciacion
                {
                    IdActivo = linea.IdActivo,
                    PeriodoFecha = previsualizacion.PeriodoFecha,
                    CuotaMensualDepreciada = linea.CuotaDepreciacionMes,
                    DepreciacionAcumuladaCorte = linea.DepreciacionPrevia + linea.CuotaDepreciacionMes,
                    ValorEnLibrosCorte = linea.NuevoValorEnLibros,
                    FechaEjecucionUtc = DateTime.UtcNow,
                    IdMovimientoFinanzasAsiento = movFinanzasResultado.IdMovimiento
                });
            }

            // Once saved, these rows make ExisteDepreciacionPeriodoAsync true for the period and
            // raise the prior depreciation seen by every later calculation.
            await _repository.RegistrarDepreciacionesLoteAsync(historicosCreados, cancellationToken);

            // 4. Verificar activos totalmente depreciados y cambiar estado
            foreach (var linea in previsualizacion.Lineas)
            {
                // Each asset is reloaded so the state change is applied to the repository's
                // current entity.
                var act = await _repository.ObtenerActivoPorIdAsync(linea.IdActivo, cancellationToken);
                // The state flips when the new book value reaches the residual value. In the
                // 7-month example, 100.01 after month seven stays Activo and 100.00 after month
                // eight becomes TotalmenteDepreciado, which also drops it from later previews.
                if (act != null && linea.NuevoValorEnLibros <= act.ValorResidualEstimado)
                {
                    act.Estado = EstadoActivoFijo.TotalmenteDepreciado;
                    await _repository.ActualizarActivoAsync(act, cancellationToken);
                }
            }

            return new ResultadoCierreDepreciacionDto(
                previsualizacion.PeriodoFecha,
                previsualizacion.TotalActivosADepreciar,
                previsualizacion.TotalMontoDepreciacion,
                movFinanzasResultado.IdMovimiento
            );
        }

        /// <summary>
        /// Retires an asset without a sale. It posts an entry that reverses accumulated
        /// depreciation, expenses the remaining book value as a loss and credits the full cost out
        /// of the asset account, then marks the asset DadoDeBaja.
        /// </summary>
        public async Task<ActivoFijoDto> DarDeBajaSinVentaAsync(DarDeBajaActivoRequest request, CancellationToken cancellationToken = default)
        {
            var activo = await _repository.ObtenerActivoPorIdAsync(request.IdActivo, cancellationToken);
            if (activo == null)
                throw new KeyNotFoundException($"Activo {request.IdActivo} no encontrado.");

            // Assets already disposed or sold are refused; fully depreciated assets may still be
            // disposed.
            if (activo.Estado == EstadoActivoFijo.DadoDeBaja || activo.Estado == EstadoActivoFijo.Vendido)
                throw new InvalidOperationException($"El activo ya se encuentra {activo.Estado}.");

            // Uses the loaded category if present, otherwise fetches it by IdCategoria, because
            // its accounts are needed for every line of the entry.
            var categoria = activo.Categoria ?? await _repository.ObtenerCategoriaPorIdAsync(activo.IdCategoria, cancellationToken);
            if (categoria == null)
                throw new InvalidOperationException("Categoría contable del activo no encontrada.");

            var depreciacionPrevia = activo.HistoricoDepreciaciones?.Sum(h => h.CuotaMensualDepreciada) ?? 0m;
            // Book value floored at zero. Cost 1000 with 300 depreciated gives 700.
            var valorLibroActual = Math.Max(0m, activo.CostoAdquisicion - depreciacionPrevia);

            // Generar asiento contable de baja
            var lineas = new List<DetalleMovimiento>();
            
            // Reversar la depreciación acumulada
            if (depreciacionPrevia > 0)
            {
                lineas.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = categoria.IdCuentaFinancieraDeprecAcum,
                    IdFormaPago = 1,
                    Monto = depreciacionPrevia,
                    Moneda = activo.MonedaCodigo,
                    TasaCambio = 1m
                });
            }
            
            // Registrar como pérdida el valor en libros pendiente
            if (valorLibroActual > 0)
            {
                lineas.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = categoria.IdCuentaFinancieraPerdidaBaja,
                    IdFormaPago = 1,
                    Monto = valorLibroActual,
                    Moneda = activo.MonedaCodigo,
                    TasaCambio = 1m
                });
            }

            // The asset account is credited with the full cost. In the example, debits of 300
            // accumulated and 700 loss equal the 1000 credit whenever prior depreciation does not
            // exceed cost.
            lineas.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = categoria.IdCuentaFinancieraActivo,
                IdFormaPago = 1,
                Monto = activo.CostoAdquisicion,
                Moneda = activo.MonedaCodigo,
                TasaCambio = 1m
            });

            var movimientoFinanciero = new MovimientoFinanciero
            {
                IdUsuario = 1,
                Fecha = request.FechaBaja,
                TipoMovimiento = TipoMovimientoFinanciero.EGRESO,
                ModuloOrigen = ModuloOrigen.ACTIVO_FIJO,
                ReferenciaId = (int)activo.IdActivo,
                Descripcion = $"Baja por {request.Motivo}: {activo.Descripcion} (Placa: {activo.CodigoPlacaSerial}). {request.Justificacion}",
                Detalles = lineas
            };

            var movFinanzasResultado = await _finanzasService.RegistrarAsync(movimientoFinanciero, cancellationToken);

            // The state and the link to the disposal movement are set only after the entry posts,
            // so a failed posting leaves the asset unchanged.
            activo.Estado = EstadoActivoFijo.DadoDeBaja;
            activo.IdMovimientoFinanzasBaja = movFinanzasResultado.IdMovimiento;
            activo.FechaModificacionUtc = DateTime.UtcNow;

            var actualizado = await _repository.ActualizarActivoAsync(activo, cancellationToken);
            return MapActivoToDto(actualizado);
        }

        /// <summary>
        /// Sells an asset by debiting the collection account with the price, reversing accumulated
        /// depreciation, crediting the full cost, and balancing with a gain or a loss for the
        /// difference between price and book value. It then marks the asset Vendido.
        /// </summary>
        public async Task<ActivoFijoDto> VenderActivoAsync(VenderActivoRequest request, CancellationToken cancellationToken = default)
        {
            var activo = await _repository.ObtenerActivoPorIdAsync(request.IdActivo, cancellationToken);
            if (activo == null)
                throw new KeyNotFoundException($"Activo {request.IdActivo} no encontrado.");

            if (activo.Estado == EstadoActivoFijo.DadoDeBaja || activo.Estado == EstadoActivoFijo.Vendido)
                throw new InvalidOperationException($"El activo ya se encuentra {activo.Estado}.");

            var categoria = activo.Categoria ?? await _repository.ObtenerCategoriaPorIdAsync(activo.IdCategoria, cancellationToken);
            if (categoria == null)
                throw new InvalidOperationException("Categoría contable no encontrada.");

            var depreciacionPrevia = activo.HistoricoDepreciaciones?.Sum(h => h.CuotaMensualDepreciada) ?? 0m;
            var valorLibroActual = Math.Max(0m, activo.CostoAdquisicion - depreciacionPrevia);
            // Positive means a gain and negative a loss. Cost 1000, 300 depreciated, book 700:
            // price 800 gives +100 and price 500 gives −200.
            var diferencia = request.PrecioVenta - valorLibroActual;

            // The collection line always uses the asset's currency, like every other line of this
            // entry.
            var lineas = new List<DetalleMovimiento>
            {
                // Debe: Caja o Banco
                new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = request.IdCuentaBancariaCobro,
                    IdFormaPago = 1,
                    Monto = request.PrecioVenta,
                    Moneda = activo.MonedaCodigo,
                    TasaCambio = 1m
                }
            };

            // Debe: Depreciación Acumulada
            if (depreciacionPrevia > 0)
            {
                lineas.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = categoria.IdCuentaFinancieraDeprecAcum,
                    IdFormaPago = 1,
                    Monto = depreciacionPrevia,
                    Moneda = activo.MonedaCodigo,
                    TasaCambio = 1m
                });
            }

            // Haber: Activo Fijo (Costo Total)
            lineas.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = categoria.IdCuentaFinancieraActivo,
                IdFormaPago = 1,
                Monto = activo.CostoAdquisicion,
                Moneda = activo.MonedaCodigo,
                TasaCambio = 1m
            });

            // Diferencia: Ganancia o Pérdida
            if (diferencia > 0)
            {
                // With a gain, debits of 800 cash and 300 accumulated equal credits of 1000 cost
                // and 100 gain.
                lineas.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.HABER,
                    IdCuentaFinanciera = categoria.IdCuentaFinancieraGananciaVenta,
                    IdFormaPago = 1,
                    Monto = diferencia,
                    Moneda = activo.MonedaCodigo,
                    TasaCambio = 1m
                });
            }
            else if (diferencia < 0)
            {
                // With a loss, the absolute value is debited: 500 cash plus 300 accumulated plus
                // 200 loss equal the 1000 credit. When the difference is exactly zero, neither
                // branch adds a line.
                lineas.Add(new DetalleMovimiento
                {
                    TipoLinea = TipoLineaContable.DEBE,
                    IdCuentaFinanciera = categoria.IdCuentaFinancieraPerdidaVenta,
                    IdFormaPago = 1,
                    Monto = Math.Abs(diferencia),
                    Moneda = activo.MonedaCodigo,
                    TasaCambio = 1m
                });
            }

            var movimientoFinanciero = new MovimientoFinanciero
            {
                IdUsuario = 1,
                Fecha = request.FechaVenta,
                TipoMovimiento = TipoMovimientoFinanciero.INGRESO,
                ModuloOrigen = ModuloOrigen.ACTIVO_FIJO,
                ReferenciaId = (int)activo.IdActivo,
                Descripcion = $"Venta de Activo Fijo: {activo.Descripcion} (Factura: {request.NumeroFacturaComprobante})",
                Detalles = lineas
            };

            // The sale movement id is stored in the same IdMovimientoFinanzasBaja field the
            // disposal uses.
            var movFinanzasResultado = await _finanzasService.RegistrarAsync(movimientoFinanciero, cancellationToken);

            activo.Estado = EstadoActivoFijo.Vendido;
            activo.IdMovimientoFinanzasBaja = movFinanzasResultado.IdMovimiento;
            activo.FechaModificacionUtc = DateTime.UtcNow;

            var actualizado = await _repository.ActualizarActivoAsync(activo, cancellationToken);
            return MapActivoToDto(actualizado);
        }

        /// <summary>
        /// Aggregates over assets in every state, so disposed and sold assets still count in total
        /// cost and accumulated depreciation.
        /// </summary>
        public async Task<ResumenActivosFijosDto> ObtenerResumenAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
        {
            var activos = await _repository.ObtenerActivosAsync(idEmpresa, null, estado: null, cancellationToken);

            var totalCosto = activos.Sum(a => a.CostoAdquisicion);
            decimal depreciacionAcumulada = 0m;
            int totalDepreciados = 0;
            decimal gastoMensualEstimado = 0m;

            foreach (var a in activos)
            {
                var dep = a.HistoricoDepreciaciones?.Sum(h => h.CuotaMensualDepreciada) ?? 0m;
                depreciacionAcumulada += dep;

                // An asset counts as fully depreciated if flagged so or if its book value is at or
                // below residual, which can include sold or disposed assets with enough history.
                if (a.Estado == EstadoActivoFijo.TotalmenteDepreciado || (a.CostoAdquisicion - dep) <= a.ValorResidualEstimado)
                {
                    totalDepreciados++;
                }
                else if (a.Estado == EstadoActivoFijo.Activo)
                {
                    // The projected monthly expense includes only Activo assets not yet at
                    // residual, and it uses the unrounded quota, e.g. 900 / 7 = 128.5714… rather
                    // than the 128.57 the preview would post.
                    var cuota = a.MesesVidaUtilTotal > 0 ? (a.CostoAdquisicion - a.ValorResidualEstimado) / a.MesesVidaUtilTotal : 0m;
                    gastoMensualEstimado += cuota;
                }
            }

            // Net book value is floored at zero for the whole portfolio, not per asset.
            var valorNetoLibros = Math.Max(0m, totalCosto - depreciacionAcumulada);

            return new ResumenActivosFijosDto(
                TotalActivosCount: activos.Count,
                ValorTotalAdquisicion: totalCosto,
                DepreciacionTotalAcumulada: depreciacionAcumulada,
                ValorTotalEnLibros: valorNetoLibros,
                DepreciacionProyectadaMes: gastoMensualEstimado,
                ActivosTotalmenteDepreciadosCount: totalDepreciados
            );
        }

        #region Mappers y Helpers

        /// <summary>
        /// Acquisitions on days 1 to 15 depreciate from the first of their own month, later days
        /// from the first of the next. For example, 15 March starts on 1 March and 16 December
        /// starts on 1 January of the next year.
        /// </summary>
        private static DateTime CalcularInicioDepreciacion(DateTime fechaAdquisicion)
        {
            // Si se adquiere hasta el día 15, deprecia desde ese mes; de lo contrario, desde el mes siguiente
            return fechaAdquisicion.Day <= 15
                ? new DateTime(fechaAdquisicion.Year, fechaAdquisicion.Month, 1)
                : new DateTime(fechaAdquisicion.Year, fechaAdquisicion.Month, 1).AddMonths(1);
        }

        private static CategoriaActivoFijoDto MapCategoriaToDto(CategoriaActivoFijo c)
        {
            return new CategoriaActivoFijoDto(
                c.IdCategoria,
                c.IdEmpresa,
                c.Nombre,
                c.MetodoDepreciacion,
                c.VidaUtilMeses,
                c.PorcentajeDepreciacionAnual,
                c.Activo,
                c.IdCuentaFinancieraActivo,
                c.IdCuentaFinancieraDeprecGasto,
                c.IdCuentaFinancieraDeprecAcum,
                c.IdCuentaFinancieraPerdidaBaja,
                c.IdCuentaFinancieraGananciaVenta,
                c.IdCuentaFinancieraPerdidaVenta
            );
        }

        /// <summary>
        /// Derives accumulated depreciation, book value and months depreciated from the history
        /// rows, so these DTO fields are never read from stored columns.
        /// </summary>
        private static ActivoFijoDto MapActivoToDto(ActivoFijo a)
        {
            // History is listed newest period first; a null collection becomes an empty list
            // rather than null.
            var historicos = a.HistoricoDepreciaciones?.OrderByDescending(h => h.PeriodoFecha).Select(h => new HistoricoDepreciacionDto(
                h.IdDepreciacion,
                h.IdActivo,
                h.PeriodoFecha,
                h.CuotaMensualDepreciada,
                h.DepreciacionAcumuladaCorte,
                h.ValorEnLibrosCorte,
                h.FechaEjecucionUtc,
                h.IdMovimientoFinanzasAsiento
            )).ToList() ?? new List<HistoricoDepreciacionDto>();

            // Book value here is cost minus the history sum floored at zero, and it is not limited
            // to the residual value.
            var depreciacionAcumulada = a.HistoricoDepreciaciones?.Sum(h => h.CuotaMensualDepreciada) ?? 0m;
            var valorEnLibrosActual = Math.Max(0m, a.CostoAdquisicion - depreciacionAcumulada);
            // Months depreciated is the number of history rows, so a final partial month such as
            // the 0.01 top-up counts as a full month.
            var totalAplicaciones = a.HistoricoDepreciaciones?.Count ?? 0;

            return new ActivoFijoDto(
                IdActivo: a.IdActivo,
                IdEmpresa: a.IdEmpresa,
                CodigoPlacaSerial: a.CodigoPlacaSerial,
                Descripcion: a.Descripcion,
                MarcaModelo: a.MarcaModelo,
                IdCategoria: a.IdCategoria,
                NombreCategoria: a.Categoria?.Nombre ?? "General",
                FechaAdquisicion: a.FechaAdquisicion,
                CostoAdquisicion: a.CostoAdquisicion,
                ValorResidualEstimado: a.ValorResidualEstimado,
                DepreciacionAcumulada: depreciacionAcumulada,
                ValorNetoEnLibros: valorEnLibrosActual,
                MesesVidaUtilTotal: a.MesesVidaUtilTotal,
                MesesDepreciados: totalAplicaciones,
                MonedaCodigo: a.MonedaCodigo,
                CondicionCompra: a.CondicionCompra,
                IdCuentaOrigenPago: a.IdCuentaOrigenPago,
                Ubicacion: a.Ubicacion,
                CustodioResponsable: a.CustodioResponsable,
                Estado: a.Estado,
                IdMovimientoFinanzasCompra: a.IdMovimientoFinanzasCompra,
                IdMovimientoFinanzasBaja: a.IdMovimientoFinanzasBaja,
                FechaCreacionUtc: a.FechaCreacionUtc,
                Historico: historicos
            );
        }

        #endregion
    }
}
