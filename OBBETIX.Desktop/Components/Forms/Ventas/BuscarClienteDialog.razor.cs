/*
 * Shows a modal dialog that lists active clients, filters them by document or full name, and
 * closes with the chosen client as its result. On initialization it loads every client from the
 * injected service, keeps those whose Estado is true, and fills Filtrados through ApplyFilter.
 * Each edit in the search field updates Filtro and recomputes Filtrados, and the table re-renders
 * from that list. The render tree is built in code: a title, a search field, a table with a select
 * button on each row, and a close action. Select and Cancel end the dialog through the cascaded
 * dialog instance.
 */
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.StoreLogic.Entities.Comercial;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace OBBETIX.Desktop.Components.Forms.Ventas;

public class BuscarClienteDialog : ComponentBase
{
    /// <summary>
    /// SVG markup used as the title's MudIcon; MudBlazor accepts raw SVG element content as an icon
    /// string.
    /// </summary>
    private const string PersonSearchIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><circle cx=\"10\" cy=\"8\" r=\"4\"/><path d=\"M10.35,14.01C7.62,13.91,2,15.27,2,18v2h9.54C9.07,17.24,10.31,14.11,10.35,14.01z\"/><path d=\"M19.43,18.02C19.79,17.43,20,16.74,20,16c0-2.21-1.79-4-4-4s-4,1.79-4,4c0,2.21,1.79,4,4,4c0.74,0,1.43-0.22,2.02-0.57 L20.59,22L22,20.59L19.43,18.02z M16,18c-1.1,0-2-0.9-2-2c0-1.1,0.9-2,2-2s2,0.9,2,2C18,17.1,17.1,18,16,18z\"/></g></g>";
    /// <summary>
    /// SVG markup shown as the start adornment of the search field.
    /// </summary>
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    /// <summary>
    /// Whitespace text emitted between adjacent header cells and between adjacent row cells.
    /// </summary>
    private const string RowSpacing = "\r\n                    ";

    /// <summary>
    /// Cascaded by MudBlazor when this component is opened as a dialog; Select and Cancel both need
    /// it, so the component only works inside a dialog.
    /// </summary>
    [CascadingParameter] private MudBlazor.IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private IComercialCrudService ComercialCrudService { get; set; } = default!;

    /// <summary>
    /// Current search text; an empty or whitespace-only value means no filtering.
    /// </summary>
    private string Filtro { get; set; } = string.Empty;
    /// <summary>
    /// Active clients only, set once during initialization.
    /// </summary>
    private List<Cliente> Clientes { get; set; } = new();
    /// <summary>
    /// The rows the table shows; when the filter is blank this is the same list instance as
    /// Clientes, not a copy.
    /// </summary>
    private List<Cliente> Filtrados { get; set; } = new();
    /// <summary>
    /// Starts true so the table shows its loading state until the first fetch returns.
    /// </summary>
    private bool _loading = true;

    protected override async Task OnInitializedAsync()
    {
        var allClientes = await ComercialCrudService.GetClientesAsync();
        // Clients whose Estado is false are dropped here, so they can never match the filter or be
        // selected.
        Clientes = allClientes.Where(c => c.Estado).ToList();
        // Filtro is still empty at this point, so Filtrados becomes Clientes.
        ApplyFilter();
        // Read as the table's Loading parameter on each render; it is cleared only after the fetch
        // and filter complete.
        _loading = false;
    }

    /// <summary>
    /// Called through the text field's ValueChanged callback; because the callback is created with
    /// this component as receiver, Blazor re-renders it afterwards and the table receives the new
    /// Filtrados.
    /// </summary>
    private void OnFiltroChanged(string text)
    {
        Filtro = text;
        ApplyFilter();
    }

