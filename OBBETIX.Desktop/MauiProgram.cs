/*
 * Builds the desktop host. It sets the process culture, loads an optional JSON settings file and
 * registers the UI, store and module services. All EF Core contexts are pointed at one SQLite file
 * under the user's local application data folder. After Build, a single startup scope runs in a
 * fixed order: it deletes leftover database files, initializes the store database, migrates each
 * module context, and seeds a base currency and a fixed-asset category when they are missing. It
 * then syncs partner contributions and permissions, loads the theme, printer and currency caches,
 * and restores the saved session. Last, it hands the root service provider to the ticket printer
 * and returns the app.
 */
using OBBETIX.Desktop.Services.Abastecimiento;
using OBBETIX.Desktop.Services.Caja;
using OBBETIX.Desktop.Services.Catalogo;
using OBBETIX.Desktop.Services.Configuracion;
using OBBETIX.Desktop.Services.Finanzas;
using ZenvaRa.Finanzas.Data;
using ZenvaRa.Finanzas.Shared;
using OBBETIX.Desktop.Services.Hardware;
using OBBETIX.Desktop.Services.Licencia;
using OBBETIX.Desktop.Services.Notifications;
using ZenvaRa.Networking;
using ZenvaRa.Networking.Handlers;
using ZenvaRa.Networking.Models;
using OBBETIX.Desktop.Services.Comercial;
using OBBETIX.Desktop.Services.Compras;
using OBBETIX.Desktop.Services.Export;
using OBBETIX.Desktop.Components.Pages.Administrador.Configuraciones.State;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Services.Reportes;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.Desktop.Services.Seguridad.Providers;
using OBBETIX.Desktop.Services.Inventario;
using OBBETIX.Desktop.Services.Storage;
using OBBETIX.Desktop.Services.State;
using OBBETIX.Desktop.Services.Terceros;
using OBBETIX.Desktop.Services.Theme;
using OBBETIX.Desktop.Services.UI;
using OBBETIX.StoreLogic.Data;
using OBBETIX.StoreLogic.Data.Initialization;
using ZenvaRa.Licensing;
using ZenvaRa.Moneda.Data;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Empresa.Shared;
using ZenvaRa.Terceros.Shared;
using ZenvaRa.Catalogo.Shared;
using ZenvaRa.Inventario.Shared;
using ZenvaRa.Caja.Shared;
using ZenvaRa.Rbac.Shared;
using ZenvaRa.Auditoria.Data;
using ZenvaRa.Auditoria.Shared;
using ZenvaRa.Auditoria.UI;
using ZenvaRa.Impuestos.Data;
using ZenvaRa.Impuestos.Shared;
using ZenvaRa.Impuestos.UI;
using ZenvaRa.Tesoreria.Data;
using ZenvaRa.Tesoreria.Shared;
using ZenvaRa.Tesoreria.UI;
using ZenvaRa.ActivosFijos.Data;
using ZenvaRa.ActivosFijos.Shared;
using ZenvaRa.ActivosFijos.UI;
using ZenvaRa.Prestamos.Data;
using ZenvaRa.Prestamos.Shared;
using ZenvaRa.Prestamos.UI;
using ZenvaRa.Socios.Data;
using ZenvaRa.Socios.Shared;
using ZenvaRa.Socios.UI;
using ZenvaRa.Nomina.Data;
using ZenvaRa.Nomina.Shared;
using ZenvaRa.Nomina.UI;
using ZenvaRa.Compras.Data;
using ZenvaRa.Compras.Shared;
using ZenvaRa.Compras.UI;
using ZenvaRa.Ventas.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor.Services;
using System.Buffers.Text;
using System.Globalization;
using System.Security.Claims;
using System.Text;
using ZenvaRa.Data.Core;

namespace OBBETIX.Desktop;

public static class MauiProgram
{
    /// <summary>
    /// Moneda base sembrada por defecto cuando el catalogo de monedas esta vacio.
    /// </summary>
    private const string MonedaBaseCodigo = "USD";
    /// <summary>
    /// The name and symbol are read only by the base-currency seed at startup. The seed also fixes
    /// the exchange rate at 1.0 and the decimals at 2, because the base currency converts to
    /// itself.
    /// </summary>
    private const string MonedaBaseNombre = "Dólar estadounidense";
    private const string MonedaBaseSimbolo = "$";

