/*
 * Lists the IPv4 addresses of network interfaces that are up and not loopback, in two stages.
 * First it keeps interfaces that have at least one IPv4 address. Then it collects their IPv4
 * addresses, minus some prefixes. It returns null when no interface qualifies, and an empty list
 * when every address is filtered out.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace MauiWebApi;

public static class NetworkHelper
{


    public static List<IPAddress>? GetIpAddress()
    {
        // The loopback test sits inside Any, but it checks the interface type, so it removes whole
        // loopback interfaces.
        var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
             .Where(network => network.OperationalStatus == OperationalStatus.Up
                         && network.GetIPProperties().UnicastAddresses
                             .Any(ai => ai.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                                 && network.NetworkInterfaceType != NetworkInterfaceType.Loopback) // 排除回环接口

             )
             .ToArray();


        if (networkInterfaces.Length is 0)
        {
            return null;
        }
        List<IPAddress> ips = new();
        foreach (var networkInterface in networkInterfaces)
        {
            var ipProperties = networkInterface.GetIPProperties();
            // The prefixes are compared as text, so "172" drops every 172.x address, and "10.7"
            // drops 10.7.x as well as 10.70.x through 10.79.x.
            var unicastAddresses = ipProperties.UnicastAddresses
                  .Where(ai =>
                          ai.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                          && !ai.Address.ToString().StartsWith("169")
                          && !ai.Address.ToString().StartsWith("127")
                          && !ai.Address.ToString().StartsWith("10.7")
                          && !ai.Address.ToString().StartsWith("172")
                          )
                  .Select(a => a.Address);

            ips.AddRange(unicastAddresses);
        }
        return ips;
    }
}
