namespace ZenvaRa.Licensing.AntiTamper;

/// <summary>
/// Detects the clock being moved back while offline. Each sistemaSlug keeps its own record, bound
/// to this machine's hardware id.
/// </summary>
public interface IOfflineTamperDetector
{
    /// <summary>
    /// Valida la integridad del reloj del sistema y su última fecha registrada para detectar manipulaciones en modo offline.
    /// </summary>
    ResultadoVerificacionReloj VerificarReloj(string sistemaSlug);

    /// <summary>
    /// Registra la fecha válida actual del sistema en el tracker seguro vinculado al hardware de este equipo.
    /// </summary>
    void RegistrarFechaValida(string sistemaSlug, DateTime? fechaServidorUtc = null);
}