    /// <summary>
    /// Every service registration must come before builder.Build. The startup work after Build runs
    /// inside one service scope, so scoped contexts and services resolved there share instances and
    /// are disposed together when the scope ends.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        // Registra el proveedor de codificaciones legacy (Windows-1252, CP437, Latin-1…).
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        // Fija la cultura en-US como default del thread y la UI
        // (formato de numeros, moneda y fechas).
        var cultura = new System.Globalization.CultureInfo("en-US");
        // These defaults apply to threads that have not set their own culture. For example,
        // decimal text such as "1.50" parses with the dot as separator, whatever the operating
        // system's regional settings are.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultura;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultura;

        var builder = MauiApp.CreateBuilder();

        // Carga el appsettings.json del Desktop si existe.
        var configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");
        // When the file is absent, nothing is added and configuration comes only from the
        // builder's default sources. With reloadOnChange, later edits to the file are picked up by
        // IConfiguration while the app runs.
        if (File.Exists(configPath))
        {
            builder.Configuration.AddJsonFile(configPath, optional: true, reloadOnChange: true);
        }

        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias that markup uses as the font family name. The
                // first is the font file name among the app's resources.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });
        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddMudServices();

        // Configuración de la ruta absoluta para la base de datos (SQLite)
        // Usamos LocalApplicationData para que siempre tenga permisos de escritura en TODOS los PCs (evita crasheos en C:\Program Files)
        var folderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ObbetixPOS_Data");

        // CreateDirectory does nothing when the folder already exists. It must run before any
        // context opens the database, because SQLite can create the file but not a missing folder.
        Directory.CreateDirectory(folderPath);

        // The same path feeds StoreDbContext, every module data registration below, and the store
        // initializer after Build, so all data lives in one file.
        var dbPath = Path.Combine(folderPath, "ObbetixLocal.db");

        // StoreDbContext keeps EF Core's default migrations history table. Each module context
        // below names its own history table, so each context only sees the migrations it applied
        // itself, even though they share the file.
        builder.Services.AddDbContext<StoreDbContext>(options =>
            options.UseSqlite($"Data Source={dbPath}"));

        builder.Services.AddScoped<IInventarioCrudService, InventarioCrudService>();
        builder.Services.AddScoped<IProductoSearchService, ProductoSearchService>();

        builder.Services.AddScoped<ISeguridadCrudService, SeguridadCrudService>();
        builder.Services.AddScoped<IUserSessionService, UserSessionService>();
        builder.Services.AddScoped<IAuthorizationPermissionService, AuthorizationPermissionService>();
        builder.Services.AddScoped<IComercialCrudService, ComercialCrudService>();
        builder.Services.AddScoped<StoreLogic.Services.Comercial.IVentaService, StoreLogic.Services.Comercial.VentaService>();

        builder.Services.AddScoped<IAbastecimientoCrudService, AbastecimientoCrudService>();
        builder.Services.AddScoped<StoreLogic.Services.Abastecimiento.ICompraService, StoreLogic.Services.Abastecimiento.CompraService>();
        builder.Services.AddScoped<StoreLogic.Services.Abastecimiento.ILandedCostCalculatorService, StoreLogic.Services.Abastecimiento.LandedCostCalculatorService>();

