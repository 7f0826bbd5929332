using System.Security.Cryptography;
using System.Text;
using ZenvaRa.Auditoria.Shared.Entities;

namespace ZenvaRa.Auditoria.Shared.Crypto;

/// <summary>
/// Helper criptográfico para asegurar la inmutabilidad secuencial (Hash Chain)
/// de los logs de auditoría.
/// </summary>
public static class HashChainHelper
{
    /// <summary>
    /// Hash constante inicial (Génesis) de la cadena antes del primer registro.
    /// </summary>
    public const string GenesisHash = "GENESIS_ZENVARA_000000000000000000000000000000000000000000000000000000";

    /// <summary>
    /// Normaliza una fecha a precisión de segundo UTC para garantizar
    /// consistencia bit a bit entre almacenamiento en memoria y base de datos.
    /// Las fechas sin tipo se consideran ya expresadas en UTC.
    /// </summary>
    public static DateTime NormalizarFechaUtc(DateTime dt)
    {
        // Unspecified dates are relabelled as UTC without shifting the clock. Local dates are
        // converted to UTC first.
        var utc = dt.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : dt.ToUniversalTime();
        // Milliseconds and ticks are dropped, so 10:15:30.789 becomes 10:15:30. A value
        // round-tripped through a store with coarser precision then hashes the same.
        return new DateTime(utc.Year, utc.Month, utc.Day, utc.Hour, utc.Minute, utc.Second, 0, DateTimeKind.Utc);
    }

    /// <summary>
    /// Calcula el payload canónico concatenando campos clave del log de auditoría
    /// junto con el hash del registro anterior.
    /// </summary>
    public static string CalcularPayload(BitacoraAuditoria log, string hashPrevio)
    {
        var payload = new StringBuilder();
        // Field order, the '|' separators and the placeholders below all feed the hash. Changing
        // any of them makes every stored HashActual fail verification.
        payload.Append(log.IdLog).Append('|');
        payload.Append(NormalizarFechaUtc(log.FechaHoraUtc).ToString("yyyy-MM-ddTHH:mm:ssZ")).Append('|');
        // A null company is written as the literal NULL. A null JSON value is written as empty
        // text, so null and "" hash identically.
        payload.Append(log.IdEmpresa?.ToString() ?? "NULL").Append('|');
        payload.Append(log.IdUsuario).Append('|');
        payload.Append(log.ModuloOrigen).Append('|');
        // The enum is appended by name, so renaming a member changes the payload of existing
        // records.
        payload.Append(log.TipoAccion).Append('|');
        payload.Append(log.EntidadAfectada).Append('|');
        payload.Append(log.ClavePrimariaEntidad).Append('|');
        payload.Append(log.ValoresAnterioresJson ?? "").Append('|');
        payload.Append(log.ValoresNuevosJson ?? "").Append('|');
        // The previous hash goes last to link each record to its predecessor. Altering an earlier
        // record changes its hash and breaks the next link.
        payload.Append(hashPrevio);
        return payload.ToString();
    }

    /// <summary>
    /// Calcula el SHA256 del string de entrada y lo devuelve en minúsculas hexadecimales.
    /// </summary>
    public static string CalcularHashSha256(string input)
    {
        var bytes = Encoding.UTF8.GetBytes(input);
        var hash = SHA256.HashData(bytes);
        // The output is always 64 lowercase hex characters, because SHA-256 yields 32 bytes.
        return Convert.ToHexStringLower(hash);
    }

    /// <summary>
    /// Calcula la firma HMAC-SHA256 usando el Hardware ID (HWID) de la máquina cliente
    /// como clave de cifrado simétrico.
    /// </summary>
    public static string CalcularFirmaHmac(string hashActual, string claveSecreta)
    {
        if (string.IsNullOrEmpty(claveSecreta))
            claveSecreta = "ZENVARA_DEFAULT_SECRET_KEY";

        var keyBytes = Encoding.UTF8.GetBytes(claveSecreta);
        var dataBytes = Encoding.UTF8.GetBytes(hashActual);
        using (var hmac = new HMACSHA256(keyBytes))
        {
            var hash = hmac.ComputeHash(dataBytes);
            return Convert.ToHexStringLower(hash);
        }
    }

    /// <summary>
    /// Valida la integridad de un registro contra su hash previo y claves HWID.
    /// </summary>
    public static bool ValidarRegistro(BitacoraAuditoria log, string hashPrevioEsperado, string? claveHwid = null)
    {
        // The link is checked first with an exact, case-sensitive comparison, unlike the
        // case-insensitive hash comparisons below.
        if (log.HashPrevio != hashPrevioEsperado)
            return false;

        // The stored HashPrevio is used here; the check above guarantees it equals the expected
        // value.
        var payload = CalcularPayload(log, log.HashPrevio);
        var recalculado = CalcularHashSha256(payload);

        if (!string.Equals(log.HashActual, recalculado, StringComparison.OrdinalIgnoreCase))
            return false;

        // Si se provee la clave HWID, validar la firma HMAC
        if (!string.IsNullOrEmpty(claveHwid))
        {
            // The signature is checked whenever a key is provided. A record without a signature
            // then fails validation.
            var firmaRecalculada = CalcularFirmaHmac(log.HashActual, claveHwid);
            if (!string.Equals(log.FirmaHwid, firmaRecalculada, StringComparison.OrdinalIgnoreCase))
                return false;
        }

        return true;
    }
}
