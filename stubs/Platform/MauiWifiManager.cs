// Stand-in for Plugin.MauiWifiManager (not served here): no network is joined until ConnectWifi, which
// joins the one it names; GetNetworkInfo then gives its SSID and this machine's first IPv4 address.
using System.Buffers.Binary;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MauiWifiManager.Abstractions;

namespace MauiWifiManager.Abstractions
{
    public enum WifiErrorCodes { Success, NoConnection }

    public class NetworkData
    {
        public string Ssid { get; set; }
        public int? IpAddress { get; set; }
    }

    public class NetworkDataModel
    {
        public WifiErrorCodes ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public NetworkData Data { get; set; }
    }
}

namespace MauiWifiManager
{
    public static class CrossWifiManager
    {
        public static WifiNetworkService Current { get; } = new();
    }

    public class WifiNetworkService
    {
        string joinedSsid;

        public static void Init(object activity) { }

        public Task<NetworkDataModel> ConnectWifi(string ssid, string password)
        {
            joinedSsid = ssid;
            return GetNetworkInfo();
        }

        public Task<NetworkDataModel> GetNetworkInfo() => Task.FromResult(joinedSsid == null
            ? new NetworkDataModel { ErrorCode = WifiErrorCodes.NoConnection, ErrorMessage = "Not connected to Wi-Fi" }
            : new NetworkDataModel { Data = new NetworkData { Ssid = joinedSsid, IpAddress = FirstIPv4() } });

        // Network byte order: the first octet is the most significant, as WifiManager's
        // ConvertToIpAddress reads it.
        static int FirstIPv4()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
            return BinaryPrimitives.ReadInt32BigEndian(address.GetAddressBytes());
        }
    }
}
