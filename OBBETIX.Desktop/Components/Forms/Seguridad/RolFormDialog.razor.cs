using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.Desktop.Components.Forms.Seguridad;

/// <summary>
/// Componente de Dialogo (Modal) para la creación y edición de un Rol de Usuario (Perfil de Accesos).
/// Este formulario encapsula la lógica y la UI de registro de la descripción/nombre del rol y su nivel
/// administrativo (SuperAdmin).
/// </summary>
public class RolFormDialog : ComponentBase
{
    /// <summary>
    /// Interfaz en cascada inyectada automáticamente por MudBlazor.
    /// Permite controlar programáticamente el cierre del diálogo flotante (Cancelar o Guardar).
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// El objeto de dominio del Rol que está siendo enlazado (Two-Way via binding directo en la UI) y se mantiene en memoria.
    /// Si su ID es 0, se trata de un nuevo registro; en caso contrario, se trata de una edición.
    /// </summary>
    [Parameter, EditorRequired] public Rol Model { get; set; } = null!;

    /// <summary>
    /// Valida la entrada de datos, asegurando que la descripción (nombre descriptivo del rol) no esté vacía.
    /// Si la validación pasa, cierra el modal retornando el rol poblado (DialogResult.Ok)
    /// al componente que abrió el diálogo.
    /// </summary>
    private void Save()
    {
        // Blank, empty or whitespace-only names stop here and the dialog stays open. The Required
        // flag on the text field only shows its message; it does not block this button, so this
        // check is what keeps an unnamed role from reaching the caller.
        if (string.IsNullOrWhiteSpace(Model.Descripcion)) return;
        // The caller receives the same Model instance the fields have been editing, not a copy.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    /// <summary>
    /// Cancela el ciclo de vida del formulario cerrándolo sin retornar cambios ni resultados.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Construye el diálogo con su contenido (encabezado y campos) y sus acciones (Cancelar / Guardar).
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are literal per call site because Blazor's diffing matches frames
        // by them. Keep them as constants and never compute them.
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddAttribute(3, "DialogContent", (RenderFragment)BuildDialogContent);
        // 76 follows the numbers used inside the content fragment, so each call site keeps its own
        // distinct value.
        builder.AddAttribute(76, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Encabezado con el título y el identificador del rol, seguido de los campos de descripción y nivel administrativo.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "pa-2");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex align-center justify-space-between mb-4 pb-3 border-b");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex align-center gap-3");

        builder.OpenComponent<MudAvatar>(10);
        builder.AddComponentParameter(11, "Color", Color.Primary);
        builder.AddComponentParameter(12, "Variant", Variant.Filled);
        builder.AddComponentParameter(13, "Size", Size.Medium);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIcon>(15);
            content.AddComponentParameter(16, "Icon", Icons.Material.Filled.Badge);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(18, "div");
        builder.OpenComponent<MudText>(19);
        builder.AddComponentParameter(20, "Typo", Typo.h6);
        builder.AddComponentParameter(21, "Class", "app-text-bold");
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
            content.AddContent(23, Model.IdRol > 0 ? "Editar Rol de Acceso" : "Nuevo Rol de Acceso")));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(25);
        builder.AddComponentParameter(26, "Typo", Typo.caption);
        builder.AddComponentParameter(27, "Class", "u-text-muted");
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(29, "Defina la denominación del perfil y su nivel de privilegio base.")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The ID chip appears only for existing roles. A new role has no identifier to show yet.
        if (Model.IdRol > 0)
        {
            builder.OpenComponent<MudChip<string>>(30);
            builder.AddComponentParameter(31, "Size", (Size?)Size.Small);
            builder.AddComponentParameter(32, "Variant", (Variant?)Variant.Outlined);
            builder.AddComponentParameter(33, "Color", (Color?)Color.Primary);
            builder.AddComponentParameter(34, "Class", "ma-0");
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(36, "ID: #");
                content.AddContent(37, Model.IdRol);
            }));
            builder.CloseComponent();
        }
        // This closes the header row. The chip stays inside it, so justify-space-between pushes
        // the chip to the right of the title block.
        builder.CloseElement();

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "d-flex flex-column gap-3");

        builder.OpenComponent<MudTextField<string>>(41);
        builder.AddComponentParameter(42, "Label", "Nombre / Descripción del Rol");
        builder.AddComponentParameter(43, "Required", true);
        builder.AddComponentParameter(44, "RequiredError", "La descripción del rol es obligatoria.");
        builder.AddComponentParameter(45, "Variant", Variant.Outlined);
        builder.AddComponentParameter(46, "Margin", Margin.Dense);
        builder.AddComponentParameter(47, "Adornment", Adornment.Start);
        builder.AddComponentParameter(48, "AdornmentIcon", Icons.Material.Filled.Badge);
        builder.AddComponentParameter(49, "AdornmentColor", Color.Primary);
        builder.AddComponentParameter(50, "Placeholder", "Ej: Cajero, Supervisor, Bodeguero");
        builder.AddComponentParameter(51, "Value", Model.Descripcion);
        // This writes straight into Model as the user types. A cancelled dialog therefore still
        // leaves those edits on the passed-in object; Cancel only withholds a result.
        builder.AddComponentParameter(52, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => Model.Descripcion = value));
        builder.CloseComponent();

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "pa-3 rounded-lg border app-paper-subtle");

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "d-flex align-center justify-space-between mb-1");

        builder.OpenElement(58, "div");
        builder.OpenComponent<MudText>(59);
        builder.AddComponentParameter(60, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(61, "Class", "font-weight-bold");
        builder.AddAttribute(62, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(63, "Rol Administrador (SuperAdmin)")));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(65);
        builder.AddComponentParameter(66, "Typo", Typo.caption);
        builder.AddComponentParameter(67, "Class", "u-text-muted");
        builder.AddAttribute(68, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(69, "Concede acceso total a todos los módulos y funciones por defecto.")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudSwitch<bool>>(71);
        builder.AddComponentParameter(72, "Color", Color.Success);
        builder.AddComponentParameter(73, "Class", "ma-0");
        builder.AddComponentParameter(74, "Value", Model.EsAdministrador);
        // Like the name field, this toggles Model.EsAdministrador immediately, before Save or
        // Cancel is chosen.
        builder.AddComponentParameter(75, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => Model.EsAdministrador = value));
        builder.CloseComponent();

        // Closes the header row of the admin panel (opened at 141).
        builder.CloseElement();
        // Closes the admin panel box (opened at 138).
        builder.CloseElement();
        // Closes the field column (opened at 120).
        builder.CloseElement();
        // Closes the outer padded wrapper (opened at 66).
        builder.CloseElement();
    }

    /// <summary>
    /// Botones de Cancelar y Guardar del diálogo.
    /// </summary>
    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(77);
        builder.AddComponentParameter(78, "Variant", Variant.Outlined);
        builder.AddComponentParameter(79, "Color", Color.Default);
        builder.AddComponentParameter(80, "StartIcon", Icons.Material.Filled.Close);
        // Cancel closes through MudDialog.Cancel, so the caller gets a cancelled result and no
        // role.
        builder.AddComponentParameter(81, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(82, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(83, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(85);
        builder.AddComponentParameter(86, "Variant", Variant.Filled);
        builder.AddComponentParameter(87, "Color", Color.Primary);
        builder.AddComponentParameter(88, "StartIcon", Icons.Material.Filled.Save);
        builder.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddAttribute(90, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(91, "Guardar Rol")));
        builder.CloseComponent();
    }
}
