/*
 * Shows a MudBlazor dialog form for creating or editing a Usuario. The whole UI is built by hand
 * in BuildRenderTree rather than in markup. The caller passes in Model and the list of Roles, and
 * each input's ValueChanged callback writes straight into Model, so Model stays current as the
 * user types. Whether IdUsuario is above zero switches the header icon, the title and the ID chip
 * between edit mode and create mode. Save checks the required fields and closes the dialog with
 * Model as an Ok result, while Cancel closes it as cancelled; both work through the cascaded
 * MudDialog instance.
 */
using OBBETIX.StoreLogic.Entities.Seguridad;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Forms.Seguridad
{
    /// <summary>
    /// The component draws its whole UI in BuildRenderTree. Its only state of its own is the
    /// show-password flag; all form data lives in Model.
    /// </summary>
    public class UsuarioFormDialog : ComponentBase
    {
        // Parámetros que recibe el diálogo
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

        /// <summary>
        /// Model is edited in place: the field callbacks assign into its properties, and Save hands
        /// this same reference back in the dialog result. An IdUsuario above zero marks an existing
        /// user and selects edit mode in the header.
        /// </summary>
        [Parameter] [EditorRequired] public Usuario Model { get; set; } = null!;

        /// <summary>
        /// Roles supplies the role dropdown options. An empty list disables the select, so IdRol
        /// keeps whatever value Model already had. If that value is 0, Save will refuse to close.
        /// </summary>
        [Parameter] [EditorRequired] public List<Rol> Roles { get; set; } = new();

        /// <summary>
        /// This flag is read on every render to choose the password field's InputType. True shows
        /// the value as Text; false, the default, masks it as Password.
        /// </summary>
        private bool _showPassword;

        /// <summary>
        /// Bound to the Guardar Usuario button. It closes the dialog only when all four text fields
        /// contain a non-whitespace character and IdRol is positive. Otherwise it returns and the
        /// dialog stays open, with no message of its own.
        /// </summary>
        private void Save()
        {
            // A Documento of "   " counts as missing, because IsNullOrWhiteSpace treats
            // whitespace-only text as empty. IdRol 0 fails too, and 0 is the placeholder option's
            // value; any negative id would also fail.
            if (string.IsNullOrWhiteSpace(Model.Documento) ||
                string.IsNullOrWhiteSpace(Model.NombreCompleto) ||
                string.IsNullOrWhiteSpace(Model.Correo) ||
                string.IsNullOrWhiteSpace(Model.Contrasena) ||
                Model.IdRol <= 0)
            {
                // The early return leaves the dialog open and Model as the user left it, so they
                // can correct the fields and press Save again.
                return;
            }

            // Cierra el modal retornando el usuario modificado
            MudDialog.Close(DialogResult.Ok(Model));
        }

        /// <summary>
        /// Closes through the cascaded dialog instance with a cancelled result. Values already
        /// typed remain in Model, because the callbacks wrote them as they were entered.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Builds the same tree on every render: a MudDialog whose DialogContent holds the header
        /// and the field grid, and whose DialogActions holds the two buttons. Sequence numbers are
        /// fixed per source position so the Blazor diff can match frames between renders.
        /// Renumbering them or reusing one number at different positions would upset that matching.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            // MaxWidth.Medium together with FullWidth true lets the dialog widen up to the medium
            // breakpoint instead of shrinking to fit its content.
            builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
            // The whole dialog body is built in this one fragment. It reads Model each time it
            // renders, so the title, icon, chip and status caption follow any change to Model.
            builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
            {
                // This outer padded wrapper is closed by the last CloseElement of the fragment,
                // after the grid.
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "pa-2");

                // Encabezado
                content.OpenElement(6, "div");
                // Header row, pushed apart by justify-space-between: the avatar and titles on the
                // left, and in edit mode the ID chip on the right.
                content.AddAttribute(7, "class", "d-flex align-center justify-space-between mb-4 pb-3 border-b");
                content.OpenElement(8, "div");
                content.AddAttribute(9, "class", "d-flex align-center gap-3");
                // The avatar's icon is built inside its ChildContent fragment, so the icon is
                // closed there and the avatar is closed afterwards, out here.
                content.OpenComponent<MudAvatar>(10);
                content.AddComponentParameter(11, "Color", Color.Primary);
                content.AddComponentParameter(12, "Variant", Variant.Filled);
                content.AddComponentParameter(13, "Size", Size.Medium);
                content.AddAttribute(14, "ChildContent", (RenderFragment)(avatar =>
                {
                    avatar.OpenComponent<MudIcon>(15);
                    // Picks one of two icon markup strings using the same IdUsuario > 0 test as
                    // the title, so the header icon and text always agree on the mode.
                    avatar.AddComponentParameter(16, "Icon", Model.IdUsuario > 0
                        ? "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><circle cx=\"10\" cy=\"8\" r=\"4\"/><path d=\"M10.67,13.02C10.45,13.01,10.23,13,10,13c-2.42,0-4.68,0.67-6.61,1.82C2.51,15.34,2,16.32,2,17.35V20h9.26 C10.47,18.87,10,17.49,10,16C10,14.93,10.25,13.93,10.67,13.02z\"/><path d=\"M20.75,16c0-0.22-0.03-0.42-0.06-0.63l1.14-1.01l-1-1.73l-1.45,0.49c-0.32-0.27-0.68-0.48-1.08-0.63L18,11h-2l-0.3,1.49 c-0.4,0.15-0.76,0.36-1.08,0.63l-1.45-0.49l-1,1.73l1.14,1.01c-0.03,0.21-0.06,0.41-0.06,0.63s0.03,0.42,0.06,0.63l-1.14,1.01 l1,1.73l1.45-0.49c0.32,0.27,0.68,0.48,1.08,0.63L16,21h2l0.3-1.49c0.4-0.15,0.76-0.36,1.08-0.63l1.45,0.49l1-1.73l-1.14-1.01 C20.72,16.42,20.75,16.22,20.75,16z M17,18c-1.1,0-2-0.9-2-2s0.9-2,2-2s2,0.9,2,2S18.1,18,17,18z\"/></g></g>"
                        : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>");
                    avatar.CloseComponent();
                }));
                content.CloseComponent();

                // This unnamed div stacks the title over the caption next to the avatar.
                content.OpenElement(18, "div");
                content.OpenComponent<MudText>(19);
                content.AddComponentParameter(20, "Typo", Typo.h6);
                content.AddComponentParameter(21, "Class", "app-text-bold");
                content.AddAttribute(22, "ChildContent", (RenderFragment)(title =>
                {
                    // IdUsuario 5 gives the edit title; 0 or any negative id gives the register
                    // title.
                    title.AddContent(23, Model.IdUsuario > 0 ? "Editar Datos del Usuario" : "Registrar Nuevo Usuario");
                }));
                content.CloseComponent();
                content.OpenComponent<MudText>(25);
                content.AddComponentParameter(26, "Typo", Typo.caption);
                content.AddComponentParameter(27, "Class", "u-text-muted");
                content.AddAttribute(28, "ChildContent", (RenderFragment)(subtitle =>
                {
                    subtitle.AddMarkupContent(29, "Complete los datos de identidad, credenciales y perfil de acceso del operador.");
                }));
                content.CloseComponent();
                // This closes the title div; the next line closes the avatar-and-title block. The
                // header row stays open so the chip can be added to it.
                content.CloseElement();
                content.CloseElement();

                // Only existing users get the ID chip; a new user has no positive id to show.
                if (Model.IdUsuario > 0)
                {
                    content.OpenComponent<MudChip<string>>(30);
                    content.AddComponentParameter(31, "Size", (Size?)Size.Small);
                    content.AddComponentParameter(32, "Variant", (Variant?)Variant.Outlined);
                    content.AddComponentParameter(33, "Color", (Color?)Color.Primary);
                    content.AddComponentParameter(34, "Class", "ma-0");
                    content.AddAttribute(35, "ChildContent", (RenderFragment)(chip =>
                    {
                        chip.AddMarkupContent(36, "ID: #");
                        // The chip text is the fixed markup followed by the number, for example
                        // "ID: #42" when IdUsuario is 42.
                        chip.AddContent(37, Model.IdUsuario);
                    }));
                    content.CloseComponent();
                }
                // Closes the header row, whether or not the chip was added to it.
                content.CloseElement();

                // Campos del formulario
                content.OpenComponent<MudGrid>(39);
                // Spacing 3 sets the gap between grid items; the items' xs and sm values then
                // split each 12-column row.
                content.AddComponentParameter(40, "Spacing", 3);
                content.AddAttribute(41, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(42);
                    // Each field takes the full row on extra-small screens and half the row from
                    // sm up. That pairs Documento with Nombre, and Correo with Contraseña, side by
                    // side.
                    grid.AddComponentParameter(43, "xs", 12);
                    grid.AddComponentParameter(44, "sm", 6);
                    grid.AddAttribute(45, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(46);
                        item.AddComponentParameter(47, "Label", "Documento / Cédula / DNI");
                        item.AddComponentParameter(48, "Required", true);
                        item.AddComponentParameter(49, "RequiredError", "El documento de identidad es obligatorio.");
                        item.AddComponentParameter(50, "Variant", Variant.Outlined);
                        item.AddComponentParameter(51, "Margin", Margin.Dense);
                        item.AddComponentParameter(52, "Adornment", Adornment.Start);
                        item.AddComponentParameter(53, "AdornmentIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,7h-5V4c0-1.1-0.9-2-2-2h-2C9.9,2,9,2.9,9,4v3H4C2.9,7,2,7.9,2,9v11c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V9 C22,7.9,21.1,7,20,7z M9,12c0.83,0,1.5,0.67,1.5,1.5S9.83,15,9,15s-1.5-0.67-1.5-1.5S8.17,12,9,12z M12,18H6v-0.75c0-1,2-1.5,3-1.5 s3,0.5,3,1.5V18z M13,9h-2V4h2V9z M18,16.5h-4V15h4V16.5z M18,13.5h-4V12h4V13.5z\"/></g>");
                        item.AddComponentParameter(54, "AdornmentColor", Color.Primary);
                        item.AddComponentParameter(55, "Placeholder", "Ej: 10458923");
                        item.AddComponentParameter(56, "Value", Model.Documento);
                        // Value and ValueChanged together form a manual two-way binding. Each edit
                        // is written into Model.Documento, and the next render passes it back in
                        // as Value. Creating the callback with this as the receiver makes the
                        // component re-render after it runs.
                        item.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Documento = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(59);
                    grid.AddComponentParameter(60, "xs", 12);
                    grid.AddComponentParameter(61, "sm", 6);
                    grid.AddAttribute(62, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(63);
                        item.AddComponentParameter(64, "Label", "Nombre Completo");
                        item.AddComponentParameter(65, "Required", true);
                        item.AddComponentParameter(66, "RequiredError", "El nombre completo es obligatorio.");
                        item.AddComponentParameter(67, "Variant", Variant.Outlined);
                        item.AddComponentParameter(68, "Margin", Margin.Dense);
                        item.AddComponentParameter(69, "Adornment", Adornment.Start);
                        item.AddComponentParameter(70, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>");
                        item.AddComponentParameter(71, "AdornmentColor", Color.Primary);
                        item.AddComponentParameter(72, "Placeholder", "Ej: Ana Torres");
                        item.AddComponentParameter(73, "Value", Model.NombreCompleto);
                        // This is the same manual binding as Documento, here for NombreCompleto,
                        // which Save also requires to be non-blank.
                        item.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.NombreCompleto = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(76);
                    grid.AddComponentParameter(77, "xs", 12);
                    grid.AddComponentParameter(78, "sm", 6);
                    grid.AddAttribute(79, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(80);
                        item.AddComponentParameter(81, "Label", "Correo Electrónico");
                        item.AddComponentParameter(82, "Required", true);
                        item.AddComponentParameter(83, "RequiredError", "El correo es obligatorio.");
                        item.AddComponentParameter(84, "Variant", Variant.Outlined);
                        item.AddComponentParameter(85, "Margin", Margin.Dense);
                        item.AddComponentParameter(86, "Adornment", Adornment.Start);
                        item.AddComponentParameter(87, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zm0 4l-8 5-8-5V6l8 5 8-5v2z\"/>");
                        item.AddComponentParameter(88, "AdornmentColor", Color.Primary);
                        item.AddComponentParameter(89, "Placeholder", "operador@tienda.example");
                        item.AddComponentParameter(90, "Value", Model.Correo);
                        // Bound the same way as the other fields. Save checks only that the email
                        // is non-blank, not its format.
                        item.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Correo = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(93);
                    grid.AddComponentParameter(94, "xs", 12);
                    grid.AddComponentParameter(95, "sm", 6);
                    grid.AddAttribute(96, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(97);
                        item.AddComponentParameter(98, "Label", "Contraseña de Acceso");
                        // Re-evaluated on every render from _showPassword.
                        item.AddComponentParameter(99, "InputType", _showPassword ? InputType.Text : InputType.Password);
                        item.AddComponentParameter(100, "Required", true);
                        item.AddComponentParameter(101, "RequiredError", "La contraseña es obligatoria.");
                        item.AddComponentParameter(102, "Variant", Variant.Outlined);
                        item.AddComponentParameter(103, "Margin", Margin.Dense);
                        item.AddComponentParameter(104, "Adornment", Adornment.Start);
                        item.AddComponentParameter(105, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>");
                        item.AddComponentParameter(106, "AdornmentColor", Color.Primary);
                        item.AddComponentParameter(107, "Placeholder", "******");
                        // In edit mode this field shows whatever Contrasena Model already holds.
                        // Save requires it to be non-blank for existing users as well as new ones.
                        item.AddComponentParameter(108, "Value", Model.Contrasena);
                        item.AddComponentParameter(109, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Contrasena = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(111);
                    grid.AddComponentParameter(112, "xs", 12);
                    // From sm up, the role select takes 7 of the 12 columns and the status card
                    // takes the remaining 5.
                    grid.AddComponentParameter(113, "sm", 7);
                    grid.AddAttribute(114, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudSelect<int>>(115);
                        item.AddComponentParameter(116, "Label", "Rol / Perfil de Acceso");
                        item.AddComponentParameter(117, "Variant", Variant.Outlined);
                        item.AddComponentParameter(118, "Margin", Margin.Dense);
                        item.AddComponentParameter(119, "Dense", true);
                        item.AddComponentParameter(120, "Required", true);
                        item.AddComponentParameter(121, "Adornment", Adornment.Start);
                        item.AddComponentParameter(122, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4z\"/>");
                        item.AddComponentParameter(123, "AdornmentColor", Color.Primary);
                        // With no roles there is nothing to choose, so the select is disabled.
                        item.AddComponentParameter(124, "Disabled", Roles.Count == 0);
                        // MudSelect<int> binds the role id rather than the Rol object. An IdRol of
                        // 0 matches the placeholder item built below.
                        item.AddComponentParameter(125, "Value", Model.IdRol);
                        item.AddComponentParameter(126, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Model.IdRol = value));
                        item.AddAttribute(127, "ChildContent", (RenderFragment)(select =>
                        {
                            select.OpenComponent<MudSelectItem<int>>(128);
                            // The placeholder carries the value 0, which Save rejects, so the user
                            // has to pick a real role before saving.
                            select.AddComponentParameter(129, "Value", 0);
                            select.AddAttribute(130, "ChildContent", (RenderFragment)(option =>
                            {
                                option.AddContent(131, "-- Seleccione un Rol --");
                            }));
                            select.CloseComponent();

                            // Adds one option per role, in list order. Repeating the same sequence
                            // numbers inside the loop is allowed, because each pass produces
                            // sibling frames from the same source position.
                            foreach (var rol in Roles)
                            {
                                select.OpenComponent<MudSelectItem<int>>(132);
                                // The option's value is the role's IdRol, which ValueChanged
                                // writes into Model.IdRol when the option is chosen.
                                select.AddComponentParameter(133, "Value", rol.IdRol);
                                select.AddAttribute(134, "ChildContent", (RenderFragment)(option =>
                                {
                                    // The option text is Descripcion, then a space, then
                                    // "(SuperAdmin)" when EsAdministrador is true, for example
                                    // "Gerente (SuperAdmin)". A non-admin role's text ends with
                                    // the trailing space.
                                    option.AddContent(135, rol.Descripcion);
                                    option.AddContent(136, " ");
                                    option.AddContent(137, rol.EsAdministrador ? "(SuperAdmin)" : "");
                                }));
                                select.CloseComponent();
                            }
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(139);
                    grid.AddComponentParameter(140, "xs", 12);
                    grid.AddComponentParameter(141, "sm", 5);
                    grid.AddAttribute(142, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(143, "div");
                        // The status card pairs a text block with the switch. Its h-100 class lets
                        // it match the height of the role select beside it.
                        item.AddAttribute(144, "class", "pa-3 rounded-lg border d-flex align-center justify-space-between app-paper-subtle h-100");
                        item.OpenElement(145, "div");
                        item.OpenComponent<MudText>(146);
                        item.AddComponentParameter(147, "Typo", Typo.subtitle2);
                        item.AddComponentParameter(148, "Class", "font-weight-bold");
                        item.AddAttribute(149, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddMarkupContent(150, "Estado de la Cuenta");
                        }));
                        item.CloseComponent();
                        item.OpenComponent<MudText>(152);
                        item.AddComponentParameter(153, "Typo", Typo.caption);
                        item.AddComponentParameter(154, "Class", "u-text-muted");
                        item.AddAttribute(155, "ChildContent", (RenderFragment)(text =>
                        {
                            // The caption follows Model.Estado: true reads as enabled and false as
                            // disabled.
                            text.AddContent(156, Model.Estado ? "Usuario Habilitado" : "Acceso Inhabilitado");
                        }));
                        item.CloseComponent();
                        item.CloseElement();
                        item.OpenComponent<MudSwitch<bool>>(158);
                        item.AddComponentParameter(159, "Color", Color.Success);
                        item.AddComponentParameter(160, "Class", "ma-0");
                        // Bound two-way like the text fields. Toggling the switch writes
                        // Model.Estado, and the re-render updates the caption above.
                        item.AddComponentParameter(161, "Value", Model.Estado);
                        item.AddComponentParameter(162, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.Estado = value));
                        item.CloseComponent();
                        item.CloseElement();
                    }));
                    grid.CloseComponent();
                }));
                // Closes the MudGrid, after all six items.
                content.CloseComponent();
                // Closes the padded wrapper opened at the start of the fragment.
                content.CloseElement();
            }));
            // The action bar holds the outlined Cancel button first, then the filled primary save
            // button.
            builder.AddAttribute(163, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(164);
                actions.AddComponentParameter(165, "Variant", Variant.Outlined);
                actions.AddComponentParameter(166, "Color", Color.Default);
                actions.AddComponentParameter(167, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
                // Wired to Cancel, which closes the dialog with a cancelled result whatever the
                // fields contain.
                actions.AddComponentParameter(168, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(169, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(170, "Cancelar");
                }));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(172);
                actions.AddComponentParameter(173, "Variant", Variant.Filled);
                actions.AddComponentParameter(174, "Color", Color.Primary);
                actions.AddComponentParameter(175, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>");
                // Wired to Save, which may leave the dialog open if a required value is missing.
                actions.AddComponentParameter(176, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                actions.AddAttribute(177, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(178, "Guardar Usuario");
                }));
                actions.CloseComponent();
            }));
            // Closes the MudDialog opened at the top. Each fragment opens and closes its own
            // elements and components, so this is the only frame still open here.
            builder.CloseComponent();
        }
    }
}
