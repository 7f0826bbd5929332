/*
 * Collects a payroll period (code, start and end dates, pay frequency) in a MudBlazor dialog and
 * returns it as a CrearPeriodoRequest. On initialization, and again whenever the frequency
 * changes, the code and dates are recomputed from today's date, replacing any values already
 * there. Submit closes the dialog with the request; Cancel dismisses it without one.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;

namespace ZenvaRa.Nomina.UI.Components;

public partial class ModalCrearPeriodo : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    private MudForm _form = null!;
    private bool _isValid;

    private FrecuenciaPago _frecuencia = FrecuenciaPago.Mensual;
    private string _codigoPeriodo = string.Empty;
    private DateTime? _fechaDesde;
    private DateTime? _fechaHasta;

    protected override void OnInitialized()
    {
        CalcularFechasYCodigoPorDefecto(_frecuencia);
    }

    private void OnFrecuenciaChanged(FrecuenciaPago nuevaFrecuencia)
    {
        _frecuencia = nuevaFrecuencia;
        CalcularFechasYCodigoPorDefecto(nuevaFrecuencia);
    }

    private void CalcularFechasYCodigoPorDefecto(FrecuenciaPago frecuencia)
    {
        var hoy = DateTime.Today;
        int anio = hoy.Year;
        int mes = hoy.Month;
        // Taking the month length from the calendar gives the correct last day, for example 29 for
        // February in a leap year.
        int diasMes = DateTime.DaysInMonth(anio, mes);

        switch (frecuencia)
        {
            case FrecuenciaPago.Mensual:
                _codigoPeriodo = $"{anio}-M{mes:D2}";
                _fechaDesde = new DateTime(anio, mes, 1);
                _fechaHasta = new DateTime(anio, mes, diasMes);
                break;

            case FrecuenciaPago.Quincenal:
                int quincena = hoy.Day <= 15 ? 1 : 2;
                // Fortnights are numbered across the whole year, so 20 March gives quincena 2 and
                // (3 - 1) * 2 + 2 = 6, producing a code ending in "-Q06".
                int numQuincena = (mes - 1) * 2 + quincena;
                _codigoPeriodo = $"{anio}-Q{numQuincena:D2}";
                
                if (quincena == 1)
                {
                    _fechaDesde = new DateTime(anio, mes, 1);
                    _fechaHasta = new DateTime(anio, mes, 15);
                }
                else
                {
                    _fechaDesde = new DateTime(anio, mes, 16);
                    _fechaHasta = new DateTime(anio, mes, diasMes);
                }
                break;

            case FrecuenciaPago.Semanal:
                _codigoPeriodo = $"{anio}-SEM";
                // Día lunes de la semana en curso
                int diasHastaLunes = (hoy.DayOfWeek == DayOfWeek.Sunday) ? 6 : ((int)hoy.DayOfWeek - (int)DayOfWeek.Monday);
                // Sunday counts as the last day of the week, so on a Sunday the start moves back 6
                // days to Monday and the range ends on that same Sunday.
                _fechaDesde = hoy.AddDays(-diasHastaLunes);
                _fechaHasta = _fechaDesde.Value.AddDays(6);
                break;
        }
    }

    private void Cancel() => MudDialog.Cancel();

    private void Submit()
    {
        // When the form is invalid or a date was cleared, nothing happens and the dialog stays
        // open.
        if (_isValid && _fechaDesde.HasValue && _fechaHasta.HasValue)
        {
            var request = new CrearPeriodoRequest(
                _codigoPeriodo,
                _fechaDesde.Value,
                _fechaHasta.Value,
                _frecuencia
            );
            MudDialog.Close(DialogResult.Ok(request));
        }
    }
}
