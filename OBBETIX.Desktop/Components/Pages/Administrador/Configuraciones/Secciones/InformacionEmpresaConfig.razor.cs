/*
 * Blazor component that loads the company's identity and tax settings from IEmpresaService, shows
 * the identity data in a MudBlazor form built by hand in BuildRenderTree, and writes everything
 * back on demand. OnInitializedAsync fills the private properties, and the text fields and logo
 * picker write user edits straight into those same properties through ValueChanged callbacks.
 * GuardarDatosEmpresaAsync sends the properties to SaveEmpresaAsync, shows a snackbar and reports
 * the saved name to the parent through OnGuardado. _isSaving disables the save button and swaps
 * its label while the save is pending.
 */
using OBBETIX.Desktop.Components.Common;
using OBBETIX.Desktop.Services.Configuracion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Pages.Administrador.Configuraciones.Secciones;

public class InformacionEmpresaConfig : ComponentBase
{
    /// <summary>
    /// SVG inner markup, not icon names. It is handed as-is to MudIcon.Icon, MudButton.StartIcon
    /// and the picker's PlaceholderIcon.
    /// </summary>
    private const string IconoTienda = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4v2h16V4zm1 10v-2l-1-5H4l-1 5v2h1v6h10v-6h4v6h2v-6h1zm-9 4H6v-4h6v4z\"/>";
    private const string IconoGuardar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string IconoLogo = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M21.9,8.89l-1.05-4.37c-0.22-0.9-1-1.52-1.91-1.52H5.05C4.15,3,3.36,3.63,3.15,4.52L2.1,8.89 c-0.24,1.02-0.02,2.06,0.62,2.88C2.8,11.88,2.91,11.96,3,12.06V19c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2v-6.94 c0.09-0.09,0.2-0.18,0.28-0.28C21.92,10.96,22.15,9.91,21.9,8.89z M18.91,4.99l1.05,4.37c0.1,0.42,0.01,0.84-0.25,1.17 C19.57,10.71,19.27,11,18.77,11c-0.61,0-1.14-0.49-1.21-1.14L16.98,5L18.91,4.99z M13,5h1.96l0.54,4.52 c0.05,0.39-0.07,0.78-0.33,1.07C14.95,10.85,14.63,11,14.22,11C13.55,11,13,10.41,13,9.69V5z M8.49,9.52L9.04,5H11v4.69 C11,10.41,10.45,11,9.71,11c-0.34,0-0.65-0.15-0.89-0.41C8.570,10.3,8.45,9.91,8.49,9.52z M4.04,9.36L5.05,5h1.97L6.44,9.86 C6.36,10.51,5.84,11,5.23,11c-0.49,0-0.8-0.29-0.93-0.47C4.03,10.21,3.94,9.78,4.04,9.36z M5,19v-6.03C5.08,12.98,5.15,13,5.23,13 c0.87,0,1.66-0.36,2.24-0.95c0.6,0.6,1.4,0.95,2.31,0.95c0.87,0,1.65-0.36,2.23-0.93c0.59,0.57,1.39,0.93,2.29,0.93 c0.84,0,1.64-0.35,2.24-0.95c0.58,0.59,1.37,0.95,2.24,0.95c0.08,0,0.15-0.02,0.23-0.03V19H5z\"/></g></g>";

    /// <summary>
    /// Both services are set by dependency injection before OnInitializedAsync runs, which is what
    /// the null! initializers rely on.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IEmpresaService EmpresaService { get; set; } = null!;

    /// <summary>
    /// Receives NombreNegocio only after a save that did not throw, and only when a parent has
    /// bound a handler.
    /// </summary>
    [Parameter] public EventCallback<string> OnGuardado { get; set; }

    private string NombreNegocio { get; set; } = "Obbetix";
    private string Telefono { get; set; } = "987654321";
    private string TipoDocumento { get; set; } = "RUC";
    private string NumeroDocumento { get; set; } = "20600111222";
    private string Direccion { get; set; } = "Av. Principal 123, Lima";
    /// <summary>
    /// Has no initializer, so it is null until the load returns; afterwards it holds the stored
    /// path or whatever the picker reports.
    /// </summary>
    private string LogoEmpresaRuta { get; set; }
    
