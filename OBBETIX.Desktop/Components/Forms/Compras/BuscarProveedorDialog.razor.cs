/*
 * Shows a MudBlazor dialog for picking an active supplier. On initialization it loads suppliers
 * from the crud service and keeps only those with Estado set. The user narrows the list with a
 * text box: each change stores the text in Filtro and rebuilds Filtrados, which the hand-built
 * render tree passes to the table. Picking a row closes the dialog with that Proveedor as the OK
 * result, and Cerrar cancels it. The Nuevo Proveedor button opens a ProveedorFormDialog, reloads
 * the list after a successful save and selects the new supplier at once.
 */
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.Desktop.Services.Abastecimiento;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Forms.Compras
{
    public class BuscarProveedorDialog : ComponentBase
    {
        /// <summary>
        /// SVG path markup passed as a string to the icon parameters of the title icon and the text
        /// field adornment.
        /// </summary>
        private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";

        /// <summary>
        /// Cascaded by the MudBlazor dialog host, so Select and Cancel work only when this
        /// component is opened through a dialog service.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }

        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private IAbastecimientoCrudService AbastecimientoCrudService { get; set; }

        /// <summary>
        /// Filtro is the current search text, Proveedores the active suppliers, and Filtrados the
        /// rows handed to the table. Filtrados can be the same list instance as Proveedores.
        /// </summary>
        private string Filtro { get; set; } = string.Empty;
        private List<Proveedor> Proveedores { get; set; } = new();
        private List<Proveedor> Filtrados { get; set; } = new();
        /// <summary>
        /// Starts true so the table shows its loading state until the first fetch finishes.
        /// </summary>
        private bool _loading = true;

        protected override async Task OnInitializedAsync()
        {
            var all = await AbastecimientoCrudService.GetProveedoresAsync();
            // Inactive suppliers (Estado false) are dropped here, so they never appear, even when
            // they match the filter.
            Proveedores = all.Where(p => p.Estado).ToList();
            // Filtrados still holds the empty initial list, so this call is what fills the table.
            // Filtro is empty at this point, so the call shows every active supplier.
            ApplyFilter();
            _loading = false;
        }

        /// <summary>
        /// Wired to the text field's ValueChanged through an EventCallback, which re-renders the
        /// component after this returns, so the table picks up the new Filtrados.
        /// </summary>
        private void OnFiltroChanged(string text)
        {
            Filtro = text;
            ApplyFilter();
        }

        /// <summary>
        /// A null, empty or whitespace filter shows everything by sharing the Proveedores list
        /// without copying it. Otherwise it keeps case-insensitive substring matches on Documento
        /// or RazonSocial. For example, "sac" matches a RazonSocial ending in "SAC". The text is
        /// not trimmed, so a filter of " sa " must match with its spaces.
        /// </summary>
        private void ApplyFilter()
        {
            if (string.IsNullOrWhiteSpace(Filtro))
                Filtrados = Proveedores;
            else
                Filtrados = Proveedores.Where(p =>
                    p.Documento.Contains(Filtro, StringComparison.OrdinalIgnoreCase) ||
                    p.RazonSocial.Contains(Filtro, StringComparison.OrdinalIgnoreCase)
                ).ToList();
        }

        /// <summary>
        /// DialogResult.Ok hands the chosen Proveedor to whoever awaits this dialog's Result.
        /// </summary>
        private void Select(Proveedor item) => MudDialog.Close(DialogResult.Ok(item));
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Opens the supplier form with a fresh, empty Proveedor as its model.
        /// </summary>
        private async Task OpenNuevoProveedorDialogAsync()
        {
            var parameters = new DialogParameters<ProveedorFormDialog>
            {
                { x => x.Model, new Proveedor() }
            };

            var dialogRef = await DialogService.ShowAsync<ProveedorFormDialog>("Nuevo Proveedor", parameters);
            var result = await dialogRef.Result;

            // Continues only when the form closed with OK and returned a Proveedor. Otherwise the
            // search dialog stays open and the list stays as it was.
            if (result is not null && !result.Canceled && result.Data is Proveedor nuevoProveedor)
            {
                // Reloads from the service so the list reflects what is now stored, applying the
                // same Estado rule as initialization.
                var all = await AbastecimientoCrudService.GetProveedoresAsync();
                Proveedores = all.Where(p => p.Estado).ToList();
                ApplyFilter();

                // Prefers the reloaded instance, matched by IdProveedor or by case-insensitive
                // Documento. It falls back to the object the form returned when no active entry
                // matches, for example when the new supplier was saved inactive. Selecting it then
                // closes this dialog, so creating a supplier also chooses it.
                var recienCreado = Proveedores.FirstOrDefault(p => p.IdProveedor == nuevoProveedor.IdProveedor || p.Documento.Equals(nuevoProveedor.Documento, StringComparison.OrdinalIgnoreCase)) ?? nuevoProveedor;
                Select(recienCreado);
            }
        }

        /// <summary>
        /// Builds by hand what markup would produce. The sequence numbers are constant literals,
        /// which the Blazor diff uses to match frames between renders. Keep each one fixed and
        /// unique, and never compute them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "Class", "app-search-dialog");
            builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(3);
                title.AddComponentParameter(4, "Typo", Typo.h6);
                title.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenComponent<MudIcon>(6);
                    text.AddComponentParameter(7, "Icon", SearchIcon);
                    text.AddComponentParameter(8, "Class", "mr-2");
                    text.CloseComponent();
                    text.AddMarkupContent(9, "\r\n            Buscar Proveedor\r\n        ");
                }));
                title.CloseComponent();
            }));
            builder.AddAttribute(10, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenElement(11, "div");
                content.AddAttribute(12, "class", "c-dialog-search__toolbar");

                content.OpenComponent<MudTextField<string>>(13);
                content.AddComponentParameter(14, "Placeholder", "Documento o razón social...");
                content.AddComponentParameter(15, "Margin", Margin.Dense);
                content.AddComponentParameter(16, "Variant", Variant.Outlined);
                content.AddComponentParameter(17, "Value", Filtro);
                // Value plus ValueChanged forms a one-way binding pair: the field shows Filtro,
                // and edits come back through OnFiltroChanged.
                content.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, OnFiltroChanged));
                content.AddComponentParameter(19, "Adornment", Adornment.Start);
                content.AddComponentParameter(20, "AdornmentIcon", SearchIcon);
                content.AddComponentParameter(21, "Class", "c-dialog-search__input");
                content.CloseComponent();

                content.OpenComponent<MudButton>(23);
                content.AddComponentParameter(24, "Variant", Variant.Filled);
                content.AddComponentParameter(25, "Color", Color.Success);
                content.AddComponentParameter(26, "StartIcon", AddIcon);
                content.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNuevoProveedorDialogAsync));
                content.AddAttribute(28, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddMarkupContent(29, "\r\n                Nuevo Proveedor\r\n            ");
                }));
                content.CloseComponent();

                content.CloseElement();

                content.OpenComponent<MudTable<Proveedor>>(31);
                // The table reads Filtrados on each render, so reassigning that property and
                // re-rendering is what changes the rows.
                content.AddComponentParameter(32, "Items", Filtrados);
                content.AddComponentParameter(33, "Dense", true);
                content.AddComponentParameter(34, "Hover", true);
                content.AddComponentParameter(35, "Bordered", true);
                content.AddComponentParameter(36, "Loading", _loading);
                content.AddComponentParameter(37, "Breakpoint", Breakpoint.Sm);
                content.AddAttribute(38, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(39);
                    header.AddAttribute(40, "ChildContent", (RenderFragment)(th => th.AddContent(41, "Documento")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(43);
                    header.AddAttribute(44, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(45, "Razón Social")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(47);
                    header.AddAttribute(48, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(49, "Teléfono")));
                    header.CloseComponent();

                    header.OpenComponent<MudTh>(51);
                    header.AddComponentParameter(52, "Class", "app-col-btn");
                    header.AddAttribute(53, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(54, "Acción")));
                    header.CloseComponent();
                }));
                // The template runs once per Proveedor, and context is that row's item. Each
                // Seleccionar button captures its own context, so Select receives the matching
                // supplier.
                content.AddAttribute(55, "RowTemplate", (RenderFragment<Proveedor>)(context => row =>
                {
                    row.OpenComponent<MudTd>(56);
                    row.AddComponentParameter(57, "DataLabel", "Documento");
                    row.AddAttribute(58, "ChildContent", (RenderFragment)(td => td.AddContent(59, context.Documento)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(61);
                    row.AddComponentParameter(62, "DataLabel", "Razón Social");
                    row.AddAttribute(63, "ChildContent", (RenderFragment)(td => td.AddContent(64, context.RazonSocial)));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(66);
                    row.AddComponentParameter(67, "DataLabel", "Teléfono");
                    // A null Telefono is shown as "-".
                    row.AddAttribute(68, "ChildContent", (RenderFragment)(td => td.AddContent(69, context.Telefono ?? "-")));
                    row.CloseComponent();

                    row.OpenComponent<MudTd>(71);
                    row.AddAttribute(72, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(73);
                        td.AddComponentParameter(74, "Variant", Variant.Filled);
                        td.AddComponentParameter(75, "Color", Color.Primary);
                        td.AddComponentParameter(76, "Size", Size.Small);
                        td.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(context)));
                        td.AddAttribute(78, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(79, "\r\n                        Seleccionar\r\n                    ");
                        }));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(80, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(81);
                actions.AddComponentParameter(82, "Variant", Variant.Text);
                // Cerrar calls Cancel, so the caller sees a canceled result rather than OK with no
                // data.
                actions.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(84, "ChildContent", (RenderFragment)(button => button.AddContent(85, "Cerrar")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
