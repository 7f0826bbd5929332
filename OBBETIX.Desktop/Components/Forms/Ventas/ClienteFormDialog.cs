/*
 * Renders a MudBlazor dialog that creates or edits a Cliente by building the render tree in C#
 * instead of Razor markup. Text fields and a checkbox write straight into Model as the user types.
 * The form reports its validity back into _isValid. Guardar validates the form and closes the
 * dialog with Model as the result only when it is valid, while Cancelar cancels it. AddTextItem
 * supplies the repeated grid cell and text field markup for each string property.
 */
using OBBETIX.StoreLogic.Entities.Comercial;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.UI.Shared.Components.Licensing;

namespace OBBETIX.Desktop.Components.Forms.Ventas
{
    public class ClienteFormDialog : ComponentBase
    {
        /// <summary>
        /// Markup handed unchanged to MudIcon's Icon parameter in the title bar.
        /// </summary>
        private const string PersonAddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

        /// <summary>
        /// Cascaded by the surrounding dialog service; both Cancel and SubmitAsync end the dialog
        /// through it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

        /// <summary>
        /// Defaults to a fresh Cliente, whose IdCliente of 0 makes the title read "Nuevo Cliente".
        /// </summary>
        [Parameter] public Cliente Model { get; set; } = new();

        [Inject] private ISnackbar Snackbar { get; set; } = default!;

        /// <summary>
        /// Assigned by the reference capture during rendering, so it is only usable once the dialog
        /// has rendered, which is when Guardar can be clicked.
        /// </summary>
        private MudForm _form = default!;
        /// <summary>
        /// Kept in step with the form through IsValidChanged and read by SubmitAsync after
        /// validation.
        /// </summary>
        private bool _isValid;

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Validate runs the Required checks, and the form pushes its new validity through
        /// IsValidChanged before _isValid is read.
        /// </summary>
        private async Task SubmitAsync()
        {
            await _form.Validate();
            // When a required field is empty the dialog stays open and shows the RequiredError
            // texts instead of returning.
            if (_isValid)
            {
                MudDialog.Close(DialogResult.Ok(Model));
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);

            builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(2);
                title.AddComponentParameter(3, "Typo", Typo.h6);
                title.AddAttribute(4, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenComponent<MudIcon>(5);
                    text.AddComponentParameter(6, "Icon", PersonAddIcon);
                    text.AddComponentParameter(7, "Class", "mr-2");
                    text.CloseComponent();
                    // Any non-zero IdCliente is treated as an existing record, so for example 15
                    // shows "Editar Cliente".
                    text.AddContent(8, Model.IdCliente == 0 ? "Nuevo Cliente" : "Editar Cliente");
                }));
                title.CloseComponent();
            }));

            builder.AddAttribute(10, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudForm>(11);
                // Passing the value and a change callback together works as a two-way binding of
                // the form's validity.
                content.AddComponentParameter(12, "IsValid", _isValid);
                content.AddComponentParameter(13, "IsValidChanged",
                    EventCallback.Factory.Create<bool>(this, value => _isValid = value));
                content.AddAttribute(14, "ChildContent", (RenderFragment)(form =>
                {
                    form.OpenComponent<MudGrid>(15);
                    form.AddComponentParameter(16, "Spacing", 2);
                    form.AddAttribute(17, "ChildContent", (RenderFragment)(grid =>
                    {
                        // The two calls with a message are the only required fields. The other
                        // three pass null and stay optional.
                        AddTextItem(grid, 6, "N° Documento (DNI / Cédula / RUC)", 50,
                            "El número de documento es obligatorio",
                            Model.Documento, value => Model.Documento = value);

                        AddTextItem(grid, 6, "Nombre Completo / Razón Social", 150,
                            "El nombre es obligatorio",
                            Model.NombreCompleto, value => Model.NombreCompleto = value);

                        AddTextItem(grid, 6, "Teléfono / Celular", 50, null,
                            Model.Telefono, value => Model.Telefono = value);

                        AddTextItem(grid, 6, "Correo Electrónico", 100, null,
                            Model.Correo, value => Model.Correo = value);

                        // A null sm leaves only xs 12, so Dirección takes the full row, while the
                        // fields with 6 share a row from the sm breakpoint up.
                        AddTextItem(grid, null, "Dirección", 250, null,
                            Model.Direccion, value => Model.Direccion = value);

                        grid.OpenComponent<MudItem>(81);
                        grid.AddComponentParameter(82, "xs", 12);
                        grid.AddAttribute(83, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudCheckBox<bool>>(84);
                            item.AddComponentParameter(85, "Label", "Estado Activo");
                            item.AddComponentParameter(86, "Color", Color.Success);
                            // Value and ValueChanged together bind the checkbox two-way to
                            // Model.Estado.
                            item.AddComponentParameter(87, "Value", Model.Estado);
                            item.AddComponentParameter(88, "ValueChanged",
                                EventCallback.Factory.Create<bool>(this, value => Model.Estado = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                // Placed after every attribute of MudForm because Blazor accepts attributes only
                // directly after the component frame, before any reference capture.
                content.AddComponentReferenceCapture(89, reference => _form = (MudForm)reference);
                content.CloseComponent();
            }));

            builder.AddAttribute(90, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(91);
                // Closes through MudDialog.Cancel, which gives no Ok result. Model has still
                // received any edits typed so far.
                actions.AddComponentParameter(92, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(93, "ChildContent", (RenderFragment)(label => label.AddContent(94, "Cancelar")));
                actions.CloseComponent();

                // Only the save button sits inside ZenvaRaActionGuard. Cancelar stays outside it.
                actions.OpenComponent<ZenvaRaActionGuard>(96);
                actions.AddAttribute(97, "ChildContent", (RenderFragment)(guard =>
                {
                    guard.OpenComponent<MudButton>(98);
                    guard.AddComponentParameter(99, "Color", Color.Primary);
                    guard.AddComponentParameter(100, "Variant", Variant.Filled);
                    // SubmitAsync is the only route to an Ok result carrying Model.
                    guard.AddComponentParameter(101, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
                    guard.AddAttribute(102, "ChildContent", (RenderFragment)(label => label.AddContent(103, "Guardar")));
                    guard.CloseComponent();
                }));
                actions.CloseComponent();
            }));

            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one MudItem holding one MudTextField, with value as the initial text and setValue
        /// called on each change so the caller decides which Model property is written.
        /// </summary>
        private void AddTextItem(RenderTreeBuilder builder, int? sm, string label, int maxLength,
            string? requiredError, string? value, Action<string> setValue)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            // Without sm only xs 12 is set, giving a full-width cell at every size.
            if (sm.HasValue)
            {
                builder.AddComponentParameter(2, "sm", sm.Value);
            }
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudTextField<string>>(4);
                item.AddComponentParameter(5, "Label", label);
                // A null message means the field is not marked Required, so it never blocks
                // SubmitAsync.
                if (requiredError != null)
                {
                    item.AddComponentParameter(6, "Required", true);
                    item.AddComponentParameter(7, "RequiredError", requiredError);
                }
                item.AddComponentParameter(8, "MaxLength", maxLength);
                item.AddComponentParameter(9, "Variant", Variant.Outlined);
                item.AddComponentParameter(10, "Margin", Margin.Dense);
                item.AddComponentParameter(11, "Value", value);
                // Wrapping setValue with this as the receiver makes the component re-render after
                // each change.
                item.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
