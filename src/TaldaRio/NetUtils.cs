/*
 * Finds one IPv4 address of the device, inside or outside the private ranges, from interfaces that
 * are up and not loopback; both getters share FindAddress and differ only in the range flag.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TaldaRio
{
    /// <summary>
    /// The device's own IPv4 addresses, for the admin info panels ("unknown" when there is none).
    /// </summary>
    public static class NetUtils
    {
        public static string GetPrivateIp()
        {
            return FindAddress(true);
        }

        public static string GetPublicIp()
        {
            return FindAddress(false);
        }

        private static string FindAddress(bool privateRange)
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && IsPrivate(a.GetAddressBytes()) == privateRange);
            return address != null ? address.ToString() : "unknown";
        }

        private static bool IsPrivate(byte[] b)
        {
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] < 32) || (b[0] == 192 && b[1] == 168);
        }
    }
}
