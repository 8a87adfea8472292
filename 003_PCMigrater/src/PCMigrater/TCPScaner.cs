/*
 * Finds peer hosts on the local IPv4 subnets and picks this machine's own address. Each sweep
 * takes every up, non-loopback, multicast-capable interface that has an IPv4 and a DNS-eligible
 * unicast address. It masks each IPv4 address to get the network start and walks the host offsets
 * using IpToInt and IntToIp. Scan pings addresses one after another, telnetScan pings them all in
 * parallel and gathers the hits in shared static state, and GetIPAddrInLAN only lists the
 * addresses. GetLocalIpAddress supplies the address that SearchForDevices uses for an SSDP search
 * built from a match code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Windows;

namespace PCMigrater
{
    public class TCPScaner
    {
        /// <summary>
        /// Hits from telnetScan's parallel pings, kept in a concurrent bag because many Tester
        /// tasks add to it at once. It is static, so two telnetScan calls running together would
        /// clear and fill the same bag.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentBag<string> addrList = new System.Collections.Concurrent.ConcurrentBag<string>();
        /// <summary>
        /// Number of finished Tester tasks, raised with Interlocked and compared by telnetScan
        /// against the number of pings it started.
        /// </summary>
        private static int finishTestNum = 0;
        public static uint IpToInt(string ip)
        {
            string[] ips = ip.Split('.');
            return uint.Parse(ips[0]) << 24 | uint.Parse(ips[1]) << 16 | uint.Parse(ips[2]) << 8 | uint.Parse(ips[3]);
        }

        //数字->ip
        public static string IntToIp(uint ipInt)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append((ipInt >> 24) & 0xFF).Append(".");
            sb.Append((ipInt >> 16) & 0xFF).Append(".");
            sb.Append((ipInt >> 8) & 0xFF).Append(".");
            sb.Append(ipInt & 0xFF);
            return sb.ToString();
        }

        /// <summary>
        /// PingTest returns at once and no caller awaits it, so completion is signalled only
        /// through finishTestNum.
        /// </summary>
        private static async void PingTest(string addr)
        {
            await Tester(addr);
        }

        private static Task Tester(string addr)
        {
            return Task.Run(() =>
            {
                try
                {
                    using Ping pingSender = new Ping();
                    // The 5 ms timeout makes any host that answers slower than that count as
                    // absent.
                    PingReply reply = pingSender.Send(addr, 5);
                    if (reply.Status == IPStatus.Success)
                    {
                        addrList.Add(addr);
                    }
                }
                catch
                {
                    // A ping that fails finds no host; it is still counted, so telnetScan's wait ends.
                }
                // Placed after the try/catch, so each Tester task raises the count exactly once.
                Interlocked.Increment(ref TCPScaner.finishTestNum);
            });
        }

        /// <summary>
        /// Sequential sweep: each address is pinged in turn with a 5 ms timeout, and the ones that
        /// answer go into a local list rather than the static bag.
        /// </summary>
        public static List<string> Scan(int port)
        {
            //扫描网络内主机

            List<string> addrList = new List<string>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => a.SupportsMulticast &&
                 a.OperationalStatus == OperationalStatus.Up &&
                 a.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                 a.GetIPProperties().GetIPv4Properties() != null &&
                  a.GetIPProperties().UnicastAddresses.Any(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork) &&
                    a.GetIPProperties().UnicastAddresses.Any(ua => ua.IsDnsEligible)
                 ))
            {
                IPInterfaceProperties adapterProperties = ni.GetIPProperties();
                foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    var local = TCPScaner.IpToInt(ip.Address.ToString());
                    var localMask = TCPScaner.IpToInt(ip.IPv4Mask.ToString());
                    uint begin = local & localMask;
                    uint length = 0xffffffff - localMask;
                    for (uint i = 0; i < length; i++)
                    {
                        var target = TCPScaner.IntToIp(begin + i);
                        using Ping pingSender = new Ping();
                        PingReply reply = pingSender.Send(target, 5);
                        if (reply.Status == IPStatus.Success)
                        {
                            addrList.Add(target);
                        }
                    }
                }

            }
         
            return addrList;
        }

        /// <summary>
        /// Parallel sweep: starts one Tester task per address, counting them in finishNum, then
        /// polls every 50 ms until finishTestNum catches up, and returns the static bag. The
        /// calling thread blocks the whole time. With no matching interface both counts stay 0 and
        /// an empty bag comes back at once.
        /// </summary>
        public IEnumerable<string> telnetScan(int port)
        {
            int finishNum = 0;
            // Both are reset before any ping starts, because the Tester tasks of this call
            // increment and fill them.
            finishTestNum = 0;
            addrList.Clear();
            //扫描网络内主机

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => a.SupportsMulticast &&
                 a.OperationalStatus == OperationalStatus.Up &&
                 a.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                 a.GetIPProperties().GetIPv4Properties() != null &&
                  a.GetIPProperties().UnicastAddresses.Any(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork) &&
                    a.GetIPProperties().UnicastAddresses.Any(ua => ua.IsDnsEligible)
                 ))
            {
                IPInterfaceProperties adapterProperties = ni.GetIPProperties();
                foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    var local = TCPScaner.IpToInt(ip.Address.ToString());
                    var localMask = TCPScaner.IpToInt(ip.IPv4Mask.ToString());
                    uint begin = local & localMask;
                    uint length = 0xffffffff - localMask;
                    for (uint i = 0; i < length; i++)
                    {
                        var target = TCPScaner.IntToIp(begin + i);

                        finishNum++;
                        PingTest(target);
                    }
                }

            }
            // finishNum is final by now, since every ping was started above, so equality means
            // every task has finished.
            while (true)
            {
                if (finishNum == finishTestNum)
                {
                    return addrList;
                }
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Lists every address of each subnet without probing any of them. Contains drops repeats
        /// when two interfaces cover the same subnet, at the cost of a linear search per address.
        /// </summary>
        public List<string> GetIPAddrInLAN()
        {
            List<string> addrList = new List<string>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => a.SupportsMulticast &&
                 a.OperationalStatus == OperationalStatus.Up &&
                 a.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                 a.GetIPProperties().GetIPv4Properties() != null &&
                  a.GetIPProperties().UnicastAddresses.Any(ua => ua.Address.AddressFamily == AddressFamily.InterNetwork) &&
                    a.GetIPProperties().UnicastAddresses.Any(ua => ua.IsDnsEligible)
                 ))
            {
                IPInterfaceProperties adapterProperties = ni.GetIPProperties();
                foreach (UnicastIPAddressInformation ip in adapterProperties.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    var local = TCPScaner.IpToInt(ip.Address.ToString());
                    var localMask = TCPScaner.IpToInt(ip.IPv4Mask.ToString());
                    uint begin = local & localMask;
                    uint length = 0xffffffff - localMask;
                    for (uint i = 0; i < length; i++)
                    {
                        var target = TCPScaner.IntToIp(begin + i);
                        if(!addrList.Contains(target)) addrList.Add(target);
                    }
                }

            }
            return addrList;
        }


        /// <summary>
        /// Considers IPv4, non-loopback addresses on up interfaces that have a gateway. A
        /// DNS-eligible DHCP address is returned at once. Otherwise it falls back to the first
        /// DNS-eligible address of another origin, then to the first non-eligible one, and returns
        /// the empty string if none qualifies.
        /// </summary>
        public static string GetLocalIpAddress()
        {
            UnicastIPAddressInformation mostSuitableIp = null;

            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var networkInterface in networkInterfaces)
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                    continue;

                var properties = networkInterface.GetIPProperties();
                if (properties.GatewayAddresses.Count == 0)
                    continue;

                foreach (var address in properties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;

                    if (IPAddress.IsLoopback(address.Address))
                        continue;

                    if (!address.IsDnsEligible)
                    {
                        if (mostSuitableIp == null)
                            mostSuitableIp = address;
                        continue;
                    }

                    // The best IP is the IP got from DHCP server
                    if (address.PrefixOrigin != PrefixOrigin.Dhcp)
                    {
                        // A DNS-eligible address replaces an earlier non-eligible pick, but never
                        // an earlier eligible one.
                        if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible)
                            mostSuitableIp = address;
                        continue;
                    }

                    return address.Address.ToString();
                }
            }

            return mostSuitableIp != null
                ? mostSuitableIp.Address.ToString()
                : "";
        }

        /// <summary>
        /// Runs an SSDP search from the address GetLocalIpAddress picks, using a fixed uuid prefix
        /// with matchCode appended as the search target. It returns the host of the first device
        /// found after writing its USN, location, host and port to the console, or the empty string
        /// when nothing answers.
        /// </summary>
        public static async Task<string> SearchForDevices(string matchCode)
        {
            // This statement creates an object that will listen for SSDP and UPnP device discovery responses.
            using (var deviceLocator = new Rssdp.SsdpDeviceLocator(GetLocalIpAddress()))
            {
                // Make a request for the device matching the code.
                var foundDevices = await deviceLocator.SearchAsync("uuid:CAA42739-8F87-4463-B747-6F6DDB"+matchCode);
                foreach (var foundDevice in foundDevices)
                    {
                        Console.WriteLine("Found " + foundDevice.Usn + " at " + foundDevice.DescriptionLocation.ToString());
                        Console.WriteLine(foundDevice.DescriptionLocation.Host);
                    Console.WriteLine(foundDevice.DescriptionLocation.Port);
                        Console.WriteLine();
                    // Returning inside the loop means only the first result is ever used.
                    return foundDevice.DescriptionLocation.Host;
                    
                }
            }
            return "";
        }

        /// <summary>
        /// Blocks the calling thread: one search is waited on for up to 20 seconds, then a fresh
        /// search runs and its result is returned.
        /// </summary>
        public string ssdpScan(string matchCode)
        {
            SearchForDevices(matchCode).Wait(TimeSpan.FromSeconds(20));
            return SearchForDevices(matchCode).GetAwaiter().GetResult();
        }
    }
}
