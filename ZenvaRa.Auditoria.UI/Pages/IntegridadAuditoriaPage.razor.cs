/*
 * Runs an on-demand integrity check of the audit log's hash chain and shows the outcome on a
 * Blazor page at /auditoria/integridad, with the render tree built by hand instead of from Razor
 * markup. BuildRenderTree lays out a header, then a card whose content area comes from
 * RenderEstado and whose action area comes from RenderAcciones. The fields _verificando and
 * _resultado are the page's whole state. The render methods read them to choose what to show, and
 * VerificarCadenaAsync, wired to the button's click, is the only code that writes them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Ports;

namespace ZenvaRa.Auditoria.UI.Pages;

[Route("/auditoria/integridad")]
public class IntegridadAuditoriaPage : ComponentBase
{
    /// <summary>
    /// Filled in by Blazor's injection before the first render; the null! initializer only silences
    /// the nullable warning.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IAuditoriaService AuditoriaService { get; set; } = null!;

    /// <summary>
    /// True from the start of VerificarCadenaAsync until its finally block, which lasts the whole
    /// service call; it shows the spinner and disables the button.
    /// </summary>
    private bool _verificando;
    /// <summary>
    /// Null before any check, while a check is running, and after a check whose service call threw;
    /// otherwise it holds the last result returned by the service.
    /// </summary>
    private ResultadoVerificacionCadena? _resultado;

    /// <summary>
    /// Each numeric argument is the sequence number of a frame and must stay a fixed literal at its
    /// call site, because the renderer diffs frames by these numbers. Within one builder the
    /// numbers rise, so the header uses 4–19 and the card starts at 21.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Small);
        builder.AddComponentParameter(2, "Class", "mt-4");
        // The cast to RenderFragment is needed because a lambda has no type of its own and
        // AddAttribute would otherwise not accept it as the component's ChildContent value.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenedor =>
        {
            RenderEncabezado(contenedor);

            contenedor.OpenComponent<MudCard>(21);
            contenedor.AddComponentParameter(22, "Elevation", 3);
            contenedor.AddComponentParameter(23, "Class", "pa-4 mb-4");
            contenedor.AddAttribute(24, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<MudCardContent>(25);
                // Passed as a method group, so RenderEstado runs again each time the card content
                // renders and reads the fields as they are at that moment.
                tarjeta.AddAttribute(26, "ChildContent", (RenderFragment)RenderEstado);
                tarjeta.CloseComponent();

                tarjeta.OpenComponent<MudCardActions>(88);
                tarjeta.AddAttribute(89, "ChildContent", (RenderFragment)RenderAcciones);
                tarjeta.CloseComponent();
            }));
            contenedor.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Typo", Typo.h4);
        builder.AddComponentParameter(6, "GutterBottom", true);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(titulo =>
        {
            titulo.OpenComponent<MudIcon>(8);
            titulo.AddComponentParameter(9, "Icon", Icons.Material.Filled.VerifiedUser);
            titulo.AddComponentParameter(10, "Size", Size.Large);
            titulo.AddComponentParameter(11, "Class", "mr-2");
            titulo.CloseComponent();
            titulo.AddMarkupContent(12, " Diagnóstico de Integridad Criptográfica (Hash Chain)");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(14);
        builder.AddComponentParameter(15, "Typo", Typo.body2);
        builder.AddComponentParameter(16, "Color", Color.Secondary);
        builder.AddComponentParameter(17, "Class", "mb-4");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(descripcion =>
        {
            descripcion.AddMarkupContent(19, "Verifica la inmutabilidad de la cadena de hashes SHA-256 en la base de datos de auditoría para detectar manipulaciones o eliminaciones externas.");
        }));
        builder.CloseComponent();
    }

    private void RenderEstado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(27);
        builder.AddComponentParameter(28, "Typo", Typo.h6);
        builder.AddComponentParameter(29, "Class", "mb-2");
        builder.AddAttribute(30, "ChildContent", (RenderFragment)(titulo =>
        {
            titulo.AddMarkupContent(31, "Estado de la Bitácora");
        }));
        builder.CloseComponent();

        // Copied to a local because the nested ChildContent lambdas run later, when MudAlert
        // renders, and VerificarCadenaAsync may already have set the field back to null by then.
        var resultado = _resultado;

        // Checked before the result so the spinner always wins; _resultado is also null during a
        // run because it is cleared at the start.
        if (_verificando)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "d-flex flex-column align-center py-4");

            builder.OpenComponent<MudProgressCircular>(34);
            builder.AddComponentParameter(35, "Indeterminate", true);
            builder.AddComponentParameter(36, "Size", Size.Large);
            builder.AddComponentParameter(37, "Color", Color.Primary);
            builder.CloseComponent();

            builder.OpenComponent<MudText>(39);
            builder.AddComponentParameter(40, "Typo", Typo.body1);
            builder.AddComponentParameter(41, "Class", "mt-3");
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(texto =>
            {
                texto.AddContent(43, "Calculando y verificando firmas hash SHA-256...");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
        else if (resultado != null)
        {
            if (resultado.EsValida)
            {
                builder.OpenComponent<MudAlert>(44);
                builder.AddComponentParameter(45, "Severity", Severity.Success);
                builder.AddComponentParameter(46, "Variant", Variant.Filled);
                builder.AddComponentParameter(47, "Icon", Icons.Material.Filled.CheckCircle);
                builder.AddComponentParameter(48, "Class", "my-3");
                builder.AddAttribute(49, "ChildContent", (RenderFragment)(alerta =>
                {
                    alerta.OpenComponent<MudText>(50);
                    alerta.AddComponentParameter(51, "Typo", Typo.subtitle1);
                    alerta.AddAttribute(52, "ChildContent", (RenderFragment)(texto =>
                    {
                        // AddMarkupContent emits the string as raw HTML, so the strong tag makes
                        // the text bold; this is only used with fixed literals.
                        texto.AddMarkupContent(53, "<strong>¡Cadena de Auditoría 100% Íntegra e Inalterada!</strong>");
                    }));
                    alerta.CloseComponent();

                    alerta.OpenComponent<MudText>(55);
                    alerta.AddComponentParameter(56, "Typo", Typo.body2);
                    alerta.AddAttribute(57, "ChildContent", (RenderFragment)(texto =>
                    {
                        texto.AddContent(58, "Se han verificado ");
                        // The count of verified records gets its own frame between the two text
                        // pieces, so for example 1500 renders as "Se han verificado 1500
                        // registros…".
                        texto.AddContent(59, resultado.TotalRegistrosVerificados);
                        texto.AddMarkupContent(60, " registros consecutivos. Ningún registro ha sido modificado o borrado fuera del sistema.");
                    }));
                    alerta.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudAlert>(61);
                builder.AddComponentParameter(62, "Severity", Severity.Error);
                builder.AddComponentParameter(63, "Variant", Variant.Filled);
                builder.AddComponentParameter(64, "Icon", Icons.Material.Filled.GppBad);
                builder.AddComponentParameter(65, "Class", "my-3");
                builder.AddAttribute(66, "ChildContent", (RenderFragment)(alerta =>
                {
                    alerta.OpenComponent<MudText>(67);
                    alerta.AddComponentParameter(68, "Typo", Typo.subtitle1);
                    alerta.AddAttribute(69, "ChildContent", (RenderFragment)(texto =>
                    {
                        texto.AddMarkupContent(70, "<strong>¡ALERTA DE SEGURIDAD: Discrepancia Criptográfica Detectada!</strong>");
                    }));
                    alerta.CloseComponent();

                    alerta.OpenComponent<MudText>(72);
                    alerta.AddComponentParameter(73, "Typo", Typo.body2);
                    alerta.AddAttribute(74, "ChildContent", (RenderFragment)(texto =>
                    {
                        texto.AddContent(75, "Registro corrupto inicial: #");
                        // Appended right after "#", so an id of 42 reads "Registro corrupto
                        // inicial: #42".
                        texto.AddContent(76, resultado.IdPrimerRegistroCorrupto);
                    }));
                    alerta.CloseComponent();

                    alerta.OpenComponent<MudText>(78);
                    alerta.AddComponentParameter(79, "Typo", Typo.body2);
                    alerta.AddAttribute(80, "ChildContent", (RenderFragment)(texto =>
                    {
                        // The detail text comes from the service, so it goes through AddContent,
                        // which renders it as encoded text rather than as markup.
                        texto.AddContent(81, resultado.DetalleError);
                    }));
                    alerta.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }
        else
        {
            // Idle hint. It shows before the first check and again after a check whose call threw,
            // since _resultado stays null in that case.
            builder.OpenComponent<MudAlert>(82);
            builder.AddComponentParameter(83, "Severity", Severity.Info);
            builder.AddComponentParameter(84, "Class", "my-3");
            builder.AddAttribute(85, "ChildContent", (RenderFragment)(alerta =>
            {
                alerta.AddMarkupContent(86, "Presione el botón inferior para ejecutar la verificación completa de la bitácora.");
            }));
            builder.CloseComponent();
        }
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(90);
        builder.AddComponentParameter(91, "Variant", Variant.Filled);
        builder.AddComponentParameter(92, "Color", Color.Primary);
        builder.AddComponentParameter(93, "StartIcon", Icons.Material.Filled.Security);
        // Because this component is the receiver, Blazor re-renders it when the async handler
        // first yields, which shows the spinner. It re-renders again when the handler finishes,
        // which shows the result.
        builder.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, VerificarCadenaAsync));
        // Keeps the button from starting a second check while one is still awaiting the service.
        builder.AddComponentParameter(95, "Disabled", _verificando);
        builder.AddAttribute(96, "ChildContent", (RenderFragment)(boton =>
        {
            boton.AddMarkupContent(97, "Verificar Integridad Ahora");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sets the busy state, awaits the service, then reports the outcome twice: as a transient
    /// snackbar and as the lasting alert drawn by RenderEstado.
    /// </summary>
    private async Task VerificarCadenaAsync()
    {
        _verificando = true;
        // Clearing the old result keeps a previous verdict from lingering on screen next to the
        // spinner.
        _resultado = null;

        try
        {
            _resultado = await AuditoriaService.VerificarIntegridadCadenaAsync();
            
            // The snackbar mirrors the alert's branch, so a valid chain gives a success toast and
            // a broken chain gives an error toast.
            if (_resultado.EsValida)
            {
                Snackbar.Add("Verificación completada: La bitácora es íntegra.", Severity.Success);
            }
            else
            {
                Snackbar.Add("¡Fallo de integridad criptográfica detectado!", Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al ejecutar diagnóstico: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Done in finally so the spinner goes away and the button is enabled again whether the
            // call succeeded, reported corruption or threw.
            _verificando = false;
        }
    }
}
