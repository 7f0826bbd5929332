/*
 * A Blazor dialog that collects the data for paying one loan installment and returns it to whoever
 * opened the dialog, as a RegistrarPagoCuotaRequest. On initialization it works out the pending
 * amount and pre-fills a payment reference. It also loads the active payment methods and the
 * treasury accounts and picks a default for each. BuildRenderTree builds the markup by hand and
 * hands the form body and the buttons to RenderContenido and RenderAcciones, which use the
 * RenderItem, RenderDato and RenderOpcion helpers. Each field writes back to a private field
 * through its ValueChanged callback, and Submit reads those fields once the form is valid and the
 * total is positive.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Tesoreria.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.DTOs;

namespace ZenvaRa.Prestamos.UI.Components
{
    /// <summary>
    /// Derives from ComponentBase with no markup file, so its whole UI comes from the
    /// RenderTreeBuilder calls below.
    /// </summary>
    public class ModalPagarCuota : ComponentBase
    {
        /// <summary>
        /// SVG path markup, passed as-is to MudIcon's Icon parameter in the dialog title.
        /// </summary>
        private const string IconoPago = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>";

        /// <summary>
        /// Supplied by MudBlazor's dialog service when the component is shown as a dialog, and used
        /// by Cancel and Submit to close it.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        
        /// <summary>
        /// Dereferenced without a null check in BuildRenderTree, RenderCampos and Submit, while
        /// OnInitializedAsync checks it before computing amounts.
        /// </summary>
        [Parameter] public CuotaAmortizacionDto Cuota { get; set; } = null!;
        /// <summary>
        /// Shown in front of each amount in the summary, used to choose the default account, and
        /// sent in the request.
        /// </summary>
        [Parameter] public string MonedaCodigo { get; set; } = "USD";

        /// <summary>
        /// Both services are checked for null before use in OnInitializedAsync, and a failed load
        /// leaves the lists empty.
        /// </summary>
        [Inject] private IFormaPagoService FormaPagoService { get; set; } = null!;
        [Inject] private ITesoreriaService TesoreriaService { get; set; } = null!;

        /// <summary>
        /// The amount still owed, set once at initialization; OnMoraChanged adds the late fee to it
        /// to rebuild the total.
        /// </summary>
        private decimal _montoCuotaPendiente;
        private decimal _montoMora;
        private decimal _montoPago;
        /// <summary>
        /// Starts at 1, the value of the "Efectivo" option that is offered when no payment methods
        /// load, and is replaced when a method is chosen at load time.
        /// </summary>
        private int _idFormaPago = 1;
        /// <summary>
        /// Null stands for the "Sin vincular a Tesorería física" option; clearing the select also
        /// sets it back to null.
        /// </summary>
        private long? _selectedCuentaId;
        private string _referenciaPago = "";
        private string _observaciones = "";
        
        private MudForm _form = null!;
        /// <summary>
        /// Kept up to date by MudForm through IsValidChanged, and it gates both the confirm button
        /// and Submit.
        /// </summary>
        private bool _isValid;

        private List<FormaPago> _formasPago = new();
        private List<CuentaBancariaDto> _cuentasBancarias = new();

        /// <summary>
        /// The title shows the icon followed by "Pagar Cuota #" and the installment number; the
        /// body and the buttons come from separate methods passed in as RenderFragments.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "TitleContent", (RenderFragment)(titulo =>
            {
                titulo.OpenComponent<MudText>(2);
                titulo.AddComponentParameter(3, "Typo", Typo.h6);
                titulo.AddComponentParameter(4, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.OpenComponent<MudIcon>(5);
                    texto.AddComponentParameter(6, "Icon", IconoPago);
                    texto.AddComponentParameter(7, "Class", "mr-2");
                    texto.CloseComponent();
                    texto.AddContent(8, " Pagar Cuota #");
                    texto.AddContent(9, Cuota.NumeroCuota);
                }));
                titulo.CloseComponent();
            }));
            builder.AddComponentParameter(10, "DialogContent", (RenderFragment)RenderContenido);
            builder.AddComponentParameter(11, "DialogActions", (RenderFragment)RenderAcciones);
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds IsValid in both directions so that validation changes trigger a re-render, which
        /// enables or disables the confirm button.
        /// </summary>
        private void RenderContenido(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudForm>(0);
            builder.AddComponentParameter(1, "IsValid", _isValid);
            builder.AddComponentParameter(2, "IsValidChanged", EventCallback.Factory.Create<bool>(this, valor => _isValid = valor));
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudGrid>(4);
                form.AddComponentParameter(5, "Spacing", 2);
                form.AddComponentParameter(6, "ChildContent", (RenderFragment)RenderCampos);
                form.CloseComponent();
            }));
            // Stores the MudForm instance once it has rendered.
            builder.AddComponentReferenceCapture(7, referencia => _form = (MudForm)referencia);
            builder.CloseComponent();
        }

        /// <summary>
        /// A read-only summary of the installment on a full-width row, followed by six inputs laid
        /// out by RenderItem, two per row from the sm breakpoint up.
        /// </summary>
        private void RenderCampos(RenderTreeBuilder builder)
        {
            // Resumen de la cuota
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(3);
                item.AddComponentParameter(4, "Elevation", 0);
                item.AddComponentParameter(5, "Class", "pa-3 mud-background-gray rounded");
                item.AddComponentParameter(6, "ChildContent", (RenderFragment)(papel =>
                {
                    papel.OpenComponent<MudGrid>(7);
                    papel.AddComponentParameter(8, "Spacing", 1);
                    papel.AddComponentParameter(9, "ChildContent", (RenderFragment)(grid =>
                    {
                        // "N2" formats with the current culture's separators and two decimals.
                        RenderDato(grid, "Capital:", Cuota.MontoCapitalProgramado.ToString("N2"), null);
                        RenderDato(grid, "Interés:", Cuota.MontoInteresProgramado.ToString("N2"), null);
                        // Only the scheduled total gets a color, so only this call passes a
                        // non-null colorMonto.
                        RenderDato(grid, "Cuota Programada:", Cuota.CuotaTotalProgramada.ToString("N2"), Color.Primary);
                    }));
                    papel.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            // Mora
            RenderItem(builder, 10, campo =>
            {
                campo.OpenComponent<MudNumericField<decimal>>(0);
                campo.AddComponentParameter(1, "Value", _montoMora);
                // Goes through OnMoraChanged instead of setting the field directly, so that the
                // total is recalculated.
                campo.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => OnMoraChanged(valor)));
                campo.AddComponentParameter(3, "Label", "Recargo por Mora (Opcional)");
                // Min keeps the late fee from going below zero in the numeric field.
                campo.AddComponentParameter(4, "Min", 0m);
                campo.AddComponentParameter(5, "Variant", Variant.Outlined);
                campo.AddComponentParameter(6, "HelperText", "Dejar en 0 si no hubo retraso");
                campo.CloseComponent();
            });

            // Total a pagar
            RenderItem(builder, 20, campo =>
            {
                campo.OpenComponent<MudNumericField<decimal>>(0);
                campo.AddComponentParameter(1, "Label", "Total a Pagar / Debitar");
                campo.AddComponentParameter(2, "Required", true);
                // Together with Required, this lets validation reject a zero total, and the button
                // and Submit also check that the total is positive.
                campo.AddComponentParameter(3, "Min", 0.01m);
                campo.AddComponentParameter(4, "Variant", Variant.Outlined);
                campo.AddComponentParameter(5, "HelperText", "Cuota + Mora (ajustable si es abono parcial)");
                campo.AddComponentParameter(6, "Value", _montoPago);
                // A manual change here holds only until the late fee is edited again, because
                // OnMoraChanged overwrites _montoPago.
                campo.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => _montoPago = valor));
                campo.CloseComponent();
            });

            // Forma de pago
            RenderItem(builder, 30, campo =>
            {
                campo.OpenComponent<MudSelect<int>>(0);
                campo.AddComponentParameter(1, "Label", "Forma de Pago");
                campo.AddComponentParameter(2, "Variant", Variant.Outlined);
                campo.AddComponentParameter(3, "Value", _idFormaPago);
                campo.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<int>(this, valor => _idFormaPago = valor));
                campo.AddComponentParameter(5, "ChildContent", (RenderFragment)(opciones =>
                {
                    // With an empty list, for example after a failed load, a single "Efectivo"
                    // option with value 1 is shown, which matches the field's starting value.
                    if (_formasPago.Any())
                    {
                        foreach (var fp in _formasPago)
                        {
                            // Every loop pass reuses sequence 6, the usual Blazor pattern for
                            // repeated content; the fallback branch uses 10 so the two branches
                            // stay distinct.
                            RenderOpcion(opciones, 6, fp.IdFormaPago, fp.Nombre);
                        }
                    }
                    else
                    {
                        RenderOpcion(opciones, 10, 1, "Efectivo");
                    }
                }));
                campo.CloseComponent();
            });

            // Cuenta bancaria
            RenderItem(builder, 40, campo =>
            {
                campo.OpenComponent<MudSelect<long?>>(0);
                campo.AddComponentParameter(1, "Label", "Cuenta Bancaria / Caja (Salida de Dinero)");
                campo.AddComponentParameter(2, "Variant", Variant.Outlined);
                campo.AddComponentParameter(3, "Clearable", true);
                campo.AddComponentParameter(4, "HelperText", "Cuenta física que paga");
                campo.AddComponentParameter(5, "Value", _selectedCuentaId);
                campo.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<long?>(this, valor => _selectedCuentaId = valor));
                campo.AddComponentParameter(7, "ChildContent", (RenderFragment)(opciones =>
                {
                    // The null option always comes first, so the payment can be recorded without
                    // picking a physical account.
                    RenderOpcion<long?>(opciones, 8, null, "-- Sin vincular a Tesorería física --");
                    foreach (var c in _cuentasBancarias)
                    {
                        // The label shows bank, account number, currency and computed balance, so
                        // the user can see funds before paying.
                        RenderOpcion<long?>(opciones, 12, c.IdCuenta, $"{c.Banco} - {c.NumeroCuenta} ({c.MonedaCodigo}) | Saldo: {c.SaldoCalculado.ToString("N2")}");
                    }
                }));
                campo.CloseComponent();
            });

            // Referencia
            RenderItem(builder, 50, campo =>
            {
                campo.OpenComponent<MudTextField<string>>(0);
                campo.AddComponentParameter(1, "Label", "N° Referencia / Transferencia");
                // Required, but already filled with a generated value at initialization, so the
                // form can be valid from the start.
                campo.AddComponentParameter(2, "Required", true);
                campo.AddComponentParameter(3, "Variant", Variant.Outlined);
                campo.AddComponentParameter(4, "Value", _referenciaPago);
                campo.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _referenciaPago = valor));
                campo.CloseComponent();
            });

            // Observaciones
            RenderItem(builder, 60, campo =>
            {
                campo.OpenComponent<MudTextField<string>>(0);
                campo.AddComponentParameter(1, "Label", "Observaciones / Notas");
                campo.AddComponentParameter(2, "Variant", Variant.Outlined);
                campo.AddComponentParameter(3, "Value", _observaciones);
                campo.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _observaciones = valor));
                campo.CloseComponent();
            });
        }

        /// <summary>
        /// The confirm button is disabled under the same condition that Submit checks again before
        /// closing.
        /// </summary>
        private void RenderAcciones(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(3, "Cancelar")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(4);
            builder.AddComponentParameter(5, "Color", Color.Primary);
            builder.AddComponentParameter(6, "Variant", Variant.Filled);
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            builder.AddComponentParameter(8, "Disabled", !_isValid || _montoPago <= 0);
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(texto => texto.AddContent(10, "Confirmar Pago")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each datum takes xs 4, so the three calls fill one row of the 12-column grid; the
        /// currency code, a space and the pre-formatted amount are written as the value.
        /// </summary>
        private void RenderDato(RenderTreeBuilder builder, string etiqueta, string monto, Color? colorMonto)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 4);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudText>(3);
                item.AddComponentParameter(4, "Typo", Typo.caption);
                item.AddComponentParameter(5, "Color", Color.Secondary);
                item.AddComponentParameter(6, "ChildContent", (RenderFragment)(texto => texto.AddContent(7, etiqueta)));
                item.CloseComponent();

                item.OpenComponent<MudText>(8);
                item.AddComponentParameter(9, "Typo", Typo.body2);
                item.AddComponentParameter(10, "Class", "fw-bold");
                // Color is set only when one is given, otherwise MudText keeps its default color.
                if (colorMonto.HasValue)
                {
                    item.AddComponentParameter(11, "Color", colorMonto.Value);
                }
                item.AddComponentParameter(12, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.AddContent(13, MonedaCodigo);
                    texto.AddContent(14, " ");
                    texto.AddContent(15, monto);
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses the sequence numbers secuencia through secuencia+3; callers leave gaps so that
        /// items rendered into the same builder do not collide.
        /// </summary>
        private static void RenderItem(RenderTreeBuilder builder, int secuencia, RenderFragment contenido)
        {
            builder.OpenComponent<MudItem>(secuencia);
            builder.AddComponentParameter(secuencia + 1, "xs", 12);
            builder.AddComponentParameter(secuencia + 2, "sm", 6);
            builder.AddComponentParameter(secuencia + 3, "ChildContent", contenido);
            builder.CloseComponent();
        }

        /// <summary>
        /// Like RenderItem, uses four consecutive sequence numbers from secuencia, including the
        /// one for the inner text.
        /// </summary>
        private static void RenderOpcion<T>(RenderTreeBuilder builder, int secuencia, T valor, string texto)
        {
            builder.OpenComponent<MudSelectItem<T>>(secuencia);
            builder.AddComponentParameter(secuencia + 1, "Value", valor);
            builder.AddComponentParameter(secuencia + 2, "ChildContent", (RenderFragment)(contenido => contenido.AddContent(secuencia + 3, texto)));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            if (Cuota != null)
            {
                // Scheduled total plus accumulated late fee minus amount already paid; for example
                // 500 + 20 - 120 = 400.
                decimal calculado = Cuota.CuotaTotalProgramada + Cuota.MontoMoraAcumulado - Cuota.TotalPagadoAcumulado;
                // When nothing remains, for example 500 + 20 - 520 = 0, the full scheduled total
                // of 500 is used instead.
                _montoCuotaPendiente = calculado > 0 ? calculado : Cuota.CuotaTotalProgramada;
                
                // The late fee always starts at 0, so the initial total equals the pending amount.
                _montoMora = 0m;
                _montoPago = _montoCuotaPendiente;
                
                // The tick count modulo 10000 adds a suffix from 0 to 9999, for example
                // "PAGO-CUOTA-3-4821" for installment 3.
                _referenciaPago = $"PAGO-CUOTA-{Cuota.NumeroCuota}-{DateTime.UtcNow.Ticks % 10000}";
            }

            try
            {
                if (FormaPagoService != null)
                {
                    // Only active methods are kept, sorted by their Orden value, so the option
                    // order follows that field.
                    var todasFormas = await FormaPagoService.ObtenerTodasAsync();
                    _formasPago = todasFormas
                        .Where(f => f.Estado)
                        .OrderBy(f => f.Orden)
                        .ToList();
                    
                    if (_formasPago.Any())
                    {
                        // Default choice: the first method whose name contains "Transf", ignoring
                        // case; failing that, one with "Móvil" or "Movil"; failing that, the first
                        // method by order.
                        var transf = _formasPago.FirstOrDefault(f => f.Nombre.Contains("Transf", StringComparison.OrdinalIgnoreCase));
                        var movil = _formasPago.FirstOrDefault(f => f.Nombre.Contains("Móvil", StringComparison.OrdinalIgnoreCase) || f.Nombre.Contains("Movil", StringComparison.OrdinalIgnoreCase));
                        var def = transf ?? movil ?? _formasPago.First();
                        _idFormaPago = def.IdFormaPago;
                    }
                }
            }
            catch
            {
                // Ignorar fallos silenciosamente
            }

            try
            {
                if (TesoreriaService != null)
                {
                    // The list is copied into _cuentasBancarias, which Submit later searches to
                    // translate the chosen account.
                    var cuentas = await TesoreriaService.ObtenerCuentasAsync(null, true);
                    _cuentasBancarias = cuentas.ToList();
                    
                    // Prefers the first account whose currency code matches MonedaCodigo exactly,
                    // and otherwise takes the first account, so a non-empty list always gets a
                    // preselected account.
                    var def = _cuentasBancarias.FirstOrDefault(c => c.MonedaCodigo == MonedaCodigo) ?? _cuentasBancarias.FirstOrDefault();
                    if (def != null)
                    {
                        _selectedCuentaId = def.IdCuenta;
                    }
                }
            }
            catch
            {
                // Ignorar fallos silenciosamente
            }
        }

        /// <summary>
        /// Rebuilds the total from the pending amount plus the new fee, rounded to two decimals;
        /// for example 400 + 15.50 gives 415.50.
        /// </summary>
        private void OnMoraChanged(decimal nuevaMora)
        {
            _montoMora = nuevaMora;
            _montoPago = Math.Round(_montoCuotaPendiente + _montoMora, 2);
        }

        /// <summary>
        /// Closes the dialog with a cancelled result and builds no request.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Does nothing when the form is invalid or the total is not positive, so the dialog stays
        /// open.
        /// </summary>
        private void Submit()
        {
            if (_isValid && _montoPago > 0)
            {
                // Stays 2 unless the selected physical account is found and has a positive
                // IdCuentaFinanciera, in which case that id replaces it.
                int idCuenta = 2;
                if (_selectedCuentaId.HasValue)
                {
                    var cuentaFisica = _cuentasBancarias.FirstOrDefault(x => x.IdCuenta == _selectedCuentaId.Value);
                    if (cuentaFisica != null && cuentaFisica.IdCuentaFinanciera > 0)
                    {
                        idCuenta = cuentaFisica.IdCuentaFinanciera;
                    }
                }

                // The selected physical account id is sent as well, separately from the financial
                // account id worked out above, and the payment date is the current UTC time.
                var resultado = new RegistrarPagoCuotaRequest(
                    Cuota.IdCuota,
                    _montoPago,
                    MonedaCodigo,
                    idCuenta,
                    _referenciaPago,
                    null,
                    _montoMora,
                    DateTime.UtcNow,
                    _observaciones,
                    _idFormaPago,
                    _selectedCuentaId
                );

                // The opener receives the request as the Ok result's data.
                MudDialog.Close(DialogResult.Ok(resultado));
            }
        }
    }
}
