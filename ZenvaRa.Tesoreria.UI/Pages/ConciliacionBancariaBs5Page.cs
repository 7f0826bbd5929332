/*
 * Drives a Blazor bank-reconciliation screen: it loads the active accounts, selects the first one
 * and fills that account's statements, system movements and the lines of its first statement. The
 * account and statement selectors reload those lists from the services. Auto-reconciliation and
 * Excel import both finish by calling CargarDatosCuentaAsync again so the view reflects the new
 * state. Success and failure messages are written to the alert fields through MostrarNotificacion.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using ClosedXML.Excel;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tesoreria.UI.Pages;

public partial class ConciliacionBancariaBs5Page : ComponentBase
{
    private List<CuentaBancariaDto> _cuentas = new();
    private List<ExtractoBancarioDto> _extractos = new();
    private List<LineaExtractoDto> _lineasExtracto = new();
    private List<MovimientoTesoreriaDto> _movimientosSistema = new();

    /// <summary>
    /// Stays 0 when no active account exists, and later calls still pass that 0 to the services.
    /// </summary>
    private long _cuentaSeleccionadaId;
    private long _extractoSeleccionadoId;
    /// <summary>
    /// Set only for the duration of AutoConciliarAsync and reset in its finally block, even when
    /// the call throws.
    /// </summary>
    private bool _procesandoAutoConciliar;
    
    /// <summary>
    /// Null until the first notification, and each call to MostrarNotificacion overwrites it.
    /// </summary>
    private string? _mensajeAlerta;
    private string _tipoAlerta = "success"; // success, error, info

    // Calculo de % de conciliacion
    private double PorcentajeConciliado => _lineasExtracto.Any() ? (double)_lineasExtracto.Count(l => l.EstaConciliada) / _lineasExtracto.Count * 100 : 0;

    /// <summary>
    /// An exception thrown while fetching the accounts is not caught here. Only the per-account
    /// load below catches its own errors.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var cuentasResult = await TesoreriaService.ObtenerCuentasAsync(soloActivas: true);
        _cuentas = cuentasResult.ToList();

        if (_cuentas.Any())
        {
            _cuentaSeleccionadaId = _cuentas.First().IdCuenta;
            await CargarDatosCuentaAsync(_cuentaSeleccionadaId);
        }
    }

    /// <summary>
    /// Input that does not parse as a long is ignored, so the previously loaded data stays on
    /// screen.
    /// </summary>
    private async Task OnCuentaSeleccionadaChanged(ChangeEventArgs e)
    {
        if (long.TryParse(e.Value?.ToString(), out long val))
        {
            _cuentaSeleccionadaId = val;
            await CargarDatosCuentaAsync(val);
        }
    }

    private async Task OnExtractoSeleccionadoChanged(ChangeEventArgs e)
    {
        if (long.TryParse(e.Value?.ToString(), out long val))
        {
            _extractoSeleccionadoId = val;
            // An id of 0 or less clears the lines without calling the service.
            if (val > 0)
            {
                var lineasResult = await ConciliacionService.ObtenerLineasExtractoAsync(val);
                _lineasExtracto = lineasResult.ToList();
            }
            else
            {
                _lineasExtracto.Clear();
            }
        }
    }

    /// <summary>
    /// Replaces the statements and movements, then selects the first statement returned. Because of
    /// this, any earlier statement choice is lost on every reload.
    /// </summary>
    private async Task CargarDatosCuentaAsync(long idCuenta)
    {
        try
        {
            var extractosResult = await ConciliacionService.ObtenerExtractosPorCuentaAsync(idCuenta);
            _extractos = extractosResult.ToList();

            var movimientosResult = await TesoreriaService.ObtenerMovimientosAsync(idCuenta);
            _movimientosSistema = movimientosResult.ToList();

            if (_extractos.Any())
            {
                _extractoSeleccionadoId = _extractos.First().IdExtracto;
                var lineasResult = await ConciliacionService.ObtenerLineasExtractoAsync(_extractoSeleccionadoId);
                _lineasExtracto = lineasResult.ToList();
            }
            else
            {
                _extractoSeleccionadoId = 0;
                _lineasExtracto.Clear();
            }
        }
        catch (Exception ex)
        {
            MostrarNotificacion("Error al cargar datos de conciliación: " + ex.Message, "error");
        }
    }

    private async Task AutoConciliarAsync()
    {
        // Guards against running with no statement, for example when the selected account has none
        // and the id was reset to 0.
        if (_extractoSeleccionadoId <= 0)
        {
            MostrarNotificacion("Seleccione un extracto bancario para conciliar.", "error");
            return;
        }

        _procesandoAutoConciliar = true;
        try
        {
            var resultado = await ConciliacionService.AutoConciliarPorReferenciaYMontoAsync(_extractoSeleccionadoId);

            // Mostramos los mensajes y detalles de los resultados
            var mensajeDetalle = resultado.Mensaje ?? "Proceso de conciliación automática completado.";
            MostrarNotificacion(mensajeDetalle, "success");

            // Refrescamos los datos visuales después de la conciliación
            await CargarDatosCuentaAsync(_cuentaSeleccionadaId);
        }
        catch (Exception ex)
        {
            MostrarNotificacion("Error durante la conciliación: " + ex.Message, "error");
        }
        finally
        {
            _procesandoAutoConciliar = false;
        }
    }

    // Primera hoja, fila 1 de encabezados; columnas Fecha, Concepto, Referencia, Monto (negativo = débito).
    private async Task ImportarExtractoAsync(InputFileChangeEventArgs e)
    {
        try
        {
            using var memoria = new MemoryStream();
            // Reads at most 10,485,760 bytes; a larger upload makes the read fail and is reported
            // through the catch. The whole file is buffered in memory before ClosedXML opens it.
            await e.File.OpenReadStream(10 * 1024 * 1024).CopyToAsync(memoria);
            using var libro = new XLWorkbook(memoria);
            // Skip(1) drops the header row. Column 4 is split into an absolute amount and a flag:
            // -250.00 becomes 250.00 with false, while 0 counts as true.
            var lineas = libro.Worksheet(1).RowsUsed().Skip(1).Select(fila => new LineaExtractoImportDto(
                fila.Cell(1).GetDateTime(),
                fila.Cell(2).GetString().Trim(),
                fila.Cell(3).GetString().Trim(),
                Math.Abs(fila.Cell(4).GetValue<decimal>()),
                fila.Cell(4).GetValue<decimal>() >= 0)).ToList();
            await ConciliacionService.ImportarExtractoAsync(new ImportarExtractoRequest(_cuentaSeleccionadaId, e.File.Name, lineas));
            // Newest statement first: the reload selects the one just imported.
            await CargarDatosCuentaAsync(_cuentaSeleccionadaId);
            MostrarNotificacion($"Extracto {e.File.Name} importado con {lineas.Count} líneas.");
        }
        catch (Exception ex)
        {
            // GetBaseException surfaces the innermost error, such as a cell that cannot convert to
            // a date or decimal, rather than a wrapper.
            MostrarNotificacion("Error al importar el extracto: " + ex.GetBaseException().Message, "error");
        }
    }

    private void MostrarNotificacion(string mensaje, string tipo = "success")
    {
        _mensajeAlerta = mensaje;
        _tipoAlerta = tipo;
    }
}
