/*
 * Renders a footer bar for the sales list, with summary metrics from Totales on the left and
 * action buttons for the selected sale on the right. The parent supplies the totals, the selection
 * and one callback per action. Each button runs a Handle method that forwards the selected sale to
 * its callback only when a sale is selected. A button appears only when the injected permission
 * service grants one of its permission keys, and it is disabled according to the selection's
 * pending amount and state.
 */
using OBBETIX.Desktop.Extensions;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.StoreLogic.DTOs.Ventas;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

public class VerVentasTotales : ComponentBase
{
    /// <summary>
    /// Each icon constant is passed unchanged to MudButton as its StartIcon parameter through
    /// AgregarBoton.
    /// </summary>
    private const string IconoTicket = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 17H6v-2h12v2zm0-4H6v-2h12v2zm0-4H6V7h12v2zM3 22l1.5-1.5L6 22l1.5-1.5L9 22l1.5-1.5L12 22l1.5-1.5L15 22l1.5-1.5L18 22l1.5-1.5L21 22V2l-1.5 1.5L18 2l-1.5 1.5L15 2l-1.5 1.5L12 2l-1.5 1.5L9 2 7.5 3.5 6 2 4.5 3.5 3 2v20z\"/>";
    private const string IconoPdf = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-8.5 7.5c0 .83-.67 1.5-1.5 1.5H9v2H7.5V7H10c.83 0 1.5.67 1.5 1.5v1zm5 2c0 .83-.67 1.5-1.5 1.5h-2.5V7H15c.83 0 1.5.67 1.5 1.5v3zm4-3H19v1h1.5V11H19v2h-1.5V7h3v1.5zM9 9.5h1v-1H9v1zM4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm10 5.5h1v-3h-1v3z\"/>";
    private const string IconoAbono = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";
    private const string IconoProrroga = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><polygon points=\"10,8 10,14 14.7,16.9 15.5,15.7 11.5,13.3 11.5,8\"/><path d=\"M17.92,12c0.05,0.33,0.08,0.66,0.08,1c0,3.9-3.1,7-7,7s-7-3.1-7-7c0-3.9,3.1-7,7-7c0.7,0,1.37,0.1,2,0.29V4.23 C12.36,4.08,11.69,4,11,4c-5,0-9,4-9,9s4,9,9,9s9-4,9-9c0-0.34-0.02-0.67-0.06-1H17.92z\"/><polygon points=\"20,5 20,2 18,2 18,5 15,5 15,7 18,7 18,10 20,10 20,7 23,7 23,5\"/></g></g>";
    private const string IconoAnular = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>";

    /// <summary>
    /// Starts as an empty DTO, so BuildRenderTree can read the totals before the parent assigns a
    /// value.
    /// </summary>
    [Parameter] public VerVentasTotalesDTO Totales { get; set; } = new();

