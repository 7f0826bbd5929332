/*
 * Keeps a static array, shared by every Routes instance, that holds the assembly containing the
 * Moneda pages type.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using RENMETIA.Desktop.Components.Layout;
using MudBlazor;
using MonedaPages = ZenvaRa.Moneda.UI.Components.Pages;

namespace RENMETIA.Desktop.Components;

public partial class Routes
{
    private static readonly Assembly[] _modulosAdicionales =
    [
        typeof(MonedaPages.MonedasPage).Assembly
    ];
}