        builder.Services.AddScoped<IFinanzasCrudService, FinanzasCrudService>();
        builder.Services.AddScoped<ICategoriaGastoService, CategoriaGastoService>();
        builder.Services.AddScoped<IGastosPosService, GastosPosService>();
        builder.Services.AddScoped<IGastosAdminService, GastosAdminService>();
        builder.Services.AddScoped<StoreLogic.Services.Finanzas.IMovimientoFinancieroService, StoreLogic.Services.Finanzas.MovimientoFinancieroService>();
        builder.Services.AddScoped<IExcelExportService, ExcelExportService>();
        builder.Services.AddScoped<IBarcodeScannerService, BarcodeScannerService>();
        builder.Services.AddScoped<IReporteDiarioService, ReporteDiarioService>();
        builder.Services.AddScoped<IDashboardService, DashboardService>();
        // This forwards a second interface to the instance already resolved for IDashboardService.
        // Within one scope, both interfaces return the same object. It requires DashboardService
        // to implement the StoreLogic interface; otherwise the registration does not compile.
        builder.Services.AddScoped<StoreLogic.Services.Reportes.IDashboardService>(sp =>
            sp.GetRequiredService<IDashboardService>());

        // Impresion y Hardware (se usan tanto en POS como en Administrador)
        builder.Services.AddSingleton<IBarcodePrintingService, BarcodePrintingService>();
        builder.Services.AddSingleton<ISaleTicketService, SaleTicketService>();
        builder.Services.AddScoped<IPrinterConfigurationService, PrinterConfigurationService>();

        // Empresa / identidad documental
        builder.Services.AddScoped<IEmpresaService, EmpresaService>();

        // Estado de UI del modulo Configuraciones.
        builder.Services.AddScoped<IConfiguracionStateService, ConfiguracionStateService>();
        // Service del tema visual: singleton porque la preferencia es del
        // dispositivo, no por usuario.
        builder.Services.AddSingleton<IThemeService, ThemeService>();
        builder.Services.AddSingleton<IAppNotificationService, AppNotificationService>();
        builder.Services.AddSingleton<IAppStateStore, AppStateStore>();
        builder.Services.AddSingleton<ICurrencyStateService, CurrencyStateService>();
        // The listener is not a separate object. It is the ICurrencyStateService singleton cast to
        // the listener port, so refresh notifications reach the same instance the UI reads. If
        // CurrencyStateService stopped implementing the port, the cast would throw
        // InvalidCastException when the listener is first resolved.
        builder.Services.AddSingleton<ZenvaRa.Moneda.Shared.Ports.IMonedaBaseRefreshListener>(
            sp => (ZenvaRa.Moneda.Shared.Ports.IMonedaBaseRefreshListener)sp.GetRequiredService<ICurrencyStateService>());
        // LoadingService: estado global de spinner para pantallas con carga
        // diferida. Singleton — un solo spinner visible a la vez en el desktop.
        builder.Services.AddSingleton<ILoadingService, LoadingService>();

        // ---- Core compartido ----
        builder.Services.AddZenvaRaDataCore();

        // ---- Networking y licencias ----
        builder.Services.AddZenvaRaNetworking(builder.Configuration);
        builder.Services.AddZenvaRaLicensing();
        // Resolved after Build, when the initializer runs first in the startup scope with the
        // database path.
        builder.Services.AddScoped<IStoreDbInitializer, StoreDbInitializer>();

        // ---- Finanzas ----
        builder.Services.AddFinanzasData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Finanzas")));
        builder.Services.AddFinanzas();
        // Adds the store's gateway into the Finanzas module, on top of the services AddFinanzas
        // registered.
        builder.Services.AddScoped<StoreLogic.Services.Finanzas.IFinanzasModuleGateway, StoreLogic.Services.Finanzas.FinanzasModuleGateway>();

        // ---- Moneda ----
        builder.Services.AddMonedaData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Moneda")));

        // ---- Empresa ----
        builder.Services.AddEmpresa();
        // The same pattern repeats for Terceros, Catalogo, Inventario, Caja, RBAC and Compras. The
        // module registers its services, then the store supplies the implementation of the
        // module's repository port. The container returns the last registration for a
        // single-service request, so this implementation wins even if the module registered its
        // own.
        builder.Services.AddScoped<ZenvaRa.Empresa.Shared.Ports.IEmpresaRepository, StoreEmpresaRepository>();

        // ---- Terceros ----
        builder.Services.AddTerceros();
        builder.Services.AddScoped<ZenvaRa.Terceros.Shared.Ports.ITercerosRepository, StoreTercerosRepository>();

