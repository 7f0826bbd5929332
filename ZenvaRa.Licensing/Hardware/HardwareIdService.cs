using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace ZenvaRa.Licensing.Hardware;

/// <summary>
/// Identificador del equipo: hash SHA-256 del nombre del equipo, la plataforma y la MAC física principal.
/// Debe ser estable, porque también firma el registro anti-retroceso del reloj.
/// </summary>
public class HardwareIdService : IHardwareIdService
{
    private string? _hardwareId;

    public string ObtenerHardwareId()
    {
        if (_hardwareId != null) return _hardwareId;

        var datos = $"{ObtenerNombreEquipo()}|{RuntimeInformation.OSArchitecture}|{ObtenerPlataforma()}|{ObtenerMacPrincipal()}";
        _hardwareId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(datos)));
        return _hardwareId;
    }

    public string ObtenerNombreEquipo()
    {
        try
        {
            return Environment.MachineName;
        }
        catch
        {
            return "PC-Desconocida";
        }
    }

    public string ObtenerSistemaOperativo()
    {
        try
        {
            return RuntimeInformation.OSDescription;
        }
        catch
        {
            return ObtenerPlataforma();
        }
    }

    private static string ObtenerPlataforma()
    {
        if (OperatingSystem.IsWindows()) return "Windows";
        if (OperatingSystem.IsMacOS()) return "macOS";
        if (OperatingSystem.IsLinux()) return "Linux";
        return "Otro";
    }

    private static string ObtenerMacPrincipal()
    {
        try
        {
            // Se ignora si la interfaz está activa, para que el id no cambie al desconectar la red.
            // Ethernet primero y luego Wi-Fi; el orden por Id mantiene el resultado estable.
            var mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                              nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .OrderByDescending(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .ThenByDescending(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .ThenBy(nic => nic.Id, StringComparer.Ordinal)
                .Select(nic => nic.GetPhysicalAddress().GetAddressBytes())
                .FirstOrDefault(bytes => bytes.Length == 6);

            if (mac != null) return Convert.ToHexString(mac);
        }
        catch { }

        return "000000000000";
    }
}
