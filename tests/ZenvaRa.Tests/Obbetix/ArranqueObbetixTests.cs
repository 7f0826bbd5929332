/*
 * Starts the whole OBBETIX app through MauiProgram.CreateMauiApp, pointed through environment
 * variables at a temporary folder owned by each test instance and at a print queue with two
 * printers. Several tests start the app more than once on the same folder, to check what survives
 * a restart: the remembered session, the Tesoreria sync of capital contributions, and the seeded
 * asset category. Other tests run the business flows end to end, from a ticket written out as
 * ESC/POS bytes, through audited writes, to loans that move Tesoreria balances. The environment is
 * process-wide, which is why the collection turns off parallel runs.
 */
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using OBBETIX.Desktop;
using OBBETIX.Desktop.Models.Printing;
using OBBETIX.Desktop.Services.Finanzas;
using OBBETIX.Desktop.Services.Printing;
using OBBETIX.Desktop.Services.Printing.EscPosEngine;
using OBBETIX.Desktop.Services.Seguridad;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Inventario;
using ZenvaRa.ActivosFijos.Shared.DTOs;
using ZenvaRa.ActivosFijos.Shared.Enums;
using ZenvaRa.ActivosFijos.Shared.Ports;
using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Ports;
using ZenvaRa.Prestamos.Shared.DTOs;
using ZenvaRa.Prestamos.Shared.Enums;
using ZenvaRa.Prestamos.Shared.Ports;
using ZenvaRa.Rbac.Shared.Services;
using ZenvaRa.Socios.Data.Data;
using ZenvaRa.Socios.Shared.Entities;
using ZenvaRa.Socios.Shared.Enums;
using ZenvaRa.Tesoreria.Data.Data;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tests.Obbetix;

/// <summary>MauiProgram lee LocalApplicationData y la cola de impresion del entorno: estas pruebas no corren en paralelo con otras.</summary>
[CollectionDefinition(nameof(ArranqueObbetixTests), DisableParallelization = true)]
public class ArranqueObbetixColeccion;

