/*
 * Prepares the sale form when the component first loads. It subscribes to currency-change and
 * barcode-scan events, loads currencies, then active products, payment methods and clients. Bank
 * accounts and company tax settings are also fetched, but a failure in either does not stop
 * loading. It then sets a document number if none was given, picks a payment method and a currency
 * that fits it, and resolves any preselected client before computing the automatic payment amount.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Seguridad;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Caja.Shared.Entities;
using ZenvaRa.Rbac.Shared;
using ZenvaRa.Licensing;
using OBBETIX.Desktop.Services;
using OBBETIX.Desktop.Components;
using MudBlazor;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Security.Claims;

namespace OBBETIX.Desktop.Components.Pages.Ventas
{
    public partial class NuevaVenta : ComponentBase, IDisposable
    {
        protected override async Task OnInitializedAsync()
        {
            CurrencyStateService.OnCurrencyChanged += HandleCurrencyChanged;
            BarcodeScannerService.OnBarcodeScanned += HandleBarcodeScannedAsync;

            await RecargarMonedasAsync();

            // Only records whose Estado flag is true are kept, so inactive products, payment
            // methods and clients never reach these lists.
            var prods = await InventarioCrudService.GetProductosAsync();
            _productosList = prods.Where(p => p.Estado).ToList();

            var formas = await FinanzasCrudService.GetFormasPagoAsync();
            _formasPagoList = formas.Where(f => f.Estado).ToList();

            var clis = await ComercialCrudService.GetClientesAsync();
            _clientesList = clis.Where(c => c.Estado).ToList();

            // An exception here is swallowed and _cuentasBancarias keeps its prior value, so the
            // account lookup below then finds no match.
            try
            {
                var cuentas = await TesoreriaService.ObtenerCuentasAsync(null, true);
                _cuentasBancarias = cuentas.ToList();
            }
            catch
            {
            }

            try
            {
                var empresa = await EmpresaService.GetEmpresaAsync();
                // A blank tax type falls back to "IGV". If the company lookup throws, all three
                // tax fields keep their earlier values.
                _tipoImpuesto = string.IsNullOrWhiteSpace(empresa.TipoImpuesto) ? "IGV" : empresa.TipoImpuesto;
                _porcentajeImpuesto = empresa.PorcentajeImpuesto;
                _impuestoActivo = empresa.ImpuestoActivo;
            }
            catch { }

            if (string.IsNullOrWhiteSpace(NumeroComprobante))
            {
                NumeroComprobante = await ComercialCrudService.GenerarConsecutivoComprobanteAsync(TipoDocumento);
            }

            if (_formasPagoList.Any())
            {
                // A payment method already chosen (non-zero id) is kept; otherwise the first
                // active one is used.
                if (_selectedFormaPagoId == 0)
                    _selectedFormaPagoId = _formasPagoList.First().IdFormaPago;

                _selectedFormaPago = _formasPagoList.FirstOrDefault(f => f.IdFormaPago == _selectedFormaPagoId);
                // A payment method tied to a bank account switches the currency to that account's
                // currency, e.g. an account in PEN sets "PEN". Without an account, a USDT
                // selection is replaced by the base currency code, or "USD" if there is none.
                if (_selectedFormaPago?.IdCuentaBancaria.HasValue == true)
                {
                    var cuenta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == _selectedFormaPago.IdCuentaBancaria.Value);
                    if (cuenta != null && !string.IsNullOrWhiteSpace(cuenta.MonedaCodigo))
                        _selectedMonedaCodigo = cuenta.MonedaCodigo;
                }
                else if (string.Equals(_selectedMonedaCodigo, "USDT", StringComparison.OrdinalIgnoreCase))
                {
                    _selectedMonedaCodigo = _monedaBase?.Codigo ?? "USD";
                }
            }

            if (_clienteId > 0 && _clienteSeleccionado == null)
            {
                // The client is searched only among active clients, so an inactive or unknown id
                // leaves the selection null.
                _clienteSeleccionado = _clientesList.FirstOrDefault(c => c.IdCliente == _clienteId);
            }

            // Runs after the payment method, currency and client are settled above.
            CalcularAutoMontoPago();
        }
    }
}
