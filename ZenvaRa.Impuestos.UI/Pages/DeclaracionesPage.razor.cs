/*
 * Renders a Blazor page, built in code with RenderTreeBuilder, that lists a company's fiscal
 * declarations in a MudBlazor table and offers a button to settle a new period. On initialization
 * it asks IImpuestosService for the declarations of a fixed company id, raising the table's
 * loading flag around the call and reporting failures through the snackbar. The button opens
 * ModalLiquidarPeriodo with the same company id, and the list is loaded again when that dialog
 * closes without being canceled. Static helpers compose headers, cells, chips and amounts as
 * RenderFragments, which the row template assembles per declaration.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Enums;
using ZenvaRa.Impuestos.Shared.Ports;
using ZenvaRa.Impuestos.UI.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenvaRa.Impuestos.UI.Pages;

[Route("/impuestos/declaraciones")]
public class DeclaracionesPage : ComponentBase
{
    /// <summary>
    /// Inline style shared by the headers and the cells of the amount columns, so each number lines
    /// up under its title.
    /// </summary>
    private const string AlineacionDerecha = "text-align: right;";

    /// <summary>
    /// Inner SVG markup handed as a string to the settle button's StartIcon parameter.
    /// </summary>
    private const string IconoLiquidar = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,3H5C3.9,3,3,3.9,3,5v14c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.1,3,19,3z M13.03,7.06L14.09,6l1.41,1.41 L16.91,6l1.06,1.06l-1.41,1.41l1.41,1.41l-1.06,1.06L15.5,9.54l-1.41,1.41l-1.06-1.06l1.41-1.41L13.03,7.06z M6.25,7.72h5v1.5h-5 V7.72z M11.5,16h-2v2H8v-2H6v-1.5h2v-2h1.5v2h2V16z M18,17.25h-5v-1.5h5V17.25z M18,14.75h-5v-1.5h5V14.75z\"/></g>";

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IImpuestosService ImpuestosService { get; set; } = default!;

    /// <summary>
    /// The same company id goes to ObtenerDeclaracionesAsync and, as the IdEmpresa dialog
    /// parameter, to the settlement dialog, so both act on one company.
    /// </summary>
    private Guid _idEmpresa = Guid.Parse("11111111-1111-1111-1111-111111111111");
    /// <summary>
    /// Replaced with a new list on each successful load; a failed load keeps the previous list,
    /// which starts empty so the table shows NoRecordsContent.
    /// </summary>
    private List<DeclaracionFiscalDto> _declaraciones = new();
    /// <summary>
    /// Starts true so the first render, before OnInitializedAsync finishes, already shows the table
    /// in its loading state.
    /// </summary>
    private bool _loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.ExtraLarge);
        builder.AddComponentParameter(2, "Class", "mt-4 mb-8");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderContenido);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers here are fixed literals, unique within this method, because the renderer's
    /// diffing matches frames by them; they must not be computed or reused.
    /// </summary>
    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-space-between align-center mb-4");

        builder.OpenElement(2, "div");
        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.h4);
        builder.AddComponentParameter(5, "Color", Color.Primary);
        builder.AddComponentParameter(6, "Class", "fw-bold");
        builder.AddAttribute(7, "ChildContent", Texto("Declaraciones y Liquidaciones Fiscales"));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(8);
        builder.AddComponentParameter(9, "Typo", Typo.body2);
        builder.AddComponentParameter(10, "Color", Color.Secondary);
        builder.AddAttribute(11, "ChildContent", Texto("Asistente de liquidación periódica de IVA, compensación de remanentes y emisión de asientos a Finanzas."));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "d-flex gap-2");
        builder.OpenComponent<MudButton>(14);
        builder.AddComponentParameter(15, "Variant", Variant.Filled);
        builder.AddComponentParameter(16, "Color", Color.Primary);
        builder.AddComponentParameter(17, "StartIcon", IconoLiquidar);
        // Creating the callback with this as receiver makes the component re-render once the async
        // handler finishes, which is what displays a reloaded list.
        builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalLiquidarAsync));
        builder.AddAttribute(19, "ChildContent", Texto("Liquidar Período Fiscal"));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenComponent<MudTable<DeclaracionFiscalDto>>(20);
        // Each load assigns a new list rather than mutating this one, so the table receives a
        // changed Items value.
        builder.AddComponentParameter(21, "Items", _declaraciones);
        builder.AddComponentParameter(22, "Dense", true);
        builder.AddComponentParameter(23, "Hover", true);
        builder.AddComponentParameter(24, "Striped", true);
        builder.AddComponentParameter(25, "Loading", _loading);
        builder.AddComponentParameter(26, "Elevation", 2);
        builder.AddAttribute(27, "HeaderContent", (RenderFragment)RenderEncabezados);
        builder.AddAttribute(28, "RowTemplate", (RenderFragment<DeclaracionFiscalDto>)RenderFila);
        builder.AddAttribute(29, "NoRecordsContent", (RenderFragment)RenderSinRegistros);
        builder.CloseComponent();
    }

    /// <summary>
    /// Ten headers in the same order as the cells in RenderFila; changing one without the other
    /// shifts columns.
    /// </summary>
    private static void RenderEncabezados(RenderTreeBuilder builder)
    {
        AgregarEncabezado(builder, 0, "Período Fiscal");
        AgregarEncabezado(builder, 1, "Tipo Impuesto");
        AgregarEncabezado(builder, 2, "Débito Fiscal", true);
        AgregarEncabezado(builder, 3, "Crédito Fiscal", true);
        AgregarEncabezado(builder, 4, "Remanente Ant.", true);
        AgregarEncabezado(builder, 5, "Ret. Soportadas", true);
        AgregarEncabezado(builder, 6, "Saldo a Pagar", true);
        AgregarEncabezado(builder, 7, "Remanente a Favor", true);
        AgregarEncabezado(builder, 8, "Presentación");
        AgregarEncabezado(builder, 9, "Estado");
    }

    /// <summary>
    /// Each cell's DataLabel repeats its header text for MudBlazor's stacked small-screen layout.
    /// Money columns use "C2", the current culture's currency format with two decimals, so 1234.5
    /// shows as 1,234.50 with the local symbol and separators.
    /// </summary>
    private static RenderFragment RenderFila(DeclaracionFiscalDto declaracion) => builder =>
    {
        AgregarCelda(builder, 0, "Período", periodo =>
        {
            periodo.OpenElement(0, "b");
            periodo.AddContent(1, declaracion.PeriodoFecha.ToString("yyyy-MM"));
            periodo.CloseElement();
        });
        AgregarCelda(builder, 1, "Tipo", Chip(declaracion.TipoImpuesto, Color.Info, Variant.Text));
        AgregarCelda(builder, 2, "Débito Fiscal", Texto(declaracion.DebitoFiscalTotal.ToString("C2")), true);
        AgregarCelda(builder, 3, "Crédito Fiscal", Texto(declaracion.CreditoFiscalTotal.ToString("C2")), true);
        AgregarCelda(builder, 4, "Remanente Ant.", Texto(declaracion.RemanenteCreditoPeriodoAnterior.ToString("C2")), true);
        AgregarCelda(builder, 5, "Ret. Soportadas", Texto(declaracion.RetencionesSoportadasPeriodo.ToString("C2")), true);
        // Monto only highlights positive values; here the amount owed and, on the next line, the
        // credit carried forward each get their own color.
        AgregarCelda(builder, 6, "Saldo a Pagar", Monto(declaracion.SaldoAPagar, "#d32f2f"), true);
        AgregarCelda(builder, 7, "Remanente a Favor", Monto(declaracion.SaldoAFavorSiguientePeriodo, "#2e7d32"), true);
        AgregarCelda(builder, 8, "Presentación", Texto(declaracion.FechaPresentacion.ToShortDateString()));
        // ChipEstado yields null for a state it does not map, which leaves this cell empty.
        AgregarCelda(builder, 9, "Estado", ChipEstado(declaracion.Estado));
    };

    private static void RenderSinRegistros(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Align", Align.Center);
        builder.AddComponentParameter(2, "Class", "py-4");
        builder.AddAttribute(3, "ChildContent", Texto("No hay declaraciones fiscales registradas."));
        builder.CloseComponent();
    }

    /// <summary>
    /// OpenRegion gives every call its own sequence space, so the inner numbers 0 to 2 can repeat
    /// across the ten calls without confusing the diff; when no style is added, sequence 1 is
    /// simply skipped.
    /// </summary>
    private static void AgregarEncabezado(RenderTreeBuilder builder, int sequence, string texto, bool alinearDerecha = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        if (alinearDerecha)
        {
            builder.AddComponentParameter(1, "Style", AlineacionDerecha);
        }
        builder.AddAttribute(2, "ChildContent", Texto(texto));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses the same region scheme as AgregarEncabezado; a null contenido renders an empty cell.
    /// </summary>
    private static void AgregarCelda(RenderTreeBuilder builder, int sequence, string etiqueta, RenderFragment? contenido, bool alinearDerecha = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", etiqueta);
        if (alinearDerecha)
        {
            builder.AddComponentParameter(2, "Style", AlineacionDerecha);
        }
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static RenderFragment Texto(string texto) => builder => builder.AddContent(0, texto);

    /// <summary>
    /// Content is taken as object so enum values such as TipoImpuesto can be passed directly;
    /// AddContent writes their text form. Without a variant the chip keeps MudChip's default.
    /// </summary>
    private static RenderFragment Chip(object? contenido, Color color, Variant? variant = null) => builder =>
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddComponentParameter(2, "Color", color);
        if (variant.HasValue)
        {
            builder.AddComponentParameter(3, "Variant", variant.Value);
        }
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, contenido)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Maps each of the five known states to a label and color.
    /// </summary>
    private static RenderFragment? ChipEstado(EstadoDeclaracionFiscal estado) => estado switch
    {
        EstadoDeclaracionFiscal.Borrador => Chip("Borrador", Color.Default),
        EstadoDeclaracionFiscal.Presentada => Chip("Presentada", Color.Warning),
        EstadoDeclaracionFiscal.Pagada => Chip("Liquidada / Pagada", Color.Success),
        EstadoDeclaracionFiscal.Anulada => Chip("Anulada", Color.Error),
        EstadoDeclaracionFiscal.SaldoAFavor => Chip("Saldo a Favor", Color.Info),
        _ => null
    };

    /// <summary>
    /// Only strictly positive values take the bold colored branch; zero and negative values both
    /// render the fixed $0.00 markup rather than their own amount.
    /// </summary>
    private static RenderFragment Monto(decimal valor, string color) => builder =>
    {
        if (valor > 0)
        {
            builder.OpenElement(0, "b");
            builder.AddAttribute(1, "style", $"color: {color}; font-size: 1.05rem;");
            builder.AddContent(2, valor.ToString("C2"));
            builder.CloseElement();
            return;
        }
        // Uses sequence 3, distinct from the other branch's frames, so switching between branches
        // is diffed as different content.
        builder.AddMarkupContent(3, "<span>$0.00</span>");
    };

    protected override async Task OnInitializedAsync()
    {
        await CargarDeclaracionesAsync();
    }

    /// <summary>
    /// The finally block clears the loading flag whether the call succeeds or throws; the exception
    /// message goes to the snackbar and the current list is left as it was.
    /// </summary>
    private async Task CargarDeclaracionesAsync()
    {
        _loading = true;
        try
        {
            _declaraciones = await ImpuestosService.ObtenerDeclaracionesAsync(_idEmpresa);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al cargar declaraciones: {ex.Message}", Severity.Error);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Awaiting dialog.Result suspends this handler until the user closes the dialog, and only then
    /// decides whether to reload.
    /// </summary>
    private async Task AbrirModalLiquidarAsync()
    {
        var parameters = new DialogParameters
        {
            { "IdEmpresa", _idEmpresa }
        };

        var options = new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true };
        var dialog = await DialogService.ShowAsync<ModalLiquidarPeriodo>("Liquidar Período Fiscal", parameters, options);
        var result = await dialog.Result;

        // A null result or a canceled close skips the reload, so the list is refetched only after
        // the dialog reports a completed action.
        if (result is not null && !result.Canceled)
        {
            await CargarDeclaracionesAsync();
        }
    }
}
