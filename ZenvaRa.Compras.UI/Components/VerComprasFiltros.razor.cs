/*
 * Edits the caller's FiltroComprasDTO in place as a purchase filter panel. Each dropdown or switch
 * change writes its value into the filter and immediately asks the parent to search from page one.
 * Date filtering is gated by a toggle, and the toggle and the picker range are kept locally and
 * rebuilt from the filter whenever parameters arrive. Date edits only update the filter and do not
 * start a search. Clearing resets every field and notifies the parent through OnLimpiar, or
 * through OnBuscar if no OnLimpiar handler is bound.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Compras.Shared.DTOs;
using ZenvaRa.Terceros.Shared.Entities;

namespace ZenvaRa.Compras.UI.Components
{
    public partial class VerComprasFiltros : ComponentBase
    {
        // ── Parámetros ────────────────────────────────────────────────────────
        [Parameter, EditorRequired]
        public FiltroComprasDTO Filtro { get; set; } = new();

        [Parameter]
        public List<Proveedor> Proveedores { get; set; } = new();

        /// <summary>
        /// Raised after every dropdown or switch change, on Enter and on search; the page is
        /// already reset to 1 when it fires.
        /// </summary>
        [Parameter]
        public EventCallback OnBuscar { get; set; }

        [Parameter]
        public EventCallback OnLimpiar { get; set; }

        [Parameter]
        public bool IsLoading { get; set; }

        // ── Estado interno ────────────────────────────────────────────────────
        private DateRange _rangoFechas = new DateRange();
        private bool _filtrarPorFecha;

        // ── Ciclo de vida ─────────────────────────────────────────────────────
        protected override void OnParametersSet()
        {
            // The toggle is derived from the filter, so if the parent supplies either date, the
            // date section shows as enabled.
            _filtrarPorFecha = Filtro.FechaInicio.HasValue || Filtro.FechaFin.HasValue;
            _rangoFechas = new DateRange(Filtro.FechaInicio, Filtro.FechaFin);
        }

        // ── Handlers de fecha ──────────────────────────────────────────────────
        private void OnToggleFechaChanged(bool value)
        {
            _filtrarPorFecha = value;
            if (!value)
            {
                _rangoFechas = new DateRange(null, null);
                Filtro.FechaInicio = null;
                Filtro.FechaFin = null;
            }
            else
            {
                // Enabling the toggle defaults to the current month so far; on the 17th the range
                // covers day 1 through day 17.
                var inicio = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                var fin = DateTime.Today;
                _rangoFechas = new DateRange(inicio, fin);
                Filtro.FechaInicio = inicio;
                Filtro.FechaFin = fin;
            }
        }

        private void OnRangoFechasChanged(DateRange rango)
        {
            // A null range is kept as an empty range, and while the toggle is off the filter dates
            // stay null whatever the picker holds.
            _rangoFechas = rango ?? new DateRange(null, null);
            Filtro.FechaInicio = _filtrarPorFecha ? rango?.Start : null;
            Filtro.FechaFin = _filtrarPorFecha ? rango?.End : null;
        }

        // ── Handlers de eventos ───────────────────────────────────────────────
        private async Task OnProveedorChanged(long? id)
        {
            Filtro.IdProveedor = id;
            await HandleBuscarClick();
        }

        private async Task OnTipoCompraChanged(Shared.Enums.TipoCompra? tipo)
        {
            Filtro.TipoCompra = tipo;
            await HandleBuscarClick();
        }

        private async Task OnEstadoPagoChanged(Shared.Enums.EstadoPagoCompra? estado)
        {
            Filtro.EstadoPago = estado;
            await HandleBuscarClick();
        }

        private async Task OnSoloSaldoChanged(bool value)
        {
            Filtro.SoloConSaldoPendiente = value;
            await HandleBuscarClick();
        }

        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Only the Enter key starts a search; every other key is ignored.
            if (e.Key == "Enter")
                await HandleBuscarClick();
        }

        private async Task HandleBuscarClick()
        {
            // A changed filter must restart paging, otherwise results could open on a page past
            // the new end.
            Filtro.Pagina = 1;
            await OnBuscar.InvokeAsync();
        }

        private async Task HandleLimpiarClick()
        {
            _filtrarPorFecha = false;
            _rangoFechas = new DateRange(null, null);
            Filtro.BusquedaTexto = null;
            Filtro.IdProveedor = null;
            Filtro.TipoCompra = null;
            Filtro.EstadoPago = null;
            Filtro.FechaInicio = null;
            Filtro.FechaFin = null;
            Filtro.SoloConSaldoPendiente = false;
            Filtro.SoloPagadas = false;
            Filtro.Pagina = 1;

            // If the parent bound no OnLimpiar handler, the search callback runs instead so
            // results still refresh with the cleared filter.
            if (OnLimpiar.HasDelegate)
                await OnLimpiar.InvokeAsync();
            else
                await OnBuscar.InvokeAsync();
        }
    }
}
