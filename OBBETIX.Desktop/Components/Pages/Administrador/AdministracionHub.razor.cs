/*
 * Chooses which administration tab the page shows, from the "tab" query value or, failing that,
 * from words in the current address, and maps each tab to the permission or module access it
 * needs. On first load with no tab value and no configuracion, paises or apariencia in the
 * address, it redirects to the first tab the user may open, replacing the history entry.
 * Initialization and every parameter update then run the same synchronization into _tabActiva, so
 * a changed query string selects a new tab without reloading the page.
 */
using System;
using Microsoft.AspNetCore.Components;
using OBBETIX.Desktop.Services.Seguridad;

namespace OBBETIX.Desktop.Components.Pages.Administrador;

[Route("/administracion")]
[Route("/admin")]
public partial class AdministracionHub
{
    public enum AdminTab
    {
        Gastos,
        Bancos,
        Socios,
        Capital,
        Nomina,
        Prestamos,
        Finanzas,
        Empresa,
        PosParametros,
        FormasPago,
        Monedas,
        Paises,
        Apariencia,
        Seguridad
    }

    /// <summary>
    /// Starts on Gastos and keeps its previous value whenever no tab can be derived from the query
    /// or the address.
    /// </summary>
    private AdminTab _tabActiva = AdminTab.Gastos;

    [SupplyParameterFromQuery(Name = "tab")]
    public string? TabQuery { get; set; }

    protected override void OnInitialized()
    {
        // Lowercased so the substring checks below match whatever the case of the address.
        var uri = Navigation.Uri.ToLowerInvariant();
        // Addresses naming configuracion, paises or apariencia are not redirected, so only a bare
        // hub address is sent to a permitted tab.
        if (string.IsNullOrWhiteSpace(TabQuery) && 
            !uri.Contains("configuracion") && 
            !uri.Contains("paises") && 
            !uri.Contains("apariencia"))
        {
            var tabPermitido = ObtenerPrimerTabPermitido();
            // When no tab is permitted, no redirect happens and the page keeps its current tab.
            if (!string.IsNullOrEmpty(tabPermitido))
            {
                Navigation.NavigateTo($"/administracion?tab={tabPermitido}", forceLoad: false, replace: true);
            }
        }
        SincronizarQueryString();
    }

    protected override void OnParametersSet()
    {
        SincronizarQueryString();
    }

    private bool TienePermisoParaTab(AdminTab tab) => TienePermisoParaTab(AuthService, tab);

    /// <summary>
    /// Static so access can be checked with any permission service. Gastos accepts its permission
    /// or FINANZAS module access, and Capital shares the SOCIOS module with Socios. Empresa,
    /// PosParametros, FormasPago, Paises and Apariencia share one view permission. Values outside
    /// the enum give false.
    /// </summary>
    public static bool TienePermisoParaTab(IAuthorizationPermissionService AuthService, AdminTab tab)
    {
        return tab switch
        {
            AdminTab.Gastos => AuthService.HasPermission("Finanzas.GastosAdmin.Ver") || AuthService.HasPermission("Finanzas.GastosAdmin.Ver") || AuthService.HasModuleAccess("FINANZAS"),
            AdminTab.Bancos => AuthService.HasModuleAccess("TESORERIA"),
            AdminTab.Socios => AuthService.HasModuleAccess("SOCIOS"),
            AdminTab.Capital => AuthService.HasModuleAccess("SOCIOS"),
            AdminTab.Nomina => AuthService.HasModuleAccess("NOMINA"),
            AdminTab.Prestamos => AuthService.HasModuleAccess("PRESTAMOS"),
            AdminTab.Finanzas => AuthService.HasModuleAccess("FINANZAS"),
            AdminTab.Empresa => AuthService.HasPermission("Admin.Configuracion.Ver"),
            AdminTab.PosParametros => AuthService.HasPermission("Admin.Configuracion.Ver"),
            AdminTab.FormasPago => AuthService.HasPermission("Admin.Configuracion.Ver"),
            AdminTab.Monedas => AuthService.HasPermission("Admin.Monedas.Gestionar"),
            AdminTab.Paises => AuthService.HasPermission("Admin.Configuracion.Ver"),
            AdminTab.Apariencia => AuthService.HasPermission("Admin.Configuracion.Ver"),
            AdminTab.Seguridad => AuthService.HasPermission("Admin.Usuarios.Gestionar") || AuthService.HasPermission("Admin.Roles.Gestionar"),
            _ => false
        };
    }