        // ---- Catalogo ----
        builder.Services.AddCatalogo();
        builder.Services.AddScoped<ZenvaRa.Catalogo.Shared.Ports.ICatalogoRepository, StoreCatalogoRepository>();

        // ---- Inventario ----
        builder.Services.AddInventario();
        builder.Services.AddScoped<ZenvaRa.Inventario.Shared.Ports.IInventarioRepository, StoreInventarioRepository>();

        // ---- Caja ----
        builder.Services.AddCaja();
        // The Caja module depends on four store-side ports: its repository and three providers,
        // for the operator, the expected cash total and the cash movements.
        builder.Services.AddScoped<ZenvaRa.Caja.Shared.Ports.ICajaRepository, StoreCajaRepository>();
        builder.Services.AddScoped<ZenvaRa.Caja.Shared.Ports.IOperadorCajaProvider, OperadorCajaProvider>();
        builder.Services.AddScoped<ZenvaRa.Caja.Shared.Ports.ITotalEsperadoCajaProvider, TotalEsperadoCajaProvider>();
        builder.Services.AddScoped<ZenvaRa.Caja.Shared.Ports.IMovimientosCajaProvider, StoreMovimientosCajaProvider>();

        // ---- RBAC ----
        builder.Services.AddRbac();
        // The six IModuloPermisosProvider registrations that follow are all kept. Resolving
        // IEnumerable of that port yields all six in registration order, while a single resolution
        // would return only the last one.
        builder.Services.AddScoped<ZenvaRa.Rbac.Shared.Ports.IRbacRepository, StoreRbacRepository>();
        // Proveedores de permisos por modulo (catalogo estatico consumido por el sincronizador).
        builder.Services.AddSingleton<ZenvaRa.Rbac.Shared.Ports.IModuloPermisosProvider, InventarioPermissionsProvider>();
        builder.Services.AddSingleton<ZenvaRa.Rbac.Shared.Ports.IModuloPermisosProvider, ComprasPermissionsProvider>();
        builder.Services.AddSingleton<ZenvaRa.Rbac.Shared.Ports.IModuloPermisosProvider, VentasPermissionsProvider>();
        builder.Services.AddSingleton<ZenvaRa.Rbac.Shared.Ports.IModuloPermisosProvider, CajaPermissionsProvider>();
        builder.Services.AddSingleton<ZenvaRa.Rbac.Shared.Ports.IModuloPermisosProvider, ReportesPermissionsProvider>();
        builder.Services.AddSingleton<ZenvaRa.Rbac.Shared.Ports.IModuloPermisosProvider, AdministradorPermissionsProvider>();

        // Adds the Moneda module services; its data context was registered earlier with its own
        // history table.
        builder.Services.AddMoneda();

        // ---- Auditoria ----
        builder.Services.AddAuditoriaData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Auditoria")));
        // The context accessor is registered before AddAuditoria and AddAuditoriaUI in the same
        // container, so it is available to the audit services they add.
        builder.Services.AddScoped<ZenvaRa.Auditoria.Shared.Ports.IAuditoriaContextAccessor, AuditoriaContextAccessor>();
        builder.Services.AddAuditoria();
        builder.Services.AddAuditoriaUI();

        // ---- Impuestos ----
        builder.Services.AddImpuestosData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Impuestos")));
        builder.Services.AddImpuestos();
        builder.Services.AddImpuestosUI();

        // The Tesoreria module follows the same three-step pattern of data, services and UI, with
        // its own history table in the shared file.
        builder.Services.AddTesoreriaData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Tesoreria")));
        builder.Services.AddTesoreria();
        builder.Services.AddTesoreriaUI();

        // ---- Activos Fijos ----
        builder.Services.AddActivosFijosData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_ActivosFijos")));
        builder.Services.AddActivosFijos();
        builder.Services.AddActivosFijosUI();

        // ---- Préstamos ----
        builder.Services.AddPrestamosData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Prestamos")));
        builder.Services.AddPrestamos();
        builder.Services.AddPrestamosUI();

