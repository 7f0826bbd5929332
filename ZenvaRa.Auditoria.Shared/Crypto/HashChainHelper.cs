using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ZenvaRa.Auditoria.Shared.Entities;

namespace ZenvaRa.Auditoria.Shared.Crypto;

/// <summary>
/// Utilidad forense para generar y validar el encadenamiento criptográfico SHA-256 de los logs de auditoría.
/// </summary>
public static class HashChainHelper
{
    /// <summary>
    /// Starting HashPrevio for an empty chain: 64 hex zeros, the same length as a SHA-256 hex
    /// digest.
    /// </summary>
    public const string EstadoInicialCadena = "0000000000000000000000000000000000000000000000000000000000000000";

    /// <summary>
    /// Calcula el hash SHA-256 de un registro de bitácora manteniendo la cadena inmutable:
    /// SHA256(IdLog + EntidadAfectada + ClavePrimariaEntidad + FechaHoraUtc + JsonNuevo + HashPrevio)
    /// </summary>
    public static string CalculateSha256(long idLog, string entidadAfectada, string clavePrimaria, DateTime fechaHoraUtc, string? jsonNuevoValue, string hashPrevio)
    {
        // Fields are joined with "|" so that adjacent values cannot shift into one another; a null
        // JSON hashes the same as an empty string. Changing the order, separator or date format
        // invalidates every stored HashActual.
        var rawString = $"{idLog}|{entidadAfectada}|{clavePrimaria}|{fechaHoraUtc:O}|{jsonNuevoValue ?? ""}|{hashPrevio}";
        var inputBytes = Encoding.UTF8.GetBytes(rawString);
        var hashBytes = SHA256.HashData(inputBytes);
        // Lowercase hex, 64 characters.
        return Convert.ToHexString(hashBytes).ToLowerInvariant();
    }

    /// <summary>
    /// Validación de integridad forense de un log histórico de auditoría.
    /// </summary>
    public static bool ValidarRegistro(BitacoraAuditoria log, string hashPrevioEsperado, string? currentEngineId)
    {
        var calculatedHash = CalculateSha256(
            log.IdLog,
            log.EntidadAfectada,
            log.ClavePrimariaEntidad,
            log.FechaHoraUtc,
            log.ValoresNuevosJson,
            hashPrevioEsperado);

        // The comparison ignores case, so a stored uppercase hash still validates. Only the fields
        // in the hash are covered; editing others leaves it valid.
        return string.Equals(calculatedHash, log.HashActual, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Garantiza que la precisión de la fecha se mantiene consistente con el formato O (Round-trip DateTime string).
    /// </summary>
    public static DateTime NormalizarFechaUtc(DateTime dt)
    {
        // Round-tripping through the "O" string fixes the ticks and the Utc kind, so the value
        // hashed at insert formats identically when re-read and verified.
        var str = dt.ToUniversalTime().ToString("O");
        return DateTime.Parse(str, null, DateTimeStyles.RoundtripKind);
    }
}
