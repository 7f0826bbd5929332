/*
 * Renders a dropdown of document type names, two-way bound through Value and ValueChanged, with an
 * optional button beside it for adding a new type. The catalogue is loaded from the commercial
 * service when the component initializes. It is replaced by a built-in list of names when the
 * table is empty or the call throws. Selections are plain name strings, not records. The add
 * button opens TipoDocumentoFormDialog, and a name returned from it triggers a reload of the
 * catalogue before it becomes the selected value and is pushed to the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.StoreLogic.Entities.Comercial;

namespace OBBETIX.Desktop.Components.Forms.Common;

public class TipoDocumentoSelectorControl : ComponentBase
{
    private const string IconoAgregar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 7h-2v4H7v2h4v4h2v-4h4v-2h-4V7zm-1-5C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";

    /// <summary>
    /// Defaults to "Factura". When a parent passes a blank value, a successful load replaces it
    /// with the first catalogue name.
    /// </summary>
    [Parameter] public string Value { get; set; } = "Factura";
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    [Parameter] public string Label { get; set; } = "Tipo Documento";
    [Parameter] public Margin Margin { get; set; } = Margin.Dense;
    [Parameter] public Variant Variant { get; set; } = Variant.Outlined;
    [Parameter] public bool ShowAddButton { get; set; } = true;
    [Parameter] public string Class { get; set; } = string.Empty;

    [Parameter] public bool Required { get; set; } = false;
    [Parameter] public bool Disabled { get; set; } = false;

    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IComercialCrudService ComercialService { get; set; } = null!;

    /// <summary>
    /// Only Nombre is read from these entries, and it serves as both option value and label.
    /// </summary>
    private List<TipoDocumento> _tiposDocumento = new();

    protected override async Task OnInitializedAsync()
    {
        await CargarTiposDocumentoAsync();
    }

    /// <summary>
    /// Fills _tiposDocumento and may pick a default Value. It runs on initialization and again
    /// after a new type is created.
    /// </summary>
    private async Task CargarTiposDocumentoAsync()
    {
        // If the service throws, the catch swaps in a four-name list without "Nota de Venta",
        // unlike the five-name list used for an empty table. It also skips the blank-Value
        // default.
        try
        {
            _tiposDocumento = await ComercialService.GetTiposDocumentoAsync();

            // Si la tabla está vacía, usa fallbacks estándar básicos en memoria
            if (_tiposDocumento.Count == 0)
            {
                // The fallback names exist only in memory, and nothing is written back to the
                // service.
                _tiposDocumento = new List<TipoDocumento>
                {
                    new TipoDocumento { Nombre = "Factura" },
                    new TipoDocumento { Nombre = "Boleta" },
                    new TipoDocumento { Nombre = "Ticket" },
                    new TipoDocumento { Nombre = "Nota de Venta" },
                    new TipoDocumento { Nombre = "Remisión" }
                };
            }

            // Si el valor predeterminado está vacío, establece el primero de la lista
            if (string.IsNullOrWhiteSpace(Value) && _tiposDocumento.Count > 0)
            {
                // Example: a Value of "" with a catalogue starting at "Boleta" becomes "Boleta",
                // and the parent is told through ValueChanged.
                Value = _tiposDocumento[0].Nombre;
                await ValueChanged.InvokeAsync(Value);
            }
        }
        catch
        {
            // Silencioso en consola, carga fallbacks por si falla la base de datos local
            _tiposDocumento = new List<TipoDocumento>
            {
                new TipoDocumento { Nombre = "Factura" },
                new TipoDocumento { Nombre = "Boleta" },
                new TipoDocumento { Nombre = "Ticket" },
                new TipoDocumento { Nombre = "Remisión" }
            };
        }
    }

    private async Task OnSelectionChanged(string nuevoValor)
    {
        // Value is updated locally before notifying, so the select shows the choice even if the
        // parent does not pass it back.
        Value = nuevoValor;
        await ValueChanged.InvokeAsync(Value);
    }

    /// <summary>
    /// Public so that a parent holding a reference can open the dialog too. No InitialName is
    /// passed, so the dialog opens empty.
    /// </summary>
    public async Task AbrirDialogoNuevoTipoAsync()
    {
        var opciones = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraSmall,
            FullWidth = true,
            CloseButton = true
        };

        var dialog = await DialogService.ShowAsync<OBBETIX.Desktop.Components.Forms.Comercial.TipoDocumentoFormDialog>("Nuevo Tipo de Documento", opciones);
        var result = await dialog.Result;

        // Only a non-canceled result carrying a non-blank string selects anything. Closing the
        // dialog any other way leaves the current value.
        if (result != null && !result.Canceled && result.Data is string nuevoNombre)
        {
            if (!string.IsNullOrWhiteSpace(nuevoNombre))
            {
                // Recargar catálogo
                await CargarTiposDocumentoAsync();
                
                // Seleccionar automáticamente el recién creado
                Value = nuevoNombre;
                // The catalogue is reloaded before this, so the new name normally appears among
                // the options. If the reload fell back to the built-in list, the extra-item branch
                // in the render still shows it.
                await ValueChanged.InvokeAsync(Value);
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Class is appended to the flex row classes, and an empty Class just leaves a trailing
        // space.
        builder.AddAttribute(1, "class", "d-flex align-center gap-1 " + Class);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex-grow-1");

        builder.OpenComponent<MudSelect<string>>(4);
        builder.AddComponentParameter(5, "Label", Label);
        builder.AddComponentParameter(6, "Value", Value);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSelectionChanged));
        builder.AddComponentParameter(8, "Margin", Margin);
        builder.AddComponentParameter(9, "Variant", Variant);
        builder.AddComponentParameter(10, "Required", Required);
        builder.AddComponentParameter(11, "Disabled", Disabled);
        builder.AddComponentParameter(12, "AnchorOrigin", Origin.BottomLeft);
        builder.AddComponentParameter(13, "TransformOrigin", Origin.TopLeft);
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(opciones =>
        {
            foreach (var tipo in _tiposDocumento)
            {
                opciones.OpenComponent<MudSelectItem<string>>(15);
                opciones.AddComponentParameter(16, "Value", tipo.Nombre);
                // Each foreach iteration gets its own tipo, so every label lambda renders its own
                // name.
                opciones.AddComponentParameter(17, "ChildContent", (RenderFragment)(texto => texto.AddContent(18, tipo.Nombre)));
                opciones.CloseComponent();
            }

            // Conserva visible un valor que no esté en el catálogo
            if (!string.IsNullOrWhiteSpace(Value) && !_tiposDocumento.Any(t => t.Nombre.Equals(Value, StringComparison.OrdinalIgnoreCase)))
            {
                opciones.OpenComponent<MudSelectItem<string>>(19);
                opciones.AddComponentParameter(20, "Value", Value);
                opciones.AddComponentParameter(21, "ChildContent", (RenderFragment)(texto => texto.AddContent(22, Value)));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();

        if (ShowAddButton)
        {
            builder.OpenComponent<MudIconButton>(23);
            builder.AddComponentParameter(24, "Icon", IconoAgregar);
            builder.AddComponentParameter(25, "Color", Color.Primary);
            builder.AddComponentParameter(26, "Size", Size.Small);
            builder.AddComponentParameter(27, "Title", "Crear nuevo tipo de documento");
            // The add button follows the same Disabled flag as the select.
            builder.AddComponentParameter(28, "Disabled", Disabled);
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirDialogoNuevoTipoAsync));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
