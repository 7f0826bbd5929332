/*
 * Reloads the currency choices for the new-sale page and turns the current cart into a saved sale.
 * RecargarMonedasAsync keeps only active currencies, resolves the base currency, repairs the
 * selected payment and change currencies when they are missing or not allowed, then recalculates
 * the payment amount and re-renders. ProcesarVentaAsync checks the license, cart, cash coverage
 * and credit customer, and asks for confirmation when payments exist without an open cash session.
 * It then creates the customer if needed and saves the sale with its details. The returned sale id
 * then drives quote completion, the cash movement, the reload for printing and the final form
 * reset.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using QRCoder;
using MudBlazor;
using OBBETIX.Desktop.Services.State;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Seguridad;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.Desktop.Services.Configuracion;
using OBBETIX.Desktop.Components.Forms.Common;
using ZenvaRa.Caja.Shared.Entities;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Terceros.Shared.DTOs;
using ZenvaRa.Licensing;

namespace OBBETIX.Desktop.Components.Pages.Ventas;

public partial class NuevaVenta : ComponentBase, IDisposable
{
    private async Task RecargarMonedasAsync() {
        // Consulta las divisas disponibles y filtra activas.
        var divisas = await MonedasService.ObtenerAsync();
        // Only currencies with Estado true are kept, and later checks validate the selections
        // against this filtered list.
        _monedasList = divisas.Where(m => m.Estado).ToList();

        _monedaBase = await Conversor.ObtenerMonedaBaseAsync();
        if (string.IsNullOrWhiteSpace(_selectedMonedaCodigo)
            || !_monedasList.Any(m => m.Codigo == _selectedMonedaCodigo))
        {
            // Falls back to the base currency code, or to "USD" when no base currency is returned.
            _selectedMonedaCodigo = _monedaBase?.Codigo ?? "USD";
        }

        // A payment method tied to a bank account forces that account's currency, but only when
        // the account is found locally and has a currency code.
        if (_selectedFormaPago?.IdCuentaBancaria is not null)
        {
            var cuentaBancaria = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == _selectedFormaPago.IdCuentaBancaria.Value);
            if (cuentaBancaria is not null && !string.IsNullOrWhiteSpace(cuentaBancaria.MonedaCodigo))
            {
                _selectedMonedaCodigo = cuentaBancaria.MonedaCodigo;
            }
        }
        else if (string.Equals(_selectedMonedaCodigo, "USDT", StringComparison.OrdinalIgnoreCase))
        {
            // Without a bank account, USDT is not kept as the selected currency and is reset to
            // the base code.
            _selectedMonedaCodigo = _monedaBase?.Codigo ?? "USD";
        }

        if (string.IsNullOrWhiteSpace(_monedaCambio)
            || !_monedasList.Any(m => m.Codigo == _monedaCambio)
            || string.Equals(_monedaCambio, "USDT", StringComparison.OrdinalIgnoreCase))
        {
            // The change currency is never USDT: a base of "USDT" gives "USD", a null base gives
            // "USD", and any other base gives its own code.
            _monedaCambio = _monedaBase?.Codigo == "USDT" ? "USD" : _monedaBase?.Codigo ?? "USD";
        }
        // Recomputes the amount after the currency changes, and InvokeAsync runs StateHasChanged
        // on the component's dispatcher.
        CalcularAutoMontoPago();
        await InvokeAsync(StateHasChanged);
    }

    private async Task ProcesarVentaAsync() {
        // 0. Solo lectura: bloquear emisión de documentos comerciales.
        if (LicenciaState.EsSoloLectura)
        {
            // Read-only mode blocks the whole sale before any validation or write.
            Snackbar.Add("Operación no permitida: El software se encuentra en Modo Solo Lectura. Renueva tu membresía.", Severity.Error);
            return;
        }

        // 1. Validaciones previas (Pre-conditions)
        if (!CartLines.Any()) {
            // An empty cart returns silently, with no message.
            return;
        }

        // 1.1 Validación estricta para VENTAS AL CONTADO (Obligatoriedad de pagar lo completo)
        if (TipoVenta == "CONTADO" && TotalPagadoInline < TotalFinalCalculado) {
            // Overpayment is allowed and becomes change, but underpayment is rejected, e.g. 95
            // paid on a 100 total.
            Snackbar.Add($"En ventas al contado el monto abonado ({TotalPagadoInline:C2}) debe ser igual o mayor al total ({TotalFinalCalculado:C2})", Severity.Warning);
            return;
        }

        // Any one of customer id, document or name is enough to pass this check.
        if (TipoVenta == "CRÉDITO" && _clienteId == 0 && string.IsNullOrWhiteSpace(_clienteDocumento) && string.IsNullOrWhiteSpace(_clienteNombre)) {
            Snackbar.Add("Para registrar una venta a CRÉDITO debe seleccionar o registrar un cliente.", Severity.Warning);
            return;
        }

        // 1.2 Validar si hay caja abierta: si hay pagos inline y no hay sesión activa, pedir confirmación.
        SesionCaja? sesionActiva = null;
        // The session is looked up only when there are inline payments; otherwise sesionActiva
        // stays null.
        if (_pagosInline.Any())
        {
            sesionActiva = await CajaRepository.ObtenerSesionActivaAsync();
            if (sesionActiva is null)
            {
                var confirmDialog = await DialogService.ShowAsync<ConfirmActionDialog>("Sin Sesión de Caja",
                    new DialogParameters<ConfirmActionDialog>
                    {
                        { x => x.Message, "No hay una sesión de caja abierta. El movimiento se registrará sin sesión. ¿Desea continuar?" },
                        { x => x.ConfirmText, "Sí, continuar" },
                        { x => x.CancelText, "Cancelar" }
                    });
                var confirmResult = await confirmDialog.Result;
                // A null or cancelled dialog result aborts before anything is saved.
                if (confirmResult is null || confirmResult.Canceled) { return; }
            }
        }

        // PROCESO COMPLETO: CLIENTE -> VENTA_INVENTARIO -> MOVIMIENTO_FINANCIERO -> DETALLES
        
        // Preparación local
        if (_clienteId == 0 && !string.IsNullOrWhiteSpace(_clienteDocumento) && !string.IsNullOrWhiteSpace(_clienteNombre))
        {
            // A customer is created only when there is no id and both document and name are
            // filled.
            var nuevoCliente = new Cliente
            {
                Documento = _clienteDocumento!,
                NombreCompleto = _clienteNombre!,
                Telefono = _clienteTelefono,
                Correo = _clienteCorreo,
                Direccion = _clienteDireccion,
                Estado = true,
                FechaRegistro = DateTime.Now
            };
            await ComercialCrudService.UpsertClienteAsync(nuevoCliente);
            
            // The new id is found by reloading all customers and matching the document
            // case-insensitively; with no match, _clienteId stays 0 and the sale is saved without
            // a customer.
            var todos = await ComercialCrudService.GetClientesAsync();
            var creado = todos.FirstOrDefault(c => c.Documento.Equals(_clienteDocumento, StringComparison.OrdinalIgnoreCase));
            if (creado != null) _clienteId = creado.IdCliente;
        }

        // Uses user id 1 when no user is in the session.
        var idUsuario = UserSession.CurrentUser?.IdUsuario ?? 1;

        string estadoPagoCalculado = "PAGADO";
        if (TipoVenta == "CRÉDITO")
        {
            // For credit with a total of 100: paying 100 or more gives PAGADO, 40 gives PARCIAL,
            // and 0 gives PENDIENTE; cash sales stay PAGADO, since they already passed the
            // coverage check.
            estadoPagoCalculado = TotalPagadoInline >= TotalFinalCalculado ? "PAGADO" : (TotalPagadoInline > 0 ? "PARCIAL" : "PENDIENTE");
        }

        // A customer id of 0 is stored as null, and the due date is kept only for credit sales.
        var venta = new Venta
        {
            IdCliente = _clienteId > 0 ? _clienteId : null,
            IdUsuario = idUsuario,
            TipoDocumento = TipoDocumento!,
            NumeroComprobante = NumeroComprobante,
            FechaVenta = _fechaVenta ?? DateTime.Today,
            Subtotal = Subtotal,
            TotalDescuento = TotalDescuentoCalculado,
            ImpuestoTotal = ImpuestoTotalCalculado,
            TotalFinal = TotalFinalCalculado,
            EstadoPago = estadoPagoCalculado,
            MontoPagado = TotalPagadoInline,
            MontoPendiente = MontoPendienteCalculado,
            FechaVencimiento = TipoVenta == "CRÉDITO" ? FechaVencimiento : null,
            Estado = "COMPLETADA"
        };

        // Detalles
        var listaDetalles = CartLines.Select(c => new DetalleVenta
        {
            IdProducto      = c.Producto.IdProducto,
            IdPresentacion  = c.Presentacion.IdPresentacion,
            DescripcionPresentacion = c.Presentacion.Descripcion ?? string.Empty,
            CantidadPresentacion    = c.Cantidad,
            Cantidad        = c.Cantidad * (c.Presentacion.Unidades > 0 ? c.Presentacion.Unidades : 1),
            PrecioUnitario  = c.PrecioUnitario,
            Subtotal        = c.Subtotal
        }).ToList();





        // Each detail's Cantidad is in base units, e.g. 3 boxes of 12 give 36, with Unidades of 0
        // or less counted as 1. The returned id links the quote, the movement and the reload.
        var idVenta = await ComercialCrudService.CrearVentaAsync(venta, listaDetalles);

        // 7. Marcar la cotización como cobrada
        if (_idCotizacionCargada.HasValue)
        {
            // Marks the loaded quote as completed by this sale.
            await ComercialCrudService.CompletarCotizacionVentaAsync(_idCotizacionCargada.Value, idVenta);
        }

        // 8. Registrar movimiento financiero en caja (automático)
        if (_pagosInline.Any())
        {
            // The change rate comes from the change currency, then the base currency, then 1.0.
            var monedaConfig = _monedasList.FirstOrDefault(m => m.Codigo == _monedaCambio);
            decimal tasaVuelto = monedaConfig?.TasaCambio ?? _monedaBase?.TasaCambio ?? 1.0m;

            // IdSesion stays null when the user confirmed without an open session, and the change
            // is recorded in base terms with the change currency and rate.
            var movimiento = new MovimientoFinanciero
            {
                IdSesion         = sesionActiva?.IdSesion,
                IdUsuario        = idUsuario,
                TipoMovimiento   = "INGRESO",
                ModuloOrigen     = "VENTA",
                ReferenciaId     = idVenta,
                Descripcion      = $"Venta POS {NumeroComprobante} ({TipoVenta})",
                MontoTotal       = TotalPagadoInline,
                MontoRecibido    = TotalPagadoInline,
                Vuelto           = VueltoBase,
                MonedaVuelto     = _monedaCambio,
                TasaVuelto       = tasaVuelto
            };

            // Creates one detail per inline payment, each with its own currency, rate and base
            // amount.
            var detallesMovimiento = _pagosInline.Select(p => new DetalleMovimiento 
                { 
                    IdFormaPago = p.FormaPagoId, 
                    Monto = p.Monto,
                    Moneda = p.Moneda,
                    TasaCambio = p.TasaCambio,
                    MontoBase = p.MontoBase,
                    NumeroOperacion = p.NumeroOperacion
                }).ToList();

            // After the movement is saved, the sale's payment state is recalculated from stored
            // data, so the EstadoPago estimated above can change.
            await FinanzasCrudService.RegistrarMovimientoAsync(movimiento, detallesMovimiento);
            
            // Recalcular saldo y estado real del documento post-movimiento (Garantía de integridad)
            await ComercialCrudService.RecalcularEstadoPagoVentaAsync(idVenta);
        }

        // Guardar ID y recuperar venta completa para uso posterior (reimpresión)
        _ultimaVentaId = idVenta;
        
        // The reloaded sale is kept for reprinting and may be null.
        _ultimaVentaEmitida = await ComercialCrudService.GetVentaByIdAsync(idVenta);

        var systemCfg = await PrinterConfigurationService.GetConfiguracionAsync();
        if (systemCfg.AutoImprimirTicket && _ultimaVentaEmitida != null)
        {
            // The ticket prints automatically only when the configuration enables it and the
            // reload returned the sale.
            await ImprimirTicketVentaInternoAsync(_ultimaVentaEmitida, TotalPagadoInline, VueltoBase);
        }

        Snackbar.Add($"¡Venta N° {NumeroComprobante} registrada exitosamente!", Severity.Success);

        // The form is cleared only after every save and the print have finished.
        await LimpiarFormularioCompleto();
    }
}
