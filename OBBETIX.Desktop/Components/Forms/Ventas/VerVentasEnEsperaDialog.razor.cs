/*
 * A MudBlazor dialog, built entirely in code, that lists pending sales quotations (status
 * "PENDIENTE") so one can be loaded back or discarded. The filter fields for client, seller and
 * date range are read both by the service query in CargarCotizacionesAsync and by the rendered
 * filter controls. Each filter change stores the new value and reloads the list.
 * OnInitializedAsync first loads the sellers for the select, then the quotations. Rows expand
 * through a set of quotation ids to show their saved lines. "Cargar" closes the dialog with the
 * chosen quotation as its result, and the discard button annuls the quotation through the service
 * and reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OBBETIX.Desktop.Extensions;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Seguridad;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.Desktop.Services.Seguridad;

namespace OBBETIX.Desktop.Components.Forms.Ventas;

/// <summary>
/// There is no Razor markup: the whole UI comes from BuildRenderTree and the RenderFragment helpers
/// below, which read the private fields on every render.
/// </summary>
public class VerVentasEnEsperaDialog : ComponentBase
{
    /// <summary>
    /// SVG markup fragments passed as the Icon, StartIcon or AdornmentIcon parameters of MudBlazor
    /// components; they are only handed to those parameters and never parsed here.
    /// </summary>
    private const string IconoVentasEnEspera = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M17,12c-2.76,0-5,2.24-5,5s2.24,5,5,5c2.76,0,5-2.24,5-5S19.76,12,17,12z M18.65,19.35l-2.15-2.15V14h1v2.79l1.85,1.85 L18.65,19.35z M18,3h-3.18C14.4,1.84,13.3,1,12,1S9.6,1.84,9.18,3H6C4.9,3,4,3.9,4,5v15c0,1.1,0.9,2,2,2h6.11 c-0.59-0.57-1.07-1.25-1.42-2H6V5h2v3h8V5h2v5.08c0.71,0.1,1.38,0.31,2,0.6V5C20,3.9,19.1,3,18,3z M12,5c-0.55,0-1-0.45-1-1 c0-0.55,0.45-1,1-1c0.55,0,1,0.45,1,1C13,4.55,12.55,5,12,5z\"/></g>";
    private const string IconoBuscarCliente = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><circle cx=\"10\" cy=\"8\" r=\"4\"/><path d=\"M10.35,14.01C7.62,13.91,2,15.27,2,18v2h9.54C9.07,17.24,10.31,14.11,10.35,14.01z\"/><path d=\"M19.43,18.02C19.79,17.43,20,16.74,20,16c0-2.21-1.79-4-4-4s-4,1.79-4,4c0,2.21,1.79,4,4,4c0.74,0,1.43-0.22,2.02-0.57 L20.59,22L22,20.59L19.43,18.02z M16,18c-1.1,0-2-0.9-2-2c0-1.1,0.9-2,2-2s2,0.9,2,2C18,17.1,17.1,18,16,18z\"/></g></g>";
    private const string IconoContraer = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8l-6 6 1.41 1.41L12 10.83l4.59 4.58L18 14z\"/>";
    private const string IconoExpandir = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.59 8.59L12 13.17 7.41 8.59 6 10l6 6 6-6z\"/>";
    private const string IconoCargar = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 9h-4V3H9v6H5l7 7 7-7zM5 18v2h14v-2H5z\"/>";
    private const string IconoDescartar = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM8 9h8v10H8V9zm7.5-5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string IconoProductos = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M18 6h-2c0-2.21-1.79-4-4-4S8 3.79 8 6H6c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm-8 4c0 .55-.45 1-1 1s-1-.45-1-1V8h2v2zm2-6c1.1 0 2 .9 2 2h-4c0-1.1.9-2 2-2zm4 6c0 .55-.45 1-1 1s-1-.45-1-1V8h2v2z\"/></g>";

    /// <summary>
    /// Cascaded by the dialog host when this component is opened as a MudBlazor dialog.
    /// CargarCotizacion and Cancel dereference it with !, so both require the component to be shown
    /// that way.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private ISeguridadCrudService SeguridadCrudService { get; set; } = null!;
    [Inject] private IComercialCrudService ComercialCrudService { get; set; } = null!;
    
    /// <summary>
    /// A new DateRange has null Start and End, so until a range is picked both bounds reach the
    /// service as null.
    /// </summary>
    private DateRange _rangoFechas = new DateRange();
    
    private Cliente? _clienteSeleccionado;
    private int? _selectedUsuarioId;
    /// <summary>
    /// Holds the last result fetched from the service; it is replaced as a whole on each reload.
    /// </summary>
    private List<CotizacionVenta> _cotizacionesList = new();
    /// <summary>
    /// A separate list copied from _cotizacionesList; the table rows and the title chip count both
    /// read this one.
    /// </summary>
    private List<CotizacionVenta> _cotizacionesFiltradas = new();
    private List<Usuario> _usuariosList = new();
    
    /// <summary>
    /// Ids of the rows whose detail is open. It is keyed by IdCotizacion and never cleared on
    /// reload, so a row that comes back in a new fetch with the same id stays expanded.
    /// </summary>
    private HashSet<int> _cotizacionesExpandidas = new();
    
    /// <summary>
    /// Starts true so the table shows its loading state during the first render, which happens
    /// while OnInitializedAsync is still awaiting.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// The two loads run one after the other. While the users are being fetched, the first render
    /// shows an empty seller list and a table still marked as loading.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _usuariosList = await SeguridadCrudService.GetUsuariosAsync();
        await CargarCotizacionesAsync();
    }

    private bool EsCotizacionExpandida(CotizacionVenta item) => _cotizacionesExpandidas.Contains(item.IdCotizacion);
    
    /// <summary>
    /// Toggles membership, for example: id 7 absent is added, so the next render draws its detail
    /// row; a second click removes it. The re-render comes from the EventCallback that invokes this
    /// method.
    /// </summary>
    private void ToggleExpandirCotizacion(CotizacionVenta item)
    {
        if (_cotizacionesExpandidas.Contains(item.IdCotizacion))
            _cotizacionesExpandidas.Remove(item.IdCotizacion);
        else
            _cotizacionesExpandidas.Add(item.IdCotizacion);
    }

    /// <summary>
    /// SearchFunc of the client autocomplete: MudAutocomplete calls it with the typed text, and the
    /// returned clients become the dropdown options.
    /// </summary>
    private async Task<IEnumerable<Cliente>> BuscarClientesConVentasEnEsperaAsync(string value, System.Threading.CancellationToken token)
    {
        return await ComercialCrudService.GetClientesConVentasEnEsperaAsync(value);
    }

    /// <summary>
    /// Receives null when the autocomplete is cleared, which drops the client filter on the reload.
    /// </summary>
    private async Task OnClienteSeleccionadoChangedAsync(Cliente? cliente)
    {
        _clienteSeleccionado = cliente;
        await CargarCotizacionesAsync();
    }

    /// <summary>
    /// Shared reload used by initialization and by every filter handler. It sets _loading before
    /// awaiting so any render in between shows the spinner. It passes the current seller id, client
    /// id, range bounds and the fixed status "PENDIENTE". If calls overlap, whichever fetch
    /// finishes last writes both lists.
    /// </summary>
    private async Task CargarCotizacionesAsync()
    {
        _loading = true;
        
        var cotizaciones = await ComercialCrudService.GetCotizacionesVentaAsync(
            _selectedUsuarioId, 
            _clienteSeleccionado?.IdCliente, 
            _rangoFechas.Start, 
            _rangoFechas.End, 
            "PENDIENTE"
        );
        
        _cotizacionesList = cotizaciones;
        // ToList makes a new list instance, so the two fields never share the same list object.
        _cotizacionesFiltradas = _cotizacionesList.ToList();
        
        _loading = false;
    }

    private async Task OnUsuarioFilterChanged(int? idUsuario)
    {
        _selectedUsuarioId = idUsuario;
        await CargarCotizacionesAsync();
    }

    private async Task OnRangoFechasChanged(DateRange rango)
    {
        // A null range is replaced by an empty DateRange, so the Start and End reads in
        // CargarCotizacionesAsync always have an object to read.
        _rangoFechas = rango ?? new DateRange();
        await CargarCotizacionesAsync();
    }

    /// <summary>
    /// The id is taken before the service call so the message can show it. Only when the service
    /// returns true is the info snackbar shown and the pending list reloaded; on false nothing is
    /// shown and the list stays as it is.
    /// </summary>
    private async Task AnularCotizacionAsync(CotizacionVenta item)
    {
        var id = item.IdCotizacion;
        var exito = await ComercialCrudService.AnularCotizacionVentaAsync(id);
        
        if (exito)
        {
            Snackbar.Add($"Venta en espera #{id} descartada.", Severity.Info);
            await CargarCotizacionesAsync();
        }
    }

    private void CargarCotizacion(CotizacionVenta item)
    {
        // Hands the quotation object to the opener as the dialog's Ok result data; nothing is
        // saved or changed here.
        MudDialog!.Close(DialogResult.Ok(item));
    }

    private void Cancel() => MudDialog!.Cancel();

    /// <summary>
    /// The component type is fully qualified because inside this class the name MudDialog refers to
    /// the cascading property. Fixed sequence numbers 0 to 5 give each parameter a stable position
    /// for Blazor's diffing. The three slot contents are method groups cast to RenderFragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "app-dialog-xl");
        builder.AddComponentParameter(2, "Style", "max-width: 1100px; width: 95vw;");
        builder.AddAttribute(3, "TitleContent", (RenderFragment)RenderTitulo);
        builder.AddAttribute(4, "DialogContent", (RenderFragment)RenderContenido);
        builder.AddAttribute(5, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    /// <summary>
    /// The title row has the icon and heading on the left and, on the right, a chip counting
    /// _cotizacionesFiltradas. The count therefore changes after every reload or discard.
    /// </summary>
    private void RenderTitulo(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center justify-space-between width-100");
        builder.OpenComponent<MudText>(2);
        builder.AddComponentParameter(3, "Typo", Typo.h6);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIcon>(0);
            b.AddComponentParameter(1, "Icon", IconoVentasEnEspera);
            b.AddComponentParameter(2, "Class", "mr-2");
            b.AddComponentParameter(3, "Color", Color.Primary);
            b.CloseComponent();
            b.AddContent(4, " Ventas en Espera / Borradores Guardados ");
        }));
        builder.CloseComponent();
        builder.OpenComponent<MudChip<string>>(5);
        builder.AddComponentParameter(6, "Color", Color.Warning);
        builder.AddComponentParameter(7, "Size", Size.Small);
        builder.AddComponentParameter(8, "Variant", Variant.Filled);
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b =>
        {
            b.AddContent(0, _cotizacionesFiltradas.Count);
            b.AddContent(1, " Pendientes");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the filter toolbar first, then the table. Items is bound to _cotizacionesFiltradas
    /// and Loading to _loading. MudTable calls RowTemplate and ChildRowContent once for each
    /// quotation, and shows NoRecordsContent when the list is empty.
    /// </summary>
    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "c-dialog-search__toolbar mb-3");
        builder.OpenComponent<MudGrid>(2);
        builder.AddComponentParameter(3, "Spacing", 2);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderFiltros);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudTable<CotizacionVenta>>(5);
        builder.AddComponentParameter(6, "Items", _cotizacionesFiltradas);
        builder.AddComponentParameter(7, "Dense", true);
        builder.AddComponentParameter(8, "Hover", true);
        builder.AddComponentParameter(9, "Bordered", true);
        builder.AddComponentParameter(10, "Striped", true);
        builder.AddComponentParameter(11, "Loading", _loading);
        builder.AddComponentParameter(12, "Elevation", 0);
        builder.AddComponentParameter(13, "Breakpoint", Breakpoint.Sm);
        builder.AddAttribute(14, "HeaderContent", (RenderFragment)(b =>
        {
            // An empty header cell above the column that holds each row's expand button, so the
            // header has eight cells, matching the row cells and the detail row's colspan.
            b.OpenComponent<MudTh>(0);
            b.AddComponentParameter(1, "Class", "app-col-action-icon");
            b.CloseComponent();
            // Each call receives its own caller-side sequence number, because the helper opens a
            // region around its content.
            AgregarEncabezado(b, 2, "N° Doc / Borrador");
            AgregarEncabezado(b, 3, "Cliente");
            AgregarEncabezado(b, 4, "Vendedor");
            AgregarEncabezado(b, 5, "Fecha");
            AgregarEncabezado(b, 6, "Líneas", "text-center");
            AgregarEncabezado(b, 7, "Total Final", "text-right");
            AgregarEncabezado(b, 8, "Acciones", "app-col-actions-md text-center");
        }));
        builder.AddAttribute(15, "RowTemplate", (RenderFragment<CotizacionVenta>)RenderFilaCotizacion);
        builder.AddAttribute(16, "ChildRowContent", (RenderFragment<CotizacionVenta>)RenderDetalleCotizacion);
        builder.AddAttribute(17, "NoRecordsContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudText>(0);
            b.AddComponentParameter(1, "Typo", Typo.body2);
            b.AddComponentParameter(2, "Class", "pa-6 u-text-muted text-center");
            b.AddAttribute(3, "ChildContent", (RenderFragment)(c =>
                c.AddContent(0, "No se encontraron ventas en espera ni cotizaciones pendientes.")));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out three grid items: the client search at full width, then the seller select (4 of 12
    /// columns from sm up) and the date range picker (8 of 12). Each ValueChanged goes to a handler
    /// that stores the value and reloads.
    /// </summary>
    private void RenderFiltros(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudAutocomplete<Cliente>>(0);
            b.AddComponentParameter(1, "Label", "Buscar Cliente (por DNI o Nombre)");
            b.AddComponentParameter(2, "Placeholder", "Escriba DNI o nombre del cliente con venta en espera...");
            b.AddComponentParameter(3, "Value", _clienteSeleccionado);
            // Creating the callback with this as receiver makes the component re-render after the
            // async handler completes.
            b.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Cliente>(this, OnClienteSeleccionadoChangedAsync));
            b.AddComponentParameter(5, "SearchFunc", new Func<string, System.Threading.CancellationToken, Task<IEnumerable<Cliente>>>(BuscarClientesConVentasEnEsperaAsync));
            // The display text is "Documento - NombreCompleto"; a null client gives an empty
            // string, so a cleared field shows nothing.
            b.AddComponentParameter(6, "ToStringFunc", new Func<Cliente?, string>(c => c == null ? string.Empty : c.Documento + " - " + c.NombreCompleto));
            b.AddComponentParameter(7, "Margin", Margin.Dense);
            b.AddComponentParameter(8, "Variant", Variant.Outlined);
            b.AddComponentParameter(9, "Adornment", Adornment.Start);
            b.AddComponentParameter(10, "AdornmentIcon", IconoBuscarCliente);
            b.AddComponentParameter(11, "Clearable", true);
            // With ResetValueOnEmptyText, deleting the text sets the value back to null, which
            // reaches OnClienteSeleccionadoChangedAsync and removes the client filter.
            b.AddComponentParameter(12, "ResetValueOnEmptyText", true);
            b.AddComponentParameter(13, "CoerceText", false);
            b.AddComponentParameter(14, "CoerceValue", false);
            b.AddComponentParameter(15, "Class", "width-100");
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(3);
        builder.AddComponentParameter(4, "xs", 12);
        builder.AddComponentParameter(5, "sm", 4);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudSelect<int?>>(0);
            b.AddComponentParameter(1, "Label", "Vendedor");
            b.AddComponentParameter(2, "Value", _selectedUsuarioId);
            b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int?>(this, OnUsuarioFilterChanged));
            b.AddComponentParameter(4, "Margin", Margin.Dense);
            b.AddComponentParameter(5, "Variant", Variant.Outlined);
            b.AddComponentParameter(6, "Dense", true);
            b.AddComponentParameter(7, "Clearable", true);
            b.AddComponentParameter(8, "Class", "width-100");
            b.AddAttribute(9, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<MudSelectItem<int?>>(0);
                // An explicit null-valued item, so choosing it sets _selectedUsuarioId to null and
                // lists every seller.
                c.AddComponentParameter(1, "Value", null);
                c.AddAttribute(2, "ChildContent", (RenderFragment)(d => d.AddContent(0, "-- Todos los Vendedores --")));
                c.CloseComponent();
                // Sequence numbers 3 to 5 repeat in every iteration, as is usual for looped
                // content. Each lambda captures that iteration's u, because a foreach variable is
                // fresh per iteration.
                foreach (var u in _usuariosList)
                {
                    c.OpenComponent<MudSelectItem<int?>>(3);
                    c.AddComponentParameter(4, "Value", (int?)u.IdUsuario);
                    c.AddAttribute(5, "ChildContent", (RenderFragment)(d => d.AddContent(0, u.NombreCompleto)));
                    c.CloseComponent();
                }
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(7);
        builder.AddComponentParameter(8, "xs", 12);
        builder.AddComponentParameter(9, "sm", 8);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudDateRangePicker>(0);
            b.AddComponentParameter(1, "Margin", Margin.Dense);
            b.AddComponentParameter(2, "Variant", Variant.Outlined);
            b.AddComponentParameter(3, "DateFormat", "dd/MM/yyyy");
            b.AddComponentParameter(4, "DateRange", _rangoFechas);
            b.AddComponentParameter(5, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, OnRangoFechasChanged));
            b.AddComponentParameter(6, "PlaceholderStart", "Desde");
            b.AddComponentParameter(7, "PlaceholderEnd", "Hasta");
            b.AddComponentParameter(8, "Clearable", true);
            b.AddComponentParameter(9, "Class", "app-datepicker width-100");
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one table row for a quotation. The lambdas capture item, so the expand, load and
    /// discard handlers act on that row's quotation.
    /// </summary>
    private RenderFragment RenderFilaCotizacion(CotizacionVenta item) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIconButton>(0);
            // The icon is chosen from the expanded set at render time, so it flips right after
            // ToggleExpandirCotizacion and the re-render.
            b.AddComponentParameter(1, "Icon", EsCotizacionExpandida(item) ? IconoContraer : IconoExpandir);
            b.AddComponentParameter(2, "Size", Size.Small);
            b.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleExpandirCotizacion(item)));
            b.AddComponentParameter(4, "Title", "Ver productos en la venta guardada");
            b.CloseComponent();
        }));
        builder.CloseComponent();

        AgregarCelda(builder, 2, "N° Doc", null, b =>
        {
            b.OpenElement(0, "strong");
            // A blank or whitespace NumeroComprobante marks a draft; for example, id 15 with no
            // number shows "BORRADOR #15".
            b.AddContent(1, string.IsNullOrWhiteSpace(item.NumeroComprobante) ? $"BORRADOR #{item.IdCotizacion}" : item.NumeroComprobante);
            b.CloseElement();
        });
        // A quotation with no Cliente is shown as "Consumidor Final"; the seller cell below falls
        // back to "-".
        AgregarCelda(builder, 3, "Cliente", null, b => b.AddContent(0, item.Cliente?.NombreCompleto ?? "Consumidor Final"));
        AgregarCelda(builder, 4, "Vendedor", null, b => b.AddContent(0, item.Usuario?.NombreCompleto ?? "-"));
        AgregarCelda(builder, 5, "Fecha", null, b => b.AddContent(0, item.FechaCotizacion.ToString("dd/MM/yyyy HH:mm")));
        AgregarCelda(builder, 6, "Líneas", "text-center", b =>
        {
            b.OpenComponent<MudChip<string>>(0);
            b.AddComponentParameter(1, "Size", Size.Small);
            b.AddComponentParameter(2, "Color", Color.Default);
            b.AddComponentParameter(3, "Variant", Variant.Text);
            b.AddComponentParameter(4, "Class", "ma-0");
            b.AddAttribute(5, "ChildContent", (RenderFragment)(c =>
            {
                c.AddContent(0, item.Detalles.Count);
                c.AddContent(1, " ítems");
            }));
            b.CloseComponent();
        });
        AgregarCelda(builder, 7, "Total Final", "text-right", b =>
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "font-weight-bold color-primary fs-14");
            // Amounts go through the ToBaseCurrencyFormat extension from
            // OBBETIX.Desktop.Extensions, called with null as its argument.
            b.AddContent(2, item.TotalFinal.ToBaseCurrencyFormat(null));
            b.CloseElement();
        });
        AgregarCelda(builder, 8, "Acciones", "text-center", b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "d-flex align-center justify-center gap-1");
            b.OpenComponent<MudButton>(2);
            b.AddComponentParameter(3, "Variant", Variant.Filled);
            b.AddComponentParameter(4, "Color", Color.Primary);
            b.AddComponentParameter(5, "Size", Size.Small);
            b.AddComponentParameter(6, "StartIcon", IconoCargar);
            // "Cargar" ends the dialog with this quotation. The icon button beside it calls
            // AnularCotizacionAsync directly.
            b.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CargarCotizacion(item)));
            b.AddAttribute(8, "ChildContent", (RenderFragment)(c => c.AddContent(0, "Cargar")));
            b.CloseComponent();
            b.OpenComponent<MudIconButton>(9);
            b.AddComponentParameter(10, "Icon", IconoDescartar);
            b.AddComponentParameter(11, "Size", Size.Small);
            b.AddComponentParameter(12, "Color", Color.Error);
            b.AddComponentParameter(13, "Title", "Descartar / Anular borrador");
            b.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnularCotizacionAsync(item)));
            b.CloseComponent();
            b.CloseElement();
        });
    };

    /// <summary>
    /// MudTable calls this for every row, but it emits nothing unless the id is in the expanded
    /// set. When it does, it adds one extra row whose single cell spans all 8 columns.
    /// </summary>
    private RenderFragment RenderDetalleCotizacion(CotizacionVenta item) => builder =>
    {
        if (!EsCotizacionExpandida(item))
            return;

        builder.OpenComponent<MudTr>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudTd>(0);
            b.AddComponentParameter(1, "Colspan", "8");
            b.AddComponentParameter(2, "Class", "pa-3 app-paper-subtle");
            b.AddAttribute(3, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<MudPaper>(0);
                c.AddComponentParameter(1, "Class", "pa-3 border-solid border");
                c.AddComponentParameter(2, "Elevation", 0);
                c.AddAttribute(3, "ChildContent", RenderProductosGuardados(item));
                c.CloseComponent();
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Produces the expanded content: a heading with the line count, a nested table of the
    /// quotation's Detalles, and the observations block only when Observaciones has non-whitespace
    /// text.
    /// </summary>
    private RenderFragment RenderProductosGuardados(CotizacionVenta item) => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(2, "Class", "font-weight-bold mb-2");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudIcon>(0);
            b.AddComponentParameter(1, "Icon", IconoProductos);
            b.AddComponentParameter(2, "Size", Size.Small);
            b.AddComponentParameter(3, "Class", "mr-1");
            b.AddComponentParameter(4, "Color", Color.Primary);
            b.CloseComponent();
            b.AddContent(5, " Detalle de Productos Guardados (");
            b.AddContent(6, item.Detalles.Count);
            b.AddContent(7, " ítems)");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTable<DetalleCotizacionVenta>>(4);
        builder.AddComponentParameter(5, "Items", item.Detalles);
        builder.AddComponentParameter(6, "Dense", true);
        builder.AddComponentParameter(7, "Hover", true);
        builder.AddComponentParameter(8, "Bordered", true);
        builder.AddComponentParameter(9, "Elevation", 0);
        builder.AddAttribute(10, "HeaderContent", (RenderFragment)(b =>
        {
            AgregarEncabezado(b, 0, "Código");
            AgregarEncabezado(b, 1, "Producto");
            AgregarEncabezado(b, 2, "Presentación");
            AgregarEncabezado(b, 3, "Cant. Pres.", "text-center");
            AgregarEncabezado(b, 4, "Total Unid.", "text-center");
            AgregarEncabezado(b, 5, "Precio Unit.", "text-right");
            AgregarEncabezado(b, 6, "Subtotal", "text-right");
        }));
        // Each detail line is rendered by RenderLineaDetalle with the same cell helper used by the
        // outer table.
        builder.AddAttribute(11, "RowTemplate", (RenderFragment<DetalleCotizacionVenta>)RenderLineaDetalle);
        builder.CloseComponent();

        if (!string.IsNullOrWhiteSpace(item.Observaciones))
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "mt-2");
            builder.OpenComponent<MudText>(14);
            builder.AddComponentParameter(15, "Typo", Typo.caption);
            builder.AddComponentParameter(16, "Class", "u-text-muted");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Notas / Observaciones:")));
            builder.CloseComponent();
            builder.OpenComponent<MudText>(18);
            builder.AddComponentParameter(19, "Typo", Typo.body2);
            builder.AddComponentParameter(20, "Class", "app-text-italic");
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(b => b.AddContent(0, item.Observaciones)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Renders one saved line. The presentation text uses DescripcionPresentacion when it is
    /// non-blank, else the related Presentacion's Descripcion, else "Unidad Base". The count of
    /// presentations and the total units are shown as separate columns.
    /// </summary>
    private RenderFragment RenderLineaDetalle(DetalleCotizacionVenta det) => builder =>
    {
        AgregarCelda(builder, 0, "Código", null, b => b.AddContent(0, det.Producto?.Codigo ?? "-"));
        AgregarCelda(builder, 1, "Producto", null, b => b.AddContent(0, det.Producto?.NombreProducto ?? "-"));
        AgregarCelda(builder, 2, "Presentación", null, b => b.AddContent(0,
            !string.IsNullOrWhiteSpace(det.DescripcionPresentacion)
                ? det.DescripcionPresentacion
                : det.Presentacion?.Descripcion ?? "Unidad Base"));
        AgregarCelda(builder, 3, "Cant. Pres.", "text-center", b => b.AddContent(0, det.CantidadPresentacion));
        AgregarCelda(builder, 4, "Total Unid.", "text-center", b => b.AddContent(0, det.Cantidad));
        AgregarCelda(builder, 5, "Precio Unit.", "text-right", b => b.AddContent(0, det.PrecioUnitario.ToBaseCurrencyFormat(null)));
        AgregarCelda(builder, 6, "Subtotal", "text-right", b =>
        {
            b.OpenElement(0, "strong");
            b.AddContent(1, det.Subtotal.ToBaseCurrencyFormat(null));
            b.CloseElement();
        });
    };

    /// <summary>
    /// The only dialog action is "Cerrar", which cancels the dialog without a result.
    /// </summary>
    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Cerrar")));
        builder.CloseComponent();
    }

    /// <summary>
    /// OpenRegion gives the helper its own sequence numbering, so its internal 0 to 2 cannot clash
    /// with the caller's numbers; the caller's sequence identifies the region. Sequence 1 is
    /// skipped when clase is null, which is allowed because sequences only need to increase.
    /// </summary>
    private static void AgregarEncabezado(RenderTreeBuilder builder, int sequence, string texto, string? clase = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        if (clase != null)
            builder.AddComponentParameter(1, "Class", clase);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, texto)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same region pattern as AgregarEncabezado. DataLabel is the label MudTd shows when the table
    /// switches to its stacked layout below the Breakpoint (Sm here). The cell body is whatever
    /// fragment the caller passes.
    /// </summary>
    private static void AgregarCelda(RenderTreeBuilder builder, int sequence, string etiqueta, string? clase, RenderFragment contenido)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", etiqueta);
        if (clase != null)
            builder.AddComponentParameter(2, "Class", clase);
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
