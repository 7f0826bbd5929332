// Sustituto del servidor de licencias de ZenvaRa: la API que llaman TelemetriaClienteService,
// ServicioActualizaciones y ZenvaRaCloudAuthService (ZenvaRa.Licensing) y LicenciaClientService (OBBETIX).
// Escucha solo en 127.0.0.1 y SIEMPRE rechaza: licencia no válida, sin fechas ni días restantes,
// sin actualizaciones, sin planes; vinculaciones, inicios de sesión, renovaciones y pagos rechazados.
// Con esta respuesta OBBETIX queda en Modo Solo Lectura: la comprobación de licencia sigue vigente.
//
//   dotnet run --project stubs/LicenciaServidor --urls http://127.0.0.1:5090
//
// y en la configuración de la app: ZenvaRaNetworking:Entornos:Production:ApiBaseUrl = http://127.0.0.1:5090

var builder = WebApplication.CreateSlimBuilder(args);
if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5090");
}

var app = builder.Build();

const string Rechazo = "Servidor de licencias local: solicitud rechazada.";

// ── Terminal (TelemetriaClienteService) ──
app.MapPost("/sistemas/{slug}/terminales/validar-arranque", (string slug) => Results.Json(new
{
    estado = "SoloLectura",
    codigo = "LicenciaNoValida",
    mensaje = "Licencia no válida",
    esValida = false,
    esIlimitada = false,
    tieneMembresia = false,
    fechaVencimientoMembresia = (DateTime?)null,
    fechaFinPrueba = (DateTime?)null,
    diasRestantes = 0,
    emailUsuario = (string?)null,
    tokenOffline = (string?)null,
    versionAutorizada = (string?)null,
    versionInstalada = (string?)null
}));

var vinculacionRechazada = new { exito = false, mensaje = Rechazo, emailVinculado = (string?)null, requiereMigracion = false };
app.MapPost("/sistemas/{slug}/terminales/vincular", (string slug) => Results.Json(vinculacionRechazada));
app.MapPost("/sistemas/{slug}/terminales/vincular-sesion", (string slug) => Results.Json(vinculacionRechazada));
app.MapPost("/sistemas/{slug}/terminales/desvincular", (string slug) => Results.Json(new { exito = false, mensaje = Rechazo }));
app.MapPost("/sistemas/{slug}/terminales/migrar", (string slug) => Results.Json(new { exito = false, mensaje = Rechazo }));
app.MapGet("/sistemas/{slug}/planes", (string slug) => Results.Json(Array.Empty<object>()));

// ── Actualizaciones (ServicioActualizaciones) ──
app.MapPost("/sistemas/{slug}/actualizaciones/verificar", (string slug) =>
    Results.Json(new { hayActualizacion = false, puedeActualizar = false, mensaje = "No hay actualizaciones disponibles." }));
app.MapPost("/sistemas/{slug}/actualizaciones/downgrade", (string slug) =>
    Results.Json(new { hayActualizacion = false, puedeActualizar = false, mensaje = Rechazo }));
app.MapGet("/sistemas/{slug}/actualizaciones/instalador", (string slug) => Results.Json(new { mensaje = Rechazo }));

// ── Cuentas (ZenvaRaCloudAuthService y LicenciaClientService de OBBETIX) ──
app.MapPost("/usuarios/login", () => Results.Text(Rechazo, statusCode: StatusCodes.Status401Unauthorized));
app.MapPost("/usuarios/registro", () => Results.Text(Rechazo, statusCode: StatusCodes.Status400BadRequest));
// El error solo se devuelve al receptor local de la app; cualquier otro destino se rechaza aquí mismo.
app.MapGet("/usuarios/google-initiate", (string? callbackScheme) =>
    callbackScheme != null && callbackScheme.StartsWith("http://127.0.0.1:", StringComparison.Ordinal)
        ? Results.Redirect(callbackScheme + "?error=licencia_rechazada")
        : Results.Text(Rechazo, statusCode: StatusCodes.Status400BadRequest));

// ── Licencia y pagos (LicenciaClientService de OBBETIX) ──
app.MapPost("/licencias/renovar-token", () => Results.Text(Rechazo, statusCode: StatusCodes.Status402PaymentRequired));
app.MapGet("/planes/activos", () => Results.Json(Array.Empty<object>()));
app.MapPost("/pagos/crear-checkout", () => Results.Text(Rechazo, statusCode: StatusCodes.Status403Forbidden));
app.MapPost("/pagos/portal", () => Results.Text(Rechazo, statusCode: StatusCodes.Status403Forbidden));

// ── Portal de pagos (navegador) ──
app.MapGet("/checkout", () => Results.Content(
    "<!DOCTYPE html><html lang=\"es\"><head><meta charset=\"utf-8\"><title>Pago no disponible</title></head>" +
    "<body><p>" + Rechazo + " No se aceptan pagos ni renovaciones.</p></body></html>", "text/html; charset=utf-8"));

app.Run();
