using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PCMigrater;
using Xunit;

namespace Program.Tests.PCMigrater
{
    public class UdpScanerTests
    {
        [Fact]
        public void Responder_EchoesOnlyTheCode_ReportsDisconnect_AndEndsWhenStopped()
        {
            UdpScaner.MatchCode = "123456";
            using ManualResetEventSlim disconnected = new ManualResetEventSlim();
            UdpScaner.m_ConnectDisconnect = () => disconnected.Set();
            UdpScaner.UdpScanServer();
            Thread responder = UdpScaner.threadRecv;
            try
            {
                using Socket peer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                peer.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                peer.ReceiveTimeout = 2000;
                IPEndPoint server = new IPEndPoint(IPAddress.Loopback, 9001);

                peer.SendTo(Encoding.UTF8.GetBytes("654321"), server);
                peer.SendTo(Encoding.UTF8.GetBytes("123456"), server);
                byte[] buffer = new byte[64];
                int length = peer.Receive(buffer);
                Assert.Equal("123456", Encoding.UTF8.GetString(buffer, 0, length));

                peer.SendTo(Encoding.UTF8.GetBytes("disconnect"), server);
                Assert.True(disconnected.Wait(2000));
            }
            finally
            {
                UdpScaner.StopServer();
                UdpScaner.m_ConnectDisconnect = null;
            }
            Assert.False(responder.IsAlive);
        }
    }
}