    /// <summary>
    /// Null means no sale is selected. Every button derives its Disabled flag from this, and every
    /// handler checks it before invoking.
    /// </summary>
    [Parameter] public VerVentasItemDTO? VentaSeleccionada { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO?> OnImprimirTicket { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO?> OnExportarPdf { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO?> OnRegistrarAbono { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO?> OnOtorgarProrroga { get; set; }
    [Parameter] public EventCallback<VerVentasItemDTO?> OnAnularVenta { get; set; }

    /// <summary>
    /// Filled by dependency injection and queried on every render, so button visibility follows the
    /// permissions granted at that moment.
    /// </summary>
    [Inject] private IAuthorizationPermissionService AuthService { get; set; } = null!;

    /// <summary>
    /// The null check means the callback never receives null, on top of the button being disabled
    /// when nothing is selected.
    /// </summary>
    private async Task HandleImprimirTicket()
    {
        if (VentaSeleccionada != null) await OnImprimirTicket.InvokeAsync(VentaSeleccionada);
    }

    private async Task HandleExportarPdf()
    {
        if (VentaSeleccionada != null) await OnExportarPdf.InvokeAsync(VentaSeleccionada);
    }

    private async Task HandleRegistrarAbono()
    {
        if (VentaSeleccionada != null) await OnRegistrarAbono.InvokeAsync(VentaSeleccionada);
    }

    private async Task HandleOtorgarProrroga()
    {
        if (VentaSeleccionada != null) await OnOtorgarProrroga.InvokeAsync(VentaSeleccionada);
    }

    private async Task HandleAnularVenta()
    {
        if (VentaSeleccionada != null) await OnAnularVenta.InvokeAsync(VentaSeleccionada);
    }

    /// <summary>
    /// Sequence numbers 0 to 15 are fixed per call site, so Blazor's diffing can match nodes
    /// between renders; a conditional block keeps its number whether or not it renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "obbetix-compras-totales-bar");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "obbetix-compras-totales-left");

        // Each helper call gets its own region because AgregarMetrica and AgregarBoton restart
        // their sequence numbers at 0, which would otherwise repeat this method's numbers within
        // the same element.
        builder.OpenRegion(4);
        AgregarMetrica(builder, "TOTAL VENTAS", "obbetix-compras-total-metric-value color-primary",
            Totales.TotalVentas.ToBaseCurrencyFormat(null));
        builder.CloseRegion();

        builder.OpenRegion(5);
        AgregarMetrica(builder, "TOTAL COBRADO", "obbetix-compras-total-metric-value text-success",
            Totales.TotalCobrado.ToBaseCurrencyFormat(null));
        builder.CloseRegion();

        builder.OpenRegion(6);
        // The danger class is added only when something remains unpaid; at zero the class string
        // ends in a space, which a class attribute ignores.
        AgregarMetrica(builder, "TOTAL PENDIENTE",
            "obbetix-compras-total-metric-value " + (Totales.TotalPendiente > 0m ? "text-danger" : ""),
            Totales.TotalPendiente.ToBaseCurrencyFormat(null));
        builder.CloseRegion();

        // This metric appears only when the value is above zero, and the value is shown as is,
        // without currency formatting.
        if (Totales.TotalCreditosVencidos > 0)
        {
            builder.OpenRegion(7);
            AgregarMetrica(builder, "CRÉDITOS VENCIDOS", "obbetix-compras-total-metric-value text-danger font-weight-bold",
                Totales.TotalCreditosVencidos);
            builder.CloseRegion();
        }

        builder.OpenRegion(8);
        // The count is followed by its suffix as separate content, so 12 renders as "12 ventas".
        AgregarMetrica(builder, "REGISTROS", "text-caption font-weight-bold u-text-muted",
            Totales.TotalRegistros, " ventas");
        builder.CloseRegion();

        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "obbetix-compras-actions-right");

        // Each button is shown when either of its two permission keys is granted; without any of
        // them the button is left out entirely rather than disabled.
        if (AuthService.HasPermission("Ventas.Historial.Reimprimir") || AuthService.HasPermission("Ventas.Historial.Ver"))
        {
            builder.OpenRegion(11);
            AgregarBoton(builder, Variant.Outlined, Color.Default, IconoTicket,
                VentaSeleccionada == null, HandleImprimirTicket, "Imprimir Ticket");
            builder.CloseRegion();
        }

        if (AuthService.HasPermission("Reportes.Ventas.Ver") || AuthService.HasPermission("Reportes.ExportarExcel"))
        {
            builder.OpenRegion(12);
            AgregarBoton(builder, Variant.Outlined, Color.Primary, IconoPdf,
                VentaSeleccionada == null, HandleExportarPdf, "Exportar PDF");
            builder.CloseRegion();
        }

        if (AuthService.HasPermission("Ventas.Creditos.Cobrar") || AuthService.HasPermission("Caja.LibroMayor.Registrar"))
        {
            builder.OpenRegion(13);
            // Enabled only for a selected sale that still owes more than zero and is not
            // "ANULADA". MontoPendiente 0 or state ANULADA disables it. The null test comes first,
            // so the member reads run only when a sale is selected.
            AgregarBoton(builder, Variant.Filled, Color.Success, IconoAbono,
                VentaSeleccionada == null || VentaSeleccionada.MontoPendiente <= 0m || VentaSeleccionada.EstadoVenta == "ANULADA",
                HandleRegistrarAbono, "Registrar Abono");
            builder.CloseRegion();
        }

        if (AuthService.HasPermission("Ventas.Creditos.Prorrogar"))
        {
            builder.OpenRegion(14);
            // Uses the same rule as the payment button, so an extension is offered only on an open
            // balance of a sale that is not annulled.
            AgregarBoton(builder, Variant.Outlined, Color.Info, IconoProrroga,
                VentaSeleccionada == null || VentaSeleccionada.MontoPendiente <= 0m || VentaSeleccionada.EstadoVenta == "ANULADA",
                HandleOtorgarProrroga, "Otorgar Prórroga");
            builder.CloseRegion();
        }

        if (AuthService.HasPermission("Ventas.POS.AnularVenta"))
        {
            builder.OpenRegion(15);
            // Only an existing "ANULADA" state blocks this, so a fully paid sale can still be
            // annulled.
            AgregarBoton(builder, Variant.Outlined, Color.Error, IconoAnular,
                VentaSeleccionada == null || VentaSeleccionada.EstadoVenta == "ANULADA",
                HandleAnularVenta, "Anular Venta");
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a metric div holding a label span and a value span. The value is typed as object, so
    /// both formatted currency strings and raw numbers can be passed. The optional suffix is added
    /// after the value only when given.
    /// </summary>
    private static void AgregarMetrica(RenderTreeBuilder builder, string etiqueta, string claseValor, object? valor, string? sufijo = null)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "obbetix-compras-total-metric");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "obbetix-compras-total-metric-label");
        builder.AddContent(4, etiqueta);
        builder.CloseElement();

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", claseValor);
        builder.AddContent(7, valor);
        if (sufijo != null)
        {
            builder.AddContent(8, sufijo);
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// This is an instance method because the EventCallback is created with this component as
    /// receiver, which makes the component re-render after the awaited action finishes.
    /// </summary>
    private void AgregarBoton(RenderTreeBuilder builder, Variant variante, Color color, string icono, bool deshabilitado, Func<Task> accion, string texto)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", variante);
        builder.AddComponentParameter(2, "Color", color);
        builder.AddComponentParameter(3, "StartIcon", icono);
        builder.AddComponentParameter(4, "Disabled", deshabilitado);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
        builder.AddComponentParameter(6, "Size", Size.Small);
        // The child content is a fragment that writes the text as the button label.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(0, texto)));
        builder.CloseComponent();
    }
}
