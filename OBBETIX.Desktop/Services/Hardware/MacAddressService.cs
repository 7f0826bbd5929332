/*
 * Collects identifying data for the machine: a MAC address, the computer name and the OS
 * description. Each method catches errors and returns a fixed fallback string, so callers always
 * get a value.
 */
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace OBBETIX.Desktop.Services.Hardware;

public class MacAddressService : IMacAddressService
{
    public string ObtenerDireccionMAC()
    {
        try
        {
            // Only interfaces that are up and are neither loopback nor tunnel are considered. Any
            // interface whose lowercased description contains virtual, pseudo, vmware, hyper-v,
            // vpn, tap or bluetooth is also dropped.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up &&
                              nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                              nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                              !nic.Description.ToLowerInvariant().Contains("virtual") &&
                              !nic.Description.ToLowerInvariant().Contains("pseudo") &&
                              !nic.Description.ToLowerInvariant().Contains("vmware") &&
                              !nic.Description.ToLowerInvariant().Contains("hyper-v") &&
                              !nic.Description.ToLowerInvariant().Contains("vpn") &&
                              !nic.Description.ToLowerInvariant().Contains("tap") &&
                              !nic.Description.ToLowerInvariant().Contains("bluetooth"));

            // Priorizar interfaces Ethernet físicas, luego Wireless (Wi-Fi), luego el resto
            var ordenadas = interfaces
                .OrderByDescending(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .ThenByDescending(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            // Ethernet sorts first and Wi-Fi second because true orders above false in a
            // descending sort. The first 6-byte address wins and is written as uppercase hex
            // pairs, so bytes 0A 1B 2C 3D 4E 5F become "0A:1B:2C:3D:4E:5F".
            foreach (var nic in ordenadas)
            {
                var mac = nic.GetPhysicalAddress().GetAddressBytes();
                if (mac.Length == 6)
                {
                    return string.Join(":", mac.Select(b => b.ToString("X2")));
                }
            }

            // Tomar cualquier otra interfaz con dirección física válida
            var firstNic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(nic => nic.GetPhysicalAddress().GetAddressBytes().Length == 6);
            // This second pass ignores the status and description filters and takes any interface
            // with a 6-byte address, in the order the system lists them.
            if (firstNic != null)
            {
                var mac = firstNic.GetPhysicalAddress().GetAddressBytes();
                return string.Join(":", mac.Select(b => b.ToString("X2")));
            }
        }
        catch { }

        // Reached when no interface qualifies or when enumerating the interfaces throws.
        return "00:00:00:00:00:00";
    }

    public string ObtenerNombrePC()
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
            return "Windows";
        }
    }
}