    private string TipoImpuesto { get; set; } = "IGV";
    private decimal PorcentajeImpuesto { get; set; } = 18.0m;
    /// <summary>
    /// The three tax properties have no input in this form. The loaded values are sent back
    /// unchanged on every save.
    /// </summary>
    private bool ImpuestoActivo { get; set; }
    private bool _isSaving;

    protected override async Task OnInitializedAsync()
    {
        var empresa = await EmpresaService.GetEmpresaAsync();
        // Whitespace-only counts as blank here, so a stored "  " name becomes "OBBETIX Soft". The
        // field initializers only show until this load returns.
        NombreNegocio = !string.IsNullOrWhiteSpace(empresa.NombreComercial) ? empresa.NombreComercial : "OBBETIX Soft";
        // Null phone, document number and address become empty strings for the text fields.
        // TipoDocumento and TipoImpuesto instead fall back to "RUC" and "IGV" when null or
        // whitespace.
        Telefono = empresa.Telefono ?? string.Empty;
        TipoDocumento = !string.IsNullOrWhiteSpace(empresa.TipoDocumento) ? empresa.TipoDocumento : "RUC";
        NumeroDocumento = empresa.NumeroDocumento ?? string.Empty;
        Direccion = empresa.Direccion ?? string.Empty;
        LogoEmpresaRuta = empresa.LogoRuta;
        TipoImpuesto = !string.IsNullOrWhiteSpace(empresa.TipoImpuesto) ? empresa.TipoImpuesto : "IGV";
        // Copied with no fallback, so a stored 0 replaces the 18.0m initializer.
        PorcentajeImpuesto = empresa.PorcentajeImpuesto;
        ImpuestoActivo = empresa.ImpuestoActivo;
    }

