/*
 * Shows a MudBlazor dialog for entering a new fixed asset and, on confirm, closes it with a
 * RegistrarActivoFijoRequest as the result. BuildRenderTree places a title, the form from
 * RenderFormulario and the buttons from RenderAcciones inside MudDialog. RenderCampos lays out
 * each field through RenderItem and the CampoTexto and CampoNumerico fragment factories. Every
 * input writes back to a private field through its ValueChanged callback, and those fields are
 * read again on the next render and by Submit. MudForm reports its validity into _isValid, which
 * both the Save button's Disabled state and Submit check.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.ActivosFijos.Shared.DTOs;
using ZenvaRa.ActivosFijos.Shared.Enums;

namespace ZenvaRa.ActivosFijos.UI.Components;

public class ModalRegistrarActivo : ComponentBase
{
    private const string IconoRegistrar = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M15,17h2v-3h1v-2l-1-5H2l-1,5v2h1v6h9v-6h4V17z M9,18H4v-4h5V18z\"/><rect height=\"2\" width=\"15\" x=\"2\" y=\"4\"/><polygon points=\"20,18 20,15 18,15 18,18 15,18 15,20 18,20 18,23 20,23 20,20 23,20 23,18\"/></g></g>";

    /// <summary>
    /// Supplied by cascade from the hosting dialog rather than by the caller; Cancel and Submit use
    /// it to close the dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Defaults to an empty list, in which case _idCategoria stays 0, keeping Save disabled and
    /// Submit inert.
    /// </summary>
    [Parameter] public IReadOnlyList<CategoriaActivoFijoDto> Categorias { get; set; } = new List<CategoriaActivoFijoDto>();

    private string _codigoPlaca = "";
    private string _descripcion = "";
    /// <summary>
    /// Zero means no category chosen; both the Disabled expression and Submit test against it.
    /// </summary>
    private long _idCategoria;
    private DateTime? _fechaAdquisicion = DateTime.Today;
    private decimal _costoAdquisicion;
    private decimal _valorResidual;
    private string _moneda = "USD";
    private CondicionCompra _condicionCompra = CondicionCompra.Contado;
    private int _idCuentaOrigenPago = 1;
    /// <summary>
    /// These three start as null and reach the request as null if the user never types in them.
    /// </summary>
    private string _ubicacion;
    private string _custodio;
    private string _marcaModelo;

    private MudForm _form = default!;
    /// <summary>
    /// Kept in step with MudForm through IsValidChanged; starts false, so Save is disabled until
    /// the form first reports valid.
    /// </summary>
    private bool _isValid;

    protected override void OnInitialized()
    {
        // Runs once, so the first category is preselected only at startup; a later change to
        // Categorias does not reset the selection.
        if (Categorias.Any())
        {
            _idCategoria = Categorias.First().IdCategoria;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(titulo =>
        {
            titulo.OpenComponent<MudText>(0);
            titulo.AddAttribute(1, "Typo", Typo.h6);
            titulo.AddAttribute(2, "ChildContent", (RenderFragment)(texto =>
            {
                texto.OpenComponent<MudIcon>(0);
                texto.AddAttribute(1, "Icon", IconoRegistrar);
                texto.AddAttribute(2, "Class", "mr-2");
                texto.CloseComponent();
                texto.AddContent(3, "Registrar Nuevo Activo Fijo");
            }));
            titulo.CloseComponent();
        }));
        builder.AddAttribute(2, "DialogContent", (RenderFragment)RenderFormulario);
        builder.AddAttribute(3, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    private void RenderFormulario(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        // Value and change-callback pair: the callback targets this component, so after it stores
        // the flag the component re-renders and RenderAcciones recomputes Disabled.
        builder.AddAttribute(1, "IsValid", _isValid);
        builder.AddAttribute(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, v => _isValid = v));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(formulario =>
        {
            formulario.OpenComponent<MudGrid>(0);
            formulario.AddAttribute(1, "Spacing", 2);
            formulario.AddAttribute(2, "ChildContent", (RenderFragment)RenderCampos);
            formulario.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(4, referencia => _form = (MudForm)referencia);
        builder.CloseComponent();
    }

    private void RenderCampos(RenderTreeBuilder builder)
    {
        // Each call gets its own sequence 0 to 11 for its region. An sm of 6 gives half a row, 4 a
        // third and null a full row on small screens; for example, cost, residual value and
        // currency at 4 each fill the 12 columns.
        RenderItem(builder, 0, 6, CampoTexto("Código de Placa / Serial / Tag", true, _codigoPlaca, v => _codigoPlaca = v));
        RenderItem(builder, 1, 6, RenderCategorias);
        RenderItem(builder, 2, null, CampoTexto("Descripción del Bien / Equipo", true, _descripcion, v => _descripcion = v));
        RenderItem(builder, 3, 6, CampoTexto("Marca / Modelo", false, _marcaModelo, v => _marcaModelo = v));
        RenderItem(builder, 4, 6, RenderFechaAdquisicion);
        RenderItem(builder, 5, 4, CampoNumerico<decimal>("Costo Adquisición", true, 0.01m, _costoAdquisicion, v => _costoAdquisicion = v));
        RenderItem(builder, 6, 4, CampoNumerico<decimal>("Valor Residual Estimado", false, 0m, _valorResidual, v => _valorResidual = v));
        RenderItem(builder, 7, 4, CampoTexto("Moneda", true, _moneda, v => _moneda = v));
        RenderItem(builder, 8, 6, RenderCondicionCompra);
        RenderItem(builder, 9, 6, CampoNumerico<int>("ID Cuenta Financiera (Banco / CxP)", true, null, _idCuentaOrigenPago, v => _idCuentaOrigenPago = v));
        RenderItem(builder, 10, 6, CampoTexto("Ubicación / Departamento", false, _ubicacion, v => _ubicacion = v));
        RenderItem(builder, 11, 6, CampoTexto("Custodio / Responsable", false, _custodio, v => _custodio = v));
    }

    /// <summary>
    /// The region gives each item its own sequence scope, so the inner numbers 0 to 3 can repeat
    /// across items without confusing render diffing.
    /// </summary>
    private static void RenderItem(RenderTreeBuilder builder, int sequence, int? sm, RenderFragment contenido)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "xs", 12);
        // Omitting sm lets the field span the full width that xs sets on small screens too.
        if (sm.HasValue)
        {
            builder.AddAttribute(2, "sm", sm.Value);
        }
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The fragment captures value as it is when RenderCampos runs, so every render rebuilds the
    /// field with the current backing value; Required is only added when true.
    /// </summary>
    private RenderFragment CampoTexto(string label, bool required, string value, Action<string> setter) => builder =>
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddAttribute(1, "Label", label);
        if (required)
        {
            builder.AddAttribute(2, "Required", true);
        }
        builder.AddAttribute(3, "Variant", Variant.Outlined);
        builder.AddAttribute(4, "Value", value);
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
        builder.CloseComponent();
    };

    /// <summary>
    /// The struct constraint lets min be nullable: the account ID passes null and gets no Min, cost
    /// uses 0.01 and residual value uses 0.
    /// </summary>
    private RenderFragment CampoNumerico<T>(string label, bool required, T? min, T value, Action<T> setter) where T : struct => builder =>
    {
        builder.OpenComponent<MudNumericField<T>>(0);
        builder.AddAttribute(1, "Label", label);
        if (required)
        {
            builder.AddAttribute(2, "Required", true);
        }
        if (min.HasValue)
        {
            builder.AddAttribute(3, "Min", min.Value);
        }
        builder.AddAttribute(4, "Variant", Variant.Outlined);
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<T>(this, setter));
        builder.CloseComponent();
    };

    private void RenderCategorias(RenderTreeBuilder builder)
    {
        // Option text joins name, useful life and annual rate; a category with VidaUtilMeses 60
        // and PorcentajeDepreciacionAnual 20 shows "Name (60 meses / 20%)".
        builder.OpenComponent<MudSelect<long>>(0);
        builder.AddAttribute(1, "Label", "Categoría de Activo");
        builder.AddAttribute(2, "Required", true);
        builder.AddAttribute(3, "Variant", Variant.Outlined);
        builder.AddAttribute(4, "Value", _idCategoria);
        builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<long>(this, v => _idCategoria = v));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(opciones =>
        {
            // Every iteration reuses sequence numbers 0 to 2 without keys, so items are matched by
            // position when the list changes.
            foreach (var cat in Categorias)
            {
                opciones.OpenComponent<MudSelectItem<long>>(0);
                opciones.AddAttribute(1, "Value", cat.IdCategoria);
                opciones.AddAttribute(2, "ChildContent", (RenderFragment)(texto =>
                    texto.AddContent(0, $"{cat.Nombre} ({cat.VidaUtilMeses} meses / {cat.PorcentajeDepreciacionAnual}%)")));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderFechaAdquisicion(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddAttribute(1, "Label", "Fecha de Adquisición");
        builder.AddAttribute(2, "Required", true);
        builder.AddAttribute(3, "Variant", Variant.Outlined);
        builder.AddAttribute(4, "Date", _fechaAdquisicion);
        builder.AddAttribute(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, v => _fechaAdquisicion = v));
        builder.CloseComponent();
    }

    private void RenderCondicionCompra(RenderTreeBuilder builder)
    {
        // Not marked Required, since _condicionCompra always holds a value, starting at Contado.
        builder.OpenComponent<MudSelect<CondicionCompra>>(0);
        builder.AddAttribute(1, "Label", "Condición de Compra");
        builder.AddAttribute(2, "Variant", Variant.Outlined);
        builder.AddAttribute(3, "Value", _condicionCompra);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<CondicionCompra>(this, v => _condicionCompra = v));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(opciones =>
        {
            opciones.OpenComponent<MudSelectItem<CondicionCompra>>(0);
            opciones.AddAttribute(1, "Value", CondicionCompra.Contado);
            opciones.AddAttribute(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Contado (Salida de Banco/Tesorería)")));
            opciones.CloseComponent();
            // The second item uses sequences 3 to 5 so they stay distinct from the first item's 0
            // to 2 within the same fragment.
            opciones.OpenComponent<MudSelectItem<CondicionCompra>>(3);
            opciones.AddAttribute(4, "Value", CondicionCompra.Credito);
            opciones.AddAttribute(5, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Crédito (Pasivo CxP Proveedor)")));
            opciones.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Cancelar")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(3);
        builder.AddAttribute(4, "Color", Color.Primary);
        builder.AddAttribute(5, "Variant", Variant.Filled);
        builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        // Disabled if the form is invalid, no category is chosen, or cost is not positive; for
        // example, a cost of 0 keeps it disabled even when the form reports valid.
        builder.AddAttribute(7, "Disabled", !_isValid || _idCategoria == 0 || _costoAdquisicion <= 0);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Guardar Activo")));
        builder.CloseComponent();
    }

    private void Cancel()
    {
        // Closes the dialog as canceled, with no request attached.
        MudDialog.Cancel();
    }

    private void Submit()
    {
        // Rechecks validity and category and also requires a date; cost is not rechecked here. If
        // any check fails nothing happens and the dialog stays open.
        if (_isValid && _idCategoria > 0 && _fechaAdquisicion.HasValue)
        {
            // Arguments are positional: the first and tenth are null, the rest come from the bound
            // fields in this order, so reordering the record's parameters could swap same-typed
            // values such as the two decimals without a compile error.
            var request = new RegistrarActivoFijoRequest(
                null,
                _codigoPlaca,
                _descripcion,
                _marcaModelo,
                _idCategoria,
                _fechaAdquisicion.Value,
                _costoAdquisicion,
                _valorResidual,
                _moneda,
                null,
                _condicionCompra,
                _idCuentaOrigenPago,
                _ubicacion,
                _custodio
            );
            // The caller gets the request back as the Data of an Ok dialog result.
            MudDialog.Close(DialogResult.Ok(request));
        }
    }
}