        // ---- Socios ----
        builder.Services.AddSociosData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Socios"))
            .ConfigureWarnings(w => w.Ignore(
                Microsoft.EntityFrameworkCore.Diagnostics.RelationalEventId.PendingModelChangesWarning)));
        // Unlike most modules, the Socios options suppress PendingModelChangesWarning. This stops
        // EF Core's check for model changes missing from a migration from interrupting
        // MigrateAsync at startup. The same option is set for Nomina below.
        builder.Services.AddSocios();
        builder.Services.AddSociosUI();

        // ---- Nómina ----
        builder.Services.AddNominaData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Nomina"))
            .ConfigureWarnings(w => w.Ignore(
                Microsoft.EntityFrameworkCore.Diagnostics.RelationalEventId.PendingModelChangesWarning)));
        builder.Services.AddNomina();
        builder.Services.AddNominaUI();

        // ---- Compras ----
        builder.Services.AddComprasData(options => options.UseSqlite($"Data Source={dbPath}", x => x.MigrationsHistoryTable("__EFMigrationsHistory_Compras")));
        // The store's repository for the Compras port is registered before the module services,
        // which receive it through the factory that follows AddCompras.
        builder.Services.AddScoped<ZenvaRa.Compras.Shared.Ports.IComprasRepository, StoreComprasRepository>();
        builder.Services.AddCompras();
        // Las compras de OBBETIX se asientan en Finanzas por el CompraService del store (StoreComprasRepository);
        // el servicio del modulo va sin IMovimientoFinancieroService para no asentarlas dos veces.
        builder.Services.AddScoped<ZenvaRa.Compras.Shared.Services.IComprasService>(sp => new ZenvaRa.Compras.Shared.Services.ComprasService(
            sp.GetRequiredService<ZenvaRa.Compras.Shared.Ports.IComprasRepository>(), sp.GetRequiredService<ZenvaRa.Compras.Shared.Services.ILandedCostCalculator>()));
        // The IComprasService factory above is registered after AddCompras. Resolving the service
        // therefore returns the two-argument instance built there, not any registration AddCompras
        // made.
        builder.Services.AddComprasUI();

        // ---- Auditoría: el interceptor de AddAuditoriaData se añade a cada contexto de módulo ----
        void AuditarContexto<TContext>() where TContext : DbContext =>
            builder.Services.ConfigureDbContext<TContext>((sp, options) => options.AddInterceptors(
                sp.GetRequiredService<ZenvaRa.Auditoria.Data.Interceptors.AuditoriaSaveChangesInterceptor>()));
        // For each listed context, ConfigureDbContext adds the audit interceptor to that context's
        // options, resolved from the provider when the context is created. GetRequiredService
        // throws at that moment if the interceptor is not registered. StoreDbContext and
        // AuditoriaDbContext are not in the list, so this function gives them no interceptor.
        AuditarContexto<ZenvaRa.Finanzas.Data.FinanzasDbContext>();
        AuditarContexto<ZenvaRa.Moneda.Data.MonedaDbContext>();
        AuditarContexto<ZenvaRa.Impuestos.Data.ImpuestosDbContext>();
        AuditarContexto<ZenvaRa.Tesoreria.Data.Data.TesoreriaDbContext>();
        AuditarContexto<ZenvaRa.ActivosFijos.Data.Data.ActivosFijosDbContext>();
        AuditarContexto<ZenvaRa.Prestamos.Data.Data.PrestamosDbContext>();
        AuditarContexto<ZenvaRa.Socios.Data.Data.SociosDbContext>();
        AuditarContexto<ZenvaRa.Nomina.Data.NominaDbContext>();
        AuditarContexto<ZenvaRa.Compras.Data.ComprasDbContext>();

        // ---- Ventas ----
        builder.Services.AddVentas();

        // ---- Cliente de la API/servidor (licencias)
        builder.Services.AddSingleton<IMacAddressService, MacAddressService>();
        // The MAC address and local token services are singletons, so the whole app shares one
        // instance of each.
        builder.Services.AddSingleton<ITokenLocalService, TokenLocalService>();
        // This typed client's configuration delegate runs each time a client is created, reading
        // EntornoConfig from the container. The trailing slash matters when the base URL has a
        // path: with base path /api and relative path estado, a request goes to /api/estado with
        // the slash but to /estado without it. TrimEnd first collapses any repeated trailing
        // slashes, so exactly one remains.
        builder.Services.AddHttpClient<ILicenciaClientService, LicenciaClientService>((sp, client) =>
        {
            var entornoCfg = sp.GetRequiredService<EntornoConfig>();
            // Usa la URL configurada; si está vacía se cae a la URL por defecto.
            var baseUrl = string.IsNullOrWhiteSpace(entornoCfg.ApiBaseUrl)
                ? "https://api.licencias.example"
                : entornoCfg.ApiBaseUrl.TrimEnd('/') + "/";
            client.BaseAddress = new Uri(baseUrl);
            var timeout = entornoCfg.TimeoutSegundos;
            // Zero or negative values fall back to 15 seconds. For example, TimeoutSegundos 0
            // gives 15 s, and 30 gives 30 s.
            client.Timeout = TimeSpan.FromSeconds(timeout > 0 ? timeout : 15);
        }).AddHttpMessageHandler<ZenvaRaHttpLoggingHandler>();

        // ---- Almacenamiento de PDFs/comprobantes ----
        builder.Services.AddSingleton<IFileStorageService, LocalFileStorageService>();

        // Build freezes the container; nothing can be registered after this point, and everything
        // below resolves services from the built app.
        var app = builder.Build();

        // Migración y Seeding automático al arranque
        using (var scope = app.Services.CreateScope())
        {
            // The logger uses a fixed category name, so startup messages can be filtered apart
            // from service logs.
            var logger = scope.ServiceProvider
                .GetRequiredService<ILoggerFactory>()
                .CreateLogger("OBBETIX.Desktop.Startup");

            // An exception from any step not wrapped in its own try ends the startup sequence
            // here. Later steps are skipped, it is logged as critical, and the app is still
            // returned. For example, if the Finanzas migration fails, the currency seed,
            // permission sync and session restore do not run.
            try
            {
                // Borrado de las BDs aisladas obsoletas del diseño por-módulo
                // (gastos.db, finanzas.db, moneda.db) ya consolidadas en ObbetixLocal.db.
                foreach (var archivoObsoleto in new[] { "gastos.db", "finanzas.db", "moneda.db" })
                {
                    // The obsolete files are looked up in the same folder as the current database.
                    // Each file has its own try, so failing to delete one does not stop the
                    // others.
                    var rutaObsoleta = Path.Combine(folderPath, archivoObsoleto);
                    try
                    {
                        if (File.Exists(rutaObsoleta))
                        {
                            File.Delete(rutaObsoleta);
                            logger.LogInformation("BD única: eliminado archivo aislado obsoleto {Archivo}.", archivoObsoleto);
                        }
                    }
                    catch (Exception exBorrado)
                    {
                        // No es fatal: el resto del arranque sigue normal.
                        logger.LogWarning(exBorrado, "BD única: no se pudo eliminar el archivo aislado obsoleto {Archivo}.", archivoObsoleto);
                    }
                }

                // Usa el inicializador del paquete StoreLogic
                var dbInit = scope.ServiceProvider.GetRequiredService<IStoreDbInitializer>();
                // GetAwaiter().GetResult() blocks until the task ends and rethrows the original
                // exception, not an AggregateException. This is why the outer catch sees the real
                // error. This step runs before any module migration.
                dbInit.InitializeAsync(dbPath).GetAwaiter().GetResult();

                // Aplica migraciones del BC Finanzas (contexto independiente)
                var finanzasContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Finanzas.Data.FinanzasDbContext>();
                // MigrateAsync applies only the migrations missing from this context's own history
                // table, creating the database file if needed.
                finanzasContext.Database.MigrateAsync().GetAwaiter().GetResult();

                // Aplica migraciones del BC Moneda (contexto independiente)
                var monedaContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Moneda.Data.MonedaDbContext>();
                monedaContext.Database.MigrateAsync().GetAwaiter().GetResult();
                // The seed runs only when the currency table has no rows at all, and only after
                // the Moneda migration has created the table. It comes before the currency state
                // is loaded further down, so the base currency is in place on the first run.
                if (!monedaContext.Monedas.AnyAsync().GetAwaiter().GetResult())
                {
                    monedaContext.Monedas.Add(new ZenvaRa.Moneda.Shared.Entities.Divisa
                    {
                        IdMoneda = 1,
                        Codigo = MonedaBaseCodigo,
                        Nombre = MonedaBaseNombre,
                        Simbolo = MonedaBaseSimbolo,
                        EsMonedaBase = true,
                        TasaCambio = 1.0m,
                        Decimales = 2,
                        Estado = true,
                        FechaUltimaActualizacion = DateTime.UtcNow,
                        OrdenVisual = 1
                    });
                    // The new currency is saved here, within the startup scope.
                    monedaContext.SaveChangesAsync().GetAwaiter().GetResult();
                    logger.LogInformation("BD única: sembrada la moneda base por defecto '{Codigo}' en el catálogo del módulo Moneda.", MonedaBaseCodigo);
                }

                // Aplica migraciones del BC Auditoria (contexto independiente)
                var auditoriaContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Auditoria.Data.Data.AuditoriaDbContext>();
                auditoriaContext.Database.MigrateAsync().GetAwaiter().GetResult();

                // Aplica migraciones del BC Impuestos (contexto independiente)
                var impuestosContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Impuestos.Data.ImpuestosDbContext>();
                impuestosContext.Database.MigrateAsync().GetAwaiter().GetResult();

                var tesoreriaContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Tesoreria.Data.Data.TesoreriaDbContext>();
                // Tesoreria must be migrated before the cash account is ensured below and before
                // the partner sync reuses this same context instance.
                tesoreriaContext.Database.MigrateAsync().GetAwaiter().GetResult();

                // Cuenta de efectivo principal de la empresa.
                var tesoreriaAseguro = scope.ServiceProvider.GetRequiredService<ZenvaRa.Tesoreria.Shared.Ports.ITesoreriaService>();
                // As the name shows, this gets the company's cash account or creates it, so
                // running it on every startup keeps a single account.
                tesoreriaAseguro.ObtenerOAsegurarCuentaEfectivoEmpresaAsync().GetAwaiter().GetResult();

                // Aplica migraciones del BC Activos Fijos
                var activosFijosContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.ActivosFijos.Data.Data.ActivosFijosDbContext>();
                activosFijosContext.Database.MigrateAsync().GetAwaiter().GetResult();
                // Sin categoría no se puede registrar ningún activo: se siembra una sobre las cuentas
                // sembradas de Finanzas (3 Activo Fijo, 8 Ingresos, 9 Gastos).
                var activosFijosService = scope.ServiceProvider.GetRequiredService<ZenvaRa.ActivosFijos.Shared.Ports.IActivosFijosService>();
                // The count includes inactive categories because soloActivos is false. A database
                // whose only category has been deactivated therefore gets no new seed.
                if (activosFijosService.ObtenerCategoriasAsync(soloActivos: false).GetAwaiter().GetResult().Count == 0)
                {
                    // The category is created through the module service rather than by adding
                    // rows directly, so the module's own creation logic applies to the seed.
                    activosFijosService.CrearCategoriaAsync(new ZenvaRa.ActivosFijos.Shared.DTOs.CrearCategoriaActivoDto(
                        null, "Mobiliario y Equipo", ZenvaRa.ActivosFijos.Shared.Enums.MetodoDepreciacion.LineaRecta, 60, 20.00m,
                        3, 9, 3, 9, 8, 9)).GetAwaiter().GetResult();
                }

                // Aplica migraciones del BC Préstamos
                var prestamosContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Prestamos.Data.Data.PrestamosDbContext>();
                // Like the other migrations here that have no inner try, a failure jumps to the
                // outer catch and stops the remaining startup steps.
                prestamosContext.Database.MigrateAsync().GetAwaiter().GetResult();

                // Aplica migraciones del BC Socios (contexto independiente).
                try
                {
                    // Socios and Nomina each have their own try, so a migration failure in either
                    // is logged and startup continues, unlike the other modules.
                    var sociosContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Socios.Data.Data.SociosDbContext>();
                    sociosContext.Database.MigrateAsync().GetAwaiter().GetResult();
                }
                catch (Exception exSocios)
                {
                    logger.LogError(exSocios, "Error al aplicar migraciones de Socios en ObbetixLocal.db");
                }

                // Aplica migraciones del BC Nómina.
                try
                {
                    var nominaContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Nomina.Data.NominaDbContext>();
                    nominaContext.Database.MigrateAsync().GetAwaiter().GetResult();
                }
                catch (Exception exNomina)
                {
                    logger.LogError(exNomina, "Error al aplicar migraciones de Nómina en ObbetixLocal.db");
                }

                // Aplica migraciones del BC Compras (facturas, órdenes y devoluciones del módulo).
                var comprasContext = scope.ServiceProvider.GetRequiredService<ZenvaRa.Compras.Data.ComprasDbContext>();
                // Compras is migrated after the other modules and before the partner sync and the
                // permission and session steps.
                comprasContext.Database.MigrateAsync().GetAwaiter().GetResult();

                // Sincroniza los aportes de socios con Tesorería.
                try
                {
                    // Runs after both the Socios and Tesoreria migrations, reusing the Tesoreria
                    // context resolved earlier in this scope. An error is logged and startup
                    // continues.
                    OBBETIX.Desktop.Services.Finanzas.SociosTesoreriaSyncService
                        .SincronizarAportesConTesoreriaAsync(
                            scope.ServiceProvider.GetRequiredService<ZenvaRa.Socios.Data.Data.SociosDbContext>(),
                            tesoreriaContext,
                            logger).GetAwaiter().GetResult();
                }
                catch (Exception exSocSync)
                {
                    logger.LogError(exSocSync, "Error al sincronizar aportes con Tesorería");
                }

                var permisosService = scope.ServiceProvider.GetRequiredService<IAuthorizationPermissionService>();
                // The permission catalog is synced before the session is restored. The active
                // user's permissions are reloaded only after both steps have finished.
                permisosService.SincronizarCatalogoPermisosAsync().GetAwaiter().GetResult();

                // The theme service is a singleton, so state loaded here from the scope stays for
                // the life of the app.
                scope.ServiceProvider.GetRequiredService<IThemeService>().InitializeAsync().GetAwaiter().GetResult();

                // Carga la impresora configurada a la caché en memoria sincrónicamente
                scope.ServiceProvider.GetRequiredService<IPrinterConfigurationService>().LoadPrinterConfigurationIntoMemoryAsync().GetAwaiter().GetResult();

                // Rehidrata la sesión de autenticación persistida.
                var sessionSvc = scope.ServiceProvider.GetRequiredService<IUserSessionService>();
                // Restores the saved login; when none exists, CurrentUser stays null and the
                // permission reload below is skipped.
                sessionSvc.InitializeAsync().GetAwaiter().GetResult();

                // Carga la moneda base a memoria sincrónicamente
                scope.ServiceProvider.GetRequiredService<ICurrencyStateService>().InitializeAsync().GetAwaiter().GetResult();

                // Recarga los permisos RBAC del usuario rehidratado para que queden en caché
                // antes de que se evalúen.
                if (sessionSvc.CurrentUser != null)
                {
                    // Only a restored user needs permissions cached now; without a session there
                    // is nothing to reload.
                    permisosService.RecargarPermisosSesionActivaAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                // The database path is included in the critical log entry, so the file that failed
                // can be found on the machine.
                logger.LogCritical(ex,
                    "Error al inicializar la base de datos local en: {DbPath}", dbPath);
            }
        }

        // Wire-up estático del ImprimirTicket → IServiceProvider al arrancar el host.
        OBBETIX.Desktop.Services.Printing.ImprimirTicket.Initialize(app.Services);

        // The ticket printer's Initialize call above runs after the startup scope is disposed and
        // outside its try. It receives the root provider and runs even when a startup step failed.
        return app;
    }
}
