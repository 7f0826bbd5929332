/*
 * Renders the read-only-mode banner by building the render tree by hand: a title, a description
 * that names the system, an optional notice about linking an account, and a row of action buttons.
 * LicenciaState.RequiereVinculacionObligatoria is read once per render and decides whether the
 * linking notice and the linking button appear. The recheck flow sets _verificandoPago and
 * re-renders so the button is disabled and shows a spinner. It then awaits the licensing service,
 * reports the outcome through Snackbar, and clears the flag in finally. When the linking dialog
 * closes without being cancelled, it runs that same recheck flow.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Licensing.Servicios;

namespace ZenvaRa.UI.Shared.Components.Licensing;

public class ZenvaRaReadOnlyNotice : ComponentBase
{
    /// <summary>
    /// Raw SVG element markup, the same form as MudBlazor's built-in icon constants, passed as the
    /// Icon or StartIcon value.
    /// </summary>
    private const string IconoRelojCandado = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14.5 14.2l2.9 1.7-.8 1.3L13 15v-5h1.5v4.2zM22 14c0 4.41-3.59 8-8 8-2.02 0-3.86-.76-5.27-2H4c-1.15 0-2-.85-2-2V9c0-1.12.89-1.96 2-2v-.5C4 4.01 6.01 2 8.5 2c2.34 0 4.24 1.79 4.46 4.08.34-.05.69-.08 1.04-.08 4.41 0 8 3.59 8 8zM6 7h5v-.74C10.88 4.99 9.8 4 8.5 4 7.12 4 6 5.12 6 6.5V7zm14 7c0-3.31-2.69-6-6-6s-6 2.69-6 6 2.69 6 6 6 6-2.69 6-6z\"/>";
    private const string IconoCuenta = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 4c1.93 0 3.5 1.57 3.5 3.5S13.93 13 12 13s-3.5-1.57-3.5-3.5S10.07 6 12 6zm0 14c-2.03 0-4.43-.82-6.14-2.88C7.55 15.8 9.68 15 12 15s4.45.8 6.14 2.12C16.43 19.18 14.03 20 12 20z\"/></g>";
    private const string IconoVincular = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3.9 12c0-1.71 1.39-3.1 3.1-3.1h4V7H7c-2.76 0-5 2.24-5 5s2.24 5 5 5h4v-1.9H7c-1.71 0-3.1-1.39-3.1-3.1zM8 13h8v-2H8v2zm9-6h-4v1.9h4c1.71 0 3.1 1.39 3.1 3.1s-1.39 3.1-3.1 3.1h-4V17h4c2.76 0 5-2.24 5-5s-2.24-5-5-5z\"/>";
    private const string IconoAbrirExterno = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 19H5V5h7V3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2v-7h-2v7zM14 3v2h3.59l-9.83 9.83 1.41 1.41L19 6.41V10h2V3h-7z\"/>";
    private const string IconoRecargar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// True only while RecargarEstadoAsync is waiting on the service; it disables the recheck
    /// button and switches that button's label to a spinner, so the button can't be clicked again
    /// mid-check.
    /// </summary>
    private bool _verificandoPago;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private ILicenciaStateService LicenciaState { get; set; } = null!;

    [Parameter]
    public string SistemaNombre { get; set; } = "OBBETIX Soft";

    [Parameter]
    public string ZenvaRaWebUrl { get; set; } = "https://pagos-portal.example";

    /// <summary>
    /// Sequence numbers are literal and tied to source position, as Blazor's diffing expects; the
    /// conditional blocks own their numbers (20–27, 31–39), so adding or removing them diffs
    /// cleanly. Give new elements new constant numbers, never computed ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read into a local once, so the alert box and the linking button follow the same value
        // within a single render.
        var requiereVinculacion = LicenciaState.RequiereVinculacionObligatoria;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "zenvara-readonly-banner");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "zenvara-readonly-content");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "zenvara-readonly-icon-box");
        builder.OpenComponent<MudIcon>(6);
        builder.AddComponentParameter(7, nameof(MudIcon.Icon), IconoRelojCandado);
        builder.AddComponentParameter(8, nameof(MudIcon.Size), Size.Large);
        builder.AddComponentParameter(9, nameof(MudIcon.Color), Color.Warning);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n        ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "zenvara-readonly-texts");
        // Only fixed literals go through AddMarkupContent as raw HTML; dynamic values such as
        // SistemaNombre use AddContent.
        builder.AddMarkupContent(13, "<div class=\"zenvara-readonly-title\">\n                Modo Solo Lectura — Periodo de Uso Finalizado\n            </div>\n            ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "zenvara-readonly-desc");
        builder.AddMarkupContent(16, "\n                El tiempo de uso y actualización para ");
        builder.OpenElement(17, "strong");
        builder.AddContent(18, SistemaNombre);
        builder.CloseElement();
        builder.AddMarkupContent(19, " ha concluido. Puedes consultar datos, revisar historiales y generar reportes, pero las acciones de registro, guardado y facturación se encuentran temporalmente restringidas.\n            ");
        builder.CloseElement();

        // The account-linking alert is added inside the texts column only when linking is
        // required.
        if (requiereVinculacion)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "zenvara-readonly-alert-box");
            builder.OpenComponent<MudIcon>(22);
            builder.AddComponentParameter(23, nameof(MudIcon.Icon), IconoCuenta);
            builder.AddComponentParameter(24, nameof(MudIcon.Size), Size.Small);
            builder.AddComponentParameter(25, "Class", "mr-1");
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\n                    ");
            builder.AddMarkupContent(27, "<span>Para renovar este equipo, primero debes vincular tu cuenta de ZenvaRa.</span>");
            builder.CloseElement();
        }

        // Closes the texts column and the content row; the outer banner div stays open for the
        // actions row.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n\n    ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "zenvara-readonly-actions");

        // When linking is required, the linking button is placed before the renew button and opens
        // the dialog handled by AbrirModalVinculacionAsync.
        if (requiereVinculacion)
        {
            builder.OpenComponent<MudButton>(31);
            builder.AddComponentParameter(32, nameof(MudButton.Variant), Variant.Filled);
            builder.AddComponentParameter(33, nameof(MudButton.Color), Color.Warning);
            builder.AddComponentParameter(34, nameof(MudButton.Size), Size.Medium);
            builder.AddComponentParameter(35, nameof(MudButton.StartIcon), IconoVincular);
            builder.AddComponentParameter(36, "Class", "zenvara-readonly-btn font-weight-bold");
            // Creating the callback with this as receiver makes ComponentBase re-render after the
            // handler's task completes.
            builder.AddComponentParameter(37, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalVinculacionAsync));
            // ChildContent is supplied as a RenderFragment; its builder, contenido, has its own
            // sequence numbering, separate from the outer tree.
            builder.AddAttribute(38, nameof(MudButton.ChildContent), (RenderFragment)(contenido =>
            {
                contenido.AddMarkupContent(39, "\n                Vincular Cuenta ZenvaRa\n            ");
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudButton>(40);
        builder.AddComponentParameter(41, nameof(MudButton.Variant), Variant.Filled);
        builder.AddComponentParameter(42, nameof(MudButton.Color), Color.Primary);
        builder.AddComponentParameter(43, nameof(MudButton.Size), Size.Medium);
        builder.AddComponentParameter(44, nameof(MudButton.StartIcon), IconoAbrirExterno);
        builder.AddComponentParameter(45, "Class", "zenvara-readonly-btn font-weight-bold");
        builder.AddComponentParameter(46, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, AbrirPasarelaWebAsync));
        builder.AddAttribute(47, nameof(MudButton.ChildContent), (RenderFragment)(contenido =>
        {
            contenido.AddMarkupContent(48, "\n            Renovar en ZenvaRa\n        ");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(49, "\n\n        ");

        builder.OpenComponent<MudButton>(50);
        builder.AddComponentParameter(51, nameof(MudButton.Variant), Variant.Outlined);
        builder.AddComponentParameter(52, nameof(MudButton.Color), Color.Default);
        builder.AddComponentParameter(53, nameof(MudButton.Size), Size.Medium);
        builder.AddComponentParameter(54, nameof(MudButton.StartIcon), IconoRecargar);
        builder.AddComponentParameter(55, "Class", "zenvara-readonly-btn font-weight-bold");
        // While a check is running the button is disabled, which blocks a second overlapping call
        // to RecargarEstadoAsync.
        builder.AddComponentParameter(56, nameof(MudButton.Disabled), _verificandoPago);
        builder.AddComponentParameter(57, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, RecargarEstadoAsync));
        // The fragment reads _verificandoPago each time it renders, so every re-render swaps
        // between the spinner with "Verificando..." and the plain label.
        builder.AddAttribute(58, nameof(MudButton.ChildContent), (RenderFragment)(contenido =>
        {
            if (_verificandoPago)
            {
                contenido.OpenComponent<MudProgressCircular>(59);
                contenido.AddComponentParameter(60, nameof(MudProgressCircular.Size), Size.Small);
                contenido.AddComponentParameter(61, nameof(MudProgressCircular.Indeterminate), true);
                contenido.AddComponentParameter(62, "Class", "mr-2");
                contenido.CloseComponent();
                contenido.AddMarkupContent(63, "\n                ");
                contenido.AddMarkupContent(64, "<span>Verificando...</span>");
            }
            else
            {
                contenido.AddMarkupContent(65, "<span>Ya Pagué / Recargar</span>");
            }
        }));
        builder.CloseComponent();

        // Closes the actions row and then the outer banner div opened at sequence 0.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Opens the payment portal through the licensing service and then shows an info message; if
    /// the service call throws, the message is not shown and the exception is not caught here.
    /// </summary>
    private async Task AbrirPasarelaWebAsync()
    {
        await LicenciaState.AbrirPasarelaPagosWebAsync(ZenvaRaWebUrl);
        Snackbar.Add("Se abrió la pasarela de pagos en tu navegador web.", Severity.Info);
    }

    /// <summary>
    /// For example, a click sets the flag (spinner) and awaits the service: true shows a success
    /// message, false shows a warning to wait and retry, and an exception shows its message. In
    /// every case the flag is cleared afterwards.
    /// </summary>
    private async Task RecargarEstadoAsync()
    {
        _verificandoPago = true;
        // Re-renders before the await so the spinner is visible during the call; the automatic
        // re-render from the EventCallback comes only after the handler finishes.
        StateHasChanged();

        try
        {
            var pagoExitoso = await LicenciaState.RecargarYaPagueAsync();
            if (pagoExitoso)
            {
                Snackbar.Add("¡Membresía reactivada con éxito! Todos los módulos de escritura están disponibles.", Severity.Success);
            }
            else
            {
                Snackbar.Add("El pago aún no se refleja en los servidores de ZenvaRa. Si acabas de abonar, espera unos segundos e intenta nuevamente.", Severity.Warning);
            }
        }
        catch (Exception ex)
        {
            // The exception's Message is shown to the user directly; the exception is not
            // rethrown.
            Snackbar.Add($"Error al consultar el estado: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Runs on success, warning and error alike; without it, a failed check would leave the
            // button disabled with its spinner.
            _verificandoPago = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Shows the linking modal and waits for it to close before deciding whether to recheck the
    /// licence.
    /// </summary>
    private async Task AbrirModalVinculacionAsync()
    {
        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true
        };

        var dialog = await DialogService.ShowAsync<ZenvaRaVinculacionModal>("Vincular Cuenta de ZenvaRa", options);
        // Awaits the dialog's close; a null result or a cancelled one (including closing with the
        // close button) ends the method without rechecking.
        var result = await dialog.Result;

        if (result != null && !result.Canceled)
        {
            // Reuses the recheck flow, so a completed link refreshes the licence state with the
            // same spinner and messages as the manual button.
            await RecargarEstadoAsync();
        }
    }
}
