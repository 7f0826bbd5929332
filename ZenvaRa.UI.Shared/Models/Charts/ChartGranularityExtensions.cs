using System;
using System.Globalization;

namespace ZenvaRa.UI.Shared.Models.Charts;

/// <summary>
/// Extensiones para formateo dinámico de etiquetas de ejes X en los gráficos.
/// </summary>
public static class ChartGranularityExtensions
{
    public static string ToLabel(this ChartGranularity granularity) => granularity switch
    {
        ChartGranularity.Days => "Días",
        ChartGranularity.Weeks => "Semanas",
        ChartGranularity.Months => "Meses",
        ChartGranularity.Years => "Años",
        _ => granularity.ToString()
    };

    /// <summary>
    /// Genera un arreglo de etiquetas humanizado de forma dinámica basado en la cantidad de puntos del eje X.
    /// </summary>
    public static string[] BuildXAxisLabels(this ChartGranularity granularity, int pointCount)
    {
        // A pointCount of 0 returns an empty array; a negative count throws OverflowException on
        // allocation.
        var labels = new string[pointCount];
        // Uses local time, and "MMM yy" month names follow the current culture.
        var now = DateTime.Now;

        for (int i = 0; i < pointCount; i++)
        {
            // The offset runs from pointCount-1 down to 0, so labels go oldest first and end at
            // the current period. For example, 3 days gives today-2, today-1, today.
            var offset = pointCount - 1 - i;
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
        // Weeks start on Monday, and week 1 is the first week with four days in the new year. No
        // year is shown, so labels can repeat across a year boundary.
        return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
    }
}
