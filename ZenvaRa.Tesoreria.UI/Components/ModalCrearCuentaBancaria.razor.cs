/*
 * Builds a MudBlazor dialog in code, without Razor markup, that collects the details of a bank
 * account or wallet and closes with either a creation DTO or an update DTO. BuildRenderTree hands
 * MudDialog three render fragments: the title, a form holding a grid of inputs, and the Cancel and
 * Save buttons. Each input writes straight into a private field through its ValueChanged callback.
 * On initialization the active currencies load first; then, when an existing Cuenta is passed, its
 * values overwrite the defaults and the dialog works in edit mode. Submit repeats the Save
 * button's enabling check and returns the trimmed values through the cascaded dialog instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Services;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Enums;

namespace ZenvaRa.Tesoreria.UI.Components;

public class ModalCrearCuentaBancaria : ComponentBase
{
    /// <summary>
    /// Inline SVG markup passed as the MudIcon Icon parameter, shown before the title text.
    /// </summary>
    private const string IconoBanco = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"7\" width=\"3\" x=\"4\" y=\"10\"/><rect height=\"7\" width=\"3\" x=\"10.5\" y=\"10\"/><rect height=\"3\" width=\"20\" x=\"2\" y=\"19\"/><rect height=\"7\" width=\"3\" x=\"17\" y=\"10\"/><polygon points=\"12,1 2,6 2,8 22,8 22,6\"/></g></g>";

    /// <summary>
    /// Options for the account-type select, shown in this order; each tuple pairs the enum value
    /// stored in _tipoCuenta with its visible label.
    /// </summary>
    private static readonly (TipoCuentaBancaria Valor, string Texto)[] TiposCuenta =
    {
        (TipoCuentaBancaria.Corriente, "Cuenta Corriente"),
        (TipoCuentaBancaria.Ahorros, "Cuenta de Ahorros"),
        (TipoCuentaBancaria.BilleteraDigital, "Billetera Digital / Fintech"),
        (TipoCuentaBancaria.PasarelaPago, "Pasarela de Pago"),
        (TipoCuentaBancaria.PuntoDeVenta, "Punto de Venta (POS)"),
        (TipoCuentaBancaria.FondoFijo, "Caja General / Efectivo Empresa (Bóveda)")
    };

    /// <summary>
    /// Supplied by the surrounding MudDialog host; Cancel and Submit close the dialog through it,
    /// so the component only works when shown as a dialog.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// When set, the dialog edits this account: its values are copied into the fields on
    /// initialization, and Submit produces an update DTO instead of a creation DTO.
    /// </summary>
    [Parameter]
    public CuentaBancariaDto? Cuenta { get; set; }

    /// <summary>
    /// The provider is injected rather than the currency service, so a missing registration can be
    /// detected with GetService and handled with the fallback list.
    /// </summary>
    [Inject]
    private IServiceProvider ServiceProvider { get; set; } = null!;

    /// <summary>
    /// Captured when MudForm renders; _isValid is kept in sync by the form's IsValidChanged
    /// callback and gates both the Save button and Submit.
    /// </summary>
    private MudForm? _form;
    private bool _isValid;

    /// <summary>
    /// Options of the currency select, filled by CargarMonedasAsync with active currencies or with
    /// the two fallback entries.
    /// </summary>
    private List<MonedaDto> _monedasDisponibles = new();
    
    private string _banco = "";
    private TipoCuentaBancaria _tipoCuenta = TipoCuentaBancaria.Corriente;
    private string _numeroCuenta = "";
    private string _titular = "";
    /// <summary>
    /// Initial currency code; it is replaced by the chosen default currency when the service
    /// returns data, and by the edited account's code in edit mode.
    /// </summary>
    private string _monedaCodigo = "USD";
    /// <summary>
    /// The overdraft values and the financial-account id have no input in this form; they keep
    /// these defaults on creation, or take the edited account's values when Cuenta is set.
    /// </summary>
    private bool _permiteSobregiro;
    private decimal _limiteSobregiro;
    private int _idCuentaFinanciera = 2;

    /// <summary>
    /// Edit mode depends only on whether Cuenta was supplied, not on any field value.
    /// </summary>
    private bool EsEdicion => Cuenta is not null;

    /// <summary>
    /// Sequence numbers here and in the helpers are fixed literals so the renderer can match
    /// elements between renders; each fragment restarts at 0 inside its own builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "TitleContent", (RenderFragment)RenderTitulo);
        builder.AddComponentParameter(2, "DialogContent", (RenderFragment)RenderContenido);
        builder.AddComponentParameter(3, "DialogActions", (RenderFragment)RenderAcciones);
        builder.CloseComponent();
    }

    private void RenderTitulo(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(contenido =>
        {
            contenido.OpenComponent<MudIcon>(0);
            contenido.AddComponentParameter(1, "Icon", IconoBanco);
            contenido.AddComponentParameter(2, "Class", "mr-2");
            contenido.CloseComponent();
            contenido.AddContent(3, EsEdicion ? "Editar Cuenta Bancaria" : "Registrar Cuenta Bancaria o Billetera");
        }));
        builder.CloseComponent();
    }

    private void RenderContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.body2);
        builder.AddComponentParameter(2, "Color", Color.Secondary);
        builder.AddComponentParameter(3, "Class", "mb-3");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(contenido =>
            contenido.AddContent(0, "Registre los datos de las cuentas bancarias o billeteras de su negocio (ej. Mercantil, Banesco, Provincial) para conciliar y recibir aportes o pagos.")));
        builder.CloseComponent();

        // The form's validity comes from the Required text fields and currency select inside it
        // and flows back through IsValidChanged.
        builder.OpenComponent<MudForm>(5);
        builder.AddComponentParameter(6, "IsValid", _isValid);
        builder.AddComponentParameter(7, "IsValidChanged", EventCallback.Factory.Create<bool>(this, valor => _isValid = valor));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)RenderCuadricula);
        builder.AddComponentReferenceCapture(9, referencia => _form = (MudForm)referencia);
        builder.CloseComponent();
    }

    private void RenderCuadricula(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
        {
            // With xs 12, each item takes the full width on narrow screens; from the sm breakpoint
            // the 7/5 pairs share one row, and the titular item stays full width because its sm is
            // null.
            RenderItem(grid, 0, 12, 7, item => RenderCampoTexto(item,
                "Banco o Entidad Financiera",
                "Ej. Banesco, Banco Mercantil, Provincial, Zinli",
                _banco,
                EventCallback.Factory.Create<string>(this, valor => _banco = valor)));

            RenderItem(grid, 1, 12, 5, RenderSelectorTipo);

            RenderItem(grid, 2, 12, 7, item => RenderCampoTexto(item,
                "Número de Cuenta / Identificador",
                "Ej. 0134-XXXX-XX-XXXXXXXXXX o correo de billetera",
                _numeroCuenta,
                EventCallback.Factory.Create<string>(this, valor => _numeroCuenta = valor)));

            RenderItem(grid, 3, 12, 5, RenderSelectorMoneda);

            RenderItem(grid, 4, 12, null, item => RenderCampoTexto(item,
                "Nombre del Titular",
                "Nombre de la empresa o titular de la cuenta",
                _titular,
                EventCallback.Factory.Create<string>(this, valor => _titular = valor)));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each call is wrapped in its own region, so the inner sequence numbers 0 to 3 can repeat
    /// across items without clashing; callers must give each item a distinct region number. The sm
    /// parameter is added only when a value is given.
    /// </summary>
    private static void RenderItem(RenderTreeBuilder builder, int region, int xs, int? sm, RenderFragment contenido)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", xs);
        if (sm.HasValue)
        {
            builder.AddComponentParameter(2, "sm", sm.Value);
        }
        builder.AddComponentParameter(3, "ChildContent", contenido);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Every text field is Required and Outlined; the value is pushed in one way, and edits come
    /// back only through alCambiar, which updates the matching field.
    /// </summary>
    private static void RenderCampoTexto(RenderTreeBuilder builder, string etiqueta, string placeholder, string valor, EventCallback<string> alCambiar)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", etiqueta);
        builder.AddComponentParameter(2, "Placeholder", placeholder);
        builder.AddComponentParameter(3, "Required", true);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Value", valor);
        builder.AddComponentParameter(6, "ValueChanged", alCambiar);
        builder.CloseComponent();
    }

    private void RenderSelectorTipo(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<TipoCuentaBancaria>>(0);
        builder.AddComponentParameter(1, "Label", "Tipo de Cuenta");
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Value", _tipoCuenta);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<TipoCuentaBancaria>(this, valor => _tipoCuenta = valor));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(opciones =>
        {
            foreach (var tipo in TiposCuenta)
            {
                opciones.OpenComponent<MudSelectItem<TipoCuentaBancaria>>(0);
                opciones.AddComponentParameter(1, "Value", tipo.Valor);
                opciones.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, tipo.Texto)));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderSelectorMoneda(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Label", "Moneda de la Cuenta");
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Value", _monedaCodigo);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => _monedaCodigo = valor));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(opciones =>
        {
            // Options are rebuilt from the current list on each render; a base currency gets a
            // star marker, e.g. "USD - Dólar Estadounidense ($) ★ Base".
            foreach (var m in _monedasDisponibles)
            {
                opciones.OpenComponent<MudSelectItem<string>>(0);
                opciones.AddComponentParameter(1, "Value", m.Codigo);
                opciones.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto =>
                    texto.AddContent(0, $"{m.Codigo} - {m.Nombre} ({m.Simbolo}) {(m.EsMonedaBase ? "★ Base" : "")}")));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(3);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        // Mirrors the guard in Submit: the button is disabled while the form is invalid or while
        // the bank name or account number is empty or whitespace only.
        builder.AddComponentParameter(7, "Disabled", !_isValid || string.IsNullOrWhiteSpace(_banco) || string.IsNullOrWhiteSpace(_numeroCuenta));
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, EsEdicion ? "Guardar Cambios" : "Guardar Cuenta")));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Currencies load before the account values are copied so that, in edit mode, the
        // account's own currency code overrides the default picked during loading.
        await CargarMonedasAsync();

        if (Cuenta is not null)
        {
            _banco = Cuenta.Banco;
            _tipoCuenta = Cuenta.TipoCuenta;
            _numeroCuenta = Cuenta.NumeroCuenta;
            _titular = Cuenta.Titular;
            _monedaCodigo = Cuenta.MonedaCodigo;
            _permiteSobregiro = Cuenta.PermiteSobregiro;
            _limiteSobregiro = Cuenta.LimiteSobregiro;
            _idCuentaFinanciera = Cuenta.IdCuentaFinanciera;
        }
    }

    private async Task CargarMonedasAsync()
    {
        try
        {
            // GetService returns null when no IMonedaCrudService is registered, and that case
            // falls through to the fallback list.
            var monedaService = ServiceProvider.GetService<IMonedaCrudService>();
            if (monedaService is not null)
            {
                var list = await monedaService.ObtenerAsync();
                // Only a non-empty result is used. Inactive currencies are dropped; if all of them
                // are inactive, the select stays empty, the fallback is skipped and the current
                // code is kept.
                if (list.Any())
                {
                    _monedasDisponibles = list.Where(m => m.Estado).ToList();
                    // Prefers the base currency, then the first active one; e.g. active EUR and
                    // USD with USD marked as base selects USD, and with no base EUR is selected.
                    var defaultCurrency = _monedasDisponibles.FirstOrDefault(m => m.EsMonedaBase) ?? _monedasDisponibles.FirstOrDefault();
                    if (defaultCurrency is not null)
                    {
                        _monedaCodigo = defaultCurrency.Codigo;
                    }
                    return;
                }
            }
        }
        catch
        {
            // Fail silent and fallback to standard currencies
        }

        // Reached when the service is missing, returns an empty list or throws; _monedaCodigo
        // keeps its current value, which matches the first entry when it is still unchanged.
        _monedasDisponibles = new List<MonedaDto>
        {
            new() { Codigo = "USD", Nombre = "Dólar Estadounidense", Simbolo = "$", EsMonedaBase = true, Estado = true },
            new() { Codigo = "VES", Nombre = "Bolívar Digital", Simbolo = "Bs.", EsMonedaBase = false, Estado = true }
        };
    }

    /// <summary>
    /// Closes the dialog with a canceled result, so the caller receives no DTO.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    private void Submit()
    {
        // Same condition as the Save button's Disabled state, so Submit never closes the dialog
        // with values the button would reject; otherwise it does nothing.
        if (_isValid && !string.IsNullOrWhiteSpace(_banco) && !string.IsNullOrWhiteSpace(_numeroCuenta))
        {
            if (EsEdicion)
            {
                // The update DTO always marks the account active and carries no company id or
                // financial-account id.
                var dto = new ActualizarCuentaBancariaDto(
                    Banco: _banco.Trim(),
                    TipoCuenta: _tipoCuenta,
                    NumeroCuenta: _numeroCuenta.Trim(),
                    Titular: _titular.Trim(),
                    PermiteSobregiro: _permiteSobregiro,
                    LimiteSobregiro: _limiteSobregiro,
                    Activo: true,
                    MonedaCodigo: _monedaCodigo.Trim().ToUpperInvariant());
                
                MudDialog.Close(DialogResult.Ok(dto));
            }
            else
            {
                // Creation leaves IdEmpresa null and sends _idCuentaFinanciera as held. The
                // currency code is trimmed and upper-cased, so " usd " becomes "USD".
                var dto = new CrearCuentaBancariaDto(
                    IdEmpresa: null,
                    Banco: _banco.Trim(),
                    TipoCuenta: _tipoCuenta,
                    NumeroCuenta: _numeroCuenta.Trim(),
                    Titular: _titular.Trim(),
                    MonedaCodigo: _monedaCodigo.Trim().ToUpperInvariant(),
                    PermiteSobregiro: _permiteSobregiro,
                    LimiteSobregiro: _limiteSobregiro,
                    IdCuentaFinanciera: _idCuentaFinanciera);

                MudDialog.Close(DialogResult.Ok(dto));
            }
        }
    }
}