    /// <summary>
    /// Matches the filter as a case-insensitive substring of Documento or NombreCompleto; for
    /// example "123" matches a Documento of "40123456", and "ana" matches "Mariana". The text is
    /// not trimmed, so a leading space must appear in the data.
    /// </summary>
    private void ApplyFilter()
    {
        if (string.IsNullOrWhiteSpace(Filtro))
        {
            Filtrados = Clientes;
            return;
        }

        // Builds a fresh list on every filter change, which gives the table a new reference.
        Filtrados = Clientes.Where(c =>
            c.Documento.Contains(Filtro, StringComparison.OrdinalIgnoreCase) ||
            c.NombreCompleto.Contains(Filtro, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    /// <summary>
    /// The Ok result carries the Cliente itself, so the code that opened the dialog reads it from
    /// the result's Data.
    /// </summary>
    private void Select(Cliente item) => MudDialog.Close(DialogResult.Ok(item));
    /// <summary>
    /// Ends the dialog as canceled, with no client.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Each sequence number is a fixed constant tied to its call site so Blazor's diffing can match
    /// elements across renders; new elements need unique numbers that keep increasing through this
    /// method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "app-search-dialog");
        // TitleContent, DialogContent and DialogActions fill MudDialog's three render-fragment
        // slots.
        builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(3);
            title.AddComponentParameter(4, "Typo", Typo.h6);
            title.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
            {
                text.OpenComponent<MudIcon>(6);
                text.AddComponentParameter(7, "Icon", PersonSearchIcon);
                text.AddComponentParameter(8, "Class", "mr-2");
                text.CloseComponent();
                text.AddMarkupContent(9, "\r\n            Buscar Cliente\r\n        ");
            }));
            title.CloseComponent();
        }));
        builder.AddAttribute(10, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(11);
            content.AddComponentParameter(12, "Spacing", 2);
            content.AddAttribute(13, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudTextField<string>>(14);
                stack.AddComponentParameter(15, "Placeholder", "Documento o nombre...");
                stack.AddComponentParameter(16, "Margin", Margin.Dense);
                stack.AddComponentParameter(17, "Variant", Variant.Outlined);
                // Value and ValueChanged form a manual two-way binding: the field shows Filtro and
                // reports edits to OnFiltroChanged.
                stack.AddComponentParameter(18, "Value", Filtro);
                stack.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, OnFiltroChanged));
                stack.AddComponentParameter(20, "Adornment", Adornment.Start);
                stack.AddComponentParameter(21, "AdornmentIcon", SearchIcon);
                stack.CloseComponent();
                stack.AddMarkupContent(22, "\r\n\r\n            ");
                stack.OpenComponent<MudTable<Cliente>>(23);
                stack.AddComponentParameter(24, "Items", Filtrados);
                stack.AddComponentParameter(25, "Dense", true);
                stack.AddComponentParameter(26, "Hover", true);
                stack.AddComponentParameter(27, "Bordered", true);
                // Passes the current loading flag so the table shows a progress state before the
                // clients arrive.
                stack.AddComponentParameter(28, "Loading", _loading);
                stack.AddComponentParameter(29, "Breakpoint", Breakpoint.Sm);
                stack.AddAttribute(30, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(31);
                    header.AddAttribute(32, "ChildContent", (RenderFragment)(th => th.AddContent(33, "Documento")));
                    header.CloseComponent();
                    header.AddMarkupContent(34, RowSpacing);
                    header.OpenComponent<MudTh>(35);
                    header.AddAttribute(36, "ChildContent", (RenderFragment)(th => th.AddContent(37, "Nombre Completo")));
                    header.CloseComponent();
                    header.AddMarkupContent(38, RowSpacing);
                    header.OpenComponent<MudTh>(39);
                    header.AddAttribute(40, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(41, "Teléfono")));
                    header.CloseComponent();
                    header.AddMarkupContent(42, RowSpacing);
                    header.OpenComponent<MudTh>(43);
                    header.AddAttribute(44, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(45, "Acción")));
                    header.CloseComponent();
                }));
                // The table invokes this template once per item in Filtrados, passing that item as
                // context.
                stack.AddAttribute(46, "RowTemplate", (RenderFragment<Cliente>)(context => row =>
                {
                    row.OpenComponent<MudTd>(47);
                    row.AddComponentParameter(48, "DataLabel", "Documento");
                    row.AddAttribute(49, "ChildContent", (RenderFragment)(td => td.AddContent(50, context.Documento)));
                    row.CloseComponent();
                    row.AddMarkupContent(51, RowSpacing);
                    row.OpenComponent<MudTd>(52);
                    row.AddComponentParameter(53, "DataLabel", "Nombre");
                    row.AddAttribute(54, "ChildContent", (RenderFragment)(td => td.AddContent(55, context.NombreCompleto)));
                    row.CloseComponent();
                    row.AddMarkupContent(56, RowSpacing);
                    row.OpenComponent<MudTd>(57);
                    row.AddComponentParameter(58, "DataLabel", "Teléfono");
                    // A null phone number is shown as a dash.
                    row.AddAttribute(59, "ChildContent", (RenderFragment)(td => td.AddContent(60, context.Telefono ?? "-")));
                    row.CloseComponent();
                    row.AddMarkupContent(61, RowSpacing);
                    row.OpenComponent<MudTd>(62);
                    row.AddAttribute(63, "ChildContent", (RenderFragment)(td =>
                    {
                        td.OpenComponent<MudButton>(64);
                        td.AddComponentParameter(65, "Variant", Variant.Filled);
                        td.AddComponentParameter(66, "Color", Color.Primary);
                        td.AddComponentParameter(67, "Size", Size.Small);
                        // The lambda captures this row's context, so each button selects its own
                        // client.
                        td.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(context)));
                        td.AddAttribute(69, "ChildContent", (RenderFragment)(button =>
                            button.AddMarkupContent(70, "\r\n                            Seleccionar\r\n                        ")));
                        td.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(71, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(72);
            actions.AddComponentParameter(73, "Variant", Variant.Text);
            // This button cancels the dialog, so the caller receives a canceled result rather than
            // a client.
            actions.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(75, "ChildContent", (RenderFragment)(button => button.AddContent(76, "Cerrar")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
