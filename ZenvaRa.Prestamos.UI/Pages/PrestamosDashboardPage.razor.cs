using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;
using ZenvaRa.Prestamos.Shared.Ports;
using ZenvaRa.UI.Shared.Components.Common;

namespace ZenvaRa.Prestamos.UI.Pages;

/// <summary>
/// The page is reached at /prestamos, and it builds the routes for loan creation and loan detail as
/// children of that path.
/// </summary>
[Route("/prestamos")]
public class PrestamosDashboardPage : ComponentBase
{
    /// <summary>
    /// Dialogs are used only for the delete confirmation, snackbars for every load and delete
    /// outcome, and navigation for the new-loan and detail routes.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IPrestamosService PrestamosService { get; set; } = default!;

    /// <summary>
    /// Starts as true so the render before the first load completes shows the progress bar instead
    /// of empty cards and the empty-list alert.
    /// </summary>
    private bool _cargando = true;
    private List<PrestamoDto> _prestamos = [];
    /// <summary>
    /// These zero totals and the USD code are displayed only if the first load fails before a real
    /// summary is assigned.
    /// </summary>
    private ResumenCarteraPrestamosDto _resumen = new(0m, 0m, 0, 0, "USD");

    /// <summary>
    /// Holds one entry per column in the same order as the eight AgregarCelda calls in RenderFila,
    /// sequences 0 to 7. Adding a column means adding both a header here and a cell there. A
    /// non-null class such as text-end right-aligns the header of the amount and action columns.
    /// </summary>
    private static readonly (string Titulo, string? Clase)[] ColumnasTabla =
    [
        ("ID", null),
        ("Acreedor / Prestamista", null),
        ("Monto Principal", "text-end"),
        ("Saldo Pendiente", "text-end"),
        ("Interés / Frecuencia", null),
        ("Progreso Cuotas", null),
        ("Estado", null),
        ("Acción", "text-end")
    ];

