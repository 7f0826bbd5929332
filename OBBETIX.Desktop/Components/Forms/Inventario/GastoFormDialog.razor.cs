/*
 * A Blazor dialog that creates or edits an operating expense and hands the result back to whoever
 * opened it. The UI is built by hand in a render tree, not Razor markup. OnInitializedAsync loads
 * the expense categories and fills the fields either from GastoToEdit or with defaults for a new
 * expense. An embedded movement component takes the payment entry and reports back through
 * callbacks, which store the captured data and its validity. CanSave combines those with the form
 * fields to enable the save button. Save packs everything into a GastoFormResult and closes the
 * dialog with it, while Cancel closes it as cancelled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.Desktop.Components.Common;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.Desktop.Services.Abastecimiento;
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.Desktop.Models.Finanzas;
using ZenvaRa.UI.Shared.Components.Licensing;
using ZenvaRa.Finanzas.Shared.DTOs;

namespace OBBETIX.Desktop.Components.Forms.Inventario;

public class GastoFormDialog : ComponentBase
{
    /// <summary>
    /// SVG markup strings, passed as-is to the Icon and AdornmentIcon parameters of the buttons and
    /// fields below.
    /// </summary>
    private const string IconoAgregarCategoria = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm5 11h-4v4h-2v-4H7v-2h4V7h2v4h4v2z\"/>";
    private const string IconoUsuario = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 4c1.93 0 3.5 1.57 3.5 3.5S13.93 13 12 13s-3.5-1.57-3.5-3.5S10.07 6 12 6zm0 14c-2.03 0-4.43-.82-6.14-2.88C7.55 15.8 9.68 15 12 15s4.45.8 6.14 2.12C16.43 19.18 14.03 20 12 20z\"/></g>";

    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IUserSessionService UserSession { get; set; } = default!;
    [Inject] private IAbastecimientoCrudService AbastecimientoCrudService { get; set; } = default!;
    [Inject] private ICategoriaGastoService CategoriaGastoService { get; set; } = default!;
    [Inject] private IFinanzasCrudService FinanzasCrudService { get; set; } = default!;

    /// <summary>
    /// Supplied by the dialog host that opened this component, and needed by both Save and Cancel
    /// to close the dialog.
    /// </summary>
    [CascadingParameter] IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] public GastoListadoDto? GastoToEdit { get; set; }
    /// <summary>
    /// Turns the form into petty-cash mode: new expenses start with the EFECTIVO payment method,
    /// and the movement component is limited to cash and leaves administrative mode.
    /// </summary>
    [Parameter] public bool SoloEfectivoCajaChica { get; set; } = false;

    private int IdGasto { get; set; }
    private DateTime Fecha { get; set; } = DateTime.Today;
    private decimal Monto { get; set; }
    private int IdCategoria { get; set; }
    private string FormaPago { get; set; } = string.Empty;
    private string Referencia { get; set; } = string.Empty;
    private string Concepto { get; set; } = string.Empty;
    /// <summary>
    /// A placeholder that OnInitializedAsync always replaces, first with the session user's name
    /// and then, when editing, with the stored user.
    /// </summary>
    private string Usuario { get; set; } = "Operador";
    /// <summary>
    /// Only seeds the movement component's starting currency through MonedaInicial. The currency
    /// actually saved comes from the captured movement.
    /// </summary>
    private string _monedaCodigoInicial = "USD";

    /// <summary>
    /// Set only by the movement component's OnMovimientoValido callback, and null until it first
    /// fires. Save does nothing while it is still null.
    /// </summary>
    private MovimientoFinancieroData? _movimientoCapturado;
    private bool _esMovimientoValido = false;

    /// <summary>
    /// Gates the save button. The movement must be reported valid and carry at least one payment,
    /// the concept and user must not be blank, and a category must be chosen. For example, a
    /// concept of only spaces keeps the button disabled.
    /// </summary>
    private bool CanSave => 
        _esMovimientoValido &&
        _movimientoCapturado?.Pagos.Any() == true &&
        !string.IsNullOrWhiteSpace(Concepto) && 
        !string.IsNullOrWhiteSpace(Usuario) && 
        IdCategoria > 0;

    private List<CategoriaGasto> _categoriasGasto = new();

    protected override async Task OnInitializedAsync()
    {
        // A default user name for when there is no session user. In edit mode the stored user
        // overwrites it a few lines further down.
        Usuario = UserSession.CurrentUser?.NombreCompleto ?? "Administrador del Sistema";

        // Categories must be loaded before the edit or new-expense branches, because both read
        // from this list.
        _categoriasGasto = await FinanzasCrudService.GetCategoriasGastosAsync();

        if (GastoToEdit is not null)
        {
            IdGasto = GastoToEdit.Id;
            Fecha = GastoToEdit.Fecha;
            Monto = GastoToEdit.Monto;
            IdCategoria = GastoToEdit.IdCategoria;
            
            // Fallback por nombre si no hay ID
            if (IdCategoria <= 0 && !string.IsNullOrWhiteSpace(GastoToEdit.Categoria))
            {
                // Recovers the id for records that carry only the category name, matching it
                // case-insensitively. If nothing matches, IdCategoria stays at or below zero and
                // CanSave remains false until the user picks one.
                var catCoincidente = _categoriasGasto.FirstOrDefault(c => c.Nombre.Equals(GastoToEdit.Categoria, StringComparison.OrdinalIgnoreCase));
                if (catCoincidente is not null) IdCategoria = catCoincidente.IdCategoria;
            }

            FormaPago = GastoToEdit.FormaPago;
            // Save stores a blank reference as "-", so it is mapped back to empty here. This keeps
            // the field from showing a literal dash when an expense is reopened.
            Referencia = GastoToEdit.Referencia == "-" ? string.Empty : GastoToEdit.Referencia;
            Concepto = GastoToEdit.Concepto;
            Usuario = GastoToEdit.Usuario;
            _monedaCodigoInicial = GastoToEdit.Moneda;
        }
        else
        {
            if (SoloEfectivoCajaChica)
            {
                FormaPago = "EFECTIVO";
            }

            if (_categoriasGasto.Any())
            {
                // New expenses preselect the first category so that CanSave is not blocked on an
                // empty choice. If the list is empty, IdCategoria stays 0 and saving remains
                // disabled.
                IdCategoria = _categoriasGasto.First().IdCategoria;
            }
        }
    }

    private void OnFechaChanged(DateTime? value)
    {
        // A cleared date picker sends null, which is ignored so that Fecha keeps its last value.
        if (value.HasValue)
        {
            Fecha = value.Value;
        }
    }

    private async Task AbrirModalCrearCategoriaAsync()
    {
        var options = new DialogOptions { MaxWidth = MaxWidth.ExtraSmall, FullWidth = true };
        var dialog = await DialogService.ShowAsync<Desktop.Components.Forms.Finanzas.CategoriaGastoDialog>("Nueva Categoría de Gasto", options);
        var result = await dialog.Result;

        if (result is not null && !result.Canceled && result.Data is CategoriaGasto nuevaCat)
        {
            // Reloads every category, inactive ones included, so the newly created one appears as
            // an option before it is selected. StateHasChanged then redraws the select with the
            // new list.
            _categoriasGasto = await CategoriaGastoService.ObtenerCategoriasAsync(soloActivas: false);
            IdCategoria = nuevaCat.IdCategoria;
            StateHasChanged();
        }
    }

    private void OnMontoChanged(decimal value)
    {
        // Clamps negative amounts to zero, so -5 becomes 0. The value flows back to the movement
        // component as MontoSugerido on the next render.
        Monto = value < 0 ? 0 : value;
    }

    private void OnMovimientoCapturado(MovimientoFinancieroData data)
    {
        _movimientoCapturado = data;

        // Sincronizamos el monto del encabezado con el total de la captura dinámica
        Monto = data.Monto;
    }

    private void OnValidezFinanzasChanged(bool esValido)
    {
        _esMovimientoValido = esValido;
    }

    private void Save()
    {
        if (_movimientoCapturado is null) return;

        // Recuperamos de forma defensiva las variables del pago principal capturado de forma dinámica:
        decimal tasaCambio = _movimientoCapturado.TasaCambio > 0 ? _movimientoCapturado.TasaCambio : 1.0m;
        string monedaCodigo = _movimientoCapturado.Moneda;
        decimal montoOriginal = _movimientoCapturado.Monto;
        decimal montoBase = _movimientoCapturado.MontoBase;

        // If the selected id is not in the loaded list, the record takes the name "General" while
        // keeping that id.
        var cat = _categoriasGasto.FirstOrDefault(c => c.IdCategoria == IdCategoria);
        string catNombre = cat?.Nombre ?? "General";

        // The amount, currency, payment method and reference all come from the captured movement,
        // not from the header fields. Blank references become "-", and the text fields are
        // trimmed. IdCompra and CategoriaCostoLanded are left at their null defaults.
        var result = new GastoFormResult(
            IdGasto: IdGasto,
            Fecha: Fecha,
            Monto: montoOriginal,
            Moneda: monedaCodigo,
            TasaCambio: tasaCambio,
            MontoBase: montoBase,
            IdCategoria: IdCategoria,
            Categoria: catNombre,
            FormaPago: _movimientoCapturado.FormaPagoNombre,
            Referencia: string.IsNullOrWhiteSpace(_movimientoCapturado.NumeroOperacion) ? "-" : _movimientoCapturado.NumeroOperacion.Trim(),
            Concepto: Concepto.Trim(),
            Usuario: Usuario.Trim(),
            Pagos: _movimientoCapturado.Pagos.ToList(),
            IdSesion: _movimientoCapturado.IdSesion
        );

        // Closes with an OK result carrying the record, which the opener reads from the dialog
        // result.
        MudDialog.Close(DialogResult.Ok(result));
    }

    private void Cancel() => MudDialog.Cancel();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Content and actions are passed as render fragments into the dialog's two slots.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "app-gasto-form-dialog");
        builder.AddComponentParameter(2, "DialogContent", (RenderFragment)BuildContenido);
        builder.AddComponentParameter(3, "DialogActions", (RenderFragment)BuildAcciones);
        builder.CloseComponent();
    }

    private void BuildContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 2);
        builder.AddComponentParameter(2, "Class", "gasto-form-dialog");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudText>(0);
            stack.AddComponentParameter(1, "Typo", Typo.subtitle1);
            stack.AddComponentParameter(2, "Class", "app-text-bold");
            // The title depends on the mode, checked in order: editing wins over petty cash, and
            // petty cash wins over the general title.
            stack.AddComponentParameter(3, "ChildContent", (RenderFragment)(titulo =>
                titulo.AddContent(0, GastoToEdit is not null
                    ? "Editar Gasto Operativo (Turno Abierto)"
                    : SoloEfectivoCajaChica
                        ? "Registrar Salida de Caja Chica (Efectivo)"
                        : "Registrar Gasto Operativo / Administrativo")));
            stack.CloseComponent();

            stack.OpenComponent<MudGrid>(4);
            stack.AddComponentParameter(5, "Spacing", 2);
            stack.AddComponentParameter(6, "ChildContent", (RenderFragment)(grid =>
            {
                // Date and category each take half a row from the small breakpoint up (6 of 12
                // columns). The other items take the full width.
                AgregarItem(grid, 0, 6, BuildFecha);
                AgregarItem(grid, 1, 6, BuildCategoria);
                AgregarItem(grid, 2, null, BuildConcepto);
                AgregarItem(grid, 3, null, BuildMovimiento);
                AgregarItem(grid, 4, null, BuildUsuario);
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private static void AgregarItem(RenderTreeBuilder builder, int indice, int? sm, RenderFragment contenido)
    {
        // Each item gets its own region keyed by its index, so the same inner sequence numbers 0
        // to 3 can be reused for every item without clashing in the render diff.
        builder.OpenRegion(indice);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        // When sm is null, the parameter is left out and only the full-width xs value applies.
        if (sm.HasValue)
        {
            builder.AddComponentParameter(2, "sm", sm.Value);
        }
        builder.AddComponentParameter(3, "ChildContent", contenido);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildFecha(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Margin", Margin.Dense);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Label", "Fecha");
        builder.AddComponentParameter(4, "Date", (DateTime?)Fecha);
        builder.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnFechaChanged));
        builder.AddComponentParameter(6, "DateFormat", "dd/MM/yyyy");
        // The date is locked while editing, so only new expenses can choose a date.
        builder.AddComponentParameter(7, "Disabled", GastoToEdit is not null);
        builder.AddComponentParameter(8, "Class", "app-datepicker");
        builder.CloseComponent();
    }

    private void BuildCategoria(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center gap-1");

        builder.OpenComponent<MudSelect<int>>(2);
        builder.AddComponentParameter(3, "Label", "Categoría de Gasto *");
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "Class", "flex-grow-1");
        builder.AddComponentParameter(7, "Value", IdCategoria);
        // The lambda writes the selection straight into IdCategoria, which is what CanSave and
        // Save read.
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int>(this, (int valor) => IdCategoria = valor));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(opciones =>
        {
            foreach (var item in _categoriasGasto)
            {
                opciones.OpenComponent<MudSelectItem<int>>(0);
                opciones.AddComponentParameter(1, "Value", item.IdCategoria);
                opciones.AddComponentParameter(2, "ChildContent", (RenderFragment)(texto =>
                {
                    texto.AddContent(0, item.Nombre);
                    texto.AddContent(1, " ");
                    // Each option shows the name followed by its fixed or variable tag, for
                    // example "Internet (Fijo)".
                    texto.AddContent(2, item.EsGastoFijo ? "(Fijo)" : "(Variable)");
                }));
                opciones.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTooltip>(10);
        builder.AddComponentParameter(11, "Text", "Crear nueva categoría");
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(0);
            tooltip.AddComponentParameter(1, "Icon", IconoAgregarCategoria);
            tooltip.AddComponentParameter(2, "Color", Color.Primary);
            tooltip.AddComponentParameter(3, "Size", Size.Medium);
            // Opens the create-category dialog. On success it reloads the list and selects the new
            // category.
            tooltip.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AbrirModalCrearCategoriaAsync));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildConcepto(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", "Concepto / Justificación del Gasto *");
        builder.AddComponentParameter(2, "Margin", Margin.Dense);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Placeholder", "Ej. Pago de servicio de internet, flete local de mercancía...");
        builder.AddComponentParameter(5, "Value", Concepto);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, (string valor) => Concepto = valor));
        builder.CloseComponent();
    }

    private void BuildMovimiento(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MovimientoFinancieroComponent>(0);
        // Marks the movement as an outgoing payment and sets GASTO as the originating module.
        builder.AddComponentParameter(1, "Tipo", "EGRESO");
        builder.AddComponentParameter(2, "MontoSugerido", Monto);
        builder.AddComponentParameter(3, "MontoSugeridoChanged", EventCallback.Factory.Create<decimal>(this, OnMontoChanged));
        builder.AddComponentParameter(4, "MontoSugeridoEditable", true);
        builder.AddComponentParameter(5, "ModuloOrigen", "GASTO");
        builder.AddComponentParameter(6, "ReferenciaOpcional", true);
        // IdGasto is 0 for a new expense and the existing id when editing.
        builder.AddComponentParameter(7, "ReferenciaId", IdGasto);
        builder.AddComponentParameter(8, "SoloEfectivo", SoloEfectivoCajaChica);
        // The cash-only and administrative flags are always the opposite of each other, both
        // driven by SoloEfectivoCajaChica.
        builder.AddComponentParameter(9, "ModoAdministrativo", !SoloEfectivoCajaChica);
        builder.AddComponentParameter(10, "DescripcionPredeterminada", Concepto);
        // These initial values come from OnInitializedAsync. In edit mode they restore the stored
        // payment method, currency and reference.
        builder.AddComponentParameter(11, "FormaPagoNombreInicial", FormaPago);
        builder.AddComponentParameter(12, "MonedaInicial", _monedaCodigoInicial);
        builder.AddComponentParameter(13, "NumeroOperacionInicial", Referencia);
        // The two callbacks are the only way captured payment data and validity reach this dialog,
        // and they feed CanSave.
        builder.AddComponentParameter(14, "OnMovimientoValido", EventCallback.Factory.Create<MovimientoFinancieroData>(this, OnMovimientoCapturado));
        builder.AddComponentParameter(15, "OnEstadoValidezChanged", EventCallback.Factory.Create<bool>(this, OnValidezFinanzasChanged));
        builder.CloseComponent();
    }

    private void BuildUsuario(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", "Usuario Responsable");
        builder.AddComponentParameter(2, "Value", Usuario);
        // Read-only, so the responsible user shown is always the session user or the stored user,
        // never something typed.
        builder.AddComponentParameter(3, "ReadOnly", true);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "Adornment", Adornment.Start);
        builder.AddComponentParameter(7, "AdornmentIcon", IconoUsuario);
        builder.AddComponentParameter(8, "AdornmentColor", Color.Primary);
        builder.CloseComponent();
    }

    private void BuildAcciones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(texto => texto.AddContent(0, "Cancelar")));
        builder.CloseComponent();

        // The save button is wrapped in the action guard component, and its ChildContent is set
        // with AddAttribute instead of AddComponentParameter.
        builder.OpenComponent<ZenvaRaActionGuard>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(guard =>
        {
            guard.OpenComponent<MudButton>(0);
            guard.AddComponentParameter(1, "Variant", Variant.Filled);
            guard.AddComponentParameter(2, "Color", Color.Primary);
            // CanSave is re-evaluated on every render, so the button turns on once the movement
            // callbacks and field edits trigger a redraw.
            guard.AddComponentParameter(3, "Disabled", !CanSave);
            guard.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            guard.AddComponentParameter(5, "ChildContent", (RenderFragment)(texto =>
                texto.AddContent(0, GastoToEdit is not null ? "Guardar Cambios" : "Guardar Gasto")));
            guard.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // ── Clase inmutable para pasar los datos del gasto ─────────────────────────
    public sealed record GastoFormResult(
        int IdGasto,
        DateTime Fecha,
        decimal Monto,
        string Moneda,
        decimal TasaCambio,
        decimal MontoBase,
        int IdCategoria,
        string Categoria,
        string FormaPago,
        string Referencia,
        string Concepto,
        string Usuario,
        List<MovimientoPagoItem>? Pagos = null,
        int? IdCompra = null,
        string? CategoriaCostoLanded = null,
        int? IdSesion = null
    );
}
