/*
 * Dialog component for paying one loan installment: it works out the pending amount when it opens,
 * lets the user add a late fee or type a total by hand, and takes the captured payment movement
 * from handlers. Submit checks that the payment lines add up to the total, within 0.01. It then
 * maps each line to a DTO and closes the dialog with a RegistrarPagoCuotaRequest.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.DTOs;

namespace ZenvaRa.Prestamos.UI.Components
{
    public partial class ModalPagarCuota : ComponentBase
    {
        /// <summary>
        /// Supplied by the dialog host; Cancel and Submit both close the dialog through it.
        /// </summary>
        [CascadingParameter] 
        private IMudDialogInstance MudDialog { get; set; } = null!;

        [Parameter] public CuotaAmortizacionDto? Cuota { get; set; }
        private decimal _montoCuotaPendiente = 0;
        private decimal _montoMora = 0;
        private decimal _montoPago = 0;
        private string? _observaciones;
        private MudForm _form = null!;
        private bool _isValid = false;

        
        /// <summary>
        /// Stays null until a movement is captured, which keeps both PuedeConfirmarPago and Submit
        /// blocked.
        /// </summary>
        private MovimientoFinancieroData? _movimientoCapturado;
        private bool _esMovimientoValido = false;
        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

        /// <summary>
        /// True only when the form is valid, the amount is positive, there is at least one payment
        /// line, and the lines' base total is within 0.01 of the amount (100.00 against 99.995
        /// passes).
        /// </summary>
        private bool PuedeConfirmarPago
        {
            get
            {
                if (!_isValid || _montoPago <= 0) return false;
                
                if (_movimientoCapturado == null || !_movimientoCapturado.Pagos.Any()) return false;

                return Math.Abs(_montoPago - _movimientoCapturado.MontoBase) <= 0.01m;
            }
        }
        [Parameter] public string MonedaCodigo { get; set; } = "USD";

        protected override void OnInitialized()
        {
            if (Cuota != null)
            {
                // Example: scheduled 500 + accumulated late fee 20 - paid 200 = 320; if 600 had
                // been paid the result is -80, so the full scheduled 500 is used.
                var pendienteBruto = Cuota.CuotaTotalProgramada + Cuota.MontoMoraAcumulado - Cuota.TotalPagadoAcumulado;
                _montoCuotaPendiente = pendienteBruto > 0 ? pendienteBruto : Cuota.CuotaTotalProgramada;
                // The accumulated fee is already in the pending amount, so the extra fee starts at
                // zero.
                _montoMora = 0;
                _montoPago = _montoCuotaPendiente;
            }
        }

        private void OnMoraChanged(decimal nuevaMora)
        {
            _montoMora = nuevaMora;
            // Example: pending 320 with an extra fee of 15.50 gives 335.50.
            _montoPago = Math.Round(_montoCuotaPendiente + _montoMora, 2);
        }
        private void OnTotalPagoManualChanged(decimal nuevoTotal)
        {
            // Overrides the total without changing _montoMora, so the late fee in the request can
            // differ from total minus pending.
            _montoPago = nuevoTotal;
        }
        private void OnMontoRegistradoChanged(decimal nuevoMonto)
        {
        }

        private void OnMovimientoFinancieroCapturado(MovimientoFinancieroData data)
        {
            _movimientoCapturado = data;
        }

        private void OnValidezPagoChanged(bool esValido)
        {
            _esMovimientoValido = esValido;
        }

        void Cancel() => MudDialog.Cancel();

        private void Submit()
        {
            // Repeats the PuedeConfirmarPago checks here so the user gets a warning message.
            if (_movimientoCapturado == null || !_movimientoCapturado.Pagos.Any())
            {
                Snackbar.Add("Debe ingresar al menos una forma de pago válida.", Severity.Warning);
                return;
            }

            if (Math.Abs(_montoPago - _movimientoCapturado.MontoBase) > 0.01m)
            {
                Snackbar.Add($"El monto total de pagos ({MonedaCodigo} {_movimientoCapturado.MontoBase:N2}) debe cubrir exactamente el total a pagar ({MonedaCodigo} {_montoPago:N2}).", Severity.Warning);
                return;
            }

            var listaLinea = _movimientoCapturado.Pagos.Select(p => new DetallePagoLineaDto(
                IdFormaPago: p.IdFormaPago,
                FormaPagoNombre: p.FormaPagoNombre,
                Monto: p.Monto,
                Moneda: p.Moneda,
                TasaCambio: p.TasaCambio,
                MontoBase: p.MontoBase,
                IdCuentaFinanciera: p.IdCuentaFinanciera ?? (p.IdCuentaBancariaTesoreria != null ? 2 : 1),
                IdCuentaBancariaTesoreria: p.IdCuentaBancariaTesoreria,
                Referencia: p.NumeroOperacion
            )).ToList();

            // The checks above ensure at least one line, so First cannot throw; this first line
            // supplies the request's account and payment method.
            var principal = listaLinea.First();
            // Blank references are skipped, so lines "A1", "" and "B2" give "A1; B2".
            var consolidadoRef = string.Join("; ", listaLinea.Where(l => !string.IsNullOrWhiteSpace(l.Referencia)).Select(l => l.Referencia));
            
            var request = new RegistrarPagoCuotaRequest(
                IdCuota: Cuota!.IdCuota,
                MontoPago: _montoPago,
                Moneda: MonedaCodigo,
                IdCuentaLiquida: principal.IdCuentaFinanciera,
                NumeroOperacion: string.IsNullOrWhiteSpace(consolidadoRef) ? $"PAGO-CUOTA-{Cuota!.NumeroCuota}-{DateTime.UtcNow.Ticks % 10000}" : consolidadoRef,
                MontoMora: _montoMora,
                FechaPago: DateTime.UtcNow,
                Observaciones: _observaciones,
                IdFormaPago: principal.IdFormaPago,
                IdCuentaBancariaTesoreria: principal.IdCuentaBancariaTesoreria,
                DetallePagoLineas: listaLinea
            );

            // Hands the built request back to whatever opened the dialog.
            MudDialog.Close(DialogResult.Ok(request));
        }
    }
}
