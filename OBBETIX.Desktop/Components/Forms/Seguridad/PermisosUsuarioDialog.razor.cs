/*
 * Lets someone edit one user's permissions as a set of permission codes, then stores only how that
 * set differs from the user's role. On initialization it loads the role's codes and the user's
 * effective codes. `MatrizPermisosControl` edits `_selectedCodes`, and the reset button copies the
 * role codes back into it. On save, each catalog code is compared with the role set and the
 * differences are sent as per-user grants or revokes. The render tree is built by hand: `_loading`
 * switches between a spinner and the matrix, and `_cargaFallida` keeps saving disabled after a
 * failed load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.Desktop.Services.Seguridad;

namespace OBBETIX.Desktop.Components.Forms.Seguridad
{
    public class PermisosUsuarioDialog : ComponentBase
    {
        /// <summary>
        /// Icon markup strings, passed as the `Icon` and `StartIcon` parameters when the tree is
        /// built below.
        /// </summary>
        private const string IconoPermisosUsuario = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><circle cx=\"10\" cy=\"8\" r=\"4\"/><path d=\"M10.67,13.02C10.45,13.01,10.23,13,10,13c-2.42,0-4.68,0.67-6.61,1.82C2.51,15.34,2,16.32,2,17.35V20h9.26 C10.47,18.87,10,17.49,10,16C10,14.93,10.25,13.93,10.67,13.02z\"/><path d=\"M20.75,16c0-0.22-0.03-0.42-0.06-0.63l1.14-1.01l-1-1.73l-1.45,0.49c-0.32-0.27-0.68-0.48-1.08-0.63L18,11h-2l-0.3,1.49 c-0.4,0.15-0.76,0.36-1.08,0.63l-1.45-0.49l-1,1.73l1.14,1.01c-0.03,0.21-0.06,0.41-0.06,0.63s0.03,0.42,0.06,0.63l-1.14,1.01 l1,1.73l1.45-0.49c0.32,0.27,0.68,0.48,1.08,0.63L16,21h2l0.3-1.49c0.4-0.15,0.76-0.36,1.08-0.63l1.45,0.49l1-1.73l-1.14-1.01 C20.72,16.42,20.75,16.22,20.75,16z M17,18c-1.1,0-2-0.9-2-2s0.9-2,2-2s2,0.9,2,2S18.1,18,17,18z\"/></g></g>";
        private const string IconoRestablecer = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M12,5V2L8,6l4,4V7c3.31,0,6,2.69,6,6c0,2.97-2.17,5.43-5,5.91v2.02c3.95-0.49,7-3.85,7-7.93C20,8.58,16.42,5,12,5z\"/><path d=\"M6,13c0-1.65,0.67-3.15,1.76-4.24L6.34,7.34C4.9,8.79,4,10.79,4,13c0,4.08,3.05,7.44,7,7.93v-2.02 C8.17,18.43,6,15.97,6,13z\"/></g></g>";
        private const string IconoGuardar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";

        /// <summary>
        /// Cascaded by the MudBlazor dialog host; `Close` and `Cancel` on it end the dialog and
        /// give the caller its result.
        /// </summary>
        [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = default!;
        /// <summary>
        /// Must be supplied by the opener. `IdRol`, `IdUsuario`, `Rol` and `NombreCompleto` are all
        /// read from it, so a null value fails on initialization.
        /// </summary>
        [Parameter, EditorRequired] public Usuario Usuario { get; set; } = default!;

        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IAuthorizationPermissionService AuthService { get; set; } = default!;

        /// <summary>
        /// Starts true so the first render, which happens before `OnInitializedAsync` finishes,
        /// shows the spinner. `SaveAsync` raises it again while saving.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Case-insensitive, so "Ver" and "VER" count as the same code. Only the sets built in this
        /// class use this comparer; the matrix callback stores whatever set the control passes.
        /// </summary>
        private HashSet<string> _selectedCodes = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Role template codes, used as the baseline when overrides are computed and as the source
        /// for the reset button.
        /// </summary>
        private List<string> _codigosRolBase = new();
        /// <summary>
        /// Set only when loading throws. Without it, saving with a role set but an empty selection
        /// would turn every role code into a revoke.
        /// </summary>
        private bool _cargaFallida;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Loads the role template first, because it is the baseline for both reset and
                // save.
                _codigosRolBase = await AuthService.ObtenerCodigosPermisosRolAsync(Usuario.IdRol);
                // An empty template for an administrator role, detected by its flag or by a
                // description containing "Admin" in any case, is widened to the whole catalog.
                // Other roles keep the empty list.
                if (_codigosRolBase.Count == 0)
                {
                    if (Usuario.Rol?.EsAdministrador == true || (Usuario.Rol?.Descripcion.Contains("Admin", StringComparison.OrdinalIgnoreCase) ?? false))
                    {
                        _codigosRolBase = AuthService.CatalogRegistry.ObtenerCatalogoCompleto().Select(p => p.Codigo).ToList();
                    }
                }

                // The effective permissions, role plus existing overrides, become the initial
                // selection, copied into a set with the case-insensitive comparer.
                var permisosEfectivos = await AuthService.ObtenerPermisosEfectivosUsuarioAsync(Usuario.IdUsuario);
                _selectedCodes = new HashSet<string>(permisosEfectivos, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                _cargaFallida = true;
                // The dialog stays open after a failed load; the save button is disabled through
                // `_cargaFallida`.
                Snackbar.Add("Error al cargar permisos del usuario: " + ex.Message, Severity.Error);
            }
            finally
            {
                // Runs on success and failure, so the spinner never stays up.
                _loading = false;
            }
        }

        /// <summary>
        /// Only replaces the in-memory selection with a copy of the role codes; nothing is
        /// persisted until `SaveAsync`.
        /// </summary>
        private async Task RestablecerPermisosDelRolAsync()
        {
            _selectedCodes = new HashSet<string>(_codigosRolBase, StringComparer.OrdinalIgnoreCase);
            Snackbar.Add("Permisos restablecidos a la plantilla del Rol base.", Severity.Info);
            // The method completes synchronously; the awaited completed task only satisfies the
            // async signature used by the click callback.
            await Task.CompletedTask;
        }

        private async Task SaveAsync()
        {
            try
            {
                _loading = true;

                // A hash set of the role codes makes each lookup in the loop below a constant-time
                // check.
                var codigosRolBaseHash = _codigosRolBase.ToHashSet(StringComparer.OrdinalIgnoreCase);
                var overrides = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

                // Only catalog codes are considered, so selected codes missing from the catalog
                // are dropped. Example: role {A,B} and selection {B,C} give A→false, C→true, and
                // no entry for B because it matches the role.
                foreach (var p in AuthService.CatalogRegistry.ObtenerCatalogoCompleto())
                {
                    bool teniaEnRol = codigosRolBaseHash.Contains(p.Codigo);
                    bool queremosTenerlo = _selectedCodes.Contains(p.Codigo);

                    if (queremosTenerlo && !teniaEnRol)
                    {
                        overrides[p.Codigo] = true;
                    }
                    else if (!queremosTenerlo && teniaEnRol)
                    {
                        overrides[p.Codigo] = false;
                    }
                }

                // Sends the whole override map for the user; when the selection equals the role
                // the map is empty.
                await AuthService.GuardarOverridesUsuarioAsync(Usuario.IdUsuario, overrides);

                Snackbar.Add("Permisos personalizados del usuario guardados con éxito.", Severity.Success);
                // Reached only when the save succeeds and returns `Ok(true)`; on an exception the
                // dialog stays open with an error message.
                MudDialog.Close(DialogResult.Ok(true));
            }
            catch (Exception ex)
            {
                Snackbar.Add("Error al guardar permisos: " + ex.Message, Severity.Error);
            }
            finally
            {
                // Also runs after `Close`, clearing the flag whether the save succeeded or not.
                _loading = false;
            }
        }

        /// <summary>
        /// Ends the dialog without saving; edits to the selection are discarded.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// The sequence numbers are fixed literals; they must stay unique and stable across renders
        /// for Blazor's diffing to match nodes correctly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            // Opens the dialog as a wide, full-width panel so the permission matrix has room.
            builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.ExtraLarge, FullWidth = true });
            builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "pa-2");

                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "d-flex align-center justify-space-between mb-4 pb-3 border-b");

                content.OpenElement(8, "div");
                content.OpenComponent<MudText>(9);
                content.AddComponentParameter(10, "Typo", Typo.h6);
                content.AddComponentParameter(11, "Class", "app-text-bold d-flex align-center gap-2");
                content.AddAttribute(12, "ChildContent", (RenderFragment)(titulo =>
                {
                    titulo.OpenComponent<MudIcon>(13);
                    titulo.AddComponentParameter(14, "Icon", IconoPermisosUsuario);
                    titulo.AddComponentParameter(15, "Color", Color.Primary);
                    titulo.CloseComponent();
                    titulo.AddMarkupContent(16, " Permisos Granulares del Usuario: ");
                    // Added as text content rather than markup, so the user's name is rendered as
                    // plain text.
                    titulo.AddContent(17, Usuario.NombreCompleto);
                }));
                content.CloseComponent();

                content.OpenComponent<MudText>(19);
                content.AddComponentParameter(20, "Typo", Typo.caption);
                content.AddComponentParameter(21, "Class", "u-text-muted");
                content.AddAttribute(22, "ChildContent", (RenderFragment)(subtitulo =>
                {
                    subtitulo.AddMarkupContent(23, "Rol Base: ");
                    subtitulo.OpenElement(24, "strong");
                    subtitulo.AddContent(25, Usuario.Rol?.Descripcion ?? "Sin Rol");
                    subtitulo.CloseElement();
                    subtitulo.AddMarkupContent(26, ". Los permisos desmarcados quedarán inhabilitados específicamente para este usuario.");
                }));
                content.CloseComponent();
                content.CloseElement();

                content.OpenElement(28, "div");
                content.AddAttribute(29, "class", "d-flex align-center gap-2");
                content.OpenComponent<MudButton>(30);
                content.AddComponentParameter(31, "Variant", Variant.Outlined);
                content.AddComponentParameter(32, "Size", Size.Small);
                content.AddComponentParameter(33, "Color", Color.Secondary);
                content.AddComponentParameter(34, "StartIcon", IconoRestablecer);
                // Points at `RestablecerPermisosDelRolAsync`; Blazor re-renders after the
                // callback, so the matrix shows the reset selection.
                content.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RestablecerPermisosDelRolAsync));
                content.AddAttribute(36, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.AddMarkupContent(37, "Restablecer al Rol Base");
                }));
                content.CloseComponent();
                content.CloseElement();

                content.CloseElement();

                // While loading or saving, the matrix is replaced by a spinner, so it is never
                // bound to a selection that is still being built.
                if (_loading)
                {
                    content.OpenElement(38, "div");
                    content.AddAttribute(39, "class", "d-flex justify-center pa-8");
                    content.OpenComponent<MudProgressCircular>(40);
                    content.AddComponentParameter(41, "Indeterminate", true);
                    content.AddComponentParameter(42, "Color", Color.Primary);
                    content.CloseComponent();
                    content.CloseElement();
                }
                else
                {
                    content.OpenElement(43, "div");
                    content.AddAttribute(44, "class", "matriz-dialog-scroll");
                    content.OpenComponent<MatrizPermisosControl>(45);
                    content.AddComponentParameter(46, "SelectedCodes", _selectedCodes);
                    // Writes the control's new set back, so `SaveAsync` and the reset button
                    // always work on the matrix's latest state.
                    content.AddComponentParameter(47, "SelectedCodesChanged", EventCallback.Factory.Create<HashSet<string>>(this, (HashSet<string> val) =>
                    {
                        _selectedCodes = val;
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                }

                content.CloseElement();
            }));
            builder.AddAttribute(48, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(49);
                actions.AddComponentParameter(50, "Variant", Variant.Text);
                actions.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(52, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.AddContent(53, "Cancelar");
                }));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(55);
                actions.AddComponentParameter(56, "Variant", Variant.Filled);
                actions.AddComponentParameter(57, "Color", Color.Primary);
                actions.AddComponentParameter(58, "StartIcon", IconoGuardar);
                actions.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                // Blocks saving while a load or save is running, and permanently after a failed
                // load.
                actions.AddComponentParameter(60, "Disabled", _loading || _cargaFallida);
                actions.AddAttribute(61, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.AddMarkupContent(62, "Guardar Permisos del Usuario");
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
