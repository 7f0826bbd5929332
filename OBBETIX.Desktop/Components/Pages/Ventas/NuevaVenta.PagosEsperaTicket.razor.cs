/*
 * Handles the payment, held-sale and ticket side of the new-sale page: picking a payment method
 * and currency, suggesting the amount still owed, collecting several inline payments, parking the
 * cart as a pending quotation and loading it back, and printing tickets. Every payment change ends
 * in CalcularAutoMontoPago, which refills the amount input with what remains of
 * TotalFinalCalculado after TotalPagadoInline, converted into the chosen currency. The
 * _pagosInline list is shared state: when it has entries they become the payment lines on any
 * printed ticket. Loading a held sale first resets the form through LimpiarFormularioCompleto and
 * then rebuilds customer, cart and discount from the stored quotation.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using OBBETIX.Desktop.Services.State;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.DTOs;
using System.Linq;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.Desktop.Components.Forms.Ventas;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Models.Printing;

namespace OBBETIX.Desktop.Components.Pages.Ventas
{
    public partial class NuevaVenta : ComponentBase, IDisposable
    {
        /// <summary>
        /// Keeps the payment currency consistent with the chosen method. A method tied to a bank
        /// account takes that account's currency code when one is set. Any other method is treated
        /// as cash: a USDT selection, or a code missing from MonedasDisponiblesParaPago, is
        /// replaced by the base currency, or by the first payable currency when the base is itself
        /// USDT, with "USD" as the last fallback. For example, switching to cash while USDT is
        /// selected and the base is USD gives USD.
        /// </summary>
        private void OnFormaPagoChanged(int idFormaPago)
        {
            _selectedFormaPagoId = idFormaPago;
            // An id not in the list leaves _selectedFormaPago null, which this method and
            // AgregarPagoInline both handle as cash.
            _selectedFormaPago = _formasPagoList.FirstOrDefault(f => f.IdFormaPago == idFormaPago);

            if (_selectedFormaPago?.IdCuentaBancaria != null)
            {
                var cuentaBancariaSel = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == _selectedFormaPago.IdCuentaBancaria);
                if (cuentaBancariaSel != null && !string.IsNullOrWhiteSpace(cuentaBancariaSel.MonedaCodigo))
                {
                    _selectedMonedaCodigo = cuentaBancariaSel.MonedaCodigo;
                }
            }
            else
            {
                if (string.Equals(_selectedMonedaCodigo, "USDT", StringComparison.OrdinalIgnoreCase) ||
                    !MonedasDisponiblesParaPago.Any(m => m.Codigo == _selectedMonedaCodigo))
                {
                    _selectedMonedaCodigo = _monedaBase?.Codigo ?? "USD";
                    if (string.Equals(_selectedMonedaCodigo, "USDT", StringComparison.OrdinalIgnoreCase))
                    {
                        _selectedMonedaCodigo = MonedasDisponiblesParaPago.FirstOrDefault()?.Codigo ?? "USD";
                    }
                }
            }
            CalcularAutoMontoPago();
        }

        private void OnMonedaPagoChanged(string codigoMoneda)
        {
            _selectedMonedaCodigo = codigoMoneda;
            CalcularAutoMontoPago();
        }

        /// <summary>
        /// Works out the amount still owed in the base currency, floored at zero, then converts it
        /// to the selected currency rounded to 2 decimals. Example: total 100 with 60 paid leaves
        /// 40 in base currency to convert; with 120 paid, Math.Max gives 0 and the input is cleared
        /// instead of showing a negative amount.
        /// </summary>
        private void CalcularAutoMontoPago()
        {
            var totalPagado = TotalPagadoInline;
            var montoFaltanteBase = Math.Max(0m, TotalFinalCalculado - totalPagado);
            
            if (montoFaltanteBase <= 0)
            {
                _montoPagoInlineInput = 0m;
                return;
            }

            var monedaSeleccionada = _monedasList.FirstOrDefault(m => m.Codigo == _selectedMonedaCodigo);
            // The rate is looked up by code in _monedasList; a code not found there falls back to
            // the base currency's rate, then to 1.
            decimal tasa = monedaSeleccionada?.TasaCambio ?? _monedaBase?.TasaCambio ?? 1.0m;

            _montoPagoInlineInput = Conversor.ConvertirDesdeMonedaBase(montoFaltanteBase, tasa, 2);
        }

        /// <summary>
        /// Rejects a non-positive amount and USDT on a method without a bank account, converts the
        /// entered amount to the base currency with the same rate fallback as
        /// CalcularAutoMontoPago, and appends a payment holding both the entered amount with its
        /// currency and rate and the base amount. Afterwards the operation number is cleared and
        /// the suggested amount is recomputed, so the input shows the new remainder.
        /// </summary>
        private void AgregarPagoInline()
        {
            if (_montoPagoInlineInput <= 0)
            {
                Snackbar.Add("Ingrese un monto válido para el pago", Severity.Warning);
                return;
            }

            // A null payment method counts as cash here, matching OnFormaPagoChanged.
            if ((_selectedFormaPago == null || _selectedFormaPago.IdCuentaBancaria == null) && 
                string.Equals(_selectedMonedaCodigo, "USDT", StringComparison.OrdinalIgnoreCase))
            {
                Snackbar.Add("No se puede pagar en USDT en Caja física (Efectivo). Utilice una forma de pago digital configurada para USDT.", Severity.Error);
                return;
            }

            var monedaSeleccionada = _monedasList.FirstOrDefault(m => m.Codigo == _selectedMonedaCodigo);
            decimal tasa = monedaSeleccionada?.TasaCambio ?? _monedaBase?.TasaCambio ?? 1.0m;
            var montoBase = Conversor.ConvertirConTasa(_montoPagoInlineInput, tasa);

            var fpNombre = GetFormaPagoDisplayName(_selectedFormaPagoId);

            // The stored currency code falls back to "USD" when the selected code is not in
            // _monedasList, while the rate used above may then be the base currency's rate.
            _pagosInline.Add(new VentaPagoInlineState(
                _selectedFormaPagoId,
                fpNombre,
                _montoPagoInlineInput,
                monedaSeleccionada?.Codigo ?? "USD",
                tasa,
                montoBase,
                _numeroOperacionInlineInput,
                _selectedFormaPago?.IdCuentaBancaria));

            _numeroOperacionInlineInput = string.Empty;
            CalcularAutoMontoPago();
        }

        /// <summary>
        /// Enter on either the main keyboard or the numeric keypad adds the payment, so the cashier
        /// can type the amount and confirm without reaching for the button.
        /// </summary>
        private void HandleMontoKeyUp(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
        {
            if (e.Key == "Enter" || e.Key == "NumpadEnter")
            {
                AgregarPagoInline();
            }
        }

        /// <summary>
        /// Recomputing after removal puts the freed remainder back into the amount input.
        /// </summary>
        private void RemoverPagoInline(VentaPagoInlineState item)
        {
            _pagosInline.Remove(item);
            CalcularAutoMontoPago();
        }


        /// <summary>
        /// Resets the shared sales state, the customer selection and the product picker, then asks
        /// the service for a new consecutive receipt number for the current TipoDocumento.
        /// Reselecting the first payment method also resets the currency and suggested amount.
        /// </summary>
        private async Task LimpiarFormularioCompleto()
        {
            AppState.Ventas.Reset();
            _clienteSeleccionado = null;
            _selectorProductoControl?.LimpiarSeleccion();
            NumeroComprobante = await ComercialCrudService.GenerarConsecutivoComprobanteAsync(TipoDocumento);
            if (_formasPagoList.Any())
            {
                OnFormaPagoChanged(_formasPagoList.First().IdFormaPago);
            }
            // Still needed when there are no payment methods, because then OnFormaPagoChanged is
            // skipped.
            CalcularAutoMontoPago();
        }

        /// <summary>
        /// Parks the current cart as a quotation with Estado "PENDIENTE". Checks run in order:
        /// read-only license, non-empty cart, customer data present, registering a typed-in
        /// customer, and finally an identified customer id. The header carries
        /// _idCotizacionCargada, or 0 when no held sale was loaded, so a reloaded sale is saved
        /// under its existing id. The form is cleared only after the save call returns.
        /// </summary>
        private async Task GuardarVentaEnEsperaAsync()
        {
            // Enforce read-only licensing constraints
            if (LicenciaState.EsSoloLectura)
            {
                Snackbar.Add("Operación no permitida: El software se encuentra en Modo Solo Lectura. Renueva tu membresía.", MudBlazor.Severity.Error);
                return;
            }

            if (!CartLines.Any())
            {
                Snackbar.Add("Debe agregar al menos un producto para guardar el borrador.", Severity.Warning);
                return;
            }

            if (_clienteId == 0)
            {
                if (string.IsNullOrWhiteSpace(_clienteDocumento) || string.IsNullOrWhiteSpace(_clienteNombre))
                {
                    Snackbar.Add("Para guardar una venta en espera es obligatorio seleccionar o ingresar los datos del cliente.", Severity.Warning);
                    return;
                }
            }

            // The typed customer is saved, then the id is found by reloading all customers and
            // matching the document case-insensitively. If no match is found, _clienteId stays 0
            // and the check below stops the save.
            if (_clienteId == 0 && !string.IsNullOrWhiteSpace(_clienteDocumento) && !string.IsNullOrWhiteSpace(_clienteNombre))
            {
                var nuevoCliente = new Cliente
                {
                    Documento = _clienteDocumento,
                    NombreCompleto = _clienteNombre,
                    Telefono = _clienteTelefono,
                    Correo = _clienteCorreo,
                    Direccion = _clienteDireccion,
                    Estado = true,
                    FechaRegistro = DateTime.Now
                };
                await ComercialCrudService.UpsertClienteAsync(nuevoCliente);
                var clientesActualizados = await ComercialCrudService.GetClientesAsync();
                var clienteReg = clientesActualizados.FirstOrDefault(c => c.Documento.Equals(_clienteDocumento, StringComparison.OrdinalIgnoreCase));
                if (clienteReg != null)
                {
                    _clienteId = clienteReg.IdCliente;
                }
            }

            if (_clienteId == 0)
            {
                Snackbar.Add("No se pudo identificar el cliente. Por favor seleccione un cliente válido.", Severity.Warning);
                return;
            }

            // With no logged-in user the quotation is recorded under user id 1.
            int idUsuario = UserSession.CurrentUser?.IdUsuario ?? 1;
            var cotizacion = new CotizacionVenta
            {
                IdCotizacion = _idCotizacionCargada ?? 0,
                IdCliente = _clienteId,
                IdUsuario = idUsuario,
                TipoDocumento = TipoDocumento,
                NumeroComprobante = string.IsNullOrWhiteSpace(_cotizacionNumeroReferencia) ? string.Empty : _cotizacionNumeroReferencia,
                FechaCotizacion = _fechaVenta ?? DateTime.Today,
                Subtotal = Subtotal,
                TotalDescuento = TotalDescuentoCalculado,
                ImpuestoTotal = ImpuestoTotalCalculado,
                TotalFinal = TotalFinalCalculado,
                Estado = "PENDIENTE",
                Observaciones = $"Venta en espera guardada desde POS ({CartLines.Count} ítems)"
            };

            // Cantidad is in base units: presentation quantity times units per presentation, with
            // zero or negative units counted as 1. Example: 3 boxes of 12 gives 36; with Unidades
            // 0 it gives 3.
            var detalles = CartLines.Select(c => new DetalleCotizacionVenta
            {
                IdProducto = c.Producto.IdProducto,
                IdPresentacion = c.Presentacion.IdPresentacion,
                DescripcionPresentacion = c.Presentacion.Descripcion ?? string.Empty,
                CantidadPresentacion = c.Cantidad,
                Cantidad = c.Cantidad * (c.Presentacion.Unidades > 0 ? c.Presentacion.Unidades : 1),
                PrecioUnitario = c.PrecioUnitario,
                Subtotal = c.Subtotal
            }).ToList();

            var idGuardado = await ComercialCrudService.GuardarCotizacionVentaAsync(cotizacion, detalles);
            Snackbar.Add($"Venta en espera #{idGuardado} guardada correctamente.", Severity.Success);
            // An exception from the save is not caught here, so in that case the reset is skipped
            // and the cart stays on screen.
            await LimpiarFormularioCompleto();
        }

        private async Task OpenVerVentasEnEsperaDialogAsync()
        {
            var dialog = await DialogService.ShowAsync<VerVentasEnEsperaDialog>("Ventas en Espera");
            var result = await dialog.Result;

            // Only a dialog closed without cancelling and returning a CotizacionVenta loads
            // anything.
            if (result != null && !result.Canceled && result.Data is CotizacionVenta cotSeleccionada)
            {
                await CargarVentaEnEsperaAsync(cotSeleccionada);
            }
        }

        /// <summary>
        /// Clears the form first, then restores the quotation's id, reference number, document
        /// type, date and customer, and rebuilds the cart. Each detail is matched against
        /// _productosList; details whose product is not there are dropped without notice. The
        /// presentation falls back to the stored one, then the product's first, then a one-unit
        /// placeholder priced at the stored unit price. Price and quantity come from the detail,
        /// not from the current catalog.
        /// </summary>
        private async Task CargarVentaEnEsperaAsync(CotizacionVenta cot)
        {
            await LimpiarFormularioCompleto();

            _idCotizacionCargada = cot.IdCotizacion;
            _cotizacionNumeroReferencia = cot.NumeroComprobante;
            TipoDocumento = cot.TipoDocumento;
            _fechaVenta = cot.FechaCotizacion;

            if (cot.Cliente != null)
            {
                AutocompletarCliente(cot.Cliente);
            }

            CartLines.Clear();
            foreach (var det in cot.Detalles)
            {
                var prod = _productosList.FirstOrDefault(p => p.IdProducto == det.IdProducto);
                if (prod != null)
                {
                    var pres = prod.Presentaciones.FirstOrDefault(pr => pr.IdPresentacion == det.IdPresentacion) ?? prod.Presentaciones.FirstOrDefault()
                        ?? new PresentacionProducto { IdPresentacion = 0, Descripcion = "Unidad Base", Unidades = 1, PrecioVentaFijo = det.PrecioUnitario };
                    
                    CartLines.Add(new VentaCartLineItemState(prod, pres, det.PrecioUnitario, det.CantidadPresentacion));
                }
            }

            // Whatever kind of discount was first applied, it comes back as a fixed amount equal
            // to the stored total; tax is only switched on here, never off.
            if (cot.TotalDescuento > 0)
            {
                _tipoDescuento = "MONTO";
                _valorDescuentoInput = cot.TotalDescuento;
            }
            if (cot.ImpuestoTotal > 0)
            {
                _impuestoActivo = true;
            }

            Snackbar.Add($"Venta en espera #{cot.IdCotizacion} cargada en el formulario.", Severity.Info);
        }

        /// <summary>
        /// Chooses what to print. With items in the cart it builds an unsaved Venta from the cart
        /// and prints it with the current paid amount and change as a preview. With an empty cart
        /// it reprints the last issued sale, preferring the in-memory object and fetching by id
        /// only when that is null. With neither, it only shows a warning.
        /// </summary>
        private async Task ReimprimirUltimoTicket()
        {
            if (CartLines.Any())
            {
                // 1. Carrito activo: previsualizar el ticket actual antes de vender
                var ventaActualVirtual = new Venta
                {
                    NumeroComprobante = NumeroComprobante,
                    FechaVenta = _fechaVenta ?? DateTime.Now,
                    Subtotal = Subtotal,
                    TotalDescuento = TotalDescuentoCalculado,
                    ImpuestoTotal = ImpuestoTotalCalculado,
                    TotalFinal = TotalFinalCalculado,
                    Cliente = _clienteSeleccionado ?? (string.IsNullOrWhiteSpace(_clienteNombre) ? null : new Cliente { NombreCompleto = _clienteNombre, Documento = _clienteDocumento, Telefono = _clienteTelefono }),
                    Usuario = UserSession.CurrentUser,
                    Detalles = CartLines.Select(c => new DetalleVenta
                    {
                        Producto = c.Producto,
                        Presentacion = c.Presentacion,
                        DescripcionPresentacion = c.Presentacion.Descripcion,
                        CantidadPresentacion = c.Cantidad,
                        Cantidad = c.Cantidad * (c.Presentacion.Unidades > 0 ? c.Presentacion.Unidades : 1),
                        PrecioUnitario = c.PrecioUnitario,
                        Subtotal = c.Subtotal
                    }).ToList()
                };

                await ImprimirTicketVentaInternoAsync(ventaActualVirtual, TotalPagadoInline, VueltoBase);
            }
            else if (_ultimaVentaEmitida != null || _ultimaVentaId != null)
            {
                // 2. Carrito vacío: re-imprimir última venta registrada
                var venta = _ultimaVentaEmitida ?? await ComercialCrudService.GetVentaByIdAsync(_ultimaVentaId!.Value);
                if (venta != null)
                {
                    var movsVenta = await FinanzasCrudService.GetMovimientosByModuloAsync("VENTA", venta.IdVenta);
                    // Paid and change come from the sale's "VENTA" treasury movements when any
                    // exist; otherwise paid is the stored MontoPagado and change is the excess
                    // over TotalFinal. Example: paid 120 on a total of 100 gives 20; paid 90 gives
                    // 0.
                    decimal pagado = movsVenta.Any() ? movsVenta.Sum(m => m.MontoRecibido) : venta.MontoPagado;
                    decimal vueltoCalc = movsVenta.Any() ? movsVenta.Sum(m => m.Vuelto) : (pagado > venta.TotalFinal ? pagado - venta.TotalFinal : 0m);

                    await ImprimirTicketVentaInternoAsync(venta, pagado, vueltoCalc);
                }
                else
                {
                    Snackbar.Add("No se pudo recuperar la última venta registrada para imprimir.", Severity.Warning);
                }
            }
            else
            {
                Snackbar.Add("No hay ninguna venta activa en el carrito ni comprobante previo para imprimir.", Severity.Warning);
            }
        }

        /// <summary>
        /// Collects printer settings and company data, using "OBBETIX Soft" and "RUC" when name or
        /// document type are blank, loads the logo, picks the paper width, builds the request, then
        /// overrides paid amount, change and payment lines before printing. Any exception is
        /// reported in a snackbar instead of reaching the caller.
        /// </summary>
        private async Task ImprimirTicketVentaInternoAsync(Venta venta, decimal totalPagado, decimal cambio)
        {
            try
            {
                // 1. Obtener configuración de impresora
                var config = await PrinterConfigurationService.GetConfiguracionAsync();

                // 2. Datos de la empresa
                var empresa = await EmpresaService.GetEmpresaAsync();
                string nombreNegocio = !string.IsNullOrWhiteSpace(empresa.NombreComercial) ? empresa.NombreComercial : "OBBETIX Soft";
                string direccion = empresa.Direccion ?? string.Empty;
                string telefono = empresa.Telefono ?? string.Empty;
                string tipoDocEmpresa = !string.IsNullOrWhiteSpace(empresa.TipoDocumento) ? empresa.TipoDocumento : "RUC";
                string numDocEmpresa = empresa.NumeroDocumento ?? string.Empty;

                string nombreCajero = venta.Usuario?.NombreCompleto ?? UserSession.CurrentUser?.NombreCompleto ?? "Cajero";
                // The customer phone comes from the sale, and when the sale has none, from the
                // form's phone field.
                string telefonoCliente = venta.Cliente?.Telefono ?? (!string.IsNullOrWhiteSpace(_clienteTelefono) ? _clienteTelefono : string.Empty);

                // 3. Extraer logo
                byte[]? logoBytes = null;
                if (!string.IsNullOrWhiteSpace(empresa.LogoRuta))
                {
                    var absPath = FileStorageService.ObtenerRutaAbsoluta(empresa.LogoRuta);
                    if (!string.IsNullOrWhiteSpace(absPath) && File.Exists(absPath))
                    {
                        // A logo that cannot be read is ignored and the ticket prints without it.
                        try { logoBytes = await File.ReadAllBytesAsync(absPath); } catch { }
                    }
                }

                // Any value other than exactly "80mm", including null, selects 58 mm paper.
                var paperWidth = config.AnchoPapelTicket == "80mm"
                    ? OBBETIX.Desktop.Services.Printing.EscPosEngine.ThermalPaperWidth.Mm80
                    : OBBETIX.Desktop.Services.Printing.EscPosEngine.ThermalPaperWidth.Mm58;

                // 4. Construir Request
                var request = SaleTicketService.BuildRequest(
                    venta: venta,
                    printerName: config.ImpresoraTicketVenta,
                    width: paperWidth,
                    nombreNegocio: nombreNegocio,
                    direccion: direccion,
                    telefono: telefono,
                    logoBytes: logoBytes,
                    tipoDocEmpresa: tipoDocEmpresa,
                    numDocEmpresa: numDocEmpresa,
                    telefonoCliente: telefonoCliente,
                    nombreCajero: nombreCajero,
                    tipoVenta: TipoVenta,
                    simboloMoneda: CurrencyStateService.SimboloBase);

                // A non-positive paid amount falls back to the sale's stored MontoPagado.
                request.MontoPagado = totalPagado > 0 ? totalPagado : venta.MontoPagado;
                request.Cambio = cambio;

                // Rellenar líneas de pago múltiples si se tienen inline
                if (_pagosInline != null && _pagosInline.Any())
                {
                    // Inline payments take precedence over stored ones, so while _pagosInline
                    // holds entries they are printed even when reprinting an older sale.
                    request.FormasDePago = _pagosInline.Select(p => new SaleTicketPaymentLine
                    {
                        FormaPago = p.FormaPagoNombre,
                        Monto = p.MontoBase
                    }).ToList();
                }
                else if (venta.IdVenta > 0)
                {
                    // Recuperar pagos de BD
                    var movs = await FinanzasCrudService.GetMovimientosByModuloAsync("VENTA", venta.IdVenta);
                    // Only saved sales reach this branch; a cart preview with no inline payments
                    // gets no payment lines set here.
                    if (movs.Any())
                    {
                        // Details of every movement are flattened into one list, and a detail
                        // without a payment method prints as "PAGO".
                        request.FormasDePago = movs.SelectMany(m => m.Detalles).Select(d => new SaleTicketPaymentLine
                        {
                            FormaPago = d.FormaPago?.Nombre ?? "PAGO",
                            Monto = d.MontoBase
                        }).ToList();
                    }
                }

                // 5. Enviar a impresora del sistema
                var success = await SaleTicketService.PrintSaleTicketAsync(request);
                // A false result from the print service is shown as a warning naming the
                // configured printer, not as an error.
                if (success)
                {
                    Snackbar.Add($"Ticket de venta N° {venta.NumeroComprobante} enviado a '{request.NombreImpresora}' ({config.AnchoPapelTicket})", Severity.Success);
                }
                else
                {
                    Snackbar.Add($"No se pudo imprimir el ticket. Verifique la impresora '{request.NombreImpresora}' en Configuración.", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error al emitir ticket de venta: {ex.Message}", Severity.Error);
            }
        }
    }
}
