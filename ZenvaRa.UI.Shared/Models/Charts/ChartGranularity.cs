namespace ZenvaRa.UI.Shared.Models.Charts;

/// <summary>
/// Define la granularidad de tiempo para los gráficos de tendencias y evolución.
/// </summary>
public enum ChartGranularity
{
    Days,
    Weeks,
    Months,
    Years
}

/// <summary>
/// Extensiones para soporte de granularidades de tiempo y etiquetas dinámicas.
/// </summary>
public static class ChartGranularityExtensions
{
    /// <summary>
    /// Obtiene la etiqueta en español para mostrar en la interfaz (botones, tabs, etc.).
    /// </summary>
    public static string ToLabel(this ChartGranularity granularity)
    {
        return granularity switch
        {
            ChartGranularity.Days => "Días",
            ChartGranularity.Weeks => "Semanas",
            ChartGranularity.Months => "Meses",
            ChartGranularity.Years => "Años",
            _ => granularity.ToString()
        };
    }

    /// <summary>
    /// Genera dinámicamente el array de etiquetas del eje X (labels) dependiendo de la granularidad seleccionada.
    /// Por ejemplo, para 7 puntos de tiempo:
    /// - Días: dd/MM, Semanas: Sx, Meses: mmm yy.
    /// </summary>
    public static string[] BuildXAxisLabels(this ChartGranularity granularity, int pointCount)
    {
        // The labels run oldest to newest, and the last one is the current period. A pointCount of
        // 0 gives an empty array, and a negative count throws.
        var labels = new string[pointCount];
        // Uses local time and the current culture. The month names come out in the server or
        // browser culture, which may not be Spanish.
        var now = DateTime.Now;

        for (int i = 0; i < pointCount; i++)
        {
            // With pointCount 7 the offsets are 6 down to 0, so for days the labels cover the six
            // days before today and then today.
            int offset = pointCount - 1 - i;
            labels[i] = granularity switch
            {
                ChartGranularity.Days => now.AddDays(-offset).ToString("dd/MM"),
                ChartGranularity.Weeks => $"S{GetWeekNumber(now.AddDays(-offset * 7))}",
                ChartGranularity.Months => now.AddMonths(-offset).ToString("MMM yy"),
                ChartGranularity.Years => now.AddYears(-offset).Year.ToString(),
                _ => string.Empty
            };
        }

        return labels;
    }

    private static int GetWeekNumber(DateTime date)
    {
        // Uses ISO-like rules, Monday first and the first four-day week, but this is not strict
        // ISO 8601. A date such as 31 Dec can come out as week 53 where ISO would give week 1.
        return System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(
            date,
            System.Globalization.CalendarWeekRule.FirstFourDayWeek,
            DayOfWeek.Monday);
    }
}
