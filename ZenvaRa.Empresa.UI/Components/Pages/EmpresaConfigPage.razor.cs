/*
 * Renders a page for editing the company's identification and tax data and for maintaining a list
 * of countries, building the whole UI by hand in BuildRenderTree. On initialization it loads the
 * company record into an editable ActualizarEmpresaDto, then loads the country list, both through
 * the injected service. Inputs write straight into private fields through ValueChanged callbacks.
 * The save, add and delete buttons call the service and report the outcome in a snackbar. After a
 * country change, the list is reloaded so the table shows what the service returns.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Empresa.Shared.DTOs;
using ZenvaRa.Empresa.Shared.Services;

namespace ZenvaRa.Empresa.UI.Components.Pages;

/// <summary>
/// Makes the component routable at this path, so it can be reached by navigation.
/// </summary>
[Route("/empresa/configuracion")]
public class EmpresaConfigPage : ComponentBase
{
    /// <summary>
    /// Set by dependency injection before initialization; the null-forgiving initializer only
    /// silences nullability warnings. The handlers below use it to report success or the exception
    /// message.
    /// </summary>
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IEmpresaService EmpresaService { get; set; } = null!;

    /// <summary>
    /// Editable copy of the company data that every form input reads and writes; it starts empty,
    /// so the first render shows blank fields until CargarAsync replaces it with the loaded values.
    /// </summary>
    private ActualizarEmpresaDto _empresa = new();
    /// <summary>
    /// Rows for the countries table; replaced as a whole on each load rather than modified in
    /// place.
    /// </summary>
    private List<PaisDto> _paises = [];
    /// <summary>
    /// Input buffers for a new country's name and ISO code, bound to the two text fields in the
    /// countries panel and cleared only after a successful add.
    /// </summary>
    private string _nuevoPaisNombre = string.Empty;
    private string _nuevoPaisIso = string.Empty;

    /// <summary>
    /// Builds three outlined papers inside a vertical stack: a header, the company form, and the
    /// countries panel with its table. Sequence numbers identify frames for Blazor's diffing, so
    /// each source position must keep a fixed number; gaps are left where AgregarCampoTexto
    /// consumes a block of six.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        // Each ChildContent lambda becomes a RenderFragment that the child component invokes with
        // its own builder, which is why every nesting level names a new builder variable.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
        {
            contenido.OpenComponent<MudPaper>(3);
            contenido.AddComponentParameter(4, "Elevation", 0);
            contenido.AddComponentParameter(5, "Outlined", true);
            contenido.AddComponentParameter(6, "Class", "pa-3");
            contenido.AddAttribute(7, "ChildContent", (RenderFragment)(cabecera =>
            {
                cabecera.OpenComponent<MudStack>(8);
                cabecera.AddComponentParameter(9, "Row", true);
                cabecera.AddComponentParameter(10, "AlignItems", (AlignItems?)AlignItems.Center);
                cabecera.AddComponentParameter(11, "Spacing", 2);
                cabecera.AddAttribute(12, "ChildContent", (RenderFragment)(fila =>
                {
                    fila.OpenComponent<MudIcon>(13);
                    fila.AddComponentParameter(14, "Icon", Icons.Material.Filled.Business);
                    fila.AddComponentParameter(15, "Color", Color.Primary);
                    fila.CloseComponent();

                    fila.OpenComponent<MudStack>(17);
                    fila.AddComponentParameter(18, "Spacing", 0);
                    fila.AddAttribute(19, "ChildContent", (RenderFragment)(textos =>
                    {
                        textos.OpenComponent<MudText>(20);
                        textos.AddComponentParameter(21, "Typo", Typo.h6);
                        textos.AddAttribute(22, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(23, "Empresa y Configuración Fiscal")));
                        textos.CloseComponent();

                        textos.OpenComponent<MudText>(25);
                        textos.AddComponentParameter(26, "Typo", Typo.caption);
                        textos.AddComponentParameter(27, "Class", "mud-text-secondary");
                        textos.AddAttribute(28, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(29, "Datos de identificación del negocio e impuestos.")));
                        textos.CloseComponent();
                    }));
                    fila.CloseComponent();
                }));
                cabecera.CloseComponent();
            }));
            contenido.CloseComponent();

            // The form paper: every input inside writes only into _empresa, and nothing reaches
            // the service until Guardar is clicked.
            contenido.OpenComponent<MudPaper>(31);
            contenido.AddComponentParameter(32, "Elevation", 0);
            contenido.AddComponentParameter(33, "Outlined", true);
            contenido.AddComponentParameter(34, "Class", "pa-4");
            contenido.AddAttribute(35, "ChildContent", (RenderFragment)(formulario =>
            {
                formulario.OpenComponent<MudStack>(36);
                formulario.AddComponentParameter(37, "Spacing", 2);
                formulario.AddAttribute(38, "ChildContent", (RenderFragment)(campos =>
                {
                    // Text-field calls start seven apart (39, 46, 53) because AgregarCampoTexto
                    // uses start through start+5; the call at 39 takes 39–44, so the next frame
                    // can begin at 46 without overlap.
                    AgregarCampoTexto(campos, 39, "Nombre comercial", _empresa.NombreComercial, v => _empresa.NombreComercial = v);
                    AgregarCampoTexto(campos, 46, "Razón social", _empresa.RazonSocial, v => _empresa.RazonSocial = v);

                    // Row stack with flex-wrap, so the two document fields sit side by side and
                    // wrap onto separate lines when the width is too small.
                    campos.OpenComponent<MudStack>(53);
                    campos.AddComponentParameter(54, "Row", true);
                    campos.AddComponentParameter(55, "Spacing", 2);
                    campos.AddComponentParameter(56, "Class", "flex-wrap");
                    campos.AddAttribute(57, "ChildContent", (RenderFragment)(fila =>
                    {
                        AgregarCampoTexto(fila, 58, "Tipo documento", _empresa.TipoDocumento, v => _empresa.TipoDocumento = v);
                        AgregarCampoTexto(fila, 65, "Número documento", _empresa.NumeroDocumento, v => _empresa.NumeroDocumento = v);
                    }));
                    campos.CloseComponent();

                    AgregarCampoTexto(campos, 72, "Dirección", _empresa.Direccion, v => _empresa.Direccion = v);

                    campos.OpenComponent<MudStack>(79);
                    campos.AddComponentParameter(80, "Row", true);
                    campos.AddComponentParameter(81, "Spacing", 2);
                    campos.AddComponentParameter(82, "Class", "flex-wrap");
                    campos.AddAttribute(83, "ChildContent", (RenderFragment)(fila =>
                    {
                        AgregarCampoTexto(fila, 84, "Teléfono", _empresa.Telefono, v => _empresa.Telefono = v);
                        AgregarCampoTexto(fila, 91, "Email", _empresa.Email, v => _empresa.Email = v);
                    }));
                    campos.CloseComponent();

                    campos.OpenComponent<MudStack>(98);
                    campos.AddComponentParameter(99, "Row", true);
                    campos.AddComponentParameter(100, "Spacing", 2);
                    campos.AddComponentParameter(101, "AlignItems", (AlignItems?)AlignItems.Center);
                    campos.AddComponentParameter(102, "Class", "flex-wrap");
                    campos.AddAttribute(103, "ChildContent", (RenderFragment)(fila =>
                    {
                        AgregarCampoTexto(fila, 104, "Tipo impuesto", _empresa.TipoImpuesto, v => _empresa.TipoImpuesto = v);

                        // Numeric input for the tax percentage, bound by hand: Value passes the
                        // current field, and ValueChanged writes the typed decimal back into
                        // _empresa.
                        fila.OpenComponent<MudNumericField<decimal>>(111);
                        fila.AddComponentParameter(112, "Label", "% impuesto");
                        fila.AddComponentParameter(113, "Variant", Variant.Outlined);
                        fila.AddComponentParameter(114, "Margin", Margin.Dense);
                        fila.AddComponentParameter(115, "Value", _empresa.PorcentajeImpuesto);
                        // Creating the callback with this as receiver makes Blazor re-render this
                        // component after the lambda runs, which sends the new value back through
                        // Value and closes the two-way binding loop.
                        fila.AddComponentParameter(116, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => _empresa.PorcentajeImpuesto = v));
                        fila.CloseComponent();

                        // Same Value/ValueChanged pattern for the flag that turns the tax on or
                        // off; it is stored separately from the percentage, so switching it off
                        // leaves PorcentajeImpuesto unchanged.
                        fila.OpenComponent<MudSwitch<bool>>(118);
                        fila.AddComponentParameter(119, "Label", "Impuesto activo");
                        fila.AddComponentParameter(120, "Value", _empresa.ImpuestoActivo);
                        fila.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _empresa.ImpuestoActivo = v));
                        fila.CloseComponent();
                    }));
                    campos.CloseComponent();

                    campos.OpenComponent<MudStack>(123);
                    campos.AddComponentParameter(124, "Row", true);
                    campos.AddComponentParameter(125, "Justify", (Justify?)Justify.FlexEnd);
                    campos.AddAttribute(126, "ChildContent", (RenderFragment)(acciones =>
                    {
                        acciones.OpenComponent<MudButton>(127);
                        acciones.AddComponentParameter(128, "Variant", Variant.Filled);
                        acciones.AddComponentParameter(129, "Color", Color.Primary);
                        acciones.AddComponentParameter(130, "StartIcon", Icons.Material.Filled.Save);
                        // Runs GuardarAsync, which sends the whole _empresa object, not only the
                        // fields that were edited.
                        acciones.AddComponentParameter(131, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarAsync));
                        acciones.AddAttribute(132, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(133, "Guardar")));
                        acciones.CloseComponent();
                    }));
                    campos.CloseComponent();
                }));
                formulario.CloseComponent();
            }));
            contenido.CloseComponent();

            // The countries panel: an input row for adding a country above a table of existing
            // ones. Unlike the company form, each action here calls the service immediately.
            contenido.OpenComponent<MudPaper>(135);
            contenido.AddComponentParameter(136, "Elevation", 0);
            contenido.AddComponentParameter(137, "Outlined", true);
            contenido.AddComponentParameter(138, "Class", "overflow-hidden");
            contenido.AddAttribute(139, "ChildContent", (RenderFragment)(paises =>
            {
                paises.OpenComponent<MudStack>(140);
                paises.AddComponentParameter(141, "Row", true);
                paises.AddComponentParameter(142, "AlignItems", (AlignItems?)AlignItems.Center);
                paises.AddComponentParameter(143, "Spacing", 2);
                paises.AddComponentParameter(144, "Class", "pa-3 flex-wrap");
                paises.AddAttribute(145, "ChildContent", (RenderFragment)(fila =>
                {
                    // These fields write into the new-country buffers, not into _empresa, so they
                    // have no effect on what Guardar sends.
                    AgregarCampoTexto(fila, 146, "País", _nuevoPaisNombre, v => _nuevoPaisNombre = v);
                    AgregarCampoTexto(fila, 153, "Código ISO", _nuevoPaisIso, v => _nuevoPaisIso = v);

                    fila.OpenComponent<MudButton>(160);
                    fila.AddComponentParameter(161, "Variant", Variant.Filled);
                    fila.AddComponentParameter(162, "Color", Color.Primary);
                    fila.AddComponentParameter(163, "StartIcon", Icons.Material.Filled.Add);
                    fila.AddComponentParameter(164, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CrearPaisAsync));
                    fila.AddAttribute(165, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(166, "Agregar país")));
                    fila.CloseComponent();
                }));
                paises.CloseComponent();

                // The table reads _paises at render time; after CargarPaisesAsync assigns a new
                // list, the next render passes that list to the table.
                paises.OpenComponent<MudTable<PaisDto>>(168);
                paises.AddComponentParameter(169, "Items", _paises);
                paises.AddComponentParameter(170, "Hover", true);
                paises.AddComponentParameter(171, "Dense", true);
                paises.AddComponentParameter(172, "Elevation", 0);
                paises.AddComponentParameter(173, "HeaderContent", (RenderFragment)(encabezado =>
                {
                    encabezado.OpenComponent<MudTh>(174);
                    encabezado.AddAttribute(175, "ChildContent", (RenderFragment)(t => t.AddContent(176, "Nombre")));
                    encabezado.CloseComponent();

                    encabezado.OpenComponent<MudTh>(178);
                    encabezado.AddAttribute(179, "ChildContent", (RenderFragment)(t => t.AddMarkupContent(180, "Código ISO")));
                    encabezado.CloseComponent();

                    encabezado.OpenComponent<MudTh>(182);
                    encabezado.AddComponentParameter(183, "Style", "width:90px; text-align:center");
                    encabezado.AddAttribute(184, "ChildContent", (RenderFragment)(t => t.AddContent(185, "Acciones")));
                    encabezado.CloseComponent();
                }));
                // RowTemplate is a RenderFragment<PaisDto>: the table calls it once per item, and
                // context is that row's country.
                paises.AddComponentParameter(186, "RowTemplate", (RenderFragment<PaisDto>)(context => registro =>
                {
                    registro.OpenComponent<MudTd>(187);
                    registro.AddAttribute(188, "ChildContent", (RenderFragment)(t => t.AddContent(189, context.Nombre)));
                    registro.CloseComponent();

                    registro.OpenComponent<MudTd>(191);
                    registro.AddAttribute(192, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudChip<string>>(193);
                        celda.AddComponentParameter(194, "Size", (Size?)Size.Small);
                        celda.AddComponentParameter(195, "Variant", (Variant?)Variant.Text);
                        celda.AddComponentParameter(196, "Color", (Color?)Color.Default);
                        celda.AddAttribute(197, "ChildContent", (RenderFragment)(t => t.AddContent(198, context.CodigoISO)));
                        celda.CloseComponent();
                    }));
                    registro.CloseComponent();

                    registro.OpenComponent<MudTd>(200);
                    registro.AddComponentParameter(201, "Style", "text-align:center");
                    registro.AddAttribute(202, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudTooltip>(203);
                        celda.AddComponentParameter(204, "Text", "Eliminar");
                        celda.AddAttribute(205, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<MudIconButton>(206);
                            tooltip.AddComponentParameter(207, "Icon", Icons.Material.Filled.Delete);
                            tooltip.AddComponentParameter(208, "Size", Size.Small);
                            tooltip.AddComponentParameter(209, "Color", Color.Error);
                            tooltip.AddComponentParameter(210, "AriaLabel", "Eliminar país");
                            // The lambda captures this row's context, so each button deletes its
                            // own PaisDto. With this as receiver, the page re-renders once the
                            // delete finishes.
                            tooltip.AddComponentParameter(211, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EliminarPaisAsync(context)));
                            tooltip.CloseComponent();
                        }));
                        celda.CloseComponent();
                    }));
                    registro.CloseComponent();
                }));
                paises.CloseComponent();
            }));
            contenido.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one outlined, dense MudTextField bound through value and valueChanged, using six
    /// consecutive sequence numbers from sequence to sequence+5. Callers in the same builder must
    /// space their start numbers at least six apart.
    /// </summary>
    private void AgregarCampoTexto(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> valueChanged)
    {
        builder.OpenComponent<MudTextField<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", label);
        builder.AddComponentParameter(sequence + 2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 3, "Margin", Margin.Dense);
        builder.AddComponentParameter(sequence + 4, "Value", value);
        // Wraps the Action<string> so the setter runs and then this component re-renders, feeding
        // the new value back through Value on the next render.
        builder.AddComponentParameter(sequence + 5, "ValueChanged", EventCallback.Factory.Create(this, valueChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loads the company first and then the countries, one after the other. Blazor renders once
    /// before these awaits finish and again when the method completes, so the form and table are
    /// briefly empty.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CargarAsync();
        await CargarPaisesAsync();
    }

    private async Task CargarAsync()
    {
        // Copies the loaded record field by field into a new ActualizarEmpresaDto, so edits touch
        // only this copy. LogoRuta has no input on the page but is still copied, so saving sends
        // back the loaded value unchanged.
        var dto = await EmpresaService.ObtenerEmpresaAsync();
        _empresa = new ActualizarEmpresaDto
        {
            NombreComercial = dto.NombreComercial,
            RazonSocial = dto.RazonSocial,
            TipoDocumento = dto.TipoDocumento,
            NumeroDocumento = dto.NumeroDocumento,
            Direccion = dto.Direccion,
            Telefono = dto.Telefono,
            Email = dto.Email,
            LogoRuta = dto.LogoRuta,
            TipoImpuesto = dto.TipoImpuesto,
            PorcentajeImpuesto = dto.PorcentajeImpuesto,
            ImpuestoActivo = dto.ImpuestoActivo
        };
    }

    private async Task CargarPaisesAsync()
    {
        _paises = await EmpresaService.ObtenerPaisesAsync();
    }

    private async Task GuardarAsync()
    {
        try
        {
            // Any exception from the service is caught and its message shown in an error snackbar.
            // _empresa keeps the user's edits, so they can retry without retyping.
            await EmpresaService.ActualizarEmpresaAsync(_empresa);
            Snackbar.Add("Configuración guardada.", Severity.Success);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al guardar: {ex.Message}", Severity.Error);
        }
    }

    private async Task CrearPaisAsync()
    {
        // Both name and ISO code must contain a non-whitespace character; otherwise the click does
        // nothing and shows no message. For example, a filled name with an ISO of two spaces
        // returns here.
        if (string.IsNullOrWhiteSpace(_nuevoPaisNombre) || string.IsNullOrWhiteSpace(_nuevoPaisIso))
            return;

        try
        {
            await EmpresaService.CrearPaisAsync(new CrearPaisDto
            {
                Nombre = _nuevoPaisNombre,
                CodigoISO = _nuevoPaisIso
            });

            // The buffers are cleared only after the service call succeeds, so a failed add keeps
            // what the user typed.
            _nuevoPaisNombre = string.Empty;
            _nuevoPaisIso = string.Empty;
            Snackbar.Add("País agregado.", Severity.Success);
            // Reloading from the service, rather than appending locally, makes the table show rows
            // as the service returns them. That includes the new row's IdPais, which the delete
            // button needs.
            await CargarPaisesAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al agregar: {ex.Message}", Severity.Error);
        }
    }

    private async Task EliminarPaisAsync(PaisDto pais)
    {
        try
        {
            // Deletes by IdPais only. On success the list is reloaded; on failure the table stays
            // as it was and the exception message is shown.
            await EmpresaService.EliminarPaisAsync(pais.IdPais);
            Snackbar.Add("País eliminado.", Severity.Success);
            await CargarPaisesAsync();
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Error al eliminar: {ex.Message}", Severity.Error);
        }
    }
}
