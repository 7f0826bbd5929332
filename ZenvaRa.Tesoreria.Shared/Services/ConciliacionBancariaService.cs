/*
 * Imports bank statements, lists statements and their lines, and links statement lines to treasury
 * movements, either automatically or by hand. Accounts and movements are read through the treasury
 * repository, while statements and links are stored through the reconciliation repository. A
 * statement must be imported before auto-matching, which reads its stored date range and its
 * pending lines. The class keeps no state beyond the two injected repositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tesoreria.Shared.Services;

public class ConciliacionBancariaService : IConciliacionBancariaService
{
    private readonly IConciliacionRepository _conciliacionRepo;
    private readonly ITesoreriaRepository _tesoreriaRepo;

    public ConciliacionBancariaService(
        IConciliacionRepository conciliacionRepo,
        ITesoreriaRepository tesoreriaRepo)
    {
        _conciliacionRepo = conciliacionRepo;
        _tesoreriaRepo = tesoreriaRepo;
    }

    public async Task<ExtractoBancarioDto> ImportarExtractoAsync(
        ImportarExtractoRequest request,
        CancellationToken cancellationToken = default)
    {
        // Rejects an empty import before any repository call, which also keeps Min and Max below
        // from running on an empty sequence.
        if (request.Lineas == null || request.Lineas.Count == 0)
        {
            throw new InvalidOperationException("El extracto no contiene líneas para importar.");
        }

        // An unknown account stops the import, and the account's Banco value becomes the name
        // shown in the returned DTO.
        var cuenta = await _tesoreriaRepo.ObtenerCuentaPorIdAsync(request.IdCuenta, cancellationToken)
                     ?? throw new KeyNotFoundException($"Cuenta {request.IdCuenta} no encontrada.");

        // Lines are split by EsCredito, so credit lines of 100 and 60 with a debit line of 40 give
        // TotalCreditos 160, TotalDebitos 40 and TotalLineas 3.
        var totalCreditos = request.Lineas.Where(l => l.EsCredito).Sum(l => l.Monto);
        var totalDebitos = request.Lineas.Where(l => !l.EsCredito).Sum(l => l.Monto);
        // The earliest and latest operation dates form the statement's range, which auto-matching
        // later widens to find candidate movements.
        var fechaDesde = request.Lineas.Min(l => l.FechaOperacion);
        var fechaHasta = request.Lineas.Max(l => l.FechaOperacion);

        // A new statement starts with zero reconciled lines, state Pendiente, and every line
        // marked as not reconciled.
        var extracto = new ExtractoBancario
        {
            IdCuenta = request.IdCuenta,
            FechaImportacionUtc = DateTime.UtcNow,
            NombreArchivo = request.NombreArchivo,
            FechaDesde = fechaDesde,
            FechaHasta = fechaHasta,
            TotalCreditos = totalCreditos,
            TotalDebitos = totalDebitos,
            TotalLineas = request.Lineas.Count,
            LineasConciliadas = 0,
            Estado = EstadoExtracto.Pendiente,
            Lineas = request.Lineas.Select(l => new LineaExtracto
            {
                FechaOperacion = l.FechaOperacion,
                DescripcionConcepto = l.DescripcionConcepto,
                ReferenciaDocumento = l.ReferenciaDocumento,
                Monto = l.Monto,
                EsCredito = l.EsCredito,
                EstaConciliada = false
            }).ToList()
        };

        var saved = await _conciliacionRepo.CrearExtractoAsync(extracto, cancellationToken);
        // The entity returned by the repository is mapped, so identifiers it assigns reach the
        // caller.
        return MapExtractoToDto(saved, cuenta.Banco);
    }

    public async Task<IReadOnlyList<ExtractoBancarioDto>> ObtenerExtractosPorCuentaAsync(
        long idCuenta,
        CancellationToken cancellationToken = default)
    {
        var cuenta = await _tesoreriaRepo.ObtenerCuentaPorIdAsync(idCuenta, cancellationToken);
        // A missing account does not throw here: for id 42 the label falls back to "Cuenta #42".
        var nombreCuenta = cuenta?.Banco ?? $"Cuenta #{idCuenta}";

        var extractos = await _conciliacionRepo.ObtenerExtractosPorCuentaAsync(idCuenta, cancellationToken);
        return extractos.Select(e => MapExtractoToDto(e, nombreCuenta)).ToList();
    }

    public async Task<IReadOnlyList<LineaExtractoDto>> ObtenerLineasExtractoAsync(
        long idExtracto,
        bool? soloPendientes = null,
        CancellationToken cancellationToken = default)
    {
        // The optional pending-only filter is passed to the repository unchanged.
        var lineas = await _conciliacionRepo.ObtenerLineasExtractoAsync(idExtracto, soloPendientes, cancellationToken);
        return lineas.Select(MapLineaToDto).ToList();
    }

    public async Task<ResultadoConciliacionDto> AutoConciliarPorReferenciaYMontoAsync(
        long idExtracto,
        CancellationToken cancellationToken = default)
    {
        // Auto-matches pending statement lines against treasury movements and reports how many
        // were linked; an unknown statement throws.
        var extracto = await _conciliacionRepo.ObtenerExtractoPorIdAsync(idExtracto, cancellationToken)
                       ?? throw new KeyNotFoundException($"Extracto {idExtracto} no encontrado.");

        var lineasPendientes = await _conciliacionRepo.ObtenerLineasExtractoAsync(idExtracto, true, cancellationToken);
        // The search window extends five days past each end of the statement, so a range of the
        // 10th to the 20th fetches movements from the 5th to the 25th.
        var movimientos = await _tesoreriaRepo.ObtenerMovimientosAsync(
            idCuenta: extracto.IdCuenta,
            desde: extracto.FechaDesde.AddDays(-5), // Tolerancia de 5 días
            hasta: extracto.FechaHasta.AddDays(5),
            true,
            cancellationToken: cancellationToken);

        var conciliadas = 0;
        // This working copy shrinks as matches are taken, and each line takes the first candidate
        // in list order.
        var movsDisponibles = movimientos.ToList();

        foreach (var linea in lineasPendientes)
        {
            // Buscar match por referencia documento
            var match = movsDisponibles.FirstOrDefault(m =>
                !string.IsNullOrWhiteSpace(linea.ReferenciaDocumento) &&
                !string.IsNullOrWhiteSpace(m.ReferenciaBancaria) &&
                string.Equals(linea.ReferenciaDocumento.Trim(), m.ReferenciaBancaria.Trim(), StringComparison.OrdinalIgnoreCase) &&
                linea.Monto == m.Monto);

            // Si no hay match por referencia, buscar por monto + misma fecha
            if (match == null)
            {
                // The fallback ignores references and needs an equal amount on the same calendar
                // date, with the time of day dropped.
                match = movsDisponibles.FirstOrDefault(m =>
                    linea.Monto == m.Monto &&
                    linea.FechaOperacion.Date == m.FechaOperacion.Date);
            }

            if (match != null)
            {
                // The counter rises for every match found, whatever bool the repository returns.
                await _conciliacionRepo.VincularConciliacionAsync(linea.IdLinea, match.IdMovimientoTesoreria, cancellationToken);
                // Removing the matched movement stops a second statement line from linking to it
                // in this run.
                movsDisponibles.Remove(match);
                conciliadas++;
            }
        }

        // Totals cover only the lines that were pending when the run began, not every line of the
        // statement.
        return new ResultadoConciliacionDto(
            Exitoso: true,
            TotalLineas: lineasPendientes.Count,
            LineasConciliadasAutomaticamente: conciliadas,
            LineasPendientes: lineasPendientes.Count - conciliadas,
            Mensaje: $"Se conciliarion exitosamente {conciliadas} de {lineasPendientes.Count} líneas.");
    }

    /// <summary>
    /// Links the given line and movement directly, with no amount or date check in this layer.
    /// </summary>
    public Task<bool> ConciliarManualmenteAsync(long idLineaExtracto, long idMovimientoTesoreria, CancellationToken cancellationToken = default)
    {
        return _conciliacionRepo.VincularConciliacionAsync(idLineaExtracto, idMovimientoTesoreria, cancellationToken);
    }

    public Task<bool> DesconciliarAsync(long idLineaExtracto, CancellationToken cancellationToken = default)
    {
        return _conciliacionRepo.DesvincularConciliacionAsync(idLineaExtracto, cancellationToken);
    }

    /// <summary>
    /// The account name is passed in separately because the entity carries only IdCuenta.
    /// </summary>
    private static ExtractoBancarioDto MapExtractoToDto(ExtractoBancario e, string nombreCuenta)
    {
        return new ExtractoBancarioDto(
            IdExtracto: e.IdExtracto,
            IdCuenta: e.IdCuenta,
            NombreCuenta: nombreCuenta,
            FechaImportacionUtc: e.FechaImportacionUtc,
            NombreArchivo: e.NombreArchivo,
            FechaDesde: e.FechaDesde,
            FechaHasta: e.FechaHasta,
            TotalCreditos: e.TotalCreditos,
            TotalDebitos: e.TotalDebitos,
            TotalLineas: e.TotalLineas,
            LineasConciliadas: e.LineasConciliadas,
            Estado: e.Estado);
    }

    private static LineaExtractoDto MapLineaToDto(LineaExtracto l)
    {
        return new LineaExtractoDto(
            IdLinea: l.IdLinea,
            IdExtracto: l.IdExtracto,
            FechaOperacion: l.FechaOperacion,
            DescripcionConcepto: l.DescripcionConcepto,
            ReferenciaDocumento: l.ReferenciaDocumento,
            Monto: l.Monto,
            EsCredito: l.EsCredito,
            EstaConciliada: l.EstaConciliada,
            IdMovimientoTesoreriaMatch: l.IdMovimientoTesoreriaMatch);
    }
}
