/*
 * Builds a code-only Blazor page that fetches audit log entries from IAuditoriaService one page at
 * a time, filters them by six user-entered criteria and shows each entry in a table row.
 * BuildRenderTree binds the filter inputs two-way to private fields, and typing into them never
 * queries anything by itself. Each reload goes through CargarLogsAsync, reached from
 * initialization, the Buscar button, the Limpiar button and the pager. CargarLogsAsync builds the
 * filter from the current fields, replaces the shown page and page count, and reports failures in
 * a snackbar. A row's view button passes that row's DTO to a detail dialog, and two switch helpers
 * choose the chip colors for action and severity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Threading.Tasks;
using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Enums;
using ZenvaRa.Auditoria.Shared.Ports;

namespace ZenvaRa.Auditoria.UI.Pages;

/// <summary>
/// Monitor de bitácora forense con soporte para filtrado dinámico.
/// </summary>
[Route("/auditoria/bitacora")]
public class BitacoraAuditoriaPage : ComponentBase
{
    // ====================================================================================
    // INYECCIÓN DE DEPENDENCIAS AISLADAS DE SERVICIOS E IU (INJECT ATTRIBUTES)
    // ====================================================================================
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    /// <summary>
    /// Every load of entries goes through ConsultarBitacoraAsync on this service. The page keeps no
    /// data beyond the current page it returns.
    /// </summary>
    [Inject] private IAuditoriaService AuditoriaService { get; set; } = default!;

    // ====================================================================================
    // VARIABLES DE ESTADO DEL ÁMBITO DE LA VISTA
    // ====================================================================================
    private List<AuditLogDto> _logs = new();
    /// <summary>
    /// True while a load is in progress and passed to the table's Loading parameter. It is set and
    /// cleared only inside CargarLogsAsync.
    /// </summary>
    private bool _cargando;
    /// <summary>
    /// One-based page number sent as Pagina. Buscar and Limpiar reset it to 1 before loading, so a
    /// narrower filter never asks for a page past the end of its own results.
    /// </summary>
    private int _paginaActual = 1;
    /// <summary>
    /// Comes from the service's TotalPaginas and feeds the pager's Count. It starts at 1 so the
    /// pager shows a single page before the first load completes.
    /// </summary>
    private int _totalPaginas = 1;
    /// <summary>
    /// Sent to the service as TamanoPagina and also given to the table as RowsPerPage. This lets
    /// the table show the whole page the service returns, here 25 rows, instead of splitting it
    /// again.
    /// </summary>
    private int _tamanoPagina = 25;

    // Campos temporales de captura vinculados a la interfaz (Two-Way data-binding)
    private string? _filtroModulo;
    /// <summary>
    /// The text filters hold raw typed text, which may be empty or whitespace. CargarLogsAsync
    /// turns those cases into null when it builds the query.
    /// </summary>
    private string? _filtroUsuario;
    /// <summary>
    /// For the enum filters, null means no filter on that field. The Clearable selects set it back
    /// to null.
    /// </summary>
    private TipoAccionAuditoria? _filtroAccion;
    private NivelSeveridad? _filtroSeveridad;
    private string? _filtroEntidad;
    private string? _filtroClave;

    // ====================================================================================
    // MAQUETACIÓN DE LA VISTA
    // ====================================================================================
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each numeric argument is a fixed sequence number tied to its source position. Blazor
        // compares these between renders to match frames, so they must stay constant per call
        // site, not be computed at run time.
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.ExtraLarge);
        builder.AddComponentParameter(2, "Class", "mt-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(contenedor =>
        {
            contenedor.OpenComponent<MudText>(4);
            contenedor.AddComponentParameter(5, "Typo", Typo.h4);
            contenedor.AddComponentParameter(6, "GutterBottom", true);
            contenedor.AddAttribute(7, "ChildContent", (RenderFragment)(titulo =>
            {
                titulo.OpenComponent<MudIcon>(8);
                titulo.AddComponentParameter(9, "Icon", Icons.Material.Filled.Security);
                titulo.AddComponentParameter(10, "Size", Size.Large);
                titulo.AddComponentParameter(11, "Class", "mr-2");
                titulo.CloseComponent();
                titulo.AddContent(12, " Bitácora de Auditoría del Sistema ");
            }));
            contenedor.CloseComponent();

            contenedor.OpenComponent<MudText>(13);
            contenedor.AddComponentParameter(14, "Typo", Typo.body2);
            contenedor.AddComponentParameter(15, "Color", Color.Secondary);
            contenedor.AddComponentParameter(16, "Class", "mb-4");
            contenedor.AddAttribute(17, "ChildContent", (RenderFragment)(subtitulo =>
            {
                subtitulo.AddContent(18, " Registro inmutable y supervisión forense de operaciones en el Libro Mayor y módulos de ZenvaRa. ");
            }));
            contenedor.CloseComponent();

            // Panel de filtros
            contenedor.OpenComponent<MudPaper>(19);
            contenedor.AddComponentParameter(20, "Elevation", 2);
            contenedor.AddComponentParameter(21, "Class", "pa-4 mb-4");
            contenedor.AddAttribute(22, "ChildContent", (RenderFragment)(panel =>
            {
                // Each filter item is xs 12, sm 6 and md 3: one per row on phones, two on small
                // screens and four on medium and wider ones.
                panel.OpenComponent<MudGrid>(23);
                panel.AddAttribute(24, "ChildContent", (RenderFragment)(fila =>
                {
                    fila.OpenComponent<MudItem>(25);
                    fila.AddComponentParameter(26, "xs", 12);
                    fila.AddComponentParameter(27, "sm", 6);
                    fila.AddComponentParameter(28, "md", 3);
                    fila.AddAttribute(29, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudTextField<string>>(30);
                        celda.AddComponentParameter(31, "Label", "Módulo de Origen");
                        celda.AddComponentParameter(32, "Placeholder", "ej. Finanzas, Nomina");
                        celda.AddComponentParameter(33, "Clearable", true);
                        celda.AddComponentParameter(34, "Value", _filtroModulo);
                        // The callback only stores the new text; the search runs when Buscar is
                        // pressed. Creating it with this as receiver lets the component re-render
                        // after the value changes.
                        celda.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _filtroModulo = valor));
                        celda.CloseComponent();
                    }));
                    fila.CloseComponent();

                    fila.OpenComponent<MudItem>(36);
                    fila.AddComponentParameter(37, "xs", 12);
                    fila.AddComponentParameter(38, "sm", 6);
                    fila.AddComponentParameter(39, "md", 3);
                    fila.AddAttribute(40, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudTextField<string>>(41);
                        celda.AddComponentParameter(42, "Label", "Usuario");
                        celda.AddComponentParameter(43, "Placeholder", "Nombre o ID");
                        celda.AddComponentParameter(44, "Clearable", true);
                        celda.AddComponentParameter(45, "Value", _filtroUsuario);
                        celda.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _filtroUsuario = valor));
                        celda.CloseComponent();
                    }));
                    fila.CloseComponent();

                    fila.OpenComponent<MudItem>(47);
                    fila.AddComponentParameter(48, "xs", 12);
                    fila.AddComponentParameter(49, "sm", 6);
                    fila.AddComponentParameter(50, "md", 3);
                    fila.AddAttribute(51, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudSelect<TipoAccionAuditoria?>>(52);
                        celda.AddComponentParameter(53, "Label", "Tipo de Acción");
                        celda.AddComponentParameter(54, "Clearable", true);
                        celda.AddComponentParameter(55, "Value", _filtroAccion);
                        celda.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<TipoAccionAuditoria?>(this, valor => _filtroAccion = valor));
                        celda.AddAttribute(57, "ChildContent", (RenderFragment)(opciones =>
                        {
                            // Options are generated from every declared enum value and labeled
                            // with ToString, so a new enum member shows up in the list without
                            // changes here.
                            foreach (var accion in Enum.GetValues<TipoAccionAuditoria>())
                            {
                                opciones.OpenComponent<MudSelectItem<TipoAccionAuditoria?>>(58);
                                // The value is cast to the nullable type because the items must
                                // match MudSelect's type parameter, which is nullable so the
                                // select can be cleared.
                                opciones.AddComponentParameter(59, "Value", (TipoAccionAuditoria?)accion);
                                // The lambda captures the foreach variable, which is a fresh
                                // variable in each iteration. Each item therefore renders its own
                                // name rather than the last one.
                                opciones.AddAttribute(60, "ChildContent", (RenderFragment)(item => item.AddContent(61, accion.ToString())));
                                opciones.CloseComponent();
                            }
                        }));
                        celda.CloseComponent();
                    }));
                    fila.CloseComponent();

                    fila.OpenComponent<MudItem>(62);
                    fila.AddComponentParameter(63, "xs", 12);
                    fila.AddComponentParameter(64, "sm", 6);
                    fila.AddComponentParameter(65, "md", 3);
                    fila.AddAttribute(66, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudSelect<NivelSeveridad?>>(67);
                        celda.AddComponentParameter(68, "Label", "Severidad");
                        celda.AddComponentParameter(69, "Clearable", true);
                        celda.AddComponentParameter(70, "Value", _filtroSeveridad);
                        celda.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<NivelSeveridad?>(this, valor => _filtroSeveridad = valor));
                        celda.AddAttribute(72, "ChildContent", (RenderFragment)(opciones =>
                        {
                            // Severity options are built the same way as the action options, from
                            // every NivelSeveridad value.
                            foreach (var severidad in Enum.GetValues<NivelSeveridad>())
                            {
                                opciones.OpenComponent<MudSelectItem<NivelSeveridad?>>(73);
                                opciones.AddComponentParameter(74, "Value", (NivelSeveridad?)severidad);
                                opciones.AddAttribute(75, "ChildContent", (RenderFragment)(item => item.AddContent(76, severidad.ToString())));
                                opciones.CloseComponent();
                            }
                        }));
                        celda.CloseComponent();
                    }));
                    fila.CloseComponent();

                    fila.OpenComponent<MudItem>(77);
                    fila.AddComponentParameter(78, "xs", 12);
                    fila.AddComponentParameter(79, "sm", 6);
                    fila.AddComponentParameter(80, "md", 3);
                    fila.AddAttribute(81, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudTextField<string>>(82);
                        celda.AddComponentParameter(83, "Label", "Entidad Afectada");
                        celda.AddComponentParameter(84, "Placeholder", "ej. Factura, Gasto");
                        celda.AddComponentParameter(85, "Clearable", true);
                        celda.AddComponentParameter(86, "Value", _filtroEntidad);
                        celda.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _filtroEntidad = valor));
                        celda.CloseComponent();
                    }));
                    fila.CloseComponent();

                    fila.OpenComponent<MudItem>(88);
                    fila.AddComponentParameter(89, "xs", 12);
                    fila.AddComponentParameter(90, "sm", 6);
                    fila.AddComponentParameter(91, "md", 3);
                    fila.AddAttribute(92, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudTextField<string>>(93);
                        celda.AddComponentParameter(94, "Label", "Clave Primaria");
                        celda.AddComponentParameter(95, "Placeholder", "ej. 45, F-001");
                        celda.AddComponentParameter(96, "Clearable", true);
                        celda.AddComponentParameter(97, "Value", _filtroClave);
                        celda.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _filtroClave = valor));
                        celda.CloseComponent();
                    }));
                    fila.CloseComponent();

                    // At md, this md 6 cell completes the second grid row: the first row holds
                    // four md 3 fields (12 columns), and the second holds the entity and key
                    // fields (3 + 3) plus these buttons (6).
                    fila.OpenComponent<MudItem>(99);
                    fila.AddComponentParameter(100, "xs", 12);
                    fila.AddComponentParameter(101, "sm", 12);
                    fila.AddComponentParameter(102, "md", 6);
                    fila.AddComponentParameter(103, "Class", "d-flex align-center justify-end");
                    fila.AddAttribute(104, "ChildContent", (RenderFragment)(celda =>
                    {
                        celda.OpenComponent<MudButton>(105);
                        celda.AddComponentParameter(106, "Variant", Variant.Filled);
                        celda.AddComponentParameter(107, "Color", Color.Primary);
                        celda.AddComponentParameter(108, "StartIcon", Icons.Material.Filled.Search);
                        // The page is reset to 1 before the load starts. Otherwise, searching
                        // while on page 5 would request page 5 of a possibly much smaller result.
                        celda.AddComponentParameter(109, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _paginaActual = 1; return CargarLogsAsync(); }));
                        celda.AddComponentParameter(110, "Class", "mr-2");
                        celda.AddAttribute(111, "ChildContent", (RenderFragment)(texto => texto.AddContent(112, " Buscar ")));
                        celda.CloseComponent();

                        celda.OpenComponent<MudButton>(113);
                        celda.AddComponentParameter(114, "Variant", Variant.Outlined);
                        celda.AddComponentParameter(115, "Color", Color.Secondary);
                        celda.AddComponentParameter(116, "StartIcon", Icons.Material.Filled.Refresh);
                        // Limpiar clears every filter and reloads from the first page; see
                        // LimpiarFiltrosAsync.
                        celda.AddComponentParameter(117, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarFiltrosAsync));
                        celda.AddAttribute(118, "ChildContent", (RenderFragment)(texto => texto.AddContent(119, " Limpiar ")));
                        celda.CloseComponent();
                    }));
                    fila.CloseComponent();
                }));
                panel.CloseComponent();
            }));
            contenedor.CloseComponent();

            // Tabla de resultados
            contenedor.OpenComponent<MudTable<AuditLogDto>>(120);
            // The table receives the current page list. CargarLogsAsync assigns a new list instead
            // of changing this one, so the next render passes the table the new instance.
            contenedor.AddComponentParameter(121, "Items", _logs);
            contenedor.AddComponentParameter(122, "Hover", true);
            contenedor.AddComponentParameter(123, "Striped", true);
            contenedor.AddComponentParameter(124, "Dense", true);
            contenedor.AddComponentParameter(125, "Loading", _cargando);
            contenedor.AddComponentParameter(126, "Elevation", 2);
            contenedor.AddComponentParameter(126, "RowsPerPage", _tamanoPagina);
            contenedor.AddAttribute(127, "HeaderContent", (RenderFragment)(encabezado =>
            {
                // There are nine header titles, in the same order as the nine MudTd cells in
                // RowTemplate. A column added to one list must also be added to the other at the
                // same position.
                var titulos = new[] { "# Log", "Fecha / Hora (UTC)", "Módulo", "Acción", "Severidad", "Usuario", "Entidad / Clave", "Hash Actual", "Acciones" };
                foreach (var titulo in titulos)
                {
                    encabezado.OpenComponent<MudTh>(128);
                    encabezado.AddAttribute(129, "ChildContent", (RenderFragment)(th => th.AddContent(130, titulo)));
                    encabezado.CloseComponent();
                }
            }));
            // RowTemplate is a RenderFragment of AuditLogDto; the table calls it once per item in
            // Items and passes that item as context.
            contenedor.AddAttribute(131, "RowTemplate", (RenderFragment<AuditLogDto>)(context => fila =>
            {
                fila.OpenComponent<MudTd>(132);
                fila.AddComponentParameter(133, "DataLabel", "# Log");
                fila.AddAttribute(134, "ChildContent", (RenderFragment)(td => td.AddContent(135, context.IdLog)));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(136);
                fila.AddComponentParameter(137, "DataLabel", "Fecha");
                // The timestamp uses a 24-hour clock with seconds and no fractional part. The
                // "(UTC)" in the header relies on FechaHoraUtc already being in UTC, since no
                // conversion happens here.
                fila.AddAttribute(138, "ChildContent", (RenderFragment)(td => td.AddContent(139, context.FechaHoraUtc.ToString("yyyy-MM-dd HH:mm:ss"))));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(140);
                fila.AddComponentParameter(141, "DataLabel", "Módulo");
                fila.AddAttribute(142, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MudChip<string>>(143);
                    td.AddComponentParameter(144, "Size", Size.Small);
                    td.AddComponentParameter(145, "Variant", Variant.Text);
                    td.AddComponentParameter(146, "Color", Color.Default);
                    td.AddAttribute(147, "ChildContent", (RenderFragment)(chip => chip.AddContent(148, context.ModuloOrigen)));
                    td.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(149);
                fila.AddComponentParameter(150, "DataLabel", "Acción");
                fila.AddAttribute(151, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MudChip<string>>(152);
                    td.AddComponentParameter(153, "Size", Size.Small);
                    // The chip color comes from ObtenerColorAccion, and the chip text is the enum
                    // value's name.
                    td.AddComponentParameter(154, "Color", ObtenerColorAccion(context.TipoAccion));
                    td.AddAttribute(155, "ChildContent", (RenderFragment)(chip => chip.AddContent(156, context.TipoAccion)));
                    td.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(157);
                fila.AddComponentParameter(158, "DataLabel", "Severidad");
                fila.AddAttribute(159, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MudChip<string>>(160);
                    td.AddComponentParameter(161, "Size", Size.Small);
                    // The severity chip gets its color from ObtenerColorSeveridad; unlisted levels
                    // fall back to Default.
                    td.AddComponentParameter(162, "Color", ObtenerColorSeveridad(context.NivelSeveridad));
                    td.AddAttribute(163, "ChildContent", (RenderFragment)(chip => chip.AddContent(164, context.NivelSeveridad)));
                    td.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(165);
                fila.AddComponentParameter(166, "DataLabel", "Usuario");
                fila.AddAttribute(167, "ChildContent", (RenderFragment)(td =>
                {
                    // The user cell renders as "name (role)" from four separate content frames.
                    td.AddContent(168, context.NombreUsuario);
                    td.AddContent(169, " (");
                    td.AddContent(170, context.RolUsuario);
                    td.AddContent(171, ")");
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(172);
                fila.AddComponentParameter(173, "DataLabel", "Entidad");
                fila.AddAttribute(174, "ChildContent", (RenderFragment)(td =>
                {
                    td.AddContent(175, context.EntidadAfectada);
                    td.AddContent(176, " / ");
                    td.AddContent(177, context.ClavePrimariaEntidad);
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(178);
                fila.AddComponentParameter(179, "DataLabel", "Hash");
                fila.AddAttribute(180, "ChildContent", (RenderFragment)(td =>
                {
                    // The full hash goes into the title attribute as a hover tooltip, and only a
                    // short monospace prefix is shown in the cell.
                    td.OpenElement(181, "span");
                    td.AddAttribute(182, "title", context.HashActual);
                    td.AddAttribute(183, "style", "font-family: monospace; font-size: 0.75rem;");
                    // Math.Min keeps Substring within range for hashes shorter than 12 characters.
                    // A 64-character hash shows its first 12 characters; an 8-character one shows
                    // all 8. The "..." is appended in both cases.
                    td.AddContent(184, context.HashActual.Substring(0, Math.Min(12, context.HashActual.Length)));
                    td.AddContent(185, "...");
                    td.CloseElement();
                }));
                fila.CloseComponent();

                fila.OpenComponent<MudTd>(186);
                fila.AddComponentParameter(187, "DataLabel", "Acciones");
                fila.AddAttribute(188, "ChildContent", (RenderFragment)(td =>
                {
                    td.OpenComponent<MudIconButton>(189);
                    td.AddComponentParameter(190, "Icon", Icons.Material.Filled.Visibility);
                    td.AddComponentParameter(191, "Size", Size.Small);
                    td.AddComponentParameter(192, "Color", Color.Info);
                    // The lambda captures this row's context, so each button opens the dialog for
                    // its own entry.
                    td.AddComponentParameter(193, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VerDetalleAsync(context)));
                    td.AddComponentParameter(194, "aria-label", "Ver Diferencias JSON");
                    td.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            contenedor.AddAttribute(195, "PagerContent", (RenderFragment)(paginador =>
            {
                paginador.OpenComponent<MudPagination>(196);
                // The pager reports the newly selected one-based page number, which
                // OnPaginaCambiadaAsync stores before reloading.
                paginador.AddComponentParameter(197, "SelectedChanged", EventCallback.Factory.Create<int>(this, OnPaginaCambiadaAsync));
                // The number of page buttons comes from the total most recently reported by the
                // service.
                paginador.AddComponentParameter(198, "Count", _totalPaginas);
                paginador.AddComponentParameter(199, "Class", "pa-4");
                paginador.CloseComponent();
            }));
            contenedor.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // ====================================================================================
    // HOOKS DE CICLO DE VIDA
    // ====================================================================================
    protected override async Task OnInitializedAsync()
    {
        // The first load runs with every filter null, page 1 and page size 25, so the page opens
        // on the most general query the service supports.
        await CargarLogsAsync();
    }

    // ====================================================================================
    // CONSULTAS E INTERACCIONES ASÍNCRONAS
    // ====================================================================================
    private async Task CargarLogsAsync()
    {
        // The flag is set before the try block so the finally block clears it on every path,
        // including a thrown exception.
        _cargando = true;
        try
        {
            // Blank or whitespace text becomes null, so the service gets "no filter" instead of an
            // empty string it might try to match. The enum filters pass through unchanged because
            // null already means unfiltered.
            var filter = new ConsultaAuditoriaFilter(
                ModuloOrigen: string.IsNullOrWhiteSpace(_filtroModulo) ? null : _filtroModulo,
                TipoAccion: _filtroAccion,
                Severidad: _filtroSeveridad,
                NombreUsuario: string.IsNullOrWhiteSpace(_filtroUsuario) ? null : _filtroUsuario,
                EntidadAfectada: string.IsNullOrWhiteSpace(_filtroEntidad) ? null : _filtroEntidad,
                ClavePrimariaEntidad: string.IsNullOrWhiteSpace(_filtroClave) ? null : _filtroClave,
                Pagina: _paginaActual,
                TamanoPagina: _tamanoPagina
            );

            // The query is awaited. The fields below are assigned only if it succeeds, so a
            // failure leaves the previous page and page count on screen.
            var resultado = await AuditoriaService.ConsultarBitacoraAsync(filter);
            // ToList creates a new list instance for the table instead of keeping the service's
            // sequence.
            _logs = resultado.Items.ToList();
            _totalPaginas = resultado.TotalPaginas;
        }
        catch (Exception ex)
        {
            // Errors are not rethrown. The exception message is shown in an error snackbar and the
            // page stays usable with its old data.
            Snackbar.Add("Error al cargar bitácora: " + ex.Message, Severity.Error);
        }
        finally
        {
            _cargando = false;
        }
    }

    /// <summary>
    /// All six filters and the page number are cleared before reloading. Because the inputs are
    /// bound to these fields, they appear empty on the next render.
    /// </summary>
    private async Task LimpiarFiltrosAsync()
    {
        _filtroModulo = null;
        _filtroUsuario = null;
        _filtroAccion = null;
        _filtroSeveridad = null;
        _filtroEntidad = null;
        _filtroClave = null;
        _paginaActual = 1;
        await CargarLogsAsync();
    }

    /// <summary>
    /// The pager's value is stored as the current page, then the data is fetched again with the
    /// unchanged filters.
    /// </summary>
    private async Task OnPaginaCambiadaAsync(int nuevaPagina)
    {
        _paginaActual = nuevaPagina;
        await CargarLogsAsync();
    }

    /// <summary>
    /// The row's DTO is passed to the dialog component under the "Log" key. The reference returned
    /// by ShowAsync is not read, so nothing here reacts when the dialog closes.
    /// </summary>
    private async Task VerDetalleAsync(AuditLogDto log)
    {
        var parameters = new DialogParameters
        {
            ["Log"] = log
        };

        // The dialog has a close button and stretches to the full width allowed by MaxWidth.Large.
        var options = new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Large,
            FullWidth = true
        };

        await DialogService.ShowAsync<ZenvaRa.Auditoria.UI.Components.ModalComparadorDiffJson>("Detalle de Auditoría", parameters, options);
    }

    /// <summary>
    /// Creations are green, changes blue and deletions red. Login is warning, and failed logins
    /// or security breaches are dark. Any other value gets Default.
    /// </summary>
    private Color ObtenerColorAccion(TipoAccionAuditoria accion) => accion switch
    {
        TipoAccionAuditoria.Insert => Color.Success,
        TipoAccionAuditoria.Update => Color.Info,
        TipoAccionAuditoria.Delete => Color.Error,
        TipoAccionAuditoria.Login => Color.Warning,
        TipoAccionAuditoria.LoginFailed or TipoAccionAuditoria.SecurityBreach => Color.Dark,
        _ => Color.Default
    };

    /// <summary>
    /// Critical maps to Error (red), Warning to Warning and Info to Success (green). Any other
    /// severity value gets Default.
    /// </summary>
    private Color ObtenerColorSeveridad(NivelSeveridad severidad) => severidad switch
    {
        NivelSeveridad.Critical => Color.Error,
        NivelSeveridad.Warning => Color.Warning,
        NivelSeveridad.Info => Color.Success,
        _ => Color.Default
    };
}
