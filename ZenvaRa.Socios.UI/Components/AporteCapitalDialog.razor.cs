/*
 * Holds the state of a MudBlazor dialog for entering or editing a partner's capital contribution.
 * On start it copies an existing contribution into private fields. It then loads active currencies
 * and treasury accounts through services resolved on demand, falling back to a fixed two-currency
 * list when no currency comes back. Changing the contribution type or the account rewrites the
 * destination ledger account, currency and description together, so those handlers depend on the
 * loaded account list. Submit packs the fields into a RegistrarAporteCapitalDto and closes the
 * dialog with it as the Ok result, while Cancel closes without a result.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using ZenvaRa.Socios.Shared.DTOs;
using ZenvaRa.Socios.Shared.Enums;
using ZenvaRa.Moneda.Shared.DTOs;
using ZenvaRa.Moneda.Shared.Services;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Socios.UI.Components;

/// <summary>
/// Dialogo para el registro o edición de aportes de capital de socios.
/// Implementa el código contable de acumulación patrimonial sin exponer cuentas técnicas al usuario.
/// </summary>
public partial class AporteCapitalDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;

    [Parameter] public AporteCapitalDto? AporteEditar { get; set; }
    [Parameter] public IReadOnlyList<SocioDto> SociosDisponibles { get; set; } = new List<SocioDto>();

    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IServiceProvider ServiceProvider { get; set; } = default!;

    private List<MonedaDto> _monedasDisponibles = new();
    private List<CuentaBancariaDto> _cuentasBancarias = new();

    private long? _idSocio;
    /// <summary>
    /// Banco is the default type, which makes catalog loading preselect a bank account for new
    /// contributions.
    /// </summary>
    private TipoAporteCapital _tipoAporte = TipoAporteCapital.Banco;
    private decimal _monto = 0;
    private string _moneda = "USD";
    /// <summary>
    /// Ledger account that receives the contribution: the handlers set 1 for cash, 3 for fixed
    /// assets, the chosen account's own IdCuentaFinanciera, or 2 when no better value exists.
    /// </summary>
    private int _idCuentaDestino = 2;
    private string _numeroActa = "";
    private long? _idCuentaBancariaSeleccionada;
    private string? _descripcionBien;

    private MudForm _form = default!;
    private bool _isValid;

    /// <summary>
    /// Currency is locked only for bank contributions with a selected account, because
    /// OnCuentaBancariaChanged copies that account's currency.
    /// </summary>
    private bool _monedaBloqueada => _tipoAporte == TipoAporteCapital.Banco && _idCuentaBancariaSeleccionada.HasValue;

    protected override async Task OnInitializedAsync()
    {
        if (AporteEditar != null)
        {
            _idSocio = AporteEditar.IdSocio;
            _tipoAporte = AporteEditar.TipoAporte;
            _monto = AporteEditar.Monto;
            _moneda = AporteEditar.MonedaCodigo;
            _idCuentaDestino = AporteEditar.IdCuentaFinancieraDestino;
            _idCuentaBancariaSeleccionada = AporteEditar.IdCuentaBancariaDestino;
            // "S/R" is the placeholder Submit sends when no minutes number is given, so it is
            // turned back into empty text here and is not shown as a real number when editing.
            _numeroActa = string.IsNullOrWhiteSpace(AporteEditar.NumeroActaAsamblea) || AporteEditar.NumeroActaAsamblea == "S/R" ? "" : AporteEditar.NumeroActaAsamblea;
            _descripcionBien = AporteEditar.DescripcionBienEspecie;
        }

        // Catalogs load after the edit values are copied, and the AporteEditar checks inside them
        // skip the defaults, so an edited contribution keeps its currency and account.
        await CargarCatalogosAsync();
    }

    private async Task CargarCatalogosAsync()
    {
        try
        {
            // 1. Monedas disponibles en el sistema (contexto real de divisas activas)
            var monedaSvc = ServiceProvider.GetService<IMonedaCrudService>();
            // GetService returns null when the service is not registered, and the dialog then goes
            // on with the fallback currencies.
            if (monedaSvc is not null)
            {
                var todasMonedas = await monedaSvc.ObtenerAsync();
                if (todasMonedas.Any())
                {
                    // Only currencies with Estado true are kept. If all are inactive, the list
                    // stays empty and the fallback below replaces it.
                    _monedasDisponibles = todasMonedas.Where(m => m.Estado).ToList();

                    // Moneda por defecto (si no se está editando): Moneda Base
                    if (AporteEditar is null)
                    {
                        // For example, with active currencies VES (not base) and USD (base), USD
                        // is chosen. With no base currency, the first active one is chosen.
                        var base_ = _monedasDisponibles.FirstOrDefault(m => m.EsMonedaBase)
                                    ?? _monedasDisponibles.FirstOrDefault();
                        if (base_ is not null) _moneda = base_.Codigo;
                    }
                }
            }
        }
        catch { }

        // Fallback de seguridad si el servicio no retorna nada
        if (!_monedasDisponibles.Any())
        {
            // Also reached when the service throws, because the catch above swallows the error and
            // leaves the list empty.
            _monedasDisponibles = new List<MonedaDto>
            {
                new() { Codigo = "USD", Nombre = "Dólar Estadounidense", Simbolo = "$", EsMonedaBase = true, Estado = true },
                new() { Codigo = "VES", Nombre = "Bolívar Digital", Simbolo = "Bs.", EsMonedaBase = false, Estado = true }
            };
        }

        try
        {
            // 2. Cuentas bancarias y cuenta Caja Universal Efectivo
            var tesoreriaService = ServiceProvider.GetService<ITesoreriaService>();
            // The cash account is ensured before accounts are listed, so it can appear in the list
            // and be matched by the cash lookups.
            if (tesoreriaService is not null)
            {
                // Asegurar la existencia de la cuenta contable/bancaria única de caja
                await tesoreriaService.ObtenerOAsegurarCuentaEfectivoEmpresaAsync();

                // Cargar todas las cuentas activas de Tesorería
                var cuentas = await tesoreriaService.ObtenerCuentasAsync(soloActivas: true);
                _cuentasBancarias = cuentas.ToList();

                // Preselección inteligente inicial
                if (AporteEditar is null && _cuentasBancarias.Any())
                {
                    if (_tipoAporte == TipoAporteCapital.Banco)
                    {
                        var primerBanco = _cuentasBancarias.Where(c => c.TipoCuenta != Tesoreria.Shared.Enums.TipoCuentaBancaria.FondoFijo).ToList();
                        // Goes through OnCuentaBancariaChanged so the ledger account, currency and
                        // description all follow the first account that is not FondoFijo.
                        if (primerBanco.Any()) OnCuentaBancariaChanged(primerBanco.First().IdCuenta);
                    }
                    else if (_tipoAporte == TipoAporteCapital.Efectivo)
                    {
                        // An account counts as cash if it is FondoFijo or its bank name contains
                        // "Efectivo" or "Caja", ignoring case; the same test appears in
                        // OnTipoAporteChanged and Submit. Only the id is set here, not the
                        // currency.
                        var cuentaCaja = _cuentasBancarias.FirstOrDefault(c => c.TipoCuenta == Tesoreria.Shared.Enums.TipoCuentaBancaria.FondoFijo || c.Banco.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || c.Banco.Contains("Caja", StringComparison.OrdinalIgnoreCase));
                        if (cuentaCaja != null) _idCuentaBancariaSeleccionada = cuentaCaja.IdCuenta;
                    }
                }
            }
        }
        catch { }
    }

    private void OnTipoAporteChanged(TipoAporteCapital nuevoTipo)
    {
        _tipoAporte = nuevoTipo;
        if (nuevoTipo == TipoAporteCapital.Efectivo)
        {
            _idCuentaDestino = 1; // Caja General
            // Clears the description that a bank selection may have filled in.
            _descripcionBien = null;

            // Pre-asignar cuenta de Caja Universal Efectivo si existe
            var cuentaCaja = _cuentasBancarias.FirstOrDefault(c => c.TipoCuenta == Tesoreria.Shared.Enums.TipoCuentaBancaria.FondoFijo || c.Banco.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || c.Banco.Contains("Caja", StringComparison.OrdinalIgnoreCase));
            if (cuentaCaja != null)
            {
                _idCuentaBancariaSeleccionada = cuentaCaja.IdCuenta;
                if (!string.IsNullOrWhiteSpace(cuentaCaja.MonedaCodigo)) _moneda = cuentaCaja.MonedaCodigo;
            }
        }
        else if (nuevoTipo == TipoAporteCapital.Banco)
        {
            var bancosDisponibles = _cuentasBancarias.Where(c => c.TipoCuenta != Tesoreria.Shared.Enums.TipoCuentaBancaria.FondoFijo).ToList();
            // Keeps the current account if it is a non-FondoFijo account and re-runs the handler
            // to restore its values. Otherwise it picks the first bank account, then any account
            // including FondoFijo, and with no accounts it only sets ledger 2.
            if (_idCuentaBancariaSeleccionada.HasValue && bancosDisponibles.Any(c => c.IdCuenta == _idCuentaBancariaSeleccionada.Value))
            {
                OnCuentaBancariaChanged(_idCuentaBancariaSeleccionada.Value);
            }
            else if (bancosDisponibles.Any())
            {
                OnCuentaBancariaChanged(bancosDisponibles.First().IdCuenta);
            }
            else if (_cuentasBancarias.Any())
            {
                OnCuentaBancariaChanged(_cuentasBancarias.First().IdCuenta);
            }
            else
            {
                _idCuentaDestino = 2; // Banco Remoto por defecto
            }
        }
        else if (nuevoTipo == TipoAporteCapital.EspecieActivoFijo)
        {
            _idCuentaDestino = 3; // Activos Fijos
            // An empty string rather than null gives the asset description field a blank starting
            // value.
            _descripcionBien = string.Empty;
            // Clearing the account also unlocks the currency, since _monedaBloqueada needs a
            // selected account.
            _idCuentaBancariaSeleccionada = null;
        }
    }

    private void OnCuentaBancariaChanged(long? idCuenta)
    {
        _idCuentaBancariaSeleccionada = idCuenta;
        if (idCuenta.HasValue)
        {
            var cuenta = _cuentasBancarias.FirstOrDefault(c => c.IdCuenta == idCuenta.Value);
            if (cuenta != null)
            {
                // Accounts without a positive IdCuentaFinanciera fall back to ledger 2; for
                // example, IdCuentaFinanciera 0 gives 2 and 7 gives 7.
                _idCuentaDestino = cuenta.IdCuentaFinanciera > 0 ? cuenta.IdCuentaFinanciera : 2;
                if (!string.IsNullOrWhiteSpace(cuenta.MonedaCodigo))
                {
                    _moneda = cuenta.MonedaCodigo;
                }
                // Overwritten on every account change, so text entered before picking an account
                // is replaced.
                _descripcionBien = $"Depósito en {cuenta.Banco} ({cuenta.NumeroCuenta})";
            }
        }
    }

    private void Cancel() => MudDialog.Cancel();

    private void Submit()
    {
        // Without a valid form and a partner id above zero, nothing happens and the dialog stays
        // open.
        if (_isValid && _idSocio.HasValue && _idSocio.Value > 0)
        {
            long? idCuentaBancariaDestino = null;
            if (_tipoAporte == TipoAporteCapital.Banco)
            {
                idCuentaBancariaDestino = _idCuentaBancariaSeleccionada;
            }
            else if (_tipoAporte == TipoAporteCapital.Efectivo)
            {
                var cuentaCaja = _cuentasBancarias.FirstOrDefault(c => c.TipoCuenta == Tesoreria.Shared.Enums.TipoCuentaBancaria.FondoFijo || c.Banco.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || c.Banco.Contains("Caja", StringComparison.OrdinalIgnoreCase));
                // For cash, an explicit selection wins over the first cash-like account.
                // Fixed-asset contributions send no bank account.
                idCuentaBancariaDestino = _idCuentaBancariaSeleccionada ?? cuentaCaja?.IdCuenta;
            }

            var comando = new RegistrarAporteCapitalDto(
                IdSocio: _idSocio.Value,
                TipoAporte: _tipoAporte,
                Monto: _monto,
                MonedaCodigo: _moneda,
                IdCuentaFinancieraDestino: _idCuentaDestino,
                NumeroActaAsamblea: string.IsNullOrWhiteSpace(_numeroActa) ? "S/R" : _numeroActa.Trim(),
                DescripcionBienEspecie: _descripcionBien,
                ValorTasacionBien: _tipoAporte == TipoAporteCapital.EspecieActivoFijo ? _monto : null,
                Fecha: null,
                IdCuentaBancariaDestino: idCuentaBancariaDestino
            );

            MudDialog.Close(DialogResult.Ok(comando));
        }
    }
}