    private string? ObtenerPrimerTabPermitido()
    {
        // Order sets the redirect target and differs from the enum, with Finanzas checked third.
        // Each slug here maps back to the same tab in the synchronization switch.
        var tabs = new[]
        {
            (AdminTab.Gastos, "gastos"),
            (AdminTab.Bancos, "bancos"),
            (AdminTab.Finanzas, "finanzas"),
            (AdminTab.Socios, "socios"),
            (AdminTab.Capital, "capital"),
            (AdminTab.Nomina, "nomina"),
            (AdminTab.Prestamos, "prestamos"),
            (AdminTab.Empresa, "empresa"),
            (AdminTab.PosParametros, "pos"),
            (AdminTab.FormasPago, "formas-pago"),
            (AdminTab.Monedas, "monedas"),
            (AdminTab.Paises, "paises"),
            (AdminTab.Apariencia, "apariencia"),
            (AdminTab.Seguridad, "seguridad")
        };

        // Returns the slug of the first permitted entry. For a user whose only access is the
        // NOMINA module, that is "nomina".
        foreach (var dato in tabs)
        {
            if (TienePermisoParaTab(dato.Item1))
            {
                return dato.Item2;
            }
        }
        return null;
    }

    private void SincronizarQueryString()
    {
        // Lowercased so a value such as "Bancos" matches the lowercase aliases.
        var tab = TabQuery?.ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(tab))
        {
            // Without a query value the address itself is searched. Paises is tested before
            // apariencia and pos, so an address containing both paises and apariencia picks
            // Paises.
            var uri = Navigation.Uri.ToLowerInvariant();
            if (uri.Contains("paises")) tab = "paises";
            else if (uri.Contains("apariencia")) tab = "apariencia";
            else if (uri.Contains("configuracion-pos") || uri.Contains("configuracion/pos")) tab = "pos";
        }

        // Nothing could be derived, so the active tab stays as it is.
        if (string.IsNullOrWhiteSpace(tab)) return;

        // Each tab accepts several aliases, for example "sueldos" selects Nomina, and any
        // unrecognised text such as "xyz" falls back to Gastos.
        _tabActiva = tab switch
        {
            "gastos" or "egresos" => AdminTab.Gastos,
            "bancos" or "cuentas" or "tesoreria" => AdminTab.Bancos,
            "socios" or "directorio" => AdminTab.Socios,
            "capital" or "aportes" => AdminTab.Capital,
            "nomina" or "sueldos" or "empleados" => AdminTab.Nomina,
            "deudas" or "prestamos" or "creditos" => AdminTab.Prestamos,
            "balance" or "finanzas" or "libro-mayor" => AdminTab.Finanzas,
            "empresa" or "info-empresa" or "configuraciones" => AdminTab.Empresa,
            "parametros" or "pos" or "parametros-pos" or "pos-parametros" => AdminTab.PosParametros,
            "formaspago" or "formas-pago" or "pagos" => AdminTab.FormasPago,
            "moneda" or "monedas" or "tasas" => AdminTab.Monedas,
            "paises" or "catalogo-paises" or "pais" => AdminTab.Paises,
            "apariencia" or "temas" or "tema" => AdminTab.Apariencia,
                        "seguridad" or "usuarios" or "roles" => AdminTab.Seguridad,
                        _ => AdminTab.Gastos
                    };
    }

    private void VolverAlPos()
    {
        // Ordinary navigation that adds a history entry, unlike the replacing redirect made during
        // initialization.
        Navigation.NavigateTo("/inicio", forceLoad: false, replace: false);
    }
}
