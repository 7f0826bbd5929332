/*
 * Renders the edit dialog for one FormaPago (payment method) and returns the edited model to
 * whoever opened it. On start it loads the active treasury bank accounts once; they fill the
 * destination selector. While the dialog is open, each field writes straight into Model. Picking
 * an account also sets IdCuentaFinanciera and turns on RequiereReferencia. Save returns Model only
 * after the MudForm captured during rendering reports it is valid. When the FP is the system one,
 * EsEfectivo locks the name and account fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Ports;
using OBBETIX.StoreLogic.Entities.Finanzas;

namespace OBBETIX.Desktop.Components.Forms.Administrador
{
    public class FormaPagoFormDialog : ComponentBase
    {
        /// <summary>
        /// Passed as raw SVG markup to the Icon parameter of the MudIcon in the dialog title.
        /// </summary>
        private const string IconoFormaPago = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>";
        /// <summary>
        /// Passed as raw SVG markup to the MudIcon shown beside each bank account option.
        /// </summary>
        private const string IconoBanco = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"7\" width=\"3\" x=\"4\" y=\"10\"/><rect height=\"7\" width=\"3\" x=\"10.5\" y=\"10\"/><rect height=\"3\" width=\"20\" x=\"2\" y=\"19\"/><rect height=\"7\" width=\"3\" x=\"17\" y=\"10\"/><polygon points=\"12,1 2,6 2,8 22,8 22,6\"/></g></g>";

        /// <summary>
        /// Supplied by the MudBlazor dialog host. Cancel and SubmitAsync use it to end the dialog.
        /// </summary>
        [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
        /// <summary>
        /// The object being edited. The field callbacks in BuildRenderTree and
        /// OnCuentaBancariaChanged write into it directly. SubmitAsync returns this same instance.
        /// </summary>
        [Parameter] public FormaPago Model { get; set; } = new();

        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private ITesoreriaService TesoreriaService { get; set; } = null!;

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it stays null until the first render
        /// finishes.
        /// </summary>
        private MudForm? _form;
        /// <summary>
        /// Kept in sync by MudForm through IsValidChanged. SubmitAsync reads it right after
        /// Validate.
        /// </summary>
        private bool _isValid;
        /// <summary>
        /// Holds only active accounts. It stays empty if loading fails, and the selector then
        /// offers no options.
        /// </summary>
        private List<CuentaBancariaDto> _cuentasBancarias = new();
        /// <summary>
        /// The value shown by the MudSelect. It mirrors Model.IdCuentaBancaria.
        /// </summary>
        private long? _idCuentaBancariaSeleccionada;

        // IdCuentaFinanciera == 1 es la FP "Efectivo" del sistema: su cuenta
        // destino es la Caja del POS y el formulario no permite modificarla.
        private bool EsEfectivo => Model.IdCuentaFinanciera == 1;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The arguments are passed through as given. Inactive accounts are filtered out on
                // the next line.
                var cuentasBancariasAll = await TesoreriaService.ObtenerCuentasAsync(null, true);
                _cuentasBancarias = cuentasBancariasAll.Where(c => c.Activo).ToList();
            }
            catch
            {
                // Any failure leaves an empty list instead of propagating, so the dialog still
                // opens and the account can simply be left blank.
                _cuentasBancarias = new List<CuentaBancariaDto>();
            }

            // Seeds the selector from the model, so editing an existing FP shows its saved
            // account.
            _idCuentaBancariaSeleccionada = Model.IdCuentaBancaria;
        }

        /// <summary>
        /// Called by the MudSelect whenever the user picks or clears an account. It keeps the
        /// selector state and the model in step.
        /// </summary>
        private void OnCuentaBancariaChanged(long? idCuenta)
        {
            _idCuentaBancariaSeleccionada = idCuenta;
            Model.IdCuentaBancaria = idCuenta;

            if (idCuenta.HasValue)
            {
                // The lookup is only in the loaded list. An id that is not in the list changes
                // IdCuentaBancaria but leaves IdCuentaFinanciera untouched.
                var cuenta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == idCuenta.Value);
                if (cuenta != null)
                {
                    // Uses the account's own financial account id when it is positive; otherwise
                    // it falls back to 2. For example, an account with IdCuentaFinanciera 7 gives
                    // 7, and one with 0 gives 2.
                    Model.IdCuentaFinanciera = cuenta.IdCuentaFinanciera > 0 ? cuenta.IdCuentaFinanciera : 2;

                    // RequiereReferencia is only ever switched on here. Clearing the account later
                    // does not switch it back off.
                    if (!Model.RequiereReferencia)
                    {
                        Model.RequiereReferencia = true; // Forzar a que el usuario vea el campo N° Confirmación
                    }
                }
            }
            else
            {
                // Clearing the selection also clears the financial account.
                Model.IdCuentaFinanciera = null;
            }
        }

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// Closes the dialog with an Ok result only when validation passes. Otherwise the dialog
        /// stays open and the field errors are shown.
        /// </summary>
        private async Task SubmitAsync()
        {
            // Validate triggers the IsValidChanged callback. That is what updates _isValid before
            // the check below.
            await _form!.Validate();
            if (_isValid)
            {
                MudDialog.Close(DialogResult.Ok(Model));
            }
        }

        /// <summary>
        /// Builds the dialog by hand with RenderTreeBuilder. The sequence numbers are fixed
        /// constants in source order, which Blazor's diffing relies on. Each nested RenderFragment
        /// lambda gets its own builder for that child content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);

            builder.AddAttribute(1, "TitleContent", (RenderFragment)(titulo =>
            {
                titulo.OpenComponent<MudText>(2);
                titulo.AddComponentParameter(3, "Typo", Typo.h6);
                titulo.AddAttribute(4, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.OpenComponent<MudIcon>(5);
                    texto.AddComponentParameter(6, "Icon", IconoFormaPago);
                    texto.AddComponentParameter(7, "Class", "mr-2");
                    texto.CloseComponent();
                    // An IdFormaPago of 0 is treated as a new record and changes the title.
                    texto.AddContent(9, Model.IdFormaPago == 0 ? "Nueva Forma de Pago" : "Editar Forma de Pago");
                }));
                titulo.CloseComponent();
            }));

            builder.AddAttribute(10, "DialogContent", (RenderFragment)(contenido =>
            {
                // The notice appears only for the system FP. EsEfectivo is re-evaluated on every
                // render, so it follows changes to IdCuentaFinanciera.
                if (EsEfectivo)
                {
                    contenido.OpenComponent<MudAlert>(11);
                    contenido.AddComponentParameter(12, "Severity", Severity.Info);
                    contenido.AddComponentParameter(13, "Variant", Variant.Filled);
                    contenido.AddComponentParameter(14, "Class", "mb-3");
                    contenido.AddAttribute(15, "ChildContent", (RenderFragment)(aviso =>
                    {
                        aviso.AddMarkupContent(16, "La forma de pago <b>EFECTIVO</b> es del sistema: su cuenta destino es Caja y no puede modificarse ni eliminarse.");
                    }));
                    contenido.CloseComponent();
                }

                contenido.OpenComponent<MudForm>(18);
                // Two-way binding of form validity. The callback below stores MudForm's verdict in
                // _isValid.
                contenido.AddComponentParameter(19, "IsValid", _isValid);
                contenido.AddComponentParameter(20, "IsValidChanged", EventCallback.Factory.Create<bool>(this, valor => _isValid = valor));
                contenido.AddAttribute(21, "ChildContent", (RenderFragment)(formulario =>
                {
                    formulario.OpenComponent<MudStack>(22);
                    formulario.AddComponentParameter(23, "Spacing", 3);
                    formulario.AddAttribute(24, "ChildContent", (RenderFragment)(campos =>
                    {
                        campos.OpenComponent<MudTextField<string>>(25);
                        campos.AddComponentParameter(26, "Label", "Nombre de la Forma de Pago");
                        // Disabled for the system FP. The order and the two checkboxes stay
                        // editable.
                        campos.AddComponentParameter(27, "Disabled", EsEfectivo);
                        campos.AddComponentParameter(28, "Required", true);
                        campos.AddComponentParameter(29, "RequiredError", "El nombre es obligatorio");
                        // Typing is limited to 50 characters. Required makes an empty name fail
                        // Validate in SubmitAsync.
                        campos.AddComponentParameter(30, "MaxLength", 50);
                        campos.AddComponentParameter(31, "Variant", Variant.Outlined);
                        campos.AddComponentParameter(32, "Margin", Margin.Dense);
                        campos.AddComponentParameter(33, "Placeholder", "Ej. Transferencia Banesco, Pago Móvil, Zelle...");
                        campos.AddComponentParameter(34, "Value", Model.Nombre);
                        campos.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => Model.Nombre = valor));
                        campos.CloseComponent();

                        campos.OpenComponent<MudSelect<long?>>(37);
                        campos.AddComponentParameter(38, "Label", "Cuenta Bancaria Destino (Módulo Tesorería)");
                        campos.AddComponentParameter(39, "Value", _idCuentaBancariaSeleccionada);
                        // The select routes changes through OnCuentaBancariaChanged rather than a
                        // plain setter, so the financial account and reference flag update too.
                        campos.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<long?>(this, OnCuentaBancariaChanged));
                        campos.AddComponentParameter(41, "Disabled", EsEfectivo);
                        // Clearable lets the user return to null, which the helper text describes
                        // as processing through the POS cash drawer.
                        campos.AddComponentParameter(42, "Clearable", true);
                        campos.AddComponentParameter(43, "Variant", Variant.Outlined);
                        campos.AddComponentParameter(44, "Margin", Margin.Dense);
                        campos.AddComponentParameter(45, "HelperText", "Si se selecciona, los cobros ingresan automáticamente a la cuenta bancaria en Tesorería. Si se deja vacío, se procesa como Efectivo/Caja POS.");
                        campos.AddComponentParameter(46, "AnchorOrigin", Origin.BottomCenter);
                        campos.AddComponentParameter(47, "TransformOrigin", Origin.TopCenter);
                        campos.AddAttribute(48, "ChildContent", (RenderFragment)(opciones =>
                        {
                            foreach (var cuenta in _cuentasBancarias)
                            {
                                // Typed long? so that the Value parameter exactly matches
                                // MudSelectItem<long?> and the select's own value type. The
                                // foreach variable is fresh on each pass, so each item lambda
                                // keeps its own cuenta.
                                long? valorCuenta = cuenta.IdCuenta;
                                opciones.OpenComponent<MudSelectItem<long?>>(49);
                                opciones.AddComponentParameter(50, "Value", valorCuenta);
                                opciones.AddAttribute(51, "ChildContent", (RenderFragment)(item =>
                                {
                                    // Each option shows the icon, the bank in bold with the
                                    // account number and currency code, and the holder in a chip
                                    // pushed to the right.
                                    item.OpenElement(52, "div");
                                    item.AddAttribute(53, "class", "d-flex align-center gap-2");

                                    item.OpenComponent<MudIcon>(54);
                                    item.AddComponentParameter(55, "Icon", IconoBanco);
                                    item.AddComponentParameter(56, "Size", Size.Small);
                                    item.AddComponentParameter(57, "Color", Color.Primary);
                                    item.CloseComponent();

                                    item.OpenElement(59, "span");
                                    item.OpenElement(60, "strong");
                                    item.AddContent(61, cuenta.Banco);
                                    item.CloseElement();
                                    item.AddContent(62, " - ");
                                    item.AddContent(63, cuenta.NumeroCuenta);
                                    item.AddContent(64, " (");
                                    item.AddContent(65, cuenta.MonedaCodigo);
                                    item.AddContent(66, ")");
                                    item.CloseElement();

                                    item.OpenComponent<MudChip<string>>(68);
                                    item.AddComponentParameter(69, "Size", (Size?)Size.Small);
                                    item.AddComponentParameter(70, "Color", (Color?)Color.Info);
                                    item.AddComponentParameter(71, "Variant", (Variant?)Variant.Text);
                                    item.AddComponentParameter(72, "Class", "ml-auto");
                                    item.AddAttribute(73, "ChildContent", (RenderFragment)(chip =>
                                    {
                                        chip.AddContent(74, cuenta.Titular);
                                    }));
                                    item.CloseComponent();

                                    item.CloseElement();
                                }));
                                opciones.CloseComponent();
                            }
                        }));
                        campos.CloseComponent();

                        campos.OpenComponent<MudNumericField<int>>(76);
                        campos.AddComponentParameter(77, "Label", "Orden de Visualización (Prioridad)");
                        // Min 0 blocks negative values. By the helper text, a lower number places
                        // the FP earlier in the menus.
                        campos.AddComponentParameter(78, "Min", 0);
                        campos.AddComponentParameter(79, "HelperText", "Determina la posición en los menús desplegables (1 = primero)");
                        campos.AddComponentParameter(80, "Variant", Variant.Outlined);
                        campos.AddComponentParameter(81, "Margin", Margin.Dense);
                        campos.AddComponentParameter(82, "Value", Model.Orden);
                        campos.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<int>(this, valor => Model.Orden = valor));
                        campos.CloseComponent();

                        // Also switched on automatically when an account is chosen. The user can
                        // still untick it afterwards.
                        campos.OpenComponent<MudCheckBox<bool>>(85);
                        campos.AddComponentParameter(86, "Label", "Habilitar campo de N° de Operación / Referencia (Opcional en pagos)");
                        campos.AddComponentParameter(87, "Color", Color.Primary);
                        campos.AddComponentParameter(88, "Value", Model.RequiereReferencia);
                        campos.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<bool>(this, valor => Model.RequiereReferencia = valor));
                        campos.CloseComponent();

                        campos.OpenComponent<MudCheckBox<bool>>(91);
                        campos.AddComponentParameter(92, "Label", "Estado Activo");
                        campos.AddComponentParameter(93, "Color", Color.Success);
                        campos.AddComponentParameter(94, "Value", Model.Estado);
                        campos.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<bool>(this, valor => Model.Estado = valor));
                        campos.CloseComponent();
                    }));
                    formulario.CloseComponent();
                }));
                // Captures the MudForm instance so SubmitAsync can call Validate. It is added
                // after the form's attributes, as the builder requires.
                contenido.AddComponentReferenceCapture(96, referencia => _form = (MudForm)referencia);
                contenido.CloseComponent();
            }));

            // Cancel dismisses the dialog without a result. Guardar goes through SubmitAsync's
            // validation.
            builder.AddAttribute(97, "DialogActions", (RenderFragment)(acciones =>
            {
                acciones.OpenComponent<MudButton>(98);
                acciones.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                acciones.AddAttribute(100, "ChildContent", (RenderFragment)(texto => texto.AddContent(101, "Cancelar")));
                acciones.CloseComponent();

                acciones.OpenComponent<MudButton>(103);
                acciones.AddComponentParameter(104, "Color", Color.Primary);
                acciones.AddComponentParameter(105, "Variant", Variant.Filled);
                acciones.AddComponentParameter(106, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
                acciones.AddAttribute(107, "ChildContent", (RenderFragment)(texto => texto.AddContent(108, "Guardar")));
                acciones.CloseComponent();
            }));

            builder.CloseComponent();
        }
    }
}
