/*
 * Supported thermal paper widths, 58 mm and 80 mm, with integer values 32 and 48.
 */
namespace OBBETIX.Desktop.Services.Printing.EscPosEngine;

public enum ThermalPaperWidth
{
    Mm58 = 32,
    Mm80 = 48
}
