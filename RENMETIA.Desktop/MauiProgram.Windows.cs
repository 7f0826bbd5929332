/*
 * Builds the MAUI Blazor desktop app. It registers code-page encodings and the es-VE culture,
 * loads appsettings.json when present, and registers the UI, logic, hardware, printing, export,
 * data, networking, licensing and currency services before building. RenmetiaDbContext and the
 * Moneda data layer both use one SQLite file under local application data. After building, a scope
 * makes sure the main schema exists, migrates Moneda and seeds a USD base currency into an empty
 * table. Errors in that step are only written to the console, and the app is returned either way.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using ZenvaRa.Data.Core;
using ZenvaRa.Licensing;
using ZenvaRa.Moneda.Data;
using ZenvaRa.Moneda.Shared;
using ZenvaRa.Networking;
using ZenvaRa.UI.Shared;
using RENMETIA.Desktop.Services.Export;
using RENMETIA.Desktop.Services.Hardware;
using RENMETIA.Desktop.Services.Printing;
using RENMETIA.Logic.Data;
using RENMETIA.Logic.Services.Catalogo;
using RENMETIA.Logic.Services.Precios;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Encoding = System.Text.Encoding;
using CodePagesEncodingProvider = System.Text.CodePagesEncodingProvider;

namespace RENMETIA.Desktop;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // Makes legacy code-page encodings available through Encoding.GetEncoding, beyond the
        // built-in Unicode and ASCII ones, so it must run before any such lookup.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        var cultura = new CultureInfo("es-VE");
        // Default culture for threads that have not set their own, so numbers, dates and decimal
        // separators format the es-VE way.
        CultureInfo.DefaultThreadCurrentCulture = cultura;
        CultureInfo.DefaultThreadCurrentUICulture = cultura;

        var builder = MauiApp.CreateBuilder();

        // Cargar appsettings.json si existe en el directorio de salida
        var settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");
        if (File.Exists(settingsPath))
        {
            // With reloadOnChange, edits made while the app runs reach configuration readers.
            // Because it is optional, a file removed between the check and this call does not
            // throw.
            builder.Configuration.AddJsonFile(settingsPath, optional: true, reloadOnChange: true);
        }

        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        builder.Services.AddMauiBlazorWebView();
        ZenvaRa.UI.Shared.DependencyInjection.AddZenvaRaUI(builder.Services);

        // Base de datos SQLite en %LocalAppData%\Renmetia_Data\renmetia.db
        var dbFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Renmetia_Data");
        // Does nothing when the folder already exists, so every startup can call it. It has to
        // come before SQLite opens the file, because a missing folder is not created by the
        // connection.
        Directory.CreateDirectory(dbFolder);
        var dbPath = Path.Combine(dbFolder, "renmetia.db");

        // Registrar RenmetiaDbContext (scoped)
        builder.Services.AddDbContext<RenmetiaDbContext>(options =>
            options.UseSqlite($"Data Source={dbPath}"),
            contextLifetime: ServiceLifetime.Scoped,
            optionsLifetime: ServiceLifetime.Scoped);

        // Logic layer services
        builder.Services.AddScoped<ICalculadoraPreciosService, CalculadoraPreciosService>();
        builder.Services.AddScoped<ICatalogoCrudService, CatalogoCrudService>();

        // Hardware and printing services
        builder.Services.AddScoped<IBarcodeScannerService, BarcodeScannerService>();
        // Singleton, unlike its scoped neighbours, so one printing service instance is shared by
        // all scopes for the app's lifetime.
        builder.Services.AddSingleton<IBarcodePrintingService, BarcodePrintingService>();
        builder.Services.AddScoped<IRenmetiaExportService, RenmetiaExportService>();

        ZenvaRa.Data.Core.DependencyInjection.AddZenvaRaDataCore(builder.Services);
        builder.Services.AddZenvaRaNetworking(builder.Configuration);
        builder.Services.AddZenvaRaLicensing();

        // Points at the same renmetia.db file as RenmetiaDbContext, so both contexts share a single
        // database.
        builder.Services.AddMonedaData(options =>
            options.UseSqlite($"Data Source={dbPath}"));
        builder.Services.AddMoneda();

        // Every service registration has to be made before this point, because the provider is
        // fixed once it is built.
        var app = builder.Build();

        // Verificar/Crear esquema de base de datos
        using (var scope = app.Services.CreateScope())
        {
            // Catching here lets the app start even if database setup fails; the only trace is the
            // console line below.
            try
            {
                var db = scope.ServiceProvider.GetRequiredService<RenmetiaDbContext>();
                // Creates tables only when the database does not exist yet; a schema change to an
                // existing renmetia.db is not applied here.
                db.Database.EnsureCreated();

                // Moneda shares renmetia.db: it is migrated after EnsureCreated, which only creates
                // tables on a database that has none, and seeded with a base currency when empty.
                var monedaContext = scope.ServiceProvider.GetRequiredService<MonedaDbContext>();
                monedaContext.Database.Migrate();
                // Seeds only when no currency rows exist, so restarts do not add USD twice, but
                // deleting every currency brings USD back on the next start.
                if (!monedaContext.Monedas.Any())
                {
                    monedaContext.Monedas.Add(new ZenvaRa.Moneda.Shared.Entities.Divisa
                    {
                        Codigo = "USD",
                        Nombre = "Dólar estadounidense",
                        Simbolo = "$",
                        EsMonedaBase = true,
                        TasaCambio = 1.0m,
                        Decimales = 2,
                        Estado = true,
                        FechaUltimaActualizacion = DateTime.UtcNow,
                        OrdenVisual = 1
                    });
                    monedaContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Renmetia] Error al verificar/crear base de datos SQLite: {ex.Message}");
            }
        }

        // The app is returned even when schema creation or migration failed above.
        return app;
    }
}
