// Stand-in for Rssdp (not served): SsdpDeviceLocator sends an SSDP M-SEARCH from a local address and
// returns the devices that answer within the search wait; SsdpRootDevice is the device type only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Rssdp
{
    /// <summary>
    /// Empty in this stub, unlike Rssdp's SsdpRootDevice, which carries a device description such
    /// as its location, UUID and friendly name.
    /// </summary>
    public class SsdpRootDevice
    {
    }

    /// <summary>
    /// This stub has only Usn and DescriptionLocation. Rssdp's class also carries the notification
    /// type and cache lifetime of the answer.
    /// </summary>
    public class DiscoveredSsdpDevice
    {
        public string Usn { get; set; }

        public Uri DescriptionLocation { get; set; }
    }

    public sealed class SsdpDeviceLocator : IDisposable
    {
        private static readonly IPEndPoint MulticastEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
        private readonly Socket socket;

        public SsdpDeviceLocator(string localIpAddress)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPAddress local = string.IsNullOrEmpty(localIpAddress) ? IPAddress.Any : IPAddress.Parse(localIpAddress);
            socket.Bind(new IPEndPoint(local, 0));
        }

        public async Task<IEnumerable<DiscoveredSsdpDevice>> SearchAsync(string searchTarget)
        {
            TimeSpan wait = TimeSpan.FromSeconds(3);
            string request = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: "
                + (int)wait.TotalSeconds + "\r\nST: " + searchTarget + "\r\n\r\n";
            await socket.SendToAsync(Encoding.ASCII.GetBytes(request), SocketFlags.None, MulticastEndPoint);

            List<DiscoveredSsdpDevice> devices = new List<DiscoveredSsdpDevice>();
            byte[] buffer = new byte[8192];
            using (CancellationTokenSource cts = new CancellationTokenSource(wait))
            {
                try
                {
                    while (true)
                    {
                        SocketReceiveFromResult r = await socket.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0), cts.Token);
                        DiscoveredSsdpDevice device = Parse(Encoding.ASCII.GetString(buffer, 0, r.ReceivedBytes));
                        if (device != null && device.Usn.StartsWith(searchTarget, StringComparison.OrdinalIgnoreCase)
                            && !devices.Exists(d => d.Usn == device.Usn))
                            devices.Add(device);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
            return devices;
        }

        /// <summary>
        /// Reads USN and LOCATION from an HTTP-over-UDP search response; null when either is missing.
        /// </summary>
        private static DiscoveredSsdpDevice Parse(string response)
        {
            string usn = null;
            Uri location = null;
            foreach (string line in response.Split("\r\n"))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (name.Equals("USN", StringComparison.OrdinalIgnoreCase))
                    usn = value;
                else if (name.Equals("LOCATION", StringComparison.OrdinalIgnoreCase))
                    Uri.TryCreate(value, UriKind.Absolute, out location);
            }
            return usn == null || location == null ? null : new DiscoveredSsdpDevice { Usn = usn, DescriptionLocation = location };
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