[Collection(nameof(ArranqueObbetixTests))]
public class ArranqueObbetixTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own fresh data folder.
    /// </summary>
    private readonly string _carpeta = Directory.CreateTempSubdirectory("obbetix-arranque-").FullName;

    /// <summary>Un arranque del programa sobre la carpeta de datos de la prueba (XDG_DATA_HOME = LocalApplicationData en Linux).</summary>
    private MauiApp Arrancar()
    {
        // These variables must be set before CreateMauiApp, because startup reads them. They are
        // process-wide, so they also reach any test running at the same time.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _carpeta);
        Environment.SetEnvironmentVariable("IMPRESORAS", "Tickets;Etiquetas");
        // Each print job lands as a file under impresiones/<printer name> inside the test folder.
        Environment.SetEnvironmentVariable("IMPRESORAS_CARPETA", Path.Combine(_carpeta, "impresiones"));
        return MauiProgram.CreateMauiApp();
    }

    [Fact]
    public async Task PrimerAdministrador_SeRecuerdaTrasReiniciar_YCerrarSesionLoOlvida()
    {
        var primerArranque = Arrancar();
        // The currency state is already initialized once startup returns.
        Assert.True(primerArranque.Services.GetRequiredService<ICurrencyStateService>().IsInitialized);
        using (var scope = primerArranque.Services.CreateScope())
        {
            var sesion = scope.ServiceProvider.GetRequiredService<IUserSessionService>();
            Assert.False(await sesion.HasAnyUserAsync());

            // The first user is created as super administrator and becomes the current session at
            // once.
            var admin = await sesion.CrearAdministradorInicialAsync("20123456", "Ana Torres", "ana@tienda.pe", " clave123 ");

            Assert.True(admin.EsSuperAdmin);
            Assert.True(admin.Rol.EsAdministrador);
            Assert.Same(admin, sesion.CurrentUser);
            // La contraseña queda con hash (sin espacios) y el login la verifica contra él.
            var guardada = (await scope.ServiceProvider.GetRequiredService<ISeguridadCrudService>().GetUsuariosAsync()).Single(u => u.Documento == "20123456").Contrasena;
            Assert.DoesNotContain("clave123", guardada);
            // Verification passes for the trimmed password and fails for one that differs by a
            // single character.
            Assert.True(ContrasenaHasher.Verificar("clave123", guardada));
            Assert.False(ContrasenaHasher.Verificar("clave124", guardada));
        }

        // Segundo arranque sobre la misma carpeta: el usuario recordado entra sin login y tiene acceso de administrador.
        var segundoArranque = Arrancar();
        Assert.True(segundoArranque.Services.GetRequiredService<ICurrencyStateService>().IsInitialized);
        using (var scope = segundoArranque.Services.CreateScope())
        {
            var sesion = scope.ServiceProvider.GetRequiredService<IUserSessionService>();
            // The remembered user is only restored once InitializeAsync has run.
            await sesion.InitializeAsync();
            Assert.Equal("Ana Torres", sesion.CurrentUser?.NombreCompleto);

            var permisos = scope.ServiceProvider.GetRequiredService<IAuthorizationPermissionService>();
            // Permissions are loaded for the restored session before the administrative check can
            // succeed.
            await permisos.RecargarPermisosSesionActivaAsync();
            Assert.True(permisos.HasAdministrativeAccess());

            // Clearing the current user also clears the remembered session, as the next startup
            // shows.
            await sesion.ClearCurrentUserAsync();
        }

        // Tras cerrar sesion, el siguiente arranque ya no restaura a nadie: toca pasar por el login.
        using (var scope = Arrancar().Services.CreateScope())
        {
            var sesion = scope.ServiceProvider.GetRequiredService<IUserSessionService>();
            await sesion.InitializeAsync();
            Assert.Null(sesion.CurrentUser);
            // The user is still stored; only the remembered session is gone.
            Assert.True(await sesion.HasAnyUserAsync());
        }
    }

    [Fact]
    public async Task AporteBancarioSinAsiento_EntraEnTesoreriaUnaSolaVez_AunqueSeArranqueDeNuevo()
    {
        using (var scope = Arrancar().Services.CreateScope())
        {
            var socios = scope.ServiceProvider.GetRequiredService<SociosDbContext>();
            // A bank contribution of 500 saved straight to Socios, with no entry of its own in
            // Tesoreria.
            socios.Socios.Add(new Socio
            {
                IdentificacionFiscal = "J-1", NombreCompleto = "Luis Perez", CantidadAcciones = 10m,
                Aportes = { new AporteCapital { TipoAporte = TipoAporteCapital.Banco, Monto = 500m, MontoBase = 500m, NumeroActaAsamblea = "Acta 3" } }
            });
            await socios.SaveChangesAsync();
        }

        // Cada arranque sincroniza los aportes con Tesoreria.
        Arrancar();
        // With the start above, the app has now started three times, yet exactly one Tesoreria
        // movement names the partner, so the sync does not repeat itself.
        using var ultimo = Arrancar().Services.CreateScope();
        var tesoreria = ultimo.ServiceProvider.GetRequiredService<TesoreriaDbContext>();
        Assert.Equal(1, await tesoreria.Movimientos.CountAsync(m => m.BeneficiarioOrdenante == "Luis Perez"));
    }

    [Fact]
    public async Task TicketDeVenta_LlegaALaColaConArticulosTotalesYPagos()
    {
        // The ticket service is resolved straight from the root provider, without a scope.
        var tickets = Arrancar().Services.GetRequiredService<ISaleTicketService>();
        var venta = new Venta
        {
            TipoDocumento = "BOLETA",
            NumeroComprobante = "BOL-000015",
            FechaVenta = new DateTime(2026, 12, 1, 10, 30, 0),
            Cliente = new Cliente { NombreCompleto = "Luis Pérez", Documento = "44556677" },
            Subtotal = 35.50m,
            ImpuestoTotal = 0m,
            TotalFinal = 35.50m,
            MontoPagado = 40m,
            Detalles =
            {
                new DetalleVenta { Producto = new Producto { NombreProducto = "Café molido" }, CantidadPresentacion = 2, Cantidad = 2, PrecioUnitario = 12.75m, Subtotal = 25.50m },
                new DetalleVenta { Producto = new Producto { NombreProducto = "Azúcar" }, CantidadPresentacion = 1, Cantidad = 1, PrecioUnitario = 10m, Subtotal = 10m }
            }
        };

        // Logo de 16 x 8 puntos, negro: sale como raster GS v 0 de 2 bytes por fila y 8 filas.
        using var logo = new SkiaSharp.SKBitmap(16, 8);
        // Filling the bitmap with black sets every dot, so each raster byte comes out as 0xFF.
        logo.Erase(SkiaSharp.SKColors.Black);
        var logoPng = logo.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();

        // Uses 58 mm paper, the "Tickets" printer that the environment installed, and "S/" as the
        // currency symbol.
        var request = tickets.BuildRequest(venta, printerName: "Tickets", width: ThermalPaperWidth.Mm58, nombreNegocio: "Bodega Central", logoBytes: logoPng, simboloMoneda: "S/");
        // The 4.50 change is 40 paid minus the 35.50 total, and the two payment lines below add up
        // to that 40.
        request.Cambio = 4.50m;
        request.FormasDePago = new List<SaleTicketPaymentLine>
        {
            new() { FormaPago = "Efectivo", Monto = 30m },
            new() { FormaPago = "Yape", Monto = 10m }
        };

        Assert.True(await tickets.PrintSaleTicketAsync(request));

        // Exactly one job file must exist in the Tickets printer folder.
        var archivo = Assert.Single(Directory.GetFiles(Path.Combine(_carpeta, "impresiones", "Tickets")));
        var bytes = await File.ReadAllBytesAsync(archivo);
        // The bytes are decoded as code page 850, so accented capitals such as É compare as text.
        var texto = Encoding.GetEncoding(850).GetString(bytes);
        // The job opens with ESC @, the printer reset.
        Assert.Equal(new byte[] { 0x1B, 0x40 }, bytes[..2]);
        // GS v 0 in normal mode, 2 bytes across (16 dots ÷ 8) and 8 rows high, followed by the
        // first row's two 0xFF bytes. Comparing hex strings finds this byte run anywhere in the
        // job.
        var raster = new byte[] { 0x1D, 0x76, 0x30, 0x00, 2, 0, 8, 0, 0xFF, 0xFF };
        Assert.Contains(Convert.ToHexString(raster), Convert.ToHexString(bytes));
        Assert.Contains("BODEGA CENTRAL", texto);
        Assert.Contains("BOL-000015", texto);
        // Customer and product names print in upper case, accents included.
        Assert.Contains("LUIS PÉREZ", texto);
        Assert.Contains("CAFÉ MOLIDO", texto);
        Assert.Contains("2 x 12.75", texto);
        Assert.Contains("25.50", texto);
        Assert.Contains("MONTO TOTAL  : S/", texto);
        Assert.Contains("35.50", texto);
        Assert.Contains("YAPE: S/", texto);
        Assert.Contains("CAMBIO       : S/", texto);
        Assert.Contains("4.50", texto);
        // Corte de papel al final (GS V).
        Assert.Equal(new byte[] { 0x1D, 0x56, 0x42, 0x00 }, bytes[^4..]);
    }

    [Fact]
    public async Task ActivoFijo_SeRegistraEnLaCategoriaSembrada_YLaBitacoraRecogeLaEscrituraDelModuloConSuUsuario()
    {
        // After two startups there must still be exactly one seeded category, so seeding does not
        // repeat on restart.
        Arrancar();
        using var scope = Arrancar().Services.CreateScope();
        // An administrator is logged in first, so the audit log can record who made the change.
        var admin = await scope.ServiceProvider.GetRequiredService<IUserSessionService>().CrearAdministradorInicialAsync("1", "Ana Torres", "a@t.pe", "clave");
        var activos = scope.ServiceProvider.GetRequiredService<IActivosFijosService>();
        var categoria = Assert.Single(await activos.ObtenerCategoriasAsync());

        var activo = await activos.RegistrarActivoAsync(new RegistrarActivoFijoRequest(
            null, "EQ-1", "Laptop", null, categoria.IdCategoria, DateTime.Today, 1200m, 0m, "USD", null, CondicionCompra.Contado, 1));

        var auditoria = scope.ServiceProvider.GetRequiredService<IAuditoriaService>();
        var bitacora = await auditoria.ConsultarBitacoraAsync(new ConsultaAuditoriaFilter(EntidadAfectada: "ActivoFijo"));
        // The audit entry for the new asset carries its code in the new values, along with the
        // user's name and id.
        Assert.Contains(bitacora.Items, l => l.ValoresNuevosJson!.Contains("EQ-1") && l.NombreUsuario == "Ana Torres" && l.IdUsuario == admin.IdUsuario.ToString());
        // The audit log's hash chain still checks as valid after the write.
        Assert.True((await auditoria.VerificarIntegridadCadenaAsync()).EsValida);
    }

    [Fact]
    public async Task Prestamo_DesembolsaEnTesoreria_YLaCuotaPagadaSaleDeLaMismaCuenta()
    {
        using var scope = Arrancar().Services.CreateScope();
        var tesoreria = scope.ServiceProvider.GetRequiredService<ITesoreriaService>();
        // Gets the company's cash account, creating it if it is missing. In a fresh folder its
        // balance starts from nothing.
        var caja = (await tesoreria.ObtenerOAsegurarCuentaEfectivoEmpresaAsync()).IdCuenta;
        var prestamos = scope.ServiceProvider.GetRequiredService<IPrestamosService>();

        // A 1000 loan at 12% in four monthly instalments, paid out into the cash account, which
        // therefore shows 1000.
        var prestamo = await prestamos.CrearPrestamoAsync(new CrearPrestamoRequest(
            null, null, "Banco Demo", 1000m, "USD", 12m, PeriodicidadCuota.Mensual, 4, DateTime.UtcNow, DateTime.Today.AddMonths(1),
            IdCuentaBancariaTesoreria: caja));
        Assert.Equal(1000m, await tesoreria.ObtenerSaldoCalculadoAsync(caja));

        // Picks the lowest-numbered instalment and pays its full scheduled amount out of the same
        // account.
        var cuota = prestamo.Cuotas.OrderBy(c => c.NumeroCuota).First();
        await prestamos.RegistrarPagoCuotaAsync(new RegistrarPagoCuotaRequest(cuota.IdCuota, cuota.CuotaTotalProgramada, "USD", 1, "PAGO-1", IdCuentaBancariaTesoreria: caja));
        // The balance drops by exactly the instalment paid.
        Assert.Equal(1000m - cuota.CuotaTotalProgramada, await tesoreria.ObtenerSaldoCalculadoAsync(caja));
    }
}
