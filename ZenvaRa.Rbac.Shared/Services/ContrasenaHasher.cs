using System.Security.Cryptography;

namespace ZenvaRa.Rbac.Shared.Services;

/// <summary>
/// Guarda las contraseñas como PBKDF2-SHA256 con sal propia: "PBKDF2$iteraciones$sal$hash".
/// Un valor guardado sin ese prefijo es de antes y se compara tal cual.
/// </summary>
public static class ContrasenaHasher
{
    private const string Prefijo = "PBKDF2$";
    private const int Iteraciones = 100_000;

    public static string Hashear(string contrasena)
    {
        var sal = RandomNumberGenerator.GetBytes(16);
        var hash = Rfc2898DeriveBytes.Pbkdf2(contrasena, sal, Iteraciones, HashAlgorithmName.SHA256, 32);
        return $"{Prefijo}{Iteraciones}${Convert.ToBase64String(sal)}${Convert.ToBase64String(hash)}";
    }

    public static bool Verificar(string contrasena, string guardada)
    {
        if (!guardada.StartsWith(Prefijo, StringComparison.Ordinal))
            return guardada == contrasena;

        var partes = guardada.Split('$');
        var esperado = Convert.FromBase64String(partes[3]);
        var hash = Rfc2898DeriveBytes.Pbkdf2(contrasena, Convert.FromBase64String(partes[2]), int.Parse(partes[1]), HashAlgorithmName.SHA256, esperado.Length);
        return CryptographicOperations.FixedTimeEquals(hash, esperado);
    }
}
