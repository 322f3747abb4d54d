/*
 * Holds static port and address settings and works out this machine's IPv4 address.
 * MyLocalIPAddress asks the OS which local address routes outward and falls back to scanning
 * network interfaces, and GetLocalIPAddress turns that result into text. GetLocalIPAddress_ is a
 * separate lookup through DNS that writes every resolved address to the console.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Net.NetworkInformation;

namespace CloudDriveService
{
    public class GlobalVars
    {
        public static int httpPort = 6874;
        public static string LocalIPAddress = "127.0.0.1";
        public static IPAddress MyLocalIPAddress()
        {
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
                {
                    // Connecting a datagram socket sends no packet; it only makes the OS choose a
                    // route, so LocalEndPoint then holds the local address of the outbound
                    // interface.
                    socket.Connect("8.8.8.8", 65530);
                    IPEndPoint? endPoint = (IPEndPoint?)socket.LocalEndPoint;
                    return endPoint.Address;
                }
            }
            catch
            {
                // Takes the first interface that is up and not loopback; if that interface has
                // only IPv6 addresses, the result is null.
                var host = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(c => c.NetworkInterfaceType != NetworkInterfaceType.Loopback && c.OperationalStatus == OperationalStatus.Up);
                if (host != null)
                    return host.GetIPProperties().UnicastAddresses.Where(c => c.Address.AddressFamily == AddressFamily.InterNetwork).Select(c => c.Address).FirstOrDefault();
                else
                    return null;
            }
        }
        public static string GetLocalIPAddress()
        {
            var ip = MyLocalIPAddress();
            if (ip != null)
            {
                return ip.ToString();
            }
            // Callers always get a string, so a failed lookup shows up as this text rather than as
            // null.
            return "null address";
        }
        public static string GetLocalIPAddress_()
        {
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                String namestring = Environment.MachineName + " vs " + Dns.GetHostName();
                Console.WriteLine("Hostnames: " + namestring);
                foreach (var ip in host.AddressList)
                {
                    Console.WriteLine(host.HostName + " : " + ip.ToString() + " : " + ip.AddressFamily.ToString());
                }
                foreach (var ip in host.AddressList)
                {
                    Console.WriteLine("ip :" + ip.ToString());
                    // Returns the first IPv4 address in DNS order and skips any IPv6 entries.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        Console.WriteLine("final ip: " + ip.ToString());
                        return ip.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetLocalIPAddress error:" + ex.Message);
            }
            // Reached both on an exception and when DNS yields no IPv4 address.
            return "127.0.0.1";
        }
    }
}
