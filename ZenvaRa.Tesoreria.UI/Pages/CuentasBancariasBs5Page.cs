/*
 * Renders a routable Blazor treasury page for bank accounts, written by hand against
 * RenderTreeBuilder and styled with Bootstrap classes. It shows summary cards, a strip of account
 * cards, a filtered and paginated movement table, and two modal forms: one that creates or edits
 * an account and one that transfers funds between two of the accounts. State lives in private
 * fields. Handlers change those fields, call ITesoreriaService, and then reload data; the page
 * re-renders after every event callback, so the fields and computed properties are the single
 * source for each render. Accounts always load first on initialization, and the movement list
 * depends on which account is selected or whether the consolidated view is active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tesoreria.UI.Pages
{
    /// <summary>
    /// Both routes resolve to this same component, so links under either path open the same page
    /// with the same state handling.
    /// </summary>
    [Route("/tesoreria/cuentas-bs5")]
    [Route("/tesoreria/bootstrap/cuentas")]
    public class CuentasBancariasBs5Page : ComponentBase
    {
        /// <summary>
        /// Injected but not read anywhere in the code shown; it remains available for navigation
        /// from handlers.
        /// </summary>
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        /// <summary>
        /// Used only to resolve the currency catalogue service optionally, so the page still works
        /// when that service is not registered.
        /// </summary>
        [Inject] private IServiceProvider ServiceProvider { get; set; } = default!;
        /// <summary>
        /// Supplies per-currency rates that ActualizarTasaTransferenciaAsync divides to suggest an
        /// exchange rate for transfers between accounts in different currencies.
        /// </summary>
        [Inject] private IConversorMoneda ConversorMoneda { get; set; } = default!;
        /// <summary>
        /// Provides every data operation the page uses: loading accounts and movements, ensuring
        /// the company cash account exists, creating and updating accounts, and executing
        /// transfers.
        /// </summary>
        [Inject] private ITesoreriaService TesoreriaService { get; set; } = default!;

        // Estados Principales
        private List<CuentaBancariaDto> _cuentas = new();
        /// <summary>
        /// Holds the movements last loaded for either the selected account or the consolidated
        /// view; the summary cards and type counters read this unfiltered list, while the table
        /// reads the filtered and paged projections.
        /// </summary>
        private List<MovimientoTesoreriaDto> _movimientos = new();
        /// <summary>
        /// Points at the account object from the current _cuentas list and drives the header
        /// summary; CargarCuentasAsync replaces it with the fresh instance after every reload so
        /// balances shown stay current.
        /// </summary>
        private CuentaBancariaDto? _cuentaSeleccionada;
        /// <summary>
        /// Survives account reloads as an id, which is how CargarCuentasAsync finds the same
        /// account again in a newly fetched list; it is null while the consolidated view is active.
        /// </summary>
        private long? _selectedAccountId;
        /// <summary>
        /// Mutually exclusive with a selected account: SeleccionarCuentaAsync clears it and
        /// VerTodosMovimientosAsync sets it while clearing the selection.
        /// </summary>
        private bool _modoConsolidado = false;
        /// <summary>
        /// True only while CargarMovimientosAsync awaits the service; while set, the table body
        /// shows a spinner instead of rows.
        /// </summary>
        private bool _cargandoMovimientos = false;

        // Filtros de Movimientos
        private string _filtroTipo = "TODOS";
        /// <summary>
        /// Free-text search applied to four movement fields; both this and the type filter reset
        /// paging to page 1 whenever they change.
        /// </summary>
        private string _filtroBusqueda = string.Empty;
        /// <summary>
        /// Only hides or shows the account cards strip; the empty-list alert is shown regardless of
        /// this flag.
        /// </summary>
        private bool _cuentasBannerExpandido = true;

        // Paginador
        private int _paginaActual = 1;
        /// <summary>
        /// Fixed page size used by both MovimientosPaginados and TotalPaginas, and by the
        /// "Mostrando x a y" footer arithmetic.
        /// </summary>
        private int _itemsPorPagina = 10;

        // Notificaciones
        private string? _mensajeAlerta;
        /// <summary>
        /// Expected values are "success" and "error"; any other value renders the toast header in
        /// the primary colour with an info icon.
        /// </summary>
        private string _tipoAlerta = "success";

        // Formulario de Cuenta Bancaria (Alta / Edición)
        private bool _mostrarModalCuenta;
        /// <summary>
        /// Decides whether GuardarCuentaAsync sends an update for _cuentaEditandoId or a creation
        /// request, and switches the modal title and button text.
        /// </summary>
        private bool _esEdicion;
        /// <summary>
        /// Meaningful only when _esEdicion is true; AbrirModalCrearCuenta resets it to 0.
        /// </summary>
        private long _cuentaEditandoId;
        private string _formBanco = "";
        private TipoCuentaBancaria _formTipoCuenta;
        private string _formNumeroCuenta = "";
        private string _formTitular = "";
        private string _formMonedaCodigo = "USD";
        private bool _formPermiteSobregiro;
        private decimal _formLimiteSobregiro;
        /// <summary>
        /// Not bound to any input; its value is sent unchanged as IdCuentaFinanciera in every
        /// creation request and is not part of updates.
        /// </summary>
        private int _formIdCuentaFinanciera = 2;
        /// <summary>
        /// Feeds the currency select in the account form and the default currency for new accounts;
        /// filled by CargarMonedasAsync with either active catalogue entries or a two-entry
        /// fallback.
        /// </summary>
        private List<Moneda.Shared.DTOs.MonedaDto> _monedasDisponibles = new();

        // Formulario de Transferencia Interna
        private bool _mostrarModalTransferir;
        /// <summary>
        /// Origin and destination ids are account ids from _cuentas; EjecutarTransferenciaAsync
        /// rejects zero, negative or equal ids before calling the service.
        /// </summary>
        private long _transfIdOrigen;
        private long _transfIdDestino;
        private decimal _transfMonto = 100.00m;
        private decimal _transfComision = 0m;
        /// <summary>
        /// Always positive: it is only assigned from a converter ratio, a fallback of 1, a user
        /// value above zero, or a ratio of two positive amounts.
        /// </summary>
        private decimal _transfTasaCambioManual = 1.0m;
        /// <summary>
        /// Kept consistent with the amount and rate by the three input handlers: amount times rate
        /// gives this value, and editing this value back-computes the rate.
        /// </summary>
        private decimal _transfMontoDestino = 100.00m;
        private string _transfReferencia = "";
        private string _transfConcepto = "Transferencia entre cuentas propias";
        /// <summary>
        /// Set for the duration of the service call so the confirm button is disabled and shows a
        /// spinner, preventing a second submission while one is pending.
        /// </summary>
        private bool _transfProcesando;

        /// <summary>
        /// Sequence numbers are tied to source positions, not to runtime iterations: the diff
        /// algorithm matches frames between renders by them, so loops reuse the same numbers each
        /// pass and any new element needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // HeadContent places its child markup into the page head through the app's HeadOutlet,
            // so the stylesheets are registered there when such an outlet exists.
            builder.OpenComponent<HeadContent>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(head =>
            {
                head.AddMarkupContent(2, """<link rel="stylesheet" href="https://cdn.jsdelivr.net/npm/bootstrap@5.3.3/dist/css/bootstrap.min.css"><link rel="stylesheet" href="https://cdn.jsdelivr.net/npm/bootstrap-icons@1.11.3/font/bootstrap-icons.min.css">""");
            }));
            builder.CloseComponent();

            // Asegurar disponibilidad de estilos Bootstrap al navegar directamente a esta ruta BS5
            builder.AddMarkupContent(3, """<link rel="stylesheet" href="https://cdn.jsdelivr.net/npm/bootstrap@5.3.3/dist/css/bootstrap.min.css"><link rel="stylesheet" href="https://cdn.jsdelivr.net/npm/bootstrap-icons@1.11.3/font/bootstrap-icons.min.css">""");

            // Every element from here to the closing call after the modals sits inside this root
            // div, whose class also scopes the font rule in the style block at the end.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "bs5-tesoreria-root container-fluid py-3 px-3 px-md-4");

            // Barra Superior / Encabezado
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex flex-column flex-md-row justify-content-between align-items-start align-items-md-center gap-3 mb-4 pb-3 border-bottom");
            builder.AddMarkupContent(8, """<div><div class="d-flex align-items-center gap-2 mb-1"><div class="bg-primary text-white rounded-3 p-2 d-flex align-items-center justify-content-center shadow-sm" style="width: 42px; height: 42px;"><i class="bi bi-bank2 fs-5"></i></div><div><div class="d-flex align-items-center gap-2"><h4 class="fw-bold mb-0 text-dark">Tesorería y Cuentas Bancarias</h4> <span class="badge bg-primary-subtle text-primary border border-primary-subtle rounded-pill px-2 py-1"><i class="bi bi-bootstrap me-1"></i>Bootstrap 5 UI</span></div><p class="text-muted small mb-0">Gestión de cuentas bancarias, billeteras digitales, arqueo dinámico y transferencias internas.</p></div></div></div>""");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "d-flex flex-wrap align-items-center gap-2");
            builder.AddMarkupContent(11, """<a href="/tesoreria/conciliacion-bs5" class="btn btn-outline-secondary btn-sm d-flex align-items-center gap-1 shadow-sm"><i class="bi bi-file-earmark-check"></i> <span>Conciliación BS5</span></a>""");
            builder.AddMarkupContent(12, """<a href="/tesoreria/cuentas-bs5" class="btn btn-outline-dark btn-sm d-flex align-items-center gap-1 shadow-sm" title="Ir a versión MudBlazor original"><i class="bi bi-arrow-left-right"></i> <span>Ver MudBlazor</span></a>""");
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "btn btn-outline-primary btn-sm d-flex align-items-center gap-1 shadow-sm");
            // AbrirModalTransferencia checks that at least two accounts exist before opening the
            // modal, so clicking with fewer accounts only shows an error toast.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalTransferencia));
            builder.AddMarkupContent(16, """<i class="bi bi-arrow-left-right"></i> <span>Transferir Fondos</span>""");
            builder.CloseElement();
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "btn btn-primary btn-sm d-flex align-items-center gap-1 shadow-sm fw-semibold");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalCrearCuenta));
            builder.AddMarkupContent(20, """<i class="bi bi-plus-circle"></i> <span>Registrar Cuenta</span>""");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Alerta / Notificaciones Flotantes
            if (!string.IsNullOrEmpty(_mensajeAlerta))
            {
                // Rendered only while _mensajeAlerta is non-empty, so the toast stays visible
                // until the close button clears it or another notification replaces the text.
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "position-fixed top-0 end-0 p-3");
                builder.AddAttribute(23, "style", "z-index: 2000;");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "toast show shadow-lg border-0");
                builder.AddAttribute(26, "role", "alert");
                builder.AddAttribute(27, "aria-live", "assertive");
                builder.AddAttribute(28, "aria-atomic", "true");
                builder.OpenElement(29, "div");
                // Maps the alert kind to a header colour: "success" to green, "error" to red,
                // anything else to the primary colour; the icon below follows the same three-way
                // choice.
                builder.AddAttribute(30, "class", "toast-header " + (_tipoAlerta == "success" ? "bg-success text-white" : _tipoAlerta == "error" ? "bg-danger text-white" : "bg-primary text-white"));
                builder.OpenElement(31, "i");
                builder.AddAttribute(32, "class", "bi " + (_tipoAlerta == "success" ? "bi-check-circle-fill" : _tipoAlerta == "error" ? "bi-exclamation-triangle-fill" : "bi-info-circle-fill") + " me-2");
                builder.CloseElement();
                builder.AddMarkupContent(33, """<strong class="me-auto">Tesorería</strong>""");
                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "type", "button");
                builder.AddAttribute(36, "class", "btn-close btn-close-white");
                // Clearing the message is enough to hide the toast because the component
                // re-renders after any event callback it owns.
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _mensajeAlerta = null));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "toast-body bg-white text-dark");
                builder.AddContent(40, _mensajeAlerta);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Tarjetas Estadísticas KPI
            builder.OpenElement(41, "div");
            // The four summary cards are computed from the currently loaded movements only, so
            // their numbers change when a different account or the consolidated view is chosen,
            // but not with search or type filters.
            builder.AddAttribute(42, "class", "row g-3 mb-4");

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "col-12 col-sm-6 col-xl-3");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "card border-0 shadow-sm rounded-4 h-100 kpi-card bg-white");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "card-body d-flex align-items-center p-3");
            builder.AddMarkupContent(49, """<div class="bg-primary-subtle text-primary rounded-3 p-3 me-3 d-flex align-items-center justify-content-center"><i class="bi bi-wallet2 fs-4"></i></div>""");
            builder.OpenElement(50, "div");
            builder.AddMarkupContent(51, """<span class="text-muted small fw-medium text-uppercase d-block">Cuentas Activas</span>""");
            builder.OpenElement(52, "h4");
            builder.AddAttribute(53, "class", "fw-bold mb-0 text-dark");
            builder.AddContent(54, _cuentas.Count);
            builder.CloseElement();
            builder.AddMarkupContent(55, """<span class="text-success small fw-medium"><i class="bi bi-check2"></i> Todas operativas</span>""");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "col-12 col-sm-6 col-xl-3");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "card border-0 shadow-sm rounded-4 h-100 kpi-card bg-white");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "card-body d-flex align-items-center p-3");
            builder.AddMarkupContent(62, """<div class="bg-success-subtle text-success rounded-3 p-3 me-3 d-flex align-items-center justify-content-center"><i class="bi bi-cash-stack fs-4"></i></div>""");
            builder.OpenElement(63, "div");
            builder.AddMarkupContent(64, """<span class="text-muted small fw-medium text-uppercase d-block">Total Movimientos</span>""");
            builder.OpenElement(65, "h4");
            builder.AddAttribute(66, "class", "fw-bold mb-0 text-dark");
            builder.AddContent(67, _movimientos.Count);
            builder.CloseElement();
            builder.AddMarkupContent(68, """<span class="text-muted small">Registrados en libro</span>""");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "col-12 col-sm-6 col-xl-3");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "card border-0 shadow-sm rounded-4 h-100 kpi-card bg-white");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "card-body d-flex align-items-center p-3");
            builder.AddMarkupContent(75, """<div class="bg-info-subtle text-info rounded-3 p-3 me-3 d-flex align-items-center justify-content-center"><i class="bi bi-arrow-down-left-square fs-4"></i></div>""");
            builder.OpenElement(76, "div");
            builder.AddMarkupContent(77, """<span class="text-muted small fw-medium text-uppercase d-block">Total Ingresos</span>""");
            builder.OpenElement(78, "h4");
            builder.AddAttribute(79, "class", "fw-bold mb-0 text-dark");
            // Counts only movements typed Ingreso; transfers and commissions do not contribute to
            // this card even when money arrives.
            builder.AddContent(80, _movimientos.Count(m => m.Tipo == TipoMovimientoTesoreria.Ingreso));
            builder.CloseElement();
            builder.AddMarkupContent(81, """<span class="text-success small fw-medium">Transacciones recibidas</span>""");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "col-12 col-sm-6 col-xl-3");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "card border-0 shadow-sm rounded-4 h-100 kpi-card bg-white");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "card-body d-flex align-items-center p-3");
            builder.AddMarkupContent(88, """<div class="bg-warning-subtle text-warning rounded-3 p-3 me-3 d-flex align-items-center justify-content-center"><i class="bi bi-clock-history fs-4"></i></div>""");
            builder.OpenElement(89, "div");
            builder.AddMarkupContent(90, """<span class="text-muted small fw-medium text-uppercase d-block">Pendientes Conciliar</span>""");
            builder.OpenElement(91, "h4");
            builder.AddAttribute(92, "class", "fw-bold mb-0 text-dark");
            // Counts every loaded movement whose EstaConciliado flag is false, regardless of type.
            builder.AddContent(93, _movimientos.Count(m => !m.EstaConciliado));
            builder.CloseElement();
            builder.AddMarkupContent(94, """<span class="text-warning small fw-medium">Por cotejar con banco</span>""");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Tarjetas de Cuentas Bancarias (Horizontal, expandibles/colapsables)
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "d-flex justify-content-between align-items-center mb-2");
            builder.OpenElement(97, "h6");
            builder.AddAttribute(98, "class", "fw-bold text-dark mb-0 d-flex align-items-center gap-2");
            builder.AddMarkupContent(99, """<i class="bi bi-grid-3x3-gap text-primary"></i> Instrumentos y Cuentas Bancarias (""");
            builder.AddContent(100, _cuentas.Count);
            builder.AddContent(101, ")");
            builder.CloseElement();
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "class", "btn btn-sm btn-link text-decoration-none p-0 text-muted");
            // Toggling flips only the local flag; no data is reloaded and the selection is
            // untouched.
            builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _cuentasBannerExpandido = !_cuentasBannerExpandido));
            builder.OpenElement(105, "i");
            builder.AddAttribute(106, "class", "bi " + (_cuentasBannerExpandido ? "bi-chevron-up" : "bi-chevron-down") + " me-1");
            builder.CloseElement();
            builder.AddContent(107, _cuentasBannerExpandido ? "Contraer tarjetas" : "Mostrar tarjetas");
            builder.CloseElement();
            builder.CloseElement();

            // An empty account list shows this alert in place of the cards even when the strip is
            // collapsed, because this branch is checked first.
            if (!_cuentas.Any())
            {
                builder.AddMarkupContent(108, """<div class="alert alert-info border-0 shadow-sm rounded-3 d-flex align-items-center gap-3 p-3 mb-4" role="alert"><i class="bi bi-info-circle-fill fs-4 text-info"></i><div><strong>No tiene cuentas bancarias registradas.</strong> Presione el botón <b>"Registrar Cuenta"</b> en la barra superior para agregar bancos comerciales (Mercantil, Banesco, Provincial o Billeteras Digitales).</div></div>""");
            }
            else if (_cuentasBannerExpandido)
            {
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "row g-3 mb-4");
                foreach (var cuenta in _cuentas)
                {
                    // A card is highlighted only when not in consolidated mode and its id equals
                    // the selected id; in consolidated mode no card shows as active.
                    var isSelected = !_modoConsolidado && _selectedAccountId == cuenta.IdCuenta;
                    builder.OpenElement(111, "div");
                    builder.AddAttribute(112, "class", "col-12 col-sm-6 col-lg-4 col-xl-3");
                    builder.OpenElement(113, "div");
                    // The highlighted card gets a primary border and tinted background; others
                    // stay borderless and white, and the badge further down switches between
                    // "Activa" and "Ver" on the same flag.
                    builder.AddAttribute(114, "class", "card h-100 rounded-4 shadow-sm bank-account-card " + (isSelected ? "border-primary border-2 bg-primary-subtle bg-opacity-10" : "border-0 bg-white"));
                    builder.AddAttribute(115, "style", "cursor: pointer; transition: all 0.2s ease-in-out;");
                    // The foreach variable is a fresh binding per iteration, so each card's lambda
                    // selects its own account rather than the last one in the list.
                    builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SeleccionarCuentaAsync(cuenta)));

                    builder.OpenElement(117, "div");
                    builder.AddAttribute(118, "class", "card-body p-3 d-flex flex-column justify-content-between");
                    builder.OpenElement(119, "div");
                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", "d-flex justify-content-between align-items-start mb-2");
                    builder.OpenElement(122, "div");
                    builder.AddAttribute(123, "class", "d-flex align-items-center gap-2");
                    builder.OpenElement(124, "div");
                    // The colour class comes from keyword matching on the bank name and the icon
                    // from the account type, so two cards of the same bank but different types
                    // share a colour but not an icon.
                    builder.AddAttribute(125, "class", "rounded-3 p-2 d-flex align-items-center justify-content-center text-white " + ObtenerBadgeColorBanco(cuenta.Banco));
                    builder.AddAttribute(126, "style", "width: 38px; height: 38px;");
                    builder.OpenElement(127, "i");
                    builder.AddAttribute(128, "class", "bi " + ObtenerIconoTipoBs(cuenta.TipoCuenta) + " fs-5");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(129, "div");
                    builder.OpenElement(130, "h6");
                    builder.AddAttribute(131, "class", "fw-bold mb-0 text-truncate text-dark");
                    builder.AddAttribute(132, "style", "max-width: 140px;");
                    builder.AddAttribute(133, "title", cuenta.Banco);
                    builder.AddContent(134, cuenta.Banco);
                    builder.CloseElement();
                    builder.OpenElement(135, "span");
                    builder.AddAttribute(136, "class", "text-muted small font-monospace");
                    // Long numbers are shortened to their first and last four characters; the full
                    // number is shown only in the header once the account is selected.
                    builder.AddContent(137, EnmascararCuenta(cuenta.NumeroCuenta));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(138, "button");
                    builder.AddAttribute(139, "class", "btn btn-sm btn-light border-0 rounded-circle text-muted");
                    builder.AddAttribute(140, "title", "Editar cuenta");
                    // Stops the click from bubbling to the card, whose own onclick would otherwise
                    // also select the account while the edit modal opens.
                    builder.AddEventStopPropagationAttribute(141, "onclick", true);
                    builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbrirModalEditarCuenta(cuenta)));
                    builder.AddMarkupContent(143, """<i class="bi bi-pencil-square"></i>""");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(144, "div");
                    builder.AddAttribute(145, "class", "my-2");
                    builder.AddMarkupContent(146, """<span class="text-muted small d-block">Saldo Disponible</span>""");
                    builder.OpenElement(147, "h4");
                    // Zero balances are shown green; only strictly negative balances turn red.
                    builder.AddAttribute(148, "class", "fw-bold mb-0 " + (cuenta.SaldoCalculado >= 0 ? "text-success" : "text-danger"));
                    builder.OpenElement(149, "small");
                    builder.AddAttribute(150, "class", "fs-6 text-muted me-1");
                    builder.AddContent(151, cuenta.MonedaCodigo);
                    builder.CloseElement();
                    // Formatted with N2 under the current culture, so thousands and decimal
                    // separators follow the culture of the process rendering the page.
                    builder.AddContent(152, " " + cuenta.SaldoCalculado.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(153, "div");
                    builder.AddAttribute(154, "class", "mt-2 pt-2 border-top d-flex justify-content-between align-items-center");
                    builder.OpenElement(155, "div");
                    builder.AddAttribute(156, "class", "d-flex gap-1 flex-wrap");
                    builder.OpenElement(157, "span");
                    builder.AddAttribute(158, "class", "badge bg-light text-dark border rounded-pill");
                    builder.AddContent(159, cuenta.TipoCuenta);
                    builder.CloseElement();
                    if (cuenta.PermiteSobregiro)
                    {
                        builder.OpenElement(160, "span");
                        builder.AddAttribute(161, "class", "badge bg-warning-subtle text-warning-emphasis border border-warning-subtle rounded-pill");
                        builder.AddAttribute(162, "title", "Límite de sobregiro");
                        // The overdraft limit is shown rounded to a whole number with N0, while
                        // balances elsewhere use two decimals.
                        builder.AddContent(163, "Sobregiro: " + cuenta.LimiteSobregiro.ToString("N0"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.OpenElement(164, "span");
                    builder.AddAttribute(165, "class", "badge " + (isSelected ? "bg-primary text-white" : "bg-secondary-subtle text-secondary") + " rounded-pill px-2 py-1");
                    builder.AddContent(166, isSelected ? "Activa" : "Ver");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Centro de Mando: Header, Filtros y Movimientos
            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "card border-0 shadow-sm rounded-4 p-3 mb-3 bg-white");
            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "row g-3 align-items-center justify-content-between");

            // Título y resumen de selección
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "col-12 col-lg-6");
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "d-flex align-items-center gap-3");
            builder.AddMarkupContent(175, """<div class="bg-primary-subtle text-primary rounded-3 p-2 d-flex align-items-center justify-content-center" style="width: 40px; height: 40px;"><i class="bi bi-receipt fs-5"></i></div>""");
            builder.OpenElement(176, "div");
            // In consolidated mode the heading shows the count after search and type filters, not
            // the raw number of loaded movements.
            if (_modoConsolidado)
            {
                builder.AddMarkupContent(177, """<div class="d-flex align-items-center gap-2"><h6 class="fw-bold mb-0 text-dark">Movimientos Consolidados (Todas las Cuentas)</h6> <span class="badge bg-primary text-white rounded-pill">Vista Unificada</span></div>""");
                builder.OpenElement(178, "span");
                builder.AddAttribute(179, "class", "text-muted small");
                builder.AddContent(180, "Historial de todas las cuentas bancarias (");
                builder.AddContent(181, MovimientosFiltrados.Count());
                builder.AddContent(182, " movimientos encontrados)");
                builder.CloseElement();
            }
            else if (_cuentaSeleccionada is not null)
            {
                // Shown only when an account is selected; if neither mode nor selection is set,
                // this header column stays empty.
                builder.OpenElement(183, "div");
                builder.AddAttribute(184, "class", "d-flex align-items-center gap-2");
                builder.OpenElement(185, "h6");
                builder.AddAttribute(186, "class", "fw-bold mb-0 text-dark");
                builder.AddContent(187, _cuentaSeleccionada.Banco);
                builder.CloseElement();
                builder.OpenElement(188, "span");
                builder.AddAttribute(189, "class", "badge bg-light text-dark border");
                builder.AddContent(190, _cuentaSeleccionada.NumeroCuenta);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(191, "span");
                builder.AddAttribute(192, "class", "text-muted small");
                builder.AddContent(193, "Titular: ");
                builder.OpenElement(194, "b");
                builder.AddContent(195, _cuentaSeleccionada.Titular);
                builder.CloseElement();
                builder.AddContent(196, " | Moneda: ");
                builder.OpenElement(197, "b");
                builder.AddContent(198, _cuentaSeleccionada.MonedaCodigo);
                builder.CloseElement();
                builder.AddContent(199, " | Saldo: ");
                builder.OpenElement(200, "b");
                builder.AddAttribute(201, "class", _cuentaSeleccionada.SaldoCalculado >= 0 ? "text-success" : "text-danger");
                builder.AddContent(202, _cuentaSeleccionada.MonedaCodigo + " " + _cuentaSeleccionada.SaldoCalculado.ToString("N2"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Filtros de búsqueda y de tipo de movimiento
            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "col-12 col-lg-6");
            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "d-flex flex-wrap align-items-center justify-content-lg-end gap-2");
            builder.OpenElement(207, "div");
            builder.AddAttribute(208, "class", "input-group input-group-sm");
            builder.AddAttribute(209, "style", "max-width: 260px;");
            builder.AddMarkupContent(210, """<span class="input-group-text bg-light border-end-0"><i class="bi bi-search text-muted"></i></span>""");
            builder.OpenElement(211, "input");
            builder.AddAttribute(212, "type", "text");
            builder.AddAttribute(213, "class", "form-control bg-light border-start-0");
            builder.AddAttribute(214, "placeholder", "Buscar concepto, ref...");
            builder.AddAttribute(215, "value", _filtroBusqueda);
            // oninput fires on every keystroke, so the table filters as the user types; the
            // handler also resets to the first page.
            builder.AddAttribute(216, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnBusquedaChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(217, "select");
            builder.AddAttribute(218, "class", "form-select form-select-sm");
            builder.AddAttribute(219, "style", "width: auto;");
            builder.AddAttribute(220, "value", _filtroTipo);
            builder.AddAttribute(221, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTipoChanged));
            builder.OpenElement(222, "option");
            builder.AddAttribute(223, "value", "TODOS");
            // Each option label counts over the unfiltered movement list, so the numbers do not
            // shrink as the search box narrows the table.
            builder.AddContent(224, $"Todos los Tipos ({_movimientos.Count})");
            builder.CloseElement();
            builder.OpenElement(225, "option");
            builder.AddAttribute(226, "value", "Ingreso");
            builder.AddContent(227, $"Ingresos ({_movimientos.Count(m => m.Tipo == TipoMovimientoTesoreria.Ingreso)})");
            builder.CloseElement();
            builder.OpenElement(228, "option");
            builder.AddAttribute(229, "value", "Egreso");
            builder.AddContent(230, $"Egresos ({_movimientos.Count(m => m.Tipo == TipoMovimientoTesoreria.Egreso)})");
            builder.CloseElement();
            builder.OpenElement(231, "option");
            builder.AddAttribute(232, "value", "TransferenciaInterna");
            builder.AddContent(233, $"Transferencias ({_movimientos.Count(m => m.Tipo == TipoMovimientoTesoreria.TransferenciaInterna)})");
            builder.CloseElement();
            builder.OpenElement(234, "option");
            builder.AddAttribute(235, "value", "ComisionBancaria");
            builder.AddContent(236, $"Comisiones ({_movimientos.Count(m => m.Tipo == TipoMovimientoTesoreria.ComisionBancaria)})");
            builder.CloseElement();
            builder.CloseElement();

            // Botón: Ver todos los movimientos consolidados de todas las cuentas
            builder.OpenElement(237, "button");
            builder.AddAttribute(238, "class", "btn btn-sm " + (_modoConsolidado ? "btn-primary" : "btn-outline-secondary") + " shadow-sm");
            // Clicking reloads with id 0 and sets consolidated mode even if it is already active,
            // which also returns paging to page 1.
            builder.AddAttribute(239, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VerTodosMovimientosAsync));
            builder.AddAttribute(240, "title", "Ver movimientos de todas las cuentas");
            builder.AddMarkupContent(241, """<i class="bi bi-collection me-1"></i>Consolidado""");
            builder.CloseElement();

            builder.OpenElement(242, "button");
            builder.AddAttribute(243, "class", "btn btn-sm btn-outline-secondary shadow-sm");
            // Reloads movements for whatever is currently shown without refetching the account
            // list, so card balances are not refreshed by this button.
            builder.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefrescarMovimientosActualesAsync));
            builder.AddAttribute(245, "title", "Actualizar datos");
            builder.AddMarkupContent(246, """<i class="bi bi-arrow-clockwise"></i>""");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Tabla de Movimientos
            builder.OpenElement(247, "div");
            builder.AddAttribute(248, "class", "card border-0 shadow-sm rounded-4 overflow-hidden bg-white mb-4");
            builder.OpenElement(249, "div");
            builder.AddAttribute(250, "class", "table-responsive");
            builder.OpenElement(251, "table");
            builder.AddAttribute(252, "class", "table table-hover align-middle mb-0");
            builder.AddMarkupContent(253, """<thead class="table-light text-uppercase small text-muted"><tr><th class="ps-3 py-3" style="width: 14%;">Fecha / Hora</th><th style="width: 15%;">Cuenta / Banco</th><th style="width: 12%;">Tipo</th><th style="width: 25%;">Concepto / Detalle</th><th style="width: 12%;">Referencia</th><th style="width: 12%;">Beneficiario</th><th class="text-end" style="width: 10%;">Monto</th><th class="text-center pe-3" style="width: 5%;">Conciliado</th></tr></thead>""");
            builder.OpenElement(254, "tbody");
            // The spinner replaces the rows whenever loading is in progress, taking precedence
            // over both the empty message and the data rows.
            if (_cargandoMovimientos)
            {
                builder.AddMarkupContent(255, """<tr><td colspan="8" class="text-center py-5"><div class="spinner-border text-primary" role="status"><span class="visually-hidden">Cargando...</span></div><p class="text-muted mt-2 mb-0 small">Cargando movimientos de tesorería...</p></td></tr>""");
            }
            else if (!MovimientosPaginados.Any())
            {
                builder.OpenElement(256, "tr");
                builder.OpenElement(257, "td");
                builder.AddAttribute(258, "colspan", "8");
                builder.AddAttribute(259, "class", "text-center py-5 text-muted");
                builder.AddMarkupContent(260, """<i class="bi bi-inbox fs-1 text-secondary opacity-50 d-block mb-2"></i><h6 class="fw-semibold text-dark">No se encontraron movimientos</h6>""");
                builder.OpenElement(261, "p");
                builder.AddAttribute(262, "class", "small mb-0");
                // The message prefers the search explanation whenever search text exists;
                // otherwise it distinguishes the consolidated view from a single account.
                builder.AddContent(263, !string.IsNullOrWhiteSpace(_filtroBusqueda)
                    ? "No hay resultados que coincidan con la búsqueda ingresada."
                    : _modoConsolidado
                        ? "No hay transacciones registradas en ninguna cuenta."
                        : "Esta cuenta no registra movimientos todavía.");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Iterates the paged projection, which re-runs the filter pipeline, so rows always
                // reflect the current filters and page.
                foreach (var mov in MovimientosPaginados)
                {
                    builder.OpenElement(264, "tr");

                    builder.OpenElement(265, "td");
                    builder.AddAttribute(266, "class", "ps-3");
                    builder.OpenElement(267, "span");
                    builder.AddAttribute(268, "class", "fw-medium text-dark d-block");
                    // Date and time are both converted with ToLocalTime, so they reflect the time
                    // zone of the process that renders the component.
                    builder.AddContent(269, mov.FechaOperacion.ToLocalTime().ToString("dd/MM/yyyy"));
                    builder.CloseElement();
                    builder.OpenElement(270, "span");
                    builder.AddAttribute(271, "class", "text-muted small");
                    builder.AddContent(272, mov.FechaOperacion.ToLocalTime().ToString("HH:mm"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(273, "td");
                    builder.OpenElement(274, "span");
                    builder.AddAttribute(275, "class", "badge bg-light text-dark border d-inline-flex align-items-center gap-1 px-2 py-1");
                    builder.AddMarkupContent(276, """<i class="bi bi-bank"></i>""");
                    // Blank account names fall back to a generic label rather than rendering an
                    // empty badge.
                    builder.AddContent(277, string.IsNullOrWhiteSpace(mov.NombreCuenta) ? "Caja / Banco" : mov.NombreCuenta);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(278, "td");
                    // The four known types get fixed badges; any other enum value falls through to
                    // a grey badge showing its name.
                    if (mov.Tipo == TipoMovimientoTesoreria.Ingreso)
                    {
                        builder.AddMarkupContent(279, """<span class="badge bg-success-subtle text-success border border-success-subtle rounded-pill px-2 py-1"><i class="bi bi-arrow-down-left me-1"></i>Ingreso</span>""");
                    }
                    else if (mov.Tipo == TipoMovimientoTesoreria.Egreso)
                    {
                        builder.AddMarkupContent(280, """<span class="badge bg-danger-subtle text-danger border border-danger-subtle rounded-pill px-2 py-1"><i class="bi bi-arrow-up-right me-1"></i>Egreso</span>""");
                    }
                    else if (mov.Tipo == TipoMovimientoTesoreria.TransferenciaInterna)
                    {
                        builder.AddMarkupContent(281, """<span class="badge bg-info-subtle text-info border border-info-subtle rounded-pill px-2 py-1"><i class="bi bi-arrow-left-right me-1"></i>Transferencia</span>""");
                    }
                    else if (mov.Tipo == TipoMovimientoTesoreria.ComisionBancaria)
                    {
                        builder.AddMarkupContent(282, """<span class="badge bg-warning-subtle text-warning border border-warning-subtle rounded-pill px-2 py-1"><i class="bi bi-percent me-1"></i>Comisión</span>""");
                    }
                    else
                    {
                        builder.OpenElement(283, "span");
                        builder.AddAttribute(284, "class", "badge bg-secondary-subtle text-secondary rounded-pill px-2 py-1");
                        builder.AddContent(285, mov.Tipo);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(286, "td");
                    builder.OpenElement(287, "div");
                    builder.AddAttribute(288, "class", "fw-semibold text-dark text-truncate");
                    builder.AddAttribute(289, "style", "max-width: 280px;");
                    builder.AddAttribute(290, "title", mov.Concepto);
                    builder.AddContent(291, mov.Concepto);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(292, "td");
                    builder.OpenElement(293, "code");
                    builder.AddAttribute(294, "class", "bg-light px-2 py-1 rounded text-dark small border");
                    builder.AddContent(295, string.IsNullOrWhiteSpace(mov.ReferenciaBancaria) ? "S/R" : mov.ReferenciaBancaria);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(296, "td");
                    builder.OpenElement(297, "span");
                    builder.AddAttribute(298, "class", "text-muted small text-truncate d-block");
                    builder.AddAttribute(299, "style", "max-width: 140px;");
                    builder.AddContent(300, string.IsNullOrWhiteSpace(mov.BeneficiarioOrdenante) ? "—" : mov.BeneficiarioOrdenante);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(301, "td");
                    builder.AddAttribute(302, "class", "text-end");
                    builder.OpenElement(303, "span");
                    // Only Ingreso movements are shown with a plus and green; every other type,
                    // transfers included, shows a minus in red.
                    builder.AddAttribute(304, "class", "fw-bold " + (mov.Tipo == TipoMovimientoTesoreria.Ingreso ? "text-success" : "text-danger"));
                    builder.AddContent(305, mov.Tipo == TipoMovimientoTesoreria.Ingreso ? "+" : "-");
                    builder.AddContent(306, mov.Moneda);
                    builder.AddContent(307, " " + mov.Monto.ToString("N2"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(308, "td");
                    builder.AddAttribute(309, "class", "text-center pe-3");
                    // Conciliated rows show a check icon; all others show a "Pendiente" pill,
                    // matching the pending-reconciliation card count.
                    if (mov.EstaConciliado)
                    {
                        builder.AddMarkupContent(310, """<span class="badge bg-success-subtle text-success rounded-circle p-1" title="Conciliado"><i class="bi bi-check-lg fs-6"></i></span>""");
                    }
                    else
                    {
                        builder.AddMarkupContent(311, """<span class="badge bg-light text-secondary border rounded-pill px-2 py-1" style="font-size: 0.75rem;">Pendiente</span>""");
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Paginación
            if (TotalPaginas > 1)
            {
                // The footer appears only with more than one page; with ten or fewer filtered
                // movements there is no paging UI.
                builder.OpenElement(312, "div");
                builder.AddAttribute(313, "class", "card-footer bg-white border-top d-flex flex-column flex-sm-row justify-content-between align-items-center py-2 px-3 gap-2");
                builder.OpenElement(314, "span");
                builder.AddAttribute(315, "class", "text-muted small");
                builder.AddContent(316, "Mostrando ");
                builder.OpenElement(317, "b");
                // Range arithmetic example: 23 filtered movements on page 3 give a start of
                // (3-1)*10+1 = 21 and an end of Math.Min(30, 23) = 23.
                builder.AddContent(318, (_paginaActual - 1) * _itemsPorPagina + 1);
                builder.CloseElement();
                builder.AddContent(319, " a ");
                builder.OpenElement(320, "b");
                builder.AddContent(321, Math.Min(_paginaActual * _itemsPorPagina, MovimientosFiltrados.Count()));
                builder.CloseElement();
                builder.AddContent(322, " de ");
                builder.OpenElement(323, "b");
                builder.AddContent(324, MovimientosFiltrados.Count());
                builder.CloseElement();
                builder.AddContent(325, " movimientos");
                builder.CloseElement();

                builder.OpenElement(326, "nav");
                builder.AddAttribute(327, "aria-label", "Navegación de movimientos");
                builder.OpenElement(328, "ul");
                builder.AddAttribute(329, "class", "pagination pagination-sm mb-0");
                builder.OpenElement(330, "li");
                // The disabled class only changes styling; the click still calls CambiarPagina,
                // which ignores pages outside 1..TotalPaginas.
                builder.AddAttribute(331, "class", "page-item " + (_paginaActual <= 1 ? "disabled" : ""));
                builder.OpenElement(332, "button");
                builder.AddAttribute(333, "class", "page-link");
                builder.AddAttribute(334, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarPagina(_paginaActual - 1)));
                builder.AddMarkupContent(335, """<i class="bi bi-chevron-left"></i>""");
                builder.CloseElement();
                builder.CloseElement();
                // Shows the first page, the last page and a window of two on each side of the
                // current one; for example page 5 of 10 renders 1, …, 3 4 5 6 7, …, 10.
                for (int i = 1; i <= TotalPaginas; i++)
                {
                    // Copies the loop counter because a for variable is shared across iterations;
                    // without the copy every button would call CambiarPagina with the final
                    // counter value.
                    var pageNumber = i;
                    if (i == 1 || i == TotalPaginas || (i >= _paginaActual - 2 && i <= _paginaActual + 2))
                    {
                        builder.OpenElement(336, "li");
                        builder.AddAttribute(337, "class", "page-item " + (_paginaActual == pageNumber ? "active" : ""));
                        builder.OpenElement(338, "button");
                        builder.AddAttribute(339, "class", "page-link");
                        builder.AddAttribute(340, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarPagina(pageNumber)));
                        builder.AddContent(341, pageNumber);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else if (i == _paginaActual - 3 || i == _paginaActual + 3)
                    {
                        // An ellipsis is emitted only at exactly three positions away, so at most
                        // one appears on each side of the window.
                        builder.AddMarkupContent(342, """<li class="page-item disabled"><span class="page-link">...</span></li>""");
                    }
                }
                builder.OpenElement(343, "li");
                // Next is disabled on the last page; with the earlier guard this also keeps the
                // button inert when no further page exists.
                builder.AddAttribute(344, "class", "page-item " + (_paginaActual >= TotalPaginas ? "disabled" : ""));
                builder.OpenElement(345, "button");
                builder.AddAttribute(346, "class", "page-link");
                builder.AddAttribute(347, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CambiarPagina(_paginaActual + 1)));
                builder.AddMarkupContent(348, """<i class="bi bi-chevron-right"></i>""");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Modal: Formulario de Cuenta Bancaria
            if (_mostrarModalCuenta)
            {
                // The modal is drawn as always-visible Bootstrap markup with its own dimmed
                // backdrop; its visibility is controlled solely by _mostrarModalCuenta, with no
                // Bootstrap JavaScript involved.
                builder.OpenElement(349, "div");
                builder.AddAttribute(350, "class", "modal fade show d-block");
                builder.AddAttribute(351, "tabindex", "-1");
                builder.AddAttribute(352, "style", "background-color: rgba(15, 23, 42, 0.6); backdrop-filter: blur(2px);");
                builder.AddAttribute(353, "role", "dialog");
                builder.OpenElement(354, "div");
                builder.AddAttribute(355, "class", "modal-dialog modal-dialog-centered modal-lg");
                builder.OpenElement(356, "div");
                builder.AddAttribute(357, "class", "modal-content border-0 shadow-lg rounded-4 overflow-hidden");

                builder.OpenElement(358, "div");
                builder.AddAttribute(359, "class", "modal-header bg-primary text-white py-3 px-4");
                builder.OpenElement(360, "h5");
                builder.AddAttribute(361, "class", "modal-title fw-bold d-flex align-items-center gap-2");
                builder.AddMarkupContent(362, """<i class="bi bi-bank"></i>""");
                builder.AddContent(363, _esEdicion ? "Editar Cuenta Bancaria" : "Registrar Nueva Cuenta Bancaria o Billetera");
                builder.CloseElement();
                builder.OpenElement(364, "button");
                builder.AddAttribute(365, "type", "button");
                builder.AddAttribute(366, "class", "btn-close btn-close-white");
                builder.AddAttribute(367, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CerrarModalCuenta));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(368, "div");
                builder.AddAttribute(369, "class", "modal-body p-4");
                builder.AddMarkupContent(370, """<p class="text-muted small mb-4">Complete la información de la cuenta bancaria o billetera digital para recibir pagos, conciliar y monitorear saldos.</p>""");
                builder.OpenElement(371, "div");
                builder.AddAttribute(372, "class", "row g-3");

                // Banco
                builder.OpenElement(373, "div");
                builder.AddAttribute(374, "class", "col-12 col-md-7");
                builder.AddMarkupContent(375, """<label class="form-label fw-semibold small text-dark">Banco o Entidad Financiera <span class="text-danger">*</span></label>""");
                builder.OpenElement(376, "input");
                builder.AddAttribute(377, "type", "text");
                builder.AddAttribute(378, "class", "form-control");
                builder.AddAttribute(379, "placeholder", "Ej. Banesco, Banco Mercantil, Provincial, Zinli");
                builder.AddAttribute(380, "value", BindConverter.FormatValue(_formBanco));
                // CreateBinder plus FormatValue is the expanded form of two-way binding: onchange
                // writes the new text into the field, and value renders it back on the next
                // render.
                builder.AddAttribute(381, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => _formBanco = valor, _formBanco));
                // Tells the renderer that the binder updates the value attribute, so the DOM value
                // and the field stay in sync even when a render happens while the user is editing.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // Tipo Cuenta
                builder.OpenElement(382, "div");
                builder.AddAttribute(383, "class", "col-12 col-md-5");
                builder.AddMarkupContent(384, """<label class="form-label fw-semibold small text-dark">Tipo de Cuenta <span class="text-danger">*</span></label>""");
                builder.OpenElement(385, "select");
                builder.AddAttribute(386, "class", "form-select");
                builder.AddAttribute(387, "value", BindConverter.FormatValue(_formTipoCuenta));
                // The enum binder converts the selected option's value text back into
                // TipoCuentaBancaria; each option's value is the enum member itself.
                builder.AddAttribute(388, "onchange", EventCallback.Factory.CreateBinder(this, (TipoCuentaBancaria valor) => _formTipoCuenta = valor, _formTipoCuenta));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(389, "option");
                builder.AddAttribute(390, "value", TipoCuentaBancaria.Corriente);
                builder.AddContent(391, "Cuenta Corriente");
                builder.CloseElement();
                builder.OpenElement(392, "option");
                builder.AddAttribute(393, "value", TipoCuentaBancaria.Ahorros);
                builder.AddContent(394, "Cuenta de Ahorros");
                builder.CloseElement();
                builder.OpenElement(395, "option");
                builder.AddAttribute(396, "value", TipoCuentaBancaria.BilleteraDigital);
                builder.AddContent(397, "Billetera Digital / Fintech");
                builder.CloseElement();
                builder.OpenElement(398, "option");
                builder.AddAttribute(399, "value", TipoCuentaBancaria.PasarelaPago);
                builder.AddContent(400, "Pasarela de Pago");
                builder.CloseElement();
                builder.OpenElement(401, "option");
                builder.AddAttribute(402, "value", TipoCuentaBancaria.PuntoDeVenta);
                builder.AddContent(403, "Punto de Venta (POS)");
                builder.CloseElement();
                builder.OpenElement(404, "option");
                builder.AddAttribute(405, "value", TipoCuentaBancaria.FondoFijo);
                builder.AddContent(406, "Caja General / Bóveda");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Número de Cuenta
                builder.OpenElement(407, "div");
                builder.AddAttribute(408, "class", "col-12 col-md-7");
                builder.AddMarkupContent(409, """<label class="form-label fw-semibold small text-dark">Número de Cuenta / Identificador <span class="text-danger">*</span></label>""");
                builder.OpenElement(410, "input");
                builder.AddAttribute(411, "type", "text");
                builder.AddAttribute(412, "class", "form-control font-monospace");
                builder.AddAttribute(413, "placeholder", "Ej. 0134-XXXX-XX-XXXXXXXXXX o correo electrónico");
                builder.AddAttribute(414, "value", BindConverter.FormatValue(_formNumeroCuenta));
                builder.AddAttribute(415, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => _formNumeroCuenta = valor, _formNumeroCuenta));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // Moneda
                builder.OpenElement(416, "div");
                builder.AddAttribute(417, "class", "col-12 col-md-5");
                builder.AddMarkupContent(418, """<label class="form-label fw-semibold small text-dark">Moneda de la Cuenta <span class="text-danger">*</span></label>""");
                builder.OpenElement(419, "select");
                builder.AddAttribute(420, "class", "form-select");
                builder.AddAttribute(421, "value", BindConverter.FormatValue(_formMonedaCodigo));
                builder.AddAttribute(422, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => _formMonedaCodigo = valor, _formMonedaCodigo));
                builder.SetUpdatesAttributeName("value");
                // Options come from the loaded catalogue; when editing an account whose currency
                // is not in the list, the select has no matching option to show.
                foreach (var moneda in _monedasDisponibles)
                {
                    builder.OpenElement(423, "option");
                    builder.AddAttribute(424, "value", moneda.Codigo);
                    builder.AddContent(425, $"{moneda.Codigo} - {moneda.Nombre} ({moneda.Simbolo}) {(moneda.EsMonedaBase ? "★ Base" : "")}");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Titular
                builder.OpenElement(426, "div");
                builder.AddAttribute(427, "class", "col-12");
                builder.AddMarkupContent(428, """<label class="form-label fw-semibold small text-dark">Nombre del Titular <span class="text-danger">*</span></label>""");
                builder.OpenElement(429, "input");
                builder.AddAttribute(430, "type", "text");
                builder.AddAttribute(431, "class", "form-control");
                builder.AddAttribute(432, "placeholder", "Razón social de la empresa o nombre del titular");
                builder.AddAttribute(433, "value", BindConverter.FormatValue(_formTitular));
                builder.AddAttribute(434, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => _formTitular = valor, _formTitular));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // Control de Sobregiro
                builder.OpenElement(435, "div");
                builder.AddAttribute(436, "class", "col-12");
                builder.OpenElement(437, "div");
                builder.AddAttribute(438, "class", "card bg-light border-0 p-3 rounded-3");
                builder.OpenElement(439, "div");
                builder.AddAttribute(440, "class", "form-check form-switch mb-0");
                builder.OpenElement(441, "input");
                builder.AddAttribute(442, "class", "form-check-input");
                builder.AddAttribute(443, "type", "checkbox");
                builder.AddAttribute(444, "role", "switch");
                builder.AddAttribute(445, "id", "permiteSobregiroSwitch");
                // Binds the checked attribute, not value, so the switch reflects and updates the
                // boolean directly.
                builder.AddAttribute(446, "checked", BindConverter.FormatValue(_formPermiteSobregiro));
                builder.AddAttribute(447, "onchange", EventCallback.Factory.CreateBinder(this, (bool valor) => _formPermiteSobregiro = valor, _formPermiteSobregiro));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddMarkupContent(448, """<label class="form-check-label fw-semibold text-dark" for="permiteSobregiroSwitch">¿Permitir Sobregiro en esta cuenta?</label>""");
                builder.CloseElement();
                // The limit input is rendered only while the switch is on, but turning the switch
                // off keeps the previous limit in the field and still sends it.
                if (_formPermiteSobregiro)
                {
                    builder.OpenElement(449, "div");
                    builder.AddAttribute(450, "class", "mt-3");
                    builder.AddMarkupContent(451, """<label class="form-label fw-semibold small text-dark">Límite de Sobregiro Máximo Permitido</label>""");
                    builder.OpenElement(452, "div");
                    builder.AddAttribute(453, "class", "input-group");
                    builder.OpenElement(454, "span");
                    builder.AddAttribute(455, "class", "input-group-text");
                    builder.AddContent(456, _formMonedaCodigo);
                    builder.CloseElement();
                    builder.OpenElement(457, "input");
                    builder.AddAttribute(458, "type", "number");
                    builder.AddAttribute(459, "step", "0.01");
                    builder.AddAttribute(460, "min", "0");
                    builder.AddAttribute(461, "class", "form-control");
                    // Invariant culture is used because number inputs always exchange values with
                    // a dot as the decimal separator.
                    builder.AddAttribute(462, "value", BindConverter.FormatValue(_formLimiteSobregiro, CultureInfo.InvariantCulture));
                    builder.AddAttribute(463, "onchange", EventCallback.Factory.CreateBinder(this, (decimal valor) => _formLimiteSobregiro = valor, _formLimiteSobregiro, CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(464, """<span class="text-muted small">El saldo negativo no podrá superar este valor.</span>""");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(465, "div");
                builder.AddAttribute(466, "class", "modal-footer bg-light py-3 px-4 border-top");
                builder.OpenElement(467, "button");
                builder.AddAttribute(468, "type", "button");
                builder.AddAttribute(469, "class", "btn btn-outline-secondary");
                builder.AddAttribute(470, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CerrarModalCuenta));
                builder.AddContent(471, "Cancelar");
                builder.CloseElement();
                builder.OpenElement(472, "button");
                builder.AddAttribute(473, "type", "button");
                builder.AddAttribute(474, "class", "btn btn-primary fw-semibold px-4");
                builder.AddAttribute(475, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarCuentaAsync));
                // The button is disabled while bank or number is blank; GuardarCuentaAsync repeats
                // the same check because handlers can still be reached by other paths.
                builder.AddAttribute(476, "disabled", string.IsNullOrWhiteSpace(_formBanco) || string.IsNullOrWhiteSpace(_formNumeroCuenta));
                builder.AddMarkupContent(477, """<i class="bi bi-check-circle me-1"></i>""");
                builder.AddContent(478, _esEdicion ? "Guardar Cambios" : "Crear Cuenta");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Modal: Formulario de Transferencia Interna
            if (_mostrarModalTransferir)
            {
                builder.OpenElement(479, "div");
                builder.AddAttribute(480, "class", "modal fade show d-block");
                builder.AddAttribute(481, "tabindex", "-1");
                builder.AddAttribute(482, "style", "background-color: rgba(15, 23, 42, 0.6); backdrop-filter: blur(2px);");
                builder.AddAttribute(483, "role", "dialog");
                builder.OpenElement(484, "div");
                builder.AddAttribute(485, "class", "modal-dialog modal-dialog-centered modal-lg");
                builder.OpenElement(486, "div");
                builder.AddAttribute(487, "class", "modal-content border-0 shadow-lg rounded-4 overflow-hidden");

                builder.OpenElement(488, "div");
                builder.AddAttribute(489, "class", "modal-header bg-primary text-white py-3 px-4");
                builder.AddMarkupContent(490, """<h5 class="modal-title fw-bold d-flex align-items-center gap-2"><i class="bi bi-arrow-left-right"></i> Transferencia Interna entre Cuentas</h5>""");
                builder.OpenElement(491, "button");
                builder.AddAttribute(492, "type", "button");
                builder.AddAttribute(493, "class", "btn-close btn-close-white");
                // Closing only hides the modal; the form fields keep their values until
                // AbrirModalTransferencia resets them on the next opening.
                builder.AddAttribute(494, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _mostrarModalTransferir = false));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(495, "div");
                builder.AddAttribute(496, "class", "modal-body p-4");
                builder.AddMarkupContent(497, """<p class="text-muted small mb-4">Mueva fondos entre sus cuentas bancarias o billeteras propias. El sistema emite automáticamente el asiento contable cuadrado a Finanzas.</p>""");
                builder.OpenElement(498, "div");
                builder.AddAttribute(499, "class", "row g-3");

                // Cuenta Origen
                builder.OpenElement(500, "div");
                builder.AddAttribute(501, "class", "col-12 col-md-6");
                builder.AddMarkupContent(502, """<label class="form-label fw-semibold small text-dark">Cuenta de Origen (Emisora) <span class="text-danger">*</span></label>""");
                builder.OpenElement(503, "select");
                builder.AddAttribute(504, "class", "form-select");
                // Value is set from the field rather than bound; changes go through
                // OnTransfOrigenChanged so the destination and rate can be adjusted in the same
                // step.
                builder.AddAttribute(505, "value", _transfIdOrigen);
                builder.AddAttribute(506, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTransfOrigenChanged));
                foreach (var c in _cuentas)
                {
                    builder.OpenElement(507, "option");
                    builder.AddAttribute(508, "value", c.IdCuenta);
                    builder.AddContent(509, $"{c.Banco} ({c.MonedaCodigo}) — Saldo: {c.SaldoCalculado.ToString("N2")}");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Cuenta Destino
                builder.OpenElement(510, "div");
                builder.AddAttribute(511, "class", "col-12 col-md-6");
                builder.AddMarkupContent(512, """<label class="form-label fw-semibold small text-dark">Cuenta de Destino (Receptora) <span class="text-danger">*</span></label>""");
                builder.OpenElement(513, "select");
                builder.AddAttribute(514, "class", "form-select");
                builder.AddAttribute(515, "value", _transfIdDestino);
                builder.AddAttribute(516, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTransfDestinoChanged));
                // The origin account is left out of the destination list so the same account
                // cannot be picked on both sides from the UI.
                foreach (var c in _cuentas.Where(x => x.IdCuenta != _transfIdOrigen))
                {
                    builder.OpenElement(517, "option");
                    builder.AddAttribute(518, "value", c.IdCuenta);
                    builder.AddContent(519, $"{c.Banco} ({c.MonedaCodigo}) — Saldo: {c.SaldoCalculado.ToString("N2")}");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // Monto de Origen
                builder.OpenElement(520, "div");
                builder.AddAttribute(521, "class", "col-12 col-md-6");
                builder.OpenElement(522, "label");
                builder.AddAttribute(523, "class", "form-label fw-semibold small text-dark");
                // Labels use the origin account's currency, or "USD" when the origin id matches no
                // loaded account.
                builder.AddContent(524, $"Monto a Debitar ({TransfMonedaOrigen}) ");
                builder.AddMarkupContent(525, """<span class="text-danger">*</span>""");
                builder.CloseElement();
                builder.OpenElement(526, "div");
                builder.AddAttribute(527, "class", "input-group");
                builder.OpenElement(528, "span");
                builder.AddAttribute(529, "class", "input-group-text");
                builder.AddContent(530, TransfMonedaOrigen);
                builder.CloseElement();
                builder.OpenElement(531, "input");
                builder.AddAttribute(532, "type", "number");
                builder.AddAttribute(533, "step", "0.01");
                builder.AddAttribute(534, "min", "0.01");
                builder.AddAttribute(535, "class", "form-control");
                builder.AddAttribute(536, "value", BindConverter.FormatValue(_transfMonto, CultureInfo.InvariantCulture));
                // Uses oninput with a custom handler instead of a binder so the destination amount
                // is recalculated on every keystroke.
                builder.AddAttribute(537, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTransfMontoInput));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Comisión
                builder.OpenElement(538, "div");
                builder.AddAttribute(539, "class", "col-12 col-md-6");
                builder.OpenElement(540, "label");
                builder.AddAttribute(541, "class", "form-label fw-semibold small text-dark");
                builder.AddContent(542, $"Comisión Bancaria ({TransfMonedaOrigen})");
                builder.CloseElement();
                builder.OpenElement(543, "div");
                builder.AddAttribute(544, "class", "input-group");
                builder.OpenElement(545, "span");
                builder.AddAttribute(546, "class", "input-group-text");
                builder.AddContent(547, TransfMonedaOrigen);
                builder.CloseElement();
                builder.OpenElement(548, "input");
                builder.AddAttribute(549, "type", "number");
                builder.AddAttribute(550, "step", "0.01");
                builder.AddAttribute(551, "min", "0");
                builder.AddAttribute(552, "class", "form-control");
                builder.AddAttribute(553, "value", BindConverter.FormatValue(_transfComision, CultureInfo.InvariantCulture));
                // The commission uses a plain binder with invariant culture; it does not affect
                // the computed destination amount.
                builder.AddAttribute(554, "onchange", EventCallback.Factory.CreateBinder(this, (decimal valor) => _transfComision = valor, _transfComision, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(555, """<span class="text-muted small">Opcional. Se registrará al gasto contable de comisiones.</span>""");
                builder.CloseElement();

                // Transacción Multimoneda (si las monedas son diferentes)
                if (TransfEsMultimoneda)
                {
                    // This block appears only when origin and destination currencies differ;
                    // otherwise the rate and destination amount are not editable and are sent as
                    // null.
                    builder.OpenElement(556, "div");
                    builder.AddAttribute(557, "class", "col-12");
                    builder.OpenElement(558, "div");
                    builder.AddAttribute(559, "class", "card bg-info-subtle border border-info-subtle rounded-3 p-3");
                    builder.OpenElement(560, "div");
                    builder.AddAttribute(561, "class", "d-flex align-items-center gap-2 mb-2");
                    builder.AddMarkupContent(562, """<i class="bi bi-currency-exchange text-info fs-5"></i>""");
                    builder.OpenElement(563, "strong");
                    builder.AddAttribute(564, "class", "text-dark");
                    builder.AddContent(565, $"Transferencia Multimoneda ({TransfMonedaOrigen} ➔ {TransfMonedaDestino})");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(566, "div");
                    builder.AddAttribute(567, "class", "row g-2");
                    builder.OpenElement(568, "div");
                    builder.AddAttribute(569, "class", "col-12 col-md-6");
                    builder.OpenElement(570, "label");
                    builder.AddAttribute(571, "class", "form-label fw-semibold small");
                    // The label states the convention used throughout: the rate multiplies an
                    // origin amount to get a destination amount.
                    builder.AddContent(572, $"Tasa de Cambio (1 {TransfMonedaOrigen} = X {TransfMonedaDestino})");
                    builder.CloseElement();
                    builder.OpenElement(573, "input");
                    builder.AddAttribute(574, "type", "number");
                    builder.AddAttribute(575, "step", "0.000001");
                    builder.AddAttribute(576, "min", "0.000001");
                    builder.AddAttribute(577, "class", "form-control form-control-sm");
                    builder.AddAttribute(578, "value", BindConverter.FormatValue(_transfTasaCambioManual, CultureInfo.InvariantCulture));
                    // Editing the rate recalculates the destination amount; editing the
                    // destination amount recalculates the rate, so the last edited field wins.
                    builder.AddAttribute(579, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTransfTasaInput));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(580, "div");
                    builder.AddAttribute(581, "class", "col-12 col-md-6");
                    builder.OpenElement(582, "label");
                    builder.AddAttribute(583, "class", "form-label fw-semibold small");
                    builder.AddContent(584, $"Monto Neto a Acreditar en Destino ({TransfMonedaDestino})");
                    builder.CloseElement();
                    builder.OpenElement(585, "input");
                    builder.AddAttribute(586, "type", "number");
                    builder.AddAttribute(587, "step", "0.01");
                    builder.AddAttribute(588, "min", "0.01");
                    builder.AddAttribute(589, "class", "form-control form-control-sm");
                    builder.AddAttribute(590, "value", BindConverter.FormatValue(_transfMontoDestino, CultureInfo.InvariantCulture));
                    builder.AddAttribute(591, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTransfMontoDestinoInput));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Referencia y Concepto
                builder.OpenElement(592, "div");
                builder.AddAttribute(593, "class", "col-12 col-md-6");
                builder.AddMarkupContent(594, """<label class="form-label fw-semibold small text-dark">Número de Referencia</label>""");
                builder.OpenElement(595, "input");
                builder.AddAttribute(596, "type", "text");
                builder.AddAttribute(597, "class", "form-control font-monospace");
                builder.AddAttribute(598, "placeholder", "ej. TRANSF-00918");
                builder.AddAttribute(599, "value", BindConverter.FormatValue(_transfReferencia));
                builder.AddAttribute(600, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => _transfReferencia = valor, _transfReferencia));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(601, "div");
                builder.AddAttribute(602, "class", "col-12 col-md-6");
                builder.AddMarkupContent(603, """<label class="form-label fw-semibold small text-dark">Concepto / Motivo</label>""");
                builder.OpenElement(604, "input");
                builder.AddAttribute(605, "type", "text");
                builder.AddAttribute(606, "class", "form-control");
                builder.AddAttribute(607, "placeholder", "ej. Fondeo operativo o cambio de divisa");
                builder.AddAttribute(608, "value", BindConverter.FormatValue(_transfConcepto));
                builder.AddAttribute(609, "onchange", EventCallback.Factory.CreateBinder(this, (string valor) => _transfConcepto = valor, _transfConcepto));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(610, "div");
                builder.AddAttribute(611, "class", "modal-footer bg-light py-3 px-4 border-top");
                builder.OpenElement(612, "button");
                builder.AddAttribute(613, "type", "button");
                builder.AddAttribute(614, "class", "btn btn-outline-secondary");
                builder.AddAttribute(615, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _mostrarModalTransferir = false));
                builder.AddContent(616, "Cancelar");
                builder.CloseElement();
                builder.OpenElement(617, "button");
                builder.AddAttribute(618, "type", "button");
                builder.AddAttribute(619, "class", "btn btn-primary fw-semibold px-4");
                builder.AddAttribute(620, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EjecutarTransferenciaAsync));
                // Disabling during the service call blocks double submission;
                // EjecutarTransferenciaAsync clears the flag in finally whether or not the
                // transfer succeeds.
                builder.AddAttribute(621, "disabled", _transfProcesando);
                if (_transfProcesando)
                {
                    builder.AddMarkupContent(622, """<span class="spinner-border spinner-border-sm me-2" role="status" aria-hidden="true"></span> <span>Procesando...</span>""");
                }
                else
                {
                    builder.AddMarkupContent(623, """<i class="bi bi-send me-1"></i> <span>Confirmar Transferencia</span>""");
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // Page-scoped styles for the root font and the hover lift of the summary and account
            // cards; they target classes used only in this component.
            builder.AddMarkupContent(624, """
                <style>
                    .bs5-tesoreria-root {
                        font-family: system-ui, -apple-system, "Segoe UI", Roboto, Helvetica, Arial, sans-serif;
                    }
                    .kpi-card {
                        transition: transform 0.2s ease, box-shadow 0.2s ease;
                    }
                    .kpi-card:hover {
                        transform: translateY(-2px);
                        box-shadow: 0 0.5rem 1rem rgba(0, 0, 0, 0.08) !important;
                    }
                    .bank-account-card:hover {
                        transform: translateY(-3px);
                        box-shadow: 0 0.75rem 1.5rem rgba(0, 0, 0, 0.08) !important;
                    }
                </style>
                """);
        }

        // Validadores y Computados de Transferencia Multimoneda
        private CuentaBancariaDto? TransfCuentaOrigen => _cuentas.FirstOrDefault(c => c.IdCuenta == _transfIdOrigen);
        /// <summary>
        /// Both lookups rescan _cuentas on every access; a missing id yields null, which the
        /// currency properties turn into "USD".
        /// </summary>
        private CuentaBancariaDto? TransfCuentaDestino => _cuentas.FirstOrDefault(c => c.IdCuenta == _transfIdDestino);
        private string TransfMonedaOrigen => TransfCuentaOrigen?.MonedaCodigo ?? "USD";
        private string TransfMonedaDestino => TransfCuentaDestino?.MonedaCodigo ?? "USD";
        /// <summary>
        /// Codes are compared case-insensitively, so "usd" and "USD" count as the same currency and
        /// the transfer is treated as single-currency.
        /// </summary>
        private bool TransfEsMultimoneda => !string.IsNullOrWhiteSpace(TransfMonedaOrigen) && !string.IsNullOrWhiteSpace(TransfMonedaDestino) && !string.Equals(TransfMonedaOrigen, TransfMonedaDestino, StringComparison.OrdinalIgnoreCase);

        // Computados de Filtrado y Paginación
        private IEnumerable<MovimientoTesoreriaDto> MovimientosFiltrados
        {
            // Built lazily on each access, so every use in a render re-applies the current filters
            // to _movimientos without caching.
            get
            {
                var query = _movimientos.AsEnumerable();

                if (!string.IsNullOrWhiteSpace(_filtroTipo) && _filtroTipo != "TODOS")
                {
                    if (Enum.TryParse<TipoMovimientoTesoreria>(_filtroTipo, out var tipoEnum))
                    {
                        query = query.Where(m => m.Tipo == tipoEnum);
                    }
                }

                if (!string.IsNullOrWhiteSpace(_filtroBusqueda))
                {
                    // The term is trimmed and lower-cased once; each field is lower-cased with
                    // invariant rules and null fields are skipped, so "  TRANSF " matches a
                    // concept containing "transf".
                    var term = _filtroBusqueda.Trim().ToLowerInvariant();
                    query = query.Where(m =>
                        (m.Concepto != null && m.Concepto.ToLowerInvariant().Contains(term)) ||
                        (m.ReferenciaBancaria != null && m.ReferenciaBancaria.ToLowerInvariant().Contains(term)) ||
                        (m.BeneficiarioOrdenante != null && m.BeneficiarioOrdenante.ToLowerInvariant().Contains(term)) ||
                        (m.NombreCuenta != null && m.NombreCuenta.ToLowerInvariant().Contains(term)));
                }

                // Returns a deferred query; callers that count it and then page it enumerate the
                // source again each time.
                return query;
            }
        }

        /// <summary>
        /// Skip uses the current page: page 3 with 10 per page skips 20 and takes up to 10.
        /// </summary>
        private IEnumerable<MovimientoTesoreriaDto> MovimientosPaginados => MovimientosFiltrados
            .Skip((_paginaActual - 1) * _itemsPorPagina)
            .Take(_itemsPorPagina);

        /// <summary>
        /// Rounded up, so 23 filtered movements give ceiling(2.3) = 3 pages and zero movements give
        /// 0 pages.
        /// </summary>
        private int TotalPaginas => (int)Math.Ceiling((double)MovimientosFiltrados.Count() / _itemsPorPagina);

        /// <summary>
        /// Currencies load before accounts so the catalogue is ready when the account form opens;
        /// loading accounts also selects one and loads its movements.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await CargarMonedasAsync();
            await CargarCuentasAsync();
        }

        /// <summary>
        /// Resolves the currency service with GetService so a missing registration yields null
        /// instead of throwing, and any failure falls through to the built-in two-currency list.
        /// </summary>
        private async Task CargarMonedasAsync()
        {
            try
            {
                var monedaService = ServiceProvider.GetService<Moneda.Shared.Services.IMonedaCrudService>();
                if (monedaService is not null)
                {
                    var monedas = await monedaService.ObtenerAsync();
                    if (monedas.Any())
                    {
                        // The emptiness check runs on the unfiltered result, so a catalogue whose
                        // entries are all inactive produces an empty list and the fallback is not
                        // used.
                        _monedasDisponibles = monedas.Where(m => m.Estado).ToList();
                        return;
                    }
                }
            }
            catch { }
            // Fallback seguro de catálogo si el agregado de Moneda no devuelve datos
            _monedasDisponibles = new List<Moneda.Shared.DTOs.MonedaDto>
            {
                new Moneda.Shared.DTOs.MonedaDto { Codigo = "USD", Nombre = "Dólar Estadounidense", Simbolo = "$", EsMonedaBase = true, Estado = true },
                new Moneda.Shared.DTOs.MonedaDto { Codigo = "VES", Nombre = "Bolívar Digital", Simbolo = "Bs.", EsMonedaBase = false, Estado = true }
            };
        }

        /// <summary>
        /// Reloads the account list and then the movements for whatever is active, so it is the
        /// single refresh path after saving an account or completing a transfer.
        /// </summary>
        private async Task CargarCuentasAsync()
        {
            // Sincronización con Finanzas: asegura la cuenta de efectivo de la empresa antes de consultar las cuentas bancarias
            try
            {
                // Runs before the account query so the company cash account, if created here, is
                // already part of the list fetched next; any exception is swallowed so the page
                // can still load.
                await TesoreriaService.ObtenerOAsegurarCuentaEfectivoEmpresaAsync();
            }
            catch { /* Ignora si el servicio no está disponible inicialmente */ }

            // Only active accounts are requested; unlike the preceding call, a failure here is not
            // caught and propagates to the caller.
            var cuentasApi = await TesoreriaService.ObtenerCuentasAsync(soloActivas: true);
            _cuentas = cuentasApi.ToList();

            // Consolidated mode is kept across reloads, so after a save or transfer the unified
            // view is reloaded instead of jumping back to one account.
            if (_modoConsolidado)
            {
                await CargarMovimientosAsync(0);
            }
            else if (_selectedAccountId.HasValue)
            {
                // Replaces the selection with the freshly fetched object for the same id so the
                // header shows the updated balance.
                _cuentaSeleccionada = _cuentas.FirstOrDefault(c => c.IdCuenta == _selectedAccountId.Value);
                if (_cuentaSeleccionada is not null)
                {
                    await CargarMovimientosAsync(_cuentaSeleccionada.IdCuenta);
                }
                else if (_cuentas.Any())
                {
                    // If the previously selected account is no longer in the active list, the
                    // first account is selected instead, which also resets paging.
                    await SeleccionarCuentaAsync(_cuentas.First());
                }
            }
            else if (_cuentas.Any())
            {
                await SeleccionarCuentaAsync(_cuentas.First());
            }
        }

        /// <summary>
        /// Setting id and object together and clearing consolidated mode keeps the three selection
        /// fields consistent before the movements are fetched.
        /// </summary>
        private async Task SeleccionarCuentaAsync(CuentaBancariaDto cuenta)
        {
            _selectedAccountId = cuenta.IdCuenta;
            _cuentaSeleccionada = cuenta;
            _modoConsolidado = false;
            _paginaActual = 1;
            await CargarMovimientosAsync(cuenta.IdCuenta);
        }

        /// <summary>
        /// Clearing the selection and setting the flag first makes the header and card highlighting
        /// switch to the unified view before the load completes.
        /// </summary>
        private async Task VerTodosMovimientosAsync()
        {
            _selectedAccountId = null;
            _cuentaSeleccionada = null;
            _modoConsolidado = true;
            _paginaActual = 1;
            // The page uses 0 as the account id for the consolidated view, here and in the other
            // consolidated branches.
            await CargarMovimientosAsync(0);
        }

        /// <summary>
        /// Falls back to selecting the first account when neither mode nor selection is set, which
        /// is the state after a failed initial selection.
        /// </summary>
        private async Task RefrescarMovimientosActualesAsync()
        {
            if (_modoConsolidado)
            {
                await CargarMovimientosAsync(0);
            }
            else if (_selectedAccountId.HasValue)
            {
                await CargarMovimientosAsync(_selectedAccountId.Value);
            }
            else if (_cuentas.Any())
            {
                await SeleccionarCuentaAsync(_cuentas.First());
            }
        }

        /// <summary>
        /// On failure the previous movements stay in place and an error toast is shown; the loading
        /// flag is cleared in every case.
        /// </summary>
        private async Task CargarMovimientosAsync(long idCuenta)
        {
            _cargandoMovimientos = true;
            try
            {
                var result = await TesoreriaService.ObtenerMovimientosAsync(idCuenta);
                // Materialised into a list so the many counts and filters during rendering do not
                // re-enumerate the service result.
                _movimientos = result.ToList();
            }
            catch (Exception ex)
            {
                MostrarNotificacion($"Error al cargar movimientos: {ex.Message}", "error");
            }
            finally
            {
                _cargandoMovimientos = false;
                // Needed because this method also runs during initialization and from other async
                // paths where no automatic re-render follows the await.
                StateHasChanged();
            }
        }

        /// <summary>
        /// A null event value becomes an empty string, which the filter treats as no search; paging
        /// restarts at 1 so the first results are not hidden on a later page.
        /// </summary>
        private void OnBusquedaChanged(ChangeEventArgs e)
        {
            _filtroBusqueda = e.Value?.ToString() ?? "";
            _paginaActual = 1;
        }

        private void OnTipoChanged(ChangeEventArgs e)
        {
            _filtroTipo = e.Value?.ToString() ?? "TODOS";
            _paginaActual = 1;
        }

        /// <summary>
        /// Out-of-range requests such as 0 from the previous button on page 1 are ignored, leaving
        /// the current page unchanged.
        /// </summary>
        private void CambiarPagina(int pagina)
        {
            if (pagina >= 1 && pagina <= TotalPaginas)
            {
                _paginaActual = pagina;
            }
        }

        /// <summary>
        /// Only sets state; the toast appears on the next render, which follows automatically when
        /// the caller is an event handler.
        /// </summary>
        private void MostrarNotificacion(string mensaje, string tipo = "success")
        {
            _mensajeAlerta = mensaje;
            _tipoAlerta = tipo;
        }

        #region Crear y Editar Cuenta Bancaria

        /// <summary>
        /// Resets every form field so nothing leaks from a previous edit; the default currency is
        /// the catalogue's base currency, else "USD".
        /// </summary>
        private void AbrirModalCrearCuenta()
        {
            _esEdicion = false;
            _cuentaEditandoId = 0;
            _formBanco = "";
            _formTipoCuenta = TipoCuentaBancaria.Corriente;
            _formNumeroCuenta = "";
            _formTitular = "";
            _formMonedaCodigo = _monedasDisponibles.FirstOrDefault(m => m.EsMonedaBase)?.Codigo ?? "USD";
            _formPermiteSobregiro = false;
            _formLimiteSobregiro = 0m;
            _mostrarModalCuenta = true;
        }

        /// <summary>
        /// Copies the account's values into the form fields; edits change only these fields, not
        /// the account object shown on the card, until a save and reload.
        /// </summary>
        private void AbrirModalEditarCuenta(CuentaBancariaDto cuenta)
        {
            _esEdicion = true;
            _cuentaEditandoId = cuenta.IdCuenta;
            _formBanco = cuenta.Banco;
            _formTipoCuenta = cuenta.TipoCuenta;
            _formNumeroCuenta = cuenta.NumeroCuenta;
            _formTitular = cuenta.Titular;
            _formMonedaCodigo = cuenta.MonedaCodigo;
            _formPermiteSobregiro = cuenta.PermiteSobregiro;
            _formLimiteSobregiro = cuenta.LimiteSobregiro;
            _mostrarModalCuenta = true;
        }

        /// <summary>
        /// Hides the modal without clearing fields; the next open resets or overwrites them.
        /// </summary>
        private void CerrarModalCuenta() => _mostrarModalCuenta = false;

        private async Task GuardarCuentaAsync()
        {
            // Only bank and number are enforced here; holder and currency can be sent empty.
            if (string.IsNullOrWhiteSpace(_formBanco) || string.IsNullOrWhiteSpace(_formNumeroCuenta))
            {
                MostrarNotificacion("Banco y Número de cuenta son campos requeridos.", "error");
                return;
            }

            try
            {
                if (_esEdicion)
                {
                    // Strings are trimmed and the currency code upper-cased before sending; the
                    // update always marks the account active.
                    var dto = new ActualizarCuentaBancariaDto(
                        Banco: _formBanco.Trim(),
                        TipoCuenta: _formTipoCuenta,
                        NumeroCuenta: _formNumeroCuenta.Trim(),
                        Titular: _formTitular.Trim(),
                        PermiteSobregiro: _formPermiteSobregiro,
                        LimiteSobregiro: _formLimiteSobregiro,
                        Activo: true,
                        MonedaCodigo: _formMonedaCodigo.Trim().ToUpperInvariant()
                    );
                    await TesoreriaService.ActualizarCuentaAsync(_cuentaEditandoId, dto);
                    MostrarNotificacion($"Cuenta bancaria '{dto.Banco}' actualizada exitosamente.", "success");
                }
                else
                {
                    // The creation request sends no company id and the fixed financial account id
                    // from _formIdCuentaFinanciera.
                    var dto = new CrearCuentaBancariaDto(
                        IdEmpresa: null,
                        Banco: _formBanco.Trim(),
                        TipoCuenta: _formTipoCuenta,
                        NumeroCuenta: _formNumeroCuenta.Trim(),
                        Titular: _formTitular.Trim(),
                        MonedaCodigo: _formMonedaCodigo.Trim().ToUpperInvariant(),
                        PermiteSobregiro: _formPermiteSobregiro,
                        LimiteSobregiro: _formLimiteSobregiro,
                        IdCuentaFinanciera: _formIdCuentaFinanciera
                    );
                    await TesoreriaService.CrearCuentaAsync(dto);
                    MostrarNotificacion($"Cuenta bancaria '{dto.Banco}' registrada con éxito.", "success");
                }

                // The modal closes only after the service call succeeds; on an exception it stays
                // open with the entered values so the user can retry.
                _mostrarModalCuenta = false;
                await CargarCuentasAsync();
            }
            catch (Exception ex)
            {
                // The exception message is shown as-is in the toast.
                MostrarNotificacion($"Error al guardar la cuenta: {ex.Message}", "error");
            }
        }

        #endregion

        #region Transferencias Internas entre Bancos

        /// <summary>
        /// Prefills the form each time: the first two accounts as origin and destination, an amount
        /// of 100, no commission, and a rate refreshed for those two currencies.
        /// </summary>
        private async Task AbrirModalTransferencia()
        {
            // Fewer than two accounts would leave no valid destination, so the modal is not
            // opened.
            if (_cuentas.Count < 2)
            {
                MostrarNotificacion("Necesita al menos 2 cuentas bancarias para realizar transferencias internas.", "error");
                return;
            }

            _transfIdOrigen = _cuentas[0].IdCuenta;
            _transfIdDestino = _cuentas[1].IdCuenta;
            _transfMonto = 100.00m;
            _transfComision = 0m;
            _transfReferencia = "";
            _transfConcepto = "Transferencia entre cuentas propias";
            // Must run after the ids and amount are set, because the rate and destination amount
            // are derived from them.
            await ActualizarTasaTransferenciaAsync();
            _mostrarModalTransferir = true;
        }

        /// <summary>
        /// Non-numeric values are ignored. When the new origin equals the destination, the
        /// destination moves to the first other account so the pair stays different.
        /// </summary>
        private async Task OnTransfOrigenChanged(ChangeEventArgs e)
        {
            if (long.TryParse(e.Value?.ToString(), out var id))
            {
                _transfIdOrigen = id;
                if (_transfIdOrigen == _transfIdDestino)
                {
                    var alterno = _cuentas.FirstOrDefault(c => c.IdCuenta != _transfIdOrigen);
                    if (alterno is not null)
                    {
                        _transfIdDestino = alterno.IdCuenta;
                    }
                }
                await ActualizarTasaTransferenciaAsync();
            }
        }

        /// <summary>
        /// No equality check is needed here because the destination list never offers the origin
        /// account.
        /// </summary>
        private async Task OnTransfDestinoChanged(ChangeEventArgs e)
        {
            if (long.TryParse(e.Value?.ToString(), out var id))
            {
                _transfIdDestino = id;
                await ActualizarTasaTransferenciaAsync();
            }
        }

        /// <summary>
        /// Updates the destination amount from the new amount; for example 250 at a rate of 36.5
        /// gives 9125.00, while a same-currency transfer just mirrors 250.
        /// </summary>
        private void OnTransfMontoInput(ChangeEventArgs e)
        {
            if (decimal.TryParse(e.Value?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var val))
            {
                _transfMonto = val;
                // The rate is positive by construction, so the check mainly guards the
                // multiplication; rounding is to cents, away from zero at the midpoint.
                if (TransfEsMultimoneda && _transfTasaCambioManual > 0)
                {
                    _transfMontoDestino = Math.Round(_transfMonto * _transfTasaCambioManual, 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    _transfMontoDestino = _transfMonto;
                }
            }
        }

        /// <summary>
        /// Rates that do not parse or are zero or negative are ignored, leaving the previous rate
        /// and destination amount.
        /// </summary>
        private void OnTransfTasaInput(ChangeEventArgs e)
        {
            // Parsing uses invariant culture to match the dot-decimal text that number inputs
            // produce.
            if (decimal.TryParse(e.Value?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var val) && val > 0)
            {
                _transfTasaCambioManual = val;
                if (_transfMonto > 0)
                {
                    _transfMontoDestino = Math.Round(_transfMonto * _transfTasaCambioManual, 2, MidpointRounding.AwayFromZero);
                }
            }
        }

        /// <summary>
        /// Back-computes the rate from the amounts: 100 debited and 3650 credited give 3650 / 100 =
        /// 36.500000, rounded to six decimals.
        /// </summary>
        private void OnTransfMontoDestinoInput(ChangeEventArgs e)
        {
            if (decimal.TryParse(e.Value?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var val) && val > 0)
            {
                _transfMontoDestino = val;
                if (_transfMonto > 0)
                {
                    _transfTasaCambioManual = Math.Round(_transfMontoDestino / _transfMonto, 6, MidpointRounding.AwayFromZero);
                }
            }
        }

        /// <summary>
        /// Both rates come from the converter, and the suggested rate is destination rate divided
        /// by origin rate, rounded to six decimals.
        /// </summary>
        private async Task ActualizarTasaTransferenciaAsync()
        {
            if (TransfEsMultimoneda)
            {
                try
                {
                    var tasaOrigen = await ConversorMoneda.ObtenerTasaCambioAsync(TransfMonedaOrigen);
                    var tasaDestino = await ConversorMoneda.ObtenerTasaCambioAsync(TransfMonedaDestino);
                    // Example: an origin rate of 1 and a destination rate of 36.5 give a suggested
                    // rate of 36.5; an origin rate of 0 falls back to 1.
                    _transfTasaCambioManual = tasaOrigen != 0 ? Math.Round(tasaDestino / tasaOrigen, 6, MidpointRounding.AwayFromZero) : 1.0m;
                }
                catch
                {
                    // Any converter failure also falls back to 1, so the user must type the rate
                    // manually in that case.
                    _transfTasaCambioManual = 1.0m;
                }
                // The destination amount is recomputed from the current amount after any rate
                // change, overwriting a destination amount the user may have typed earlier.
                _transfMontoDestino = Math.Round(_transfMonto * _transfTasaCambioManual, 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Same-currency transfers force a rate of 1 and a destination equal to the amount.
                _transfTasaCambioManual = 1.0m;
                _transfMontoDestino = _transfMonto;
            }
        }

        /// <summary>
        /// Validates ids and amount locally, then sends one transfer request; on success it closes
        /// the modal and reloads accounts so balances and movements reflect the transfer.
        /// </summary>
        private async Task EjecutarTransferenciaAsync()
        {
            // Catches ids of 0 or less, which also happens when the selects were never filled, as
            // well as identical origin and destination.
            if (_transfIdOrigen <= 0 || _transfIdDestino <= 0 || _transfIdOrigen == _transfIdDestino)
            {
                MostrarNotificacion("Seleccione cuentas de origen y destino válidas y diferentes.", "error");
                return;
            }

            if (_transfMonto <= 0)
            {
                MostrarNotificacion("El monto a transferir debe ser mayor a cero.", "error");
                return;
            }

            _transfProcesando = true;
            try
            {
                // Rate and destination amount are sent only for multi-currency transfers;
                // otherwise both are null.
                decimal? tasaEjecutar = TransfEsMultimoneda ? _transfTasaCambioManual : null;
                decimal? montoDestEjecutar = TransfEsMultimoneda ? _transfMontoDestino : null;

                // Fecha is sent as null and the commission is passed through as entered, in the
                // origin currency per the form labels.
                var dto = new TransferenciaFondosDto(
                    IdCuentaOrigen: _transfIdOrigen,
                    IdCuentaDestino: _transfIdDestino,
                    Monto: _transfMonto,
                    ComisionBancaria: _transfComision,
                    Referencia: _transfReferencia,
                    Concepto: _transfConcepto,
                    Fecha: null,
                    TasaCambioManual: tasaEjecutar,
                    MontoDestino: montoDestEjecutar
                );
                await TesoreriaService.TransferirFondosAsync(dto);

                MostrarNotificacion("Transferencia realizada y emitida a Finanzas con éxito.", "success");
                _mostrarModalTransferir = false;
                // Reloading accounts also reloads movements for the active view, so the new
                // transfer rows appear without a manual refresh.
                await CargarCuentasAsync();
            }
            catch (Exception ex)
            {
                MostrarNotificacion($"Error en la transferencia: {ex.Message}", "error");
            }
            finally
            {
                // Runs after success or failure so the confirm button is re-enabled and its label
                // restored.
                _transfProcesando = false;
            }
        }

        #endregion

        #region Helpers Visuales Bancarios (Bootstrap 5 Icons)

        /// <summary>
        /// Matches lower-cased keywords in the bank name in a fixed order and returns the first
        /// hit, so a name containing two keywords gets the colour of whichever check comes first;
        /// blank names get the primary colour.
        /// </summary>
        private string ObtenerBadgeColorBanco(string nombre)
        {
            if (string.IsNullOrWhiteSpace(nombre)) return "bg-primary";
            var lower = nombre.ToLowerInvariant();
            // Contains is a substring test, so a keyword anywhere in the name, including inside
            // another word, selects that colour.
            if (lower.Contains("banesco")) return "bg-success";
            if (lower.Contains("mercantil")) return "bg-primary";
            if (lower.Contains("provincial") || lower.Contains("bbva")) return "bg-info";
            if (lower.Contains("venezuela")) return "bg-danger";
            if (lower.Contains("caja") || lower.Contains("efectivo")) return "bg-warning";
            if (lower.Contains("binance") || lower.Contains("crypto") || lower.Contains("zinli")) return "bg-dark";
            return "bg-secondary";
        }

        /// <summary>
        /// Each known account type maps to a Bootstrap Icons class; any other value gets a generic
        /// currency icon.
        /// </summary>
        private string ObtenerIconoTipoBs(TipoCuentaBancaria tipo)
        {
            return tipo switch
            {
                TipoCuentaBancaria.Corriente => "bi-bank",
                TipoCuentaBancaria.Ahorros => "bi-piggy-bank",
                TipoCuentaBancaria.BilleteraDigital => "bi-wallet2",
                TipoCuentaBancaria.PasarelaPago => "bi-credit-card-2-front",
                TipoCuentaBancaria.PuntoDeVenta => "bi-calculator",
                TipoCuentaBancaria.FondoFijo => "bi-cash-coin",
                _ => "bi-currency-dollar"
            };
        }

        /// <summary>
        /// Blank numbers render as nothing. Numbers of eight characters or fewer are shown
        /// unmasked; longer ones keep the first and last four characters, so "01341234567890123456"
        /// becomes "0134-••••-••••-3456".
        /// </summary>
        private string EnmascararCuenta(string numero)
        {
            if (string.IsNullOrWhiteSpace(numero)) return "";
            // AsSpan avoids allocating substrings; the interpolation turns the spans back into
            // text when building the result.
            return numero.Length > 8 ? $"{numero.AsSpan(0, 4)}-••••-••••-{numero.AsSpan(numero.Length - 4)}" : numero;
        }

        #endregion
    }
}
