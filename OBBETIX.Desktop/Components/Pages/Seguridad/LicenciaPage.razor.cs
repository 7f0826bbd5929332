/*
 * Renders a standalone licensing screen that shows whether the app's license is active, lists
 * purchasable plans, and offers actions to link an account, open a purchase or management page in
 * the system browser, re-check the license, or go to login. On initialization, CargarDatosAsync
 * loads the locally cached token info and the plan list. BuildRenderTree then reads those fields,
 * plus the injected license state service, to choose between a spinner and the status box with the
 * plan grid. The _cargando and _procesandoPago flags are shared between the async handlers and the
 * render code: handlers set them before awaiting and clear them afterwards. Closing the account
 * modal always leads into ReverificarLicencia, which either navigates to /login or reloads the
 * page data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Licensing.Modelos;
using ZenvaRa.Licensing.Servicios;
using OBBETIX.Desktop.Services.Licencia;

namespace OBBETIX.Desktop.Components.Pages.Seguridad;

/// <summary>
/// The page renders inside EmptyLayout instead of the app's usual layout and is reached directly at
/// /licencia.
/// </summary>
[Layout(typeof(OBBETIX.Desktop.Components.Layout.EmptyLayout))]
[Route("/licencia")]
public class LicenciaPage : ComponentBase
{
    /// <summary>
    /// Raw SVG inner markup handed to MudBlazor as icon values (StartIcon and MudIcon's Icon), so
    /// any edit must keep valid SVG element syntax and the escaped quotes.
    /// </summary>
    private const string IconoCuenta = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 4c1.93 0 3.5 1.57 3.5 3.5S13.93 13 12 13s-3.5-1.57-3.5-3.5S10.07 6 12 6zm0 14c-2.03 0-4.43-.82-6.14-2.88C7.55 15.8 9.68 15 12 15s4.45.8 6.14 2.12C16.43 19.18 14.03 20 12 20z\"/></g>";
    private const string IconoActiva = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string IconoVencida = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";
    private const string IconoRecargar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// The null! initializers only satisfy nullable analysis; Blazor assigns these injected
    /// services before OnInitializedAsync runs, so they must not be used earlier.
    /// </summary>
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ILicenciaStateService LicenciaState { get; set; } = null!;
    [Inject] private ITokenLocalService TokenService { get; set; } = null!;
    [Inject] private ITelemetriaClienteService TelemetriaService { get; set; } = null!;
    [Inject] private ILicenciaClientService LicenciaService { get; set; } = null!;

    /// <summary>
    /// Starts true so any render before the first load finishes shows the spinner instead of a
    /// status box built from a null token and an empty plan list.
    /// </summary>
    private bool _cargando = true;
    /// <summary>
    /// One flag is shared by every plan button, so while one purchase launch is in flight all plan
    /// buttons are disabled and show a spinner.
    /// </summary>
    private bool _procesandoPago = false;
    /// <summary>
    /// Stays null until the first load completes; the render code treats null as not valid, with
    /// zero days and fallback texts.
    /// </summary>
    private InfoTokenLocal? _infoToken;
    /// <summary>
    /// Starts as an empty list rather than null so _planes.Count is safe before loading; each load
    /// replaces the whole list.
    /// </summary>
    private List<SistemaPlanMonolitoDTO> _planes = new();

    protected override async Task OnInitializedAsync()
    {
        await CargarDatosAsync();
    }

    /// <summary>
    /// Used both at startup and after a failed re-verification. The two calls run one after the
    /// other, token first, then plans. If either throws, the exception propagates to the caller and
    /// _cargando is not reset.
    /// </summary>
    private async Task CargarDatosAsync()
    {
        _cargando = true;

        // Obtener info del token de cache local
        _infoToken = await TokenService.ValidarTokenLocalAsync();

        // Obtener planes del sistema
        _planes = await TelemetriaService.ObtenerPlanesAsync("obbetix");

        // Cleared only after both loads finish, so the status box and plan grid are never drawn
        // from a half-loaded state.
        _cargando = false;
    }

    /// <summary>
    /// Opens a fixed subscription page in the default browser through the MAUI Launcher and reports
    /// the outcome in a snackbar. Any exception, including a URI format error, becomes an error
    /// snackbar carrying its message.
    /// </summary>
    private async Task IniciarPagoPlan(SistemaPlanMonolitoDTO plan)
    {
        _procesandoPago = true;
        try
        {
            var urlSuscripcion = "https://licencias.example/sistemas/obbetix";
            await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(urlSuscripcion));
            Snackbar.Add("Se abrió la página de ZenvaRa en su navegador para adquirir el plan.", Severity.Info);
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error al abrir la pasarela: " + ex.Message, Severity.Error);
        }
        finally
        {
            // Reset in finally so the plan buttons re-enable whether the launch succeeded or
            // threw.
            _procesandoPago = false;
        }
    }

    private async Task IniciarPagoStripe(Guid planId)
    {
        _procesandoPago = true;
        try
        {
            // Llamar al bridge en el cliente para generar Stripe Checkout Session URL
            var checkoutUrl = await LicenciaService.CrearCheckoutSessionUrlAsync(planId);
            if (!string.IsNullOrEmpty(checkoutUrl))
            {
                // Abrir el enlace real en el navegador predeterminado
                await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(checkoutUrl));
                Snackbar.Add("Se abrió la pasarela de pago seguro en su navegador.", Severity.Info);
            }
            else
            {
                Snackbar.Add("No se pudo generar la sesión de pago. Verifique su conexión.", Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error al iniciar pago: " + ex.Message, Severity.Error);
        }
        finally
        {
            _procesandoPago = false;
        }
    }

    /// <summary>
    /// Asks the licensing client for a management portal URL and opens it in the browser. A null or
    /// empty URL only shows a warning and opens nothing. This handler never touches
    /// _procesandoPago, so the button that calls it stays enabled while it runs.
    /// </summary>
    private async Task GestionarPortalStripe()
    {
        try
        {
            var urlPortal = await LicenciaService.CrearPortalSessionUrlAsync();
            if (!string.IsNullOrEmpty(urlPortal))
            {
                await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(urlPortal));
            }
            else
            {
                Snackbar.Add("No se pudo abrir el portal de suscripción.", Severity.Warning);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add("Error: " + ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Asks the licensing client whether access is now granted. Setting _cargando first swaps the
    /// page body for the spinner while the check runs. On success it shows a message and navigates
    /// to /login. Otherwise it shows the service's message, or a fallback when that is null, and
    /// reloads token and plans so the status box reflects any change.
    /// </summary>
    private async Task ReverificarLicencia()
    {
        _cargando = true;
        var acceso = await LicenciaService.VerificarAccesoInicialAsync();
        if (acceso.TieneAcceso)
        {
            Snackbar.Add("¡Licencia verificada con éxito! Redirigiendo...", Severity.Success);
            Navigation.NavigateTo("/login");
        }
        else
        {
            Snackbar.Add(acceso.Mensaje ?? "La licencia sigue inactiva o pendiente de pago.", Severity.Warning);
            await CargarDatosAsync();
        }
        // On the failure path CargarDatosAsync has already cleared the flag; this line covers the
        // success path, where navigation has been requested but the component may still render
        // once more.
        _cargando = false;
    }

    /// <summary>
    /// Builds a typed parameter set for the membership modal. The lambda selectors bind each value
    /// to a named modal parameter at compile time, so renaming a parameter in the modal breaks the
    /// build instead of silently dropping the value.
    /// </summary>
    private async Task AbrirModalZenvaRaAsync()
    {
        var parameters = new DialogParameters<ZenvaRa.UI.Shared.Components.Licensing.ZenvaRaMembershipModal>
        {
            { x => x.SistemaSlug, "obbetix" },
            { x => x.SistemaNombre, "OBBETIX Soft" },
            { x => x.VersionApp, "1.0.0" },
            { x => x.ZenvaRaWebUrl, "https://licencias.example" }
        };

        // A small-width, full-width dialog that can be dismissed with its close button or the
        // Escape key.
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
            CloseButton = true,
            CloseOnEscapeKey = true
        };

        // Shown with an empty title. Awaiting Result waits until the modal closes by any means.
        // The result is never inspected, so re-verification runs whether the user confirmed,
        // cancelled or pressed Escape.
        var dialog = await DialogService.ShowAsync<ZenvaRa.UI.Shared.Components.Licensing.ZenvaRaMembershipModal>("", parameters, options);
        var dialogResult = await dialog.Result;

        // Al cerrar el modal, re-verificamos la licencia por si se activó remoto o vinculó el token
        await ReverificarLicencia();
    }

    private void IrAlLogin()
    {
        Navigation.NavigateTo("/login");
    }

    /// <summary>
    /// Hand-written render tree. Each sequence number is a fixed literal that identifies its call
    /// site, and Blazor's diff matches nodes between renders by these numbers, so they must not be
    /// computed or reordered. Reusing the same numbers on every pass of the plan loop is expected.
    /// Every Open call needs a matching Close in nesting order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "licencia-root-container");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "licencia-card");
        // The static header is inserted as one raw HTML block that Blazor does not diff
        // internally, which is why the ampersands are written as &amp; entities.
        builder.AddMarkupContent(4,
            "<div class=\"licencia-header\">" +
            "<div class=\"licencia-icon-wrap\" style=\"background: transparent; border: none; box-shadow: none;\">" +
            "<img src=\"_content/ZenvaRa.UI.Shared/img/jvlogo.png\" style=\"width: 58px; height: 58px; object-fit: contain; filter: drop-shadow(0 2px 10px rgba(0, 206, 201, 0.4));\" alt=\"ZenvaRa\"></div>" +
            "<h2 class=\"licencia-title\">Gestión de Licencia &amp; Suscripción</h2>" +
            "<div style=\"display: inline-flex; align-items: center; gap: 6px; margin-top: 4px; padding: 2px 10px; background: rgba(0, 206, 201, 0.08); border: 1px solid rgba(0, 206, 201, 0.2); border-radius: 999px;\">" +
            "<span style=\"font-size: 0.72rem; font-weight: 700; letter-spacing: 0.08em; color: #00cec9; text-transform: uppercase;\">ZENVARA CLOUD LICENSING</span></div>" +
            "<p class=\"licencia-subtitle\" style=\"margin-top: 6px;\">OBBETIX POS • Facturación &amp; Control de Inventario</p></div>");

        // Vincular cuenta
        builder.OpenElement(5, "div");
        // Centers the link-account button above the status area, and it is shown in both the
        // loading and the loaded state.
        builder.AddAttribute(6, "class", "d-flex justify-center mb-4");
        builder.OpenComponent<MudButton>(7);
        builder.AddComponentParameter(8, "Variant", Variant.Filled);
        builder.AddComponentParameter(9, "Color", Color.Primary);
        builder.AddComponentParameter(10, "StartIcon", IconoCuenta);
        // Creating the callback with this as receiver makes the component re-render after
        // AbrirModalZenvaRaAsync completes.
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalZenvaRaAsync));
        // ChildContent is passed as a RenderFragment; its inner builder has its own sequence
        // space, so 13 does not clash with the outer numbers.
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(contenido =>
            contenido.AddMarkupContent(13, "Vincular con Cuenta ZenvaRa / Transferir Asiento")));
        builder.CloseComponent();
        builder.CloseElement();

        // While loading, only the spinner is drawn below the link button, and the status box,
        // plans and footer actions are omitted.
        if (_cargando)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex justify-center my-6");
            builder.OpenComponent<MudProgressCircular>(16);
            builder.AddComponentParameter(17, "Color", Color.Primary);
            builder.AddComponentParameter(18, "Indeterminate", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // The license counts as active if either source says so. Days shown are the larger of
            // the two: for example, a token with 3 days and a state service reporting 10 shows 10,
            // and a null token counts as 0.
            var licenciaActiva = (_infoToken?.EsValido ?? false) || LicenciaState.EsValida;
            var diasRestantes = Math.Max(_infoToken?.DiasRestantes ?? 0, LicenciaState.DiasRestantesVisibles);

            // Estado de la licencia
            builder.OpenElement(19, "div");
            // Switches the box's CSS class between the active and expired styles based on the
            // combined result.
            builder.AddAttribute(20, "class", "licencia-status-box " + (licenciaActiva ? "status-activa" : "status-vencida"));
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "status-indicator");
            builder.OpenComponent<MudIcon>(23);
            builder.AddComponentParameter(24, "Icon", licenciaActiva ? IconoActiva : IconoVencida);
            builder.AddComponentParameter(25, "Color", licenciaActiva ? Color.Success : Color.Error);
            builder.AddComponentParameter(26, "Size", Size.Medium);
            builder.CloseComponent();
            builder.AddMarkupContent(27, " ");
            builder.OpenElement(28, "div");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "status-label");
            if (licenciaActiva)
            {
                builder.OpenElement(31, "strong");
                // Falls back to fixed texts when the state service gives no label or the token has
                // no plan name.
                builder.AddContent(32, LicenciaState.EstadoVisual ?? "Licencia Activa");
                builder.AddMarkupContent(33, " • ");
                builder.AddContent(34, _infoToken?.PlanNombre ?? "Membresía ZenvaRa");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(35, "<strong style=\"color: var(--mud-palette-error);\">Suscripción Vencida o Pendiente</strong>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(36, " ");

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "status-sub");
            if (licenciaActiva)
            {
                // The unlimited check only runs inside the active branch, so an unlimited license
                // is shown as unlimited only when one of the two sources reports it valid.
                if (LicenciaState.EsIlimitada)
                {
                    builder.AddMarkupContent(39, "<span>Uso Ilimitado • Licencia Vitalicia (De por vida)</span>");
                }
                else
                {
                    builder.OpenElement(40, "span");
                    builder.AddContent(41, "Expira en ");
                    builder.AddContent(42, diasRestantes);
                    builder.AddMarkupContent(43, " días (");
                    // The expiry date is optional. When present it is formatted as day/month/year
                    // with 24-hour time; when missing, the fallback text appears in the
                    // parentheses while the day count is still shown.
                    builder.AddContent(44, _infoToken?.FechaExpiracion?.ToString("dd/MM/yyyy HH:mm") ?? "Sincronizado con ZenvaRa");
                    builder.AddContent(45, ")");
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(46, "<span>Para seguir utilizando el sistema, seleccione un plan y active su suscripción.</span>");
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The management button is drawn only for an active license, inside the status box and
            // pushed to the right by ml-auto.
            if (licenciaActiva)
            {
                builder.OpenComponent<MudButton>(47);
                builder.AddComponentParameter(48, "Variant", Variant.Outlined);
                builder.AddComponentParameter(49, "Color", Color.Primary);
                builder.AddComponentParameter(50, "Size", Size.Small);
                builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GestionarPortalStripe));
                builder.AddComponentParameter(52, "Class", "ml-auto");
                builder.AddAttribute(53, "ChildContent", (RenderFragment)(contenido =>
                    contenido.AddMarkupContent(54, "Gestionar en Stripe")));
                builder.CloseComponent();
            }
            // Closes the status box opened with sequence 19; the indicator, label and sub-label
            // divs were all closed before the optional button.
            builder.CloseElement();

            // Planes disponibles
            if (_planes.Count > 0)
            {
                builder.AddMarkupContent(55, "<h3 class=\"planes-heading\">Planes de Suscripción</h3>");
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "planes-grid");
                foreach (var plan in _planes)
                {
                    builder.OpenElement(58, "div");
                    // When the plan is not featured, the class string ends in a trailing space,
                    // which browsers ignore.
                    builder.AddAttribute(59, "class", "plan-card " + (plan.EsDestacado ? "plan-card-featured" : ""));
                    if (plan.EsDestacado)
                    {
                        builder.AddMarkupContent(60, "<span class=\"plan-badge\">RECOMENDADO</span>");
                    }

                    builder.OpenElement(61, "h4");
                    builder.AddAttribute(62, "class", "plan-name");
                    builder.AddContent(63, plan.NombrePlan);
                    builder.CloseElement();
                    builder.AddMarkupContent(64, " ");

                    builder.OpenElement(65, "p");
                    builder.AddAttribute(66, "class", "plan-desc");
                    builder.AddContent(67, plan.Descripcion ?? "Acceso completo a todas las funcionalidades del software.");
                    builder.CloseElement();
                    builder.AddMarkupContent(68, " ");

                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "plan-price");
                    // A positive discount shows the original Precio struck through above
                    // PrecioFinal. Both use F2 with the current culture, so 19.9 prints as 19.90,
                    // and the decimal separator follows the machine's culture.
                    if (plan.Descuento > 0m)
                    {
                        builder.OpenElement(71, "div");
                        builder.AddAttribute(72, "style", "font-size: 0.8rem; text-decoration: line-through; color: #94a3b8;");
                        builder.AddMarkupContent(73, "$");
                        builder.AddContent(74, plan.Precio.ToString("F2"));
                        builder.AddMarkupContent(75, " USD");
                        builder.CloseElement();
                    }
                    builder.OpenElement(76, "span");
                    builder.AddAttribute(77, "class", "price-val");
                    builder.AddContent(78, "$");
                    builder.AddContent(79, plan.PrecioFinal.ToString("F2"));
                    builder.CloseElement();
                    builder.AddMarkupContent(80, " ");
                    builder.OpenElement(81, "span");
                    builder.AddAttribute(82, "class", "price-cycle");
                    builder.AddContent(83, "/");
                    builder.AddContent(84, plan.TextoDuracion);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(85, " ");

                    builder.OpenComponent<MudButton>(86);
                    builder.AddComponentParameter(87, "Variant", Variant.Filled);
                    builder.AddComponentParameter(88, "Color", plan.EsDestacado ? Color.Primary : Color.Secondary);
                    builder.AddComponentParameter(89, "FullWidth", true);
                    // The lambda captures the foreach variable, which is a fresh variable on every
                    // pass in C#, so each button passes its own plan.
                    builder.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IniciarPagoPlan(plan)));
                    // Both the Disabled value and the spinner in the content read _procesandoPago
                    // at render time, so every plan card updates together when the flag changes.
                    builder.AddComponentParameter(91, "Disabled", _procesandoPago);
                    builder.AddComponentParameter(92, "Class", "mt-4");
                    builder.AddAttribute(93, "ChildContent", (RenderFragment)(contenido =>
                    {
                        if (_procesandoPago)
                        {
                            contenido.OpenComponent<MudProgressCircular>(94);
                            contenido.AddComponentParameter(95, "Size", Size.Small);
                            contenido.AddComponentParameter(96, "Indeterminate", true);
                            contenido.AddComponentParameter(97, "Class", "mr-2");
                            contenido.CloseComponent();
                        }
                        contenido.AddMarkupContent(98, " Adquirir Plan");
                    }));
                    builder.CloseComponent();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // With no plans returned, a dashed notice points the user to the link-account
                // button instead of drawing an empty grid.
                builder.AddMarkupContent(99,
                    "<div class=\"pa-4 my-4 text-center\" style=\"background: #f8fafc; border: 1px dashed #cbd5e1; border-radius: 12px;\">" +
                    "<p style=\"color: #64748b; font-size: 0.95rem; margin: 0;\">" +
                    "No hay planes de pago configurados en línea para este software. Si ya dispones de una membresía o licencia, haz clic en <strong>Vincular con Cuenta ZenvaRa</strong> arriba." +
                    "</p></div>");
            }

            // Acciones
            builder.OpenElement(100, "div");
            // Footer actions are drawn only after loading: re-verify triggers ReverificarLicencia
            // and the second button navigates straight to /login.
            builder.AddAttribute(101, "class", "licencia-footer-actions");

            builder.OpenComponent<MudButton>(102);
            builder.AddComponentParameter(103, "Variant", Variant.Text);
            builder.AddComponentParameter(104, "Color", Color.Default);
            builder.AddComponentParameter(105, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReverificarLicencia));
            builder.AddComponentParameter(106, "Disabled", _cargando);
            builder.AddAttribute(107, "ChildContent", (RenderFragment)(contenido =>
            {
                contenido.OpenComponent<MudIcon>(108);
                contenido.AddComponentParameter(109, "Icon", IconoRecargar);
                contenido.AddComponentParameter(110, "Class", "mr-1");
                contenido.CloseComponent();
                contenido.AddMarkupContent(111, " Re-verificar Pago");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(112, " ");

            builder.OpenComponent<MudButton>(113);
            builder.AddComponentParameter(114, "Variant", Variant.Text);
            builder.AddComponentParameter(115, "Color", Color.Default);
            builder.AddComponentParameter(116, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, IrAlLogin));
            builder.AddAttribute(117, "ChildContent", (RenderFragment)(contenido =>
                contenido.AddMarkupContent(118, "Ir al Inicio de Sesión")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        // Closes the card div opened with sequence 2 and then the outer section opened with
        // sequence 0.
        builder.CloseElement();
        builder.CloseElement();
    }
}
