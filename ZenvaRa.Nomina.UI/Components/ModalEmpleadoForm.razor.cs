/*
 * Builds an employee create-or-edit dialog with MudBlazor by writing the render tree by hand in
 * C#. BuildRenderTree places two fragments in a MudDialog: the form fields and the action buttons.
 * Each input writes straight back into a private field through its ValueChanged callback.
 * OnInitialized decides the mode: a non-null Empleado switches to editing and preloads the fields.
 * SubmitAsync turns the fields into an update or registration request, calls INominaService, shows
 * a snackbar and closes the dialog with the result. _isValid and _isSaving are shared between
 * rendering and submission, and together they gate the save button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Nomina.Shared.Dtos;
using ZenvaRa.Nomina.Shared.Enums;
using ZenvaRa.Nomina.Shared.Ports;

namespace ZenvaRa.Nomina.UI.Components;

/// <summary>
/// Modal de formulario de empleado (alta y edición).
/// </summary>
public class ModalEmpleadoForm : ComponentBase
{
    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog; both Cancel and SubmitAsync close the dialog
    /// through it.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// A non-null value switches the form into edit mode. Null means a new employee is being
    /// registered with the default field values.
    /// </summary>
    [Parameter]
    public EmpleadoDto? Empleado { get; set; }

    [Inject] private INominaService NominaService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// Assigned by the reference capture in RenderFormulario once the MudForm is rendered.
    /// </summary>
    private MudForm _form = default!;
    /// <summary>
    /// Mirrors the MudForm's validity through IsValidChanged. It disables the save button and also
    /// stops SubmitAsync early.
    /// </summary>
    private bool _isValid;
    /// <summary>
    /// True only while SubmitAsync waits on the service. It disables the save button and swaps in a
    /// spinner.
    /// </summary>
    private bool _isSaving;
    private bool _isEditing;

    // Campos del formulario
    private string _documento = string.Empty;
    private string _nombre = string.Empty;
    private string _cargo = string.Empty;
    private string _departamento = string.Empty;
    /// <summary>
    /// Defaults to today for new employees. If the picker is cleared to null, SubmitAsync falls
    /// back to DateTime.UtcNow.
    /// </summary>
    private DateTime? _fechaIngreso = DateTime.Today;
    private string? _telefono;
    private string? _email;
    private TipoContrato _tipoContrato = TipoContrato.Indefinido;
    private FrecuenciaPago _frecuenciaPago = FrecuenciaPago.Mensual;
    private decimal _salarioBase = 200m;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderFormulario);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    private void RenderFormulario(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        // Two-way binding: the form gets the current flag, and the callback, created with this as
        // receiver, updates _isValid and re-renders this component.
        builder.AddComponentParameter(1, "IsValid", _isValid);
        builder.AddComponentParameter(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, value => _isValid = value));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderGrid);
        builder.AddComponentReferenceCapture(4, reference => _form = (MudForm)reference);
        builder.CloseComponent();
    }

    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderCampos);
        builder.CloseComponent();
    }

    private void RenderCampos(RenderTreeBuilder builder)
    {
        // The document field is locked while editing because ActualizarEmpleadoRequest never
        // carries it; only registration sends _documento.
        AgregarItem(builder, 0, CampoTexto("Documento Identidad / DNI", _documento, v => _documento = v, requerido: true, deshabilitado: _isEditing));
        AgregarItem(builder, 1, CampoTexto("Nombre Completo", _nombre, v => _nombre = v, requerido: true));
        AgregarItem(builder, 2, CampoTexto("Cargo", _cargo, v => _cargo = v, requerido: true));
        AgregarItem(builder, 3, CampoTexto("Departamento", _departamento, v => _departamento = v, requerido: true));

        // Date, contract type, pay frequency and salary are shown only when registering. The
        // update request has no slots for them, so editing them would change nothing.
        if (!_isEditing)
        {
            AgregarItem(builder, 4, SelectorFecha);
            AgregarItem(builder, 5, Selector("Tipo de Contrato", _tipoContrato, v => _tipoContrato = v,
                (TipoContrato.Indefinido, "Indefinido"),
                (TipoContrato.Fijo, "Fijo"),
                (TipoContrato.ServiciosProfesionales, "Servicios Profesionales"),
                (TipoContrato.Pasantia, "Pasantía")));
            AgregarItem(builder, 6, Selector("Frecuencia de Pago", _frecuenciaPago, v => _frecuenciaPago = v,
                (FrecuenciaPago.Quincenal, "Quincenal (24/año)"),
                (FrecuenciaPago.Mensual, "Mensual (12/año)"),
                (FrecuenciaPago.Semanal, "Semanal (52/año)")));
            AgregarItem(builder, 7, CampoSalario);
        }

        // Sequence numbers 8 and 9 stay fixed even when items 4–7 are skipped, so the diff can
        // still match the contact fields to their earlier render.
        AgregarItem(builder, 8, CampoTexto("Teléfono", _telefono, v => _telefono = v));
        AgregarItem(builder, 9, CampoTexto("Correo Electrónico", _email, v => _email = v));
    }

    private static void AgregarItem(RenderTreeBuilder builder, int secuencia, RenderFragment contenido)
    {
        // The region gives each item its own sequence scope, so every fragment can number from 0
        // without clashing with its siblings.
        builder.OpenRegion(secuencia);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 6);
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Returns a closure over the current value, rebuilt on every render. Required and Disabled are
    /// emitted only when asked for; otherwise MudTextField keeps its own defaults. The gaps this
    /// leaves in the sequence numbers are harmless because each position keeps a fixed number.
    /// </summary>
    private RenderFragment CampoTexto(string etiqueta, string? valor, Action<string> asignar, bool requerido = false, bool? deshabilitado = null) => builder =>
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", etiqueta);
        if (requerido)
        {
            builder.AddComponentParameter(2, "Required", true);
        }
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        if (deshabilitado.HasValue)
        {
            builder.AddComponentParameter(4, "Disabled", deshabilitado.Value);
        }
        builder.AddComponentParameter(5, "Value", valor);
        // The callback runs the setter lambda, for example v => _nombre = v. Because it is created
        // with this as receiver, this component re-renders and the new value flows back into
        // Value.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create(this, asignar));
        builder.CloseComponent();
    };

    private void SelectorFecha(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Label", "Fecha de Ingreso");
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Date", _fechaIngreso);
        builder.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _fechaIngreso = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Options are value/label tuples and appear in the order passed. For example, the
    /// pay-frequency call yields three items: Quincenal, Mensual and Semanal.
    /// </summary>
    private RenderFragment Selector<T>(string etiqueta, T valor, Action<T> asignar, params (T Valor, string Texto)[] opciones) => builder =>
    {
        builder.OpenComponent<MudSelect<T>>(0);
        builder.AddComponentParameter(1, "Label", etiqueta);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Value", valor);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, asignar));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(opcionesBuilder =>
        {
            foreach (var opcion in opciones)
            {
                opcionesBuilder.OpenComponent<MudSelectItem<T>>(0);
                opcionesBuilder.AddComponentParameter(1, "Value", opcion.Valor);
                // Each foreach iteration has a fresh opcion variable, so every item's label
                // closure shows its own text rather than the last one.
                opcionesBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, opcion.Texto)));
                opcionesBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    private void CampoSalario(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Label", "Salario Base Inicial");
        // Enforces a minimum of 0.01 and two-decimal display; the 200 default shows as 200.00.
        builder.AddComponentParameter(2, "Min", 0.01m);
        builder.AddComponentParameter(3, "Format", "N2");
        builder.AddComponentParameter(4, "Required", true);
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "Value", _salarioBase);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _salarioBase = value));
        builder.CloseComponent();
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        // Sequence numbers continue from 3 so the two buttons never share numbers within this
        // fragment.
        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        // Disabled while the form is invalid or a save is in flight, which prevents double
        // submission.
        builder.AddComponentParameter(7, "Disabled", !_isValid || _isSaving);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderContenidoGuardar);
        builder.CloseComponent();
    }

    private void RenderContenidoGuardar(RenderTreeBuilder builder)
    {
        if (_isSaving)
        {
            builder.OpenComponent<MudProgressCircular>(0);
            builder.AddComponentParameter(1, "Size", Size.Small);
            builder.AddComponentParameter(2, "Indeterminate", true);
            builder.AddComponentParameter(3, "Class", "mr-2");
            builder.CloseComponent();
        }
        // The label follows the mode chosen in OnInitialized.
        builder.AddContent(4, _isEditing ? "Actualizar Empleado" : "Guardar Empleado");
    }

    protected override void OnInitialized()
    {
        // With no employee, every field keeps its initializer default.
        if (Empleado is not null)
        {
            _isEditing = true;
            _documento = Empleado.DocumentoIdentidad;
            _nombre = Empleado.NombreCompleto;
            _cargo = Empleado.Cargo;
            _departamento = Empleado.Departamento;
            _telefono = Empleado.Telefono;
            _email = Empleado.Email;
            _fechaIngreso = Empleado.FechaIngreso;

            // A missing contract leaves the defaults Indefinido, Mensual and 200 in place; those
            // fields are hidden in edit mode anyway.
            if (Empleado.Contrato is not null)
            {
                _tipoContrato = Empleado.Contrato.TipoContrato;
                _frecuenciaPago = Empleado.Contrato.FrecuenciaPago;
                _salarioBase = Empleado.Contrato.SalarioBaseActual;
            }
        }
    }

    private void Cancel() => MudDialog.Cancel();

    private async Task SubmitAsync()
    {
        // Repeats the button's validity check in case the handler is invoked while the form is
        // invalid.
        if (!_isValid) return;

        // Set before the await; the re-render that follows the handler's first yield shows the
        // spinner and disables the button.
        _isSaving = true;

        try
        {
            if (_isEditing && Empleado is not null)
            {
                // Only the identifier, the editable text fields and the unchanged EstadoActivo are
                // sent; the document and contract values are not.
                var request = new ActualizarEmpleadoRequest(
                    Empleado.IdEmpleado,
                    _nombre, _cargo, _departamento,
                    _telefono, _email, Empleado.EstadoActivo);

                var resultado = await NominaService.ActualizarEmpleadoAsync(request);
                Snackbar.Add($"Empleado {resultado.NombreCompleto} actualizado exitosamente.", Severity.Success);
                // Hands the service's returned DTO back to whoever opened the dialog.
                MudDialog.Close(DialogResult.Ok(resultado));
            }
            else
            {
                // The currency is fixed to "USD" and the last argument is always passed as null.
                var request = new RegistrarEmpleadoRequest(
                    _documento, _nombre, _cargo, _departamento,
                    _fechaIngreso ?? DateTime.UtcNow, _telefono, _email,
                    _tipoContrato, _frecuenciaPago, _salarioBase,
                    "USD", null);

                var resultado = await NominaService.CrearEmpleadoAsync(request);
                Snackbar.Add($"Empleado {resultado.NombreCompleto} registrado exitosamente.", Severity.Success);
                MudDialog.Close(DialogResult.Ok(resultado));
            }
        }
        catch (Exception ex)
        {
            // Any failure is shown as an error snackbar and the dialog stays open, so the user can
            // correct the input and retry.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on success and on failure, so the save button becomes usable again after an
            // error.
            _isSaving = false;
        }
    }
}
