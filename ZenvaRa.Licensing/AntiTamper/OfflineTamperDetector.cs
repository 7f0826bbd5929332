/*
 * Detects a system clock that has been set back while offline. For each system slug it keeps a
 * file under local application data holding the last trusted UTC time in ticks, plus an
 * HMAC-SHA256 signature of that time keyed by this machine's hardware ID. VerificarReloj reads and
 * checks the file and moves the stored time forward. RegistrarFechaValida rewrites the file. Both
 * take the same lock, so a check and a write never interleave within one instance.
 */
using System.Security.Cryptography;
using System.Text;
using ZenvaRa.Licensing.Hardware;

namespace ZenvaRa.Licensing.AntiTamper;

/// <summary>
/// Outcome of one clock check: Motivo is set only when ManipulacionDetectada is true, and
/// UltimaFechaRegistradaUtc stays null when the record was short, unreadable or carried a signature
/// that did not match.
/// </summary>
public class ResultadoVerificacionReloj
{
    public bool ManipulacionDetectada { get; set; }
    public DateTime? UltimaFechaRegistradaUtc { get; set; }
    public DateTime FechaActualUtc { get; set; }
    public string? Motivo { get; set; }
}

public class OfflineTamperDetector : IOfflineTamperDetector
{
    private readonly IHardwareIdService _hardwareIdService;
    /// <summary>
    /// Monitor locks are reentrant on the same thread, so VerificarReloj can call
    /// RegistrarFechaValida while it already holds this lock.
    /// </summary>
    private readonly object _syncLock = new();

    public OfflineTamperDetector(IHardwareIdService hardwareIdService)
    {
        _hardwareIdService = hardwareIdService;
    }

    private string ObtenerRutaArchivo(string sistemaSlug)
    {
        // The slug is trimmed and lower-cased, so " Ventas" and "ventas" share one folder; a null
        // slug throws here, and in VerificarReloj that happens before the try, so the exception
        // reaches the caller.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenvaRa", sistemaSlug.Trim().ToLowerInvariant());
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, ".zenvara_sec.dat");
    }

    public ResultadoVerificacionReloj VerificarReloj(string sistemaSlug)
    {
        lock (_syncLock)
        {
            var rutaArchivo = ObtenerRutaArchivo(sistemaSlug);
            var ahoraUtc = DateTime.UtcNow;

            if (!File.Exists(rutaArchivo))
            {
                // Primera vez que se usa en esta instalación local, registrar la fecha actual
                RegistrarFechaValida(sistemaSlug, ahoraUtc);
                return new ResultadoVerificacionReloj
                {
                    ManipulacionDetectada = false,
                    FechaActualUtc = ahoraUtc,
                    UltimaFechaRegistradaUtc = ahoraUtc
                };
            }

            try
            {
                var lineas = File.ReadAllLines(rutaArchivo);
                // The first line must hold the ticks and the second the hex signature; a file with
                // fewer lines is reported as tampering.
                if (lineas.Length < 2)
                {
                    return new ResultadoVerificacionReloj { ManipulacionDetectada = true, FechaActualUtc = ahoraUtc, Motivo = "El registro de seguridad local está incompleto o alterado." };
                }

                var ticksStr = lineas[0];
                var firmaEsperada = lineas[1];

                // The signature is recomputed from the stored ticks with this machine's hardware
                // ID, so edited ticks or a file from another machine will not match; case is
                // ignored because Convert.ToHexString writes uppercase.
                var calculada = CalcularFirma(long.Parse(ticksStr));
                if (!string.Equals(firmaEsperada, calculada, StringComparison.OrdinalIgnoreCase))
                {
                    return new ResultadoVerificacionReloj { ManipulacionDetectada = true, FechaActualUtc = ahoraUtc, Motivo = "La firma del registro de seguridad no coincide con el hardware de este equipo." };
                }

                // Example with the 60-minute window below: stored 10:00 and now 09:30 passes
                // without updating the file, while now 08:59 is earlier than 09:00 and is reported
                // as a rollback.
                var ultimaFechaValida = new DateTime(long.Parse(ticksStr), DateTimeKind.Utc);

                // Ventana de tolerancia de 1 hora por cambios menores de huso horario o alineación local
                if (ahoraUtc < ultimaFechaValida.AddMinutes(-60))
                {
                    return new ResultadoVerificacionReloj 
                    { 
                        ManipulacionDetectada = true, 
                        FechaActualUtc = ahoraUtc, 
                        UltimaFechaRegistradaUtc = ultimaFechaValida, 
                        Motivo = $"Se detectó un retroceso en el reloj del sistema. (Último uso registrado: {ultimaFechaValida:dd/MM/yyyy HH:mm} UTC, Hora actual: {ahoraUtc:dd/MM/yyyy HH:mm} UTC)." 
                    };
                }

                // Actualizar si el tiempo transcurrido es válido
                if (ahoraUtc > ultimaFechaValida)
                {
                    // Only a later time is written, so a check that passes inside the window but
                    // before the stored time keeps the stored value.
                    RegistrarFechaValida(sistemaSlug, ahoraUtc);
                }

                return new ResultadoVerificacionReloj 
                { 
                    ManipulacionDetectada = false, 
                    FechaActualUtc = ahoraUtc, 
                    UltimaFechaRegistradaUtc = ultimaFechaValida 
                };
            }
            catch (Exception ex)
            {
                // Read errors and parse errors, such as a non-numeric ticks line, end here and are
                // reported as tampering with the exception message.
                return new ResultadoVerificacionReloj { ManipulacionDetectada = true, FechaActualUtc = ahoraUtc, Motivo = $"Error al verificar la integridad del reloj del sistema: {ex.Message}" };
            }
        }
    }

    public void RegistrarFechaValida(string sistemaSlug, DateTime? fechaServidorUtc = null)
    {
        lock (_syncLock)
        {
            try
            {
                var rutaArchivo = ObtenerRutaArchivo(sistemaSlug);
                // ToUniversalTime leaves UTC values unchanged but treats a Local or Unspecified
                // date as local time and shifts it.
                var fechaReferenciaUtc = (fechaServidorUtc ?? DateTime.UtcNow).ToUniversalTime();
                var ticksStr = fechaReferenciaUtc.Ticks;
                var firma = CalcularFirma(ticksStr);

                // Writes ticks then signature, the two-line layout VerificarReloj expects; any
                // exception is discarded and not reported to the caller.
                File.WriteAllLines(rutaArchivo, new[] { ticksStr.ToString(), firma });
            }
            catch { }
        }
    }

    private string CalcularFirma(long ticks)
    {
        var hardwareId = _hardwareIdService.ObtenerHardwareId();
        var datosAFirmar = $"{hardwareId}:{ticks}:ANTI_ROLLBACK_SECRET_PLACEHOLDER";
        
        // The HMAC key is the UTF-8 hardware ID, and the signed text joins the hardware ID, the
        // ticks and a fixed suffix with colons.
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(hardwareId));
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(datosAFirmar));
        // SHA-256 yields 32 bytes, written as 64 hex characters.
        return Convert.ToHexString(hash);
    }
}
