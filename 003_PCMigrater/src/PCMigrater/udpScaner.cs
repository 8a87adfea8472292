/*
 * Finds a peer over UDP through a shared match code and lets peers signal a disconnect.
 * UdpScanServer binds port 9001 and runs ServerRecvMsg on a background thread, which echoes any
 * datagram equal to MatchCode and calls m_ConnectDisconnect on "disconnect". udpScan binds port
 * 9002, sends the code to every address of each local IPv4 subnet on 9001, and lets ClientRecvMsg
 * record the first sender that echoes it. Closing a socket is what ends either receive loop, so
 * StopServer and udpScan close before they join.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;

namespace PCMigrater
{
    class UdpScaner
    {
        public static Socket Server = null;
        public static Thread threadRecv = null;
        /// <summary>
        /// Both udpScan and sendDisconnect bind this socket to port 9002, so the two cannot run at
        /// the same time without the second Bind throwing.
        /// </summary>
        public static Socket Client;
        /// <summary>
        /// The server echoes only datagrams equal to this value, so on the answering machine it
        /// must be set before a scan arrives; udpScan sets it on the scanning side.
        /// </summary>
        public static string MatchCode;
        public static ioChannel.doMigrate m_ConnectDisconnect;
        

        private static void ServerRecvMsg()
        {

            while (true)
            {
                try
                {
                    EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] result = new byte[256];
                    // Fills remote with the sender, so the echo goes back to the sender's own
                    // port, which is 9002 for udpScan.
                    int receiveLength = Server.ReceiveFrom(result, ref remote);
                    string msg = Encoding.UTF8.GetString(result, 0, receiveLength);
                    if (msg == MatchCode)
                    {
                        Server.SendTo(Encoding.UTF8.GetBytes(msg), remote);
                    }
                    else if (msg == "disconnect")
                    {
                        if (m_ConnectDisconnect != null)
                        {
                            m_ConnectDisconnect();
                        }

                    }
                }
                catch (System.ObjectDisposedException)
                {
                    // The socket was closed: the responder ends.
                    return;
                }
                catch
                {
                }
            }
        }

        public static void UdpScanServer()
        {
            Server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Fixed port 9001 is where udpScan and sendDisconnect aim their datagrams.
            Server.Bind(new IPEndPoint(IPAddress.Any, 9001));
            threadRecv = new Thread(ServerRecvMsg);
            threadRecv.IsBackground = true;
            threadRecv.Start();
        }

        /// <summary>
        /// ClientRecvMsg writes this and udpScan reads it after Join, so the write is complete
        /// before the value is returned.
        /// </summary>
        private static string serverAddr = "";
        private static void ClientRecvMsg()
        {

            while (true)
            {
                try
                {
                    EndPoint remote = new IPEndPoint(IPAddress.Any, 9001);
                    byte[] result = new byte[256];
                    int receiveLength = Client.ReceiveFrom(result, ref remote);
                    string msg = Encoding.UTF8.GetString(result, 0, receiveLength);
                    // Only the first matching reply is kept; once the loop returns, later replies
                    // stay unread until Close.
                    if (msg == MatchCode)
                    {
                        serverAddr = ((IPEndPoint)remote).Address.ToString();
                        return;
                    }
                }
                catch (System.ObjectDisposedException)
                {
                    // The socket was closed: the scan is over.
                    return;
                }
                catch
                {

                }
            }
            
        }

        /// <summary>
        /// Sends a single "disconnect" datagram to port 9001 at addr, which makes the ServerRecvMsg
        /// there call m_ConnectDisconnect; no reply is awaited.
        /// </summary>
        public static void sendDisconnect(string addr)
        {

            Client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Client.Bind(new IPEndPoint(IPAddress.Any, 9002));
            try
            {
                EndPoint point = new IPEndPoint(IPAddress.Parse(addr), 9001);
                Client.SendTo(Encoding.UTF8.GetBytes("disconnect"), point);
            }
            finally
            {
                // Port 9002 is freed for the next scan, also when the send fails.
                Client.Close();
            }

        }

        public static string udpScan(string code)
        {
            MatchCode = code;
            // An address found by an earlier scan is not this scan's answer.
            serverAddr = "";
            Client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Client.Bind(new IPEndPoint(IPAddress.Any, 9002));
            Thread recvThread = new Thread(ClientRecvMsg);
            recvThread.IsBackground = true;
            recvThread.Start();
            try
            {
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
                            EndPoint endPoint = new IPEndPoint(IPAddress.Parse(target), 9001);
                            try
                            {
                                Client.SendTo(Encoding.UTF8.GetBytes(code), endPoint);
                            }
                            catch
                            {
                                // An address that cannot be sent to is skipped; the sweep goes on.
                            }
                        }
                    }
                }
            }catch
            {

            }

            // Echoes get 3 seconds after the last send. Closing the socket then ends ClientRecvMsg
            // if nothing matched, and Join waits for it, so serverAddr is final and empty when no
            // peer answered.
            Thread.Sleep(3000);
            Client.Close();
            recvThread.Join();
            return serverAddr;
        }

        public static void StopServer()
        {
            // Closing first unblocks ServerRecvMsg so Join can return, and the fields are cleared
            // only after the thread has ended.
            if(Server!=null) Server.Close();
            if(threadRecv!=null)
            {
              threadRecv.Join();
            }
            Server = null;
            threadRecv = null;
        }
    }
}