    /// <summary>
    /// The whole page sits in one large MudContainer, and its child fragment chooses between the
    /// loading view and the data view on each render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "MaxWidth", MaxWidth.Large);
        builder.AddAttribute(2, "Class", "mt-4 mb-8");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenido =>
        {
            // The header renders in both states, so the refresh and new-loan buttons stay
            // reachable while data is loading.
            RenderEncabezado(contenido, 0);

            // The return after the progress bar skips the summary and the list entirely. Sequences
            // 1 to 4 belong to the bar, and 5 and 6 are left free for the two regions below.
            if (_cargando)
            {
                contenido.OpenComponent<MudProgressLinear>(1);
                contenido.AddAttribute(2, "Color", Color.Primary);
                contenido.AddAttribute(3, "Indeterminate", true);
                contenido.AddAttribute(4, "Class", "my-4");
                contenido.CloseComponent();
                return;
            }

            RenderResumen(contenido, 5);
            RenderListado(contenido, 6);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The header is a row spread with SpaceBetween, with the icon and titles on the left and the
    /// action buttons on the right.
    /// </summary>
    private void RenderEncabezado(RenderTreeBuilder builder, int secuencia)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Row", true);
        builder.AddAttribute(2, "AlignItems", AlignItems.Center);
        builder.AddAttribute(3, "Justify", Justify.SpaceBetween);
        builder.AddAttribute(4, "Class", "mb-4");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenElement(0, "div");
            fila.OpenComponent<MudStack>(1);
            fila.AddAttribute(2, "Row", true);
            fila.AddAttribute(3, "AlignItems", AlignItems.Center);
            fila.AddAttribute(4, "Spacing", 2);
            fila.AddAttribute(5, "ChildContent", (RenderFragment)(titulo =>
            {
                titulo.OpenComponent<MudIcon>(0);
                titulo.AddAttribute(1, "Icon", Icons.Material.Filled.AccountBalance);
                titulo.AddAttribute(2, "Color", Color.Primary);
                titulo.AddAttribute(3, "Size", Size.Large);
                titulo.CloseComponent();
                titulo.OpenElement(4, "div");
                AgregarTexto(titulo, 5, Typo.h5, Color.Primary, "fw-bold", "Préstamos y Deudas Financieras");
                AgregarTexto(titulo, 6, Typo.caption, Color.Secondary, null, "Control de obligaciones financieras con bancos, prestamistas y socios");
                titulo.CloseElement();
            }));
            fila.CloseComponent();
            fila.CloseElement();

            // This sequence continues after 5, the last one used by the title stack, because both
            // stacks are siblings inside the same fila fragment.
            fila.OpenComponent<MudStack>(6);
            fila.AddAttribute(7, "Row", true);
            fila.AddAttribute(8, "Spacing", 2);
            fila.AddAttribute(9, "ChildContent", (RenderFragment)(acciones =>
            {
                acciones.OpenComponent<MudIconButton>(0);
                acciones.AddAttribute(1, "Icon", Icons.Material.Filled.Refresh);
                acciones.AddAttribute(2, "Color", Color.Secondary);
                // The refresh button binds CargarDatos directly, so a click reloads the summary
                // and the list in the same way as the initial load.
                acciones.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CargarDatos));
                acciones.AddAttribute(4, "title", "Actualizar Datos");
                acciones.CloseComponent();

                acciones.OpenComponent<MudButton>(5);
                acciones.AddAttribute(6, "Variant", Variant.Filled);
                acciones.AddAttribute(7, "Color", Color.Primary);
                acciones.AddAttribute(8, "StartIcon", Icons.Material.Filled.AddCircle);
                acciones.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/prestamos/nuevo")));
                acciones.AddAttribute(10, "ChildContent", (RenderFragment)(boton => boton.AddContent(0, "Nuevo Préstamo")));
                acciones.CloseComponent();
            }));
            fila.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lays out four MudItem cards in one grid, each built by AgregarTarjeta from the current
    /// _resumen.
    /// </summary>
    private void RenderResumen(RenderTreeBuilder builder, int secuencia)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "Spacing", 3);
        builder.AddAttribute(2, "Class", "mb-6");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(grilla =>
        {
            // Money is shown as the base currency code followed by the amount formatted with N2
            // under the current culture. For example, 1234.5 becomes "USD 1,234.50" in an en-US
            // culture.
            AgregarTarjeta(grilla, 0, "border-error", "Deuda Total Vigente (Pasivos)", Color.Error,
                $"{_resumen.MonedaBaseCodigo} {_resumen.TotalDeudaPasivaVigente.ToString("N2")}", "Total saldo capital adeudado");
            AgregarTarjeta(grilla, 1, "border-warning", "Cuotas a Pagar este Mes", Color.Warning,
                $"{_resumen.MonedaBaseCodigo} {_resumen.TotalCuotasMesPorPagar.ToString("N2")}", "Vencimientos del mes en curso");
            AgregarTarjeta(grilla, 2, "border-primary", "Préstamos Activos", null,
                $"{_resumen.PrestamosActivosCount}", "Deudas en amortización");
            // Only this card changes color with the data: it turns to the error color when
            // PrestamosEnMoraCount is above zero, and it uses the dark color when the count is
            // zero.
            AgregarTarjeta(grilla, 3, "border-dark", "Préstamos con Cuotas Vencidas",
                _resumen.PrestamosEnMoraCount > 0 ? Color.Error : Color.Dark,
                $"{_resumen.PrestamosEnMoraCount}", "Con pagos pendientes atrasados");
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Always renders the section title, and then renders either an informational alert for an
    /// empty list or a dense, striped, hoverable table of the loans.
    /// </summary>
    private void RenderListado(RenderTreeBuilder builder, int secuencia)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudPaper>(0);
        builder.AddAttribute(1, "Elevation", 2);
        builder.AddAttribute(2, "Class", "pa-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(papel =>
        {
            AgregarTexto(papel, 0, Typo.h6, null, "mb-3", "Listado de Préstamos y Deudas de la Empresa");

            // An empty list, including one left empty after a failed first load, ends the fragment
            // after the alert, so no table or pager is built.
            if (!_prestamos.Any())
            {
                papel.OpenComponent<MudAlert>(1);
                papel.AddAttribute(2, "Severity", Severity.Info);
                papel.AddAttribute(3, "Class", "my-2");
                papel.AddAttribute(4, "ChildContent", (RenderFragment)(alerta => alerta.AddContent(0, "No hay registros de préstamos activos en el sistema.")));
                papel.CloseComponent();
                return;
            }

            // The wrapper div carries the container classes, and the table's FixedHeader with a
            // height of 100% keeps the header in place while rows scroll within that height.
            papel.OpenElement(5, "div");
            papel.AddAttribute(6, "class", "jv-table-container app-table-container");
            papel.OpenComponent<MudTable<PrestamoDto>>(7);
            papel.AddAttribute(8, "Items", _prestamos);
            papel.AddAttribute(9, "Dense", true);
            papel.AddAttribute(10, "Hover", true);
            papel.AddAttribute(11, "Striped", true);
            papel.AddAttribute(12, "Elevation", 0);
            papel.AddAttribute(13, "FixedHeader", true);
            papel.AddAttribute(14, "Height", "100%");
            papel.AddAttribute(15, "Class", "v2-table-header w-100");
            // A click anywhere on a row opens the loan's detail route, which is the same
            // destination as the arrow button in the action column.
            papel.AddAttribute(16, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<PrestamoDto>>(this,
                (TableRowClickEventArgs<PrestamoDto> args) => IrADetalle(args.Item.IdPrestamo)));
            papel.AddAttribute(17, "RowClass", "cursor-pointer");
            papel.AddAttribute(18, "HeaderContent", (RenderFragment)(encabezado =>
            {
                // The loop reuses sequence 0 for every MudTh, and the header class is added only
                // for columns that define one.
                foreach (var (titulo, clase) in ColumnasTabla)
                {
                    encabezado.OpenComponent<MudTh>(0);
                    if (clase is not null)
                    {
                        encabezado.AddAttribute(1, "Class", clase);
                    }
                    encabezado.AddAttribute(2, "ChildContent", (RenderFragment)(celda => celda.AddContent(0, titulo)));
                    encabezado.CloseComponent();
                }
            }));
            // MudTable calls this template once per item in Items, and RenderFila fills the row's
            // cells for that loan.
            papel.AddAttribute(19, "RowTemplate", (RenderFragment<PrestamoDto>)(prestamo => fila => RenderFila(fila, prestamo)));
            papel.AddAttribute(20, "PagerContent", (RenderFragment)(paginador =>
            {
                // The pager component is rendered with no parameters.
                paginador.OpenComponent<AppTablePager>(0);
                paginador.CloseComponent();
            }));
            papel.CloseComponent();
            papel.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Produces one MudTd per column through AgregarCelda, using a fixed sequence per column so
    /// that the diff matches cells positionally across renders.
    /// </summary>
    private void RenderFila(RenderTreeBuilder builder, PrestamoDto prestamo)
    {
        AgregarCelda(builder, 0, "ID", null, celda =>
            AgregarTexto(celda, 0, Typo.subtitle2, null, "fw-bold", $"#{prestamo.IdPrestamo}"));

        // When no external counterparty name is present, the creditor cell falls back to "Tercero
        // #" followed by the third-party id.
        AgregarCelda(builder, 1, "Acreedor", null, celda =>
            AgregarTexto(celda, 0, Typo.body2, null, "fw-bold", prestamo.NombreContraparteExterno ?? $"Tercero #{prestamo.IdTercero}"));

        AgregarCelda(builder, 2, "Principal", "text-end", celda =>
            celda.AddContent(0, $"{prestamo.MonedaCodigo} {prestamo.MontoPrincipal.ToString("N2")}"));

        // A positive outstanding balance is shown in the error color. A balance of zero or less is
        // shown in the success color, so a fully repaid loan appears green.
        AgregarCelda(builder, 3, "Saldo Pendiente", "text-end", celda =>
            AgregarTexto(celda, 0, Typo.body2,
                prestamo.SaldoCapitalPendiente > 0m ? Color.Error : Color.Success,
                "fw-bold", $"{prestamo.MonedaCodigo} {prestamo.SaldoCapitalPendiente.ToString("N2")}"));

        AgregarCelda(builder, 4, "Interés", null, celda =>
        {
            AgregarTexto(celda, 0, Typo.body2, null, null, $"{prestamo.TasaInteresPorcentual.ToString("N2")}% anual");
            AgregarTexto(celda, 1, Typo.caption, Color.Secondary, null, $"{prestamo.Periodicidad}");
        });

        AgregarCelda(builder, 5, "Progreso", null, celda =>
        {
            AgregarTexto(celda, 0, Typo.caption, null, null, $"{prestamo.CuotasPagadas} de {prestamo.CantidadCuotasTotal} cuotas pagadas");
            celda.OpenComponent<MudProgressLinear>(1);
            celda.AddAttribute(2, "Color", Color.Primary);
            // Casting both counts to double keeps the fraction before scaling to a percentage. For
            // example, 3 installments paid of 12 gives 3 / 12 × 100 = 25.
            celda.AddAttribute(3, "Value", (double)prestamo.CuotasPagadas / (double)prestamo.CantidadCuotasTotal * 100d);
            celda.AddAttribute(4, "Class", "my-1");
            celda.CloseComponent();
        });

        AgregarCelda(builder, 6, "Estado", null, celda =>
        {
            // Only Activo and Cancelado (shown as Liquidado) get their own chips. Every other state value falls through
            // to the "En Mora" chip. Each branch uses a distinct sequence number so that switching
            // state replaces the chip rather than patching it.
            if (prestamo.Estado == EstadoPrestamo.Activo)
            {
                AgregarChip(celda, 0, Color.Primary, "Activo");
            }
            else if (prestamo.Estado == EstadoPrestamo.Cancelado)
            {
                AgregarChip(celda, 1, Color.Success, "Liquidado");
            }
            else
            {
                AgregarChip(celda, 2, Color.Error, "En Mora");
            }
        });

        // The action cell holds two small icon buttons: the arrow navigates to the detail route,
        // and the trash icon hands the whole DTO to ConfirmarEliminarPrestamo.
        AgregarCelda(builder, 7, "Acción", "text-end", celda =>
        {
            celda.OpenComponent<MudIconButton>(0);
            celda.AddAttribute(1, "Icon", Icons.Material.Filled.ArrowForward);
            celda.AddAttribute(2, "Color", Color.Primary);
            celda.AddAttribute(3, "Size", Size.Small);
            celda.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IrADetalle(prestamo.IdPrestamo)));
            celda.AddAttribute(5, "title", "Ver Detalle");
            celda.CloseComponent();

            celda.OpenComponent<MudIconButton>(6);
            celda.AddAttribute(7, "Icon", Icons.Material.Filled.Delete);
            celda.AddAttribute(8, "Color", Color.Error);
            celda.AddAttribute(9, "Size", Size.Small);
            celda.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmarEliminarPrestamo(prestamo)));
            celda.AddAttribute(11, "title", "Eliminar Préstamo");
            celda.CloseComponent();
        });
    }

    /// <summary>
    /// The etiqueta value is passed as the MudTd DataLabel, which is the per-cell label for
    /// MudTable's stacked layout on narrow screens. The class attribute is set only when one is
    /// given.
    /// </summary>
    private static void AgregarCelda(RenderTreeBuilder builder, int secuencia, string etiqueta, string? clase, RenderFragment contenido)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "DataLabel", etiqueta);
        if (clase is not null)
        {
            builder.AddAttribute(2, "Class", clase);
        }
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// With xs 12 and sm 3, each card takes the full width on extra-small screens and a quarter row
    /// (3 of 12 columns) from small screens up. The borde class colors the card's thick left
    /// border.
    /// </summary>
    private static void AgregarTarjeta(RenderTreeBuilder builder, int secuencia, string borde, string titulo, Color? colorValor, string valor, string detalle)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        builder.AddAttribute(2, "sm", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            item.AddAttribute(1, "Elevation", 2);
            item.AddAttribute(2, "Class", $"pa-4 border-l-4 {borde}");
            item.AddAttribute(3, "ChildContent", (RenderFragment)(papel =>
            {
                AgregarTexto(papel, 0, Typo.caption, Color.Secondary, null, titulo);
                AgregarTexto(papel, 1, Typo.h5, colorValor, "fw-bold", valor);
                AgregarTexto(papel, 2, Typo.caption, null, null, detalle);
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The chip is created as MudChip&lt;string&gt; with only a size, a color and a text child, and
    /// the region lets each caller choose its own sequence.
    /// </summary>
    private static void AgregarChip(RenderTreeBuilder builder, int secuencia, Color color, string texto)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddAttribute(1, "Size", Size.Small);
        builder.AddAttribute(2, "Color", color);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a single MudText in its own region so callers can place it with any sequence number.
    /// </summary>
    private static void AgregarTexto(RenderTreeBuilder builder, int secuencia, Typo typo, Color? color, string? clase, string texto)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "Typo", typo);
        // Color and class are added only when given, and otherwise MudText's defaults apply. Their
        // sequences 2 and 3 stay reserved even when skipped, so present and absent attributes
        // never shift each other.
        if (color is not null)
        {
            builder.AddAttribute(2, "Color", color.Value);
        }
        if (clase is not null)
        {
            builder.AddAttribute(3, "Class", clase);
        }
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(0, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The initial load runs through the same path as the refresh button.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarDatos();
    }

    /// <summary>
    /// Fetches the summary first and then the list. If the list call fails after the summary
    /// succeeded, the new summary is kept while _prestamos still holds the previous list.
    /// </summary>
    private async Task CargarDatos()
    {
        // Setting the flag first puts the page into the loading view for any render that happens
        // while the calls are awaited.
        _cargando = true;
        try
        {
            _resumen = await PrestamosService.ObtenerResumenCarteraAsync();
            var lista = await PrestamosService.ObtenerPrestamosAsync();
            // The list is materialized with ToList, so the table enumerates a fixed List rather
            // than re-running the enumerable returned by the service.
            _prestamos = lista.ToList();
        }
        catch (Exception ex)
        {
            // A failure is reported only as a snackbar with the innermost useful message, and the
            // previous data remains on screen.
            Snackbar.Add($"Error al cargar préstamos: {ObtenerMensajeError(ex)}", Severity.Error);
        }
        finally
        {
            // Clearing the flag in finally ends the loading view whether the calls succeed or
            // throw.
            _cargando = false;
        }
    }

    private void IrADetalle(long idPrestamo)
    {
        Navigation.NavigateTo($"/prestamos/{idPrestamo}");
    }

    /// <summary>
    /// Asks for confirmation first and deletes only on an explicit yes, then reports the outcome
    /// and reloads on success.
    /// </summary>
    private async Task ConfirmarEliminarPrestamo(PrestamoDto prestamo)
    {
        var confirmacion = await DialogService.ShowMessageBoxAsync(
            title: "Eliminar Préstamo",
            message: $"¿Está seguro de que desea ELIMINAR definitivamente el préstamo #{prestamo.IdPrestamo}? Esta acción revertirá todos los movimientos contables vinculados y borrará el préstamo del sistema.",
            yesText: "Sí, Eliminar Definitivamente",
            cancelText: "Cancelar");

        // The message box result is nullable, so comparing with true treats both Cancel (false)
        // and a dismissed dialog (null) as no.
        if (confirmacion == true)
        {
            try
            {
                var ok = await PrestamosService.EliminarPrestamoAsync(prestamo.IdPrestamo);
                if (ok)
                {
                    Snackbar.Add($"Préstamo #{prestamo.IdPrestamo} eliminado exitosamente", Severity.Success);
                    // Reloading after a successful delete refreshes both the summary totals and
                    // the table, so the deleted loan disappears and the counts update.
                    await CargarDatos();
                }
                else
                {
                    // A false result from the service is reported as a warning and not as an
                    // error, and the data is not reloaded.
                    Snackbar.Add("No se pudo eliminar el préstamo.", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al eliminar préstamo: {ObtenerMensajeError(ex)}", Severity.Error);
            }
        }
    }

    /// <summary>
    /// Returns the message of the deepest exception in the InnerException chain whose text is not
    /// blank, and returns the outer message when none qualifies.
    /// </summary>
    private static string ObtenerMensajeError(Exception ex)
    {
        var message = ex.Message;
        var inner = ex.InnerException;
        // Each non-blank inner message overwrites the previous one, so the last one found wins.
        // For example, for an outer "Load failed" wrapping "Timeout", which in turn wraps an
        // exception with a blank message, the result is "Timeout".
        while (inner is not null)
        {
            if (!string.IsNullOrWhiteSpace(inner.Message))
            {
                message = inner.Message;
            }

            inner = inner.InnerException;
        }

        return message;
    }
}