    private async Task GuardarDatosEmpresaAsync()
    {
        // Set before the first await, so the re-render Blazor does when the handler yields already
        // shows the button disabled with "Guardando...".
        _isSaving = true;
        try 
        {
            // Arguments are positional and must follow SaveEmpresaAsync's parameter order. The two
            // literal nulls sit between the logo path and the tax type.
            await EmpresaService.SaveEmpresaAsync(
                NombreNegocio, 
                Telefono, 
                TipoDocumento, 
                NumeroDocumento, 
                Direccion, 
                LogoEmpresaRuta,
                null, null,
                TipoImpuesto,
                PorcentajeImpuesto,
                ImpuestoActivo
            );
            // Reached only if the save completes. An exception skips the snackbar and the
            // callback, and it propagates after finally clears _isSaving.
            Snackbar.Add("Datos de la empresa guardados correctamente en la base de datos", Severity.Success);
            
            if (OnGuardado.HasDelegate)
            {
                // Sends the name exactly as typed. Unlike the load, the save path applies no
                // "OBBETIX Soft" fallback.
                await OnGuardado.InvokeAsync(NombreNegocio);
            }
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Each call's sequence numbers are fixed literals, so the diff can match frames between
    /// renders. Every nested RenderFragment gets its own builder and restarts numbering at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "empresa-config-root d-flex flex-column gap-3 w-100");

        // Cabecera con título y botón de guardado
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "app-card-container pa-3 mb-1");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex align-center justify-space-between flex-wrap gap-2");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex align-center gap-3");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pa-2 rounded");
        builder.AddAttribute(10, "style", "background: rgba(14, 165, 233, 0.12); color: var(--mud-palette-primary);");
        builder.OpenComponent<MudIcon>(11);
        builder.AddComponentParameter(12, "Icon", IconoTienda);
        builder.AddComponentParameter(13, "Size", Size.Large);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.OpenComponent<MudText>(15);
        builder.AddComponentParameter(16, "Typo", Typo.h6);
        builder.AddComponentParameter(17, "Class", "app-text-bold");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(titulo =>
            titulo.AddContent(0, "Información de la Empresa")));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(19);
        builder.AddComponentParameter(20, "Typo", Typo.button);
        builder.AddComponentParameter(21, "Class", "u-text-muted");
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(subtitulo =>
            subtitulo.AddContent(0, "Parámetros generales de identificación del negocio e información fiscal.")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<MudButton>(23);
        builder.AddComponentParameter(24, "Variant", Variant.Filled);
        builder.AddComponentParameter(25, "Color", Color.Primary);
        builder.AddComponentParameter(26, "StartIcon", IconoGuardar);
        // While a save is pending, the disabled button blocks a second concurrent SaveEmpresaAsync
        // call.
        builder.AddComponentParameter(27, "Disabled", _isSaving);
        // Created with this as receiver, so the component re-renders after the handler finishes
        // and _isSaving is false again.
        builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarDatosEmpresaAsync));
        builder.AddAttribute(29, "ChildContent", (RenderFragment)(boton =>
            boton.AddContent(0, _isSaving ? "Guardando..." : "Guardar Cambios")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Formulario con logo y datos de la empresa
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "app-card-container pa-4");
        builder.OpenComponent<MudGrid>(32);
        builder.AddComponentParameter(33, "Spacing", 3);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 12);
            grid.AddComponentParameter(2, "md", 4);
            grid.AddAttribute(3, "ChildContent", (RenderFragment)(logo =>
            {
                logo.OpenComponent<GlobalImagePicker>(0);
                logo.AddComponentParameter(1, "AllowMultipleSelection", false);
                logo.AddComponentParameter(2, "FolderName", "Empresa");
                logo.AddComponentParameter(3, "Title", "Logo de la Empresa");
                logo.AddComponentParameter(4, "PlaceholderIcon", IconoLogo);
                logo.AddComponentParameter(5, "ImagePath", LogoEmpresaRuta);
                // The new path only lives in the component until Guardar Cambios is pressed;
                // nothing is persisted here.
                logo.AddComponentParameter(6, "ImagePathChanged", EventCallback.Factory.Create<string>(this, valor => LogoEmpresaRuta = valor));
                logo.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(4);
            grid.AddComponentParameter(5, "xs", 12);
            grid.AddComponentParameter(6, "md", 8);
            grid.AddAttribute(7, "ChildContent", (RenderFragment)(datos =>
            {
                datos.OpenComponent<MudGrid>(0);
                datos.AddComponentParameter(1, "Spacing", 2);
                datos.AddAttribute(2, "ChildContent", (RenderFragment)(campos =>
                {
                    // The sm widths pair up as 8+4 and 4+8 to fill 12-column rows from the sm
                    // breakpoint. The address passes null, so it keeps xs 12 and spans the full
                    // row.
                    AgregarCampo(campos, 8, "Nombre Comercial / Razón Social", null, NombreNegocio, valor => NombreNegocio = valor);
                    AgregarCampo(campos, 4, "Teléfono de Contacto", null, Telefono, valor => Telefono = valor);
                    AgregarCampo(campos, 4, "Tipo Documento", "ej. RIF, NIT, RUC, Cédula", TipoDocumento, valor => TipoDocumento = valor);
                    AgregarCampo(campos, 8, "Número de Documento", null, NumeroDocumento, valor => NumeroDocumento = valor);
                    AgregarCampo(campos, null, "Dirección Fiscal / Local Principal", null, Direccion, valor => Direccion = valor);
                }));
                datos.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one grid cell holding an outlined, dense MudTextField bound to value. Edits come
    /// back through asignar, which writes the matching property. The component then re-renders and
    /// passes the new value back in.
    /// </summary>
    private void AgregarCampo(RenderTreeBuilder builder, int? sm, string label, string? placeholder, string value, Action<string> asignar)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        // Without sm, only xs=12 is set, so the cell is full width at every breakpoint.
        if (sm.HasValue)
        {
            builder.AddComponentParameter(2, "sm", sm.Value);
        }
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(campo =>
        {
            campo.OpenComponent<MudTextField<string>>(0);
            campo.AddComponentParameter(1, "Label", label);
            // The parameter is added only when a hint is supplied, leaving MudTextField's own
            // default otherwise.
            if (placeholder != null)
            {
                campo.AddComponentParameter(2, "Placeholder", placeholder);
            }
            campo.AddComponentParameter(3, "Variant", Variant.Outlined);
            campo.AddComponentParameter(4, "Margin", Margin.Dense);
            campo.AddComponentParameter(5, "Value", value);
            // value is captured at render time. Each keystroke or change runs asignar, and the
            // following render supplies the updated value.
            campo.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, asignar));
            campo.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
