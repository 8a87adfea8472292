/*
 * Exercises the UDP discovery pair and the TCP ping counter over loopback. The responder on port
 * 9001 is started and stopped through UdpScaner's static state, and udpScan takes the old PC's
 * reply on port 9002. The private counter and tester of TCPScaner are reached by reflection.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PCMigrater;
using Xunit;

namespace Program.Tests.PCMigrater
{
    public class UdpScanerTests
    {
        [Fact]
        public void Responder_EchoesOnlyTheCode_ReportsDisconnect_AndEndsWhenStopped()
        {
            // Only a datagram equal to MatchCode is echoed, so the first reply received must
            // answer the second send. The 2000 ms receive timeout keeps a missing reply from
            // hanging the test.
            UdpScaner.MatchCode = "123456";
            using ManualResetEventSlim disconnected = new ManualResetEventSlim();
            UdpScaner.m_ConnectDisconnect = () => disconnected.Set();
            UdpScaner.UdpScanServer();
            // Keeps the thread so the test can check, after StopServer, that it has ended.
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

                // Sending the word disconnect must make the responder call m_ConnectDisconnect.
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

        [Fact]
        public async Task UdpScan_FindsNothing_WhenNoneAnswersAfterAnEarlierScanWasAnswered()
        {
            using Socket peer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            peer.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            Task<string> first = Task.Run(() => UdpScaner.udpScan("123456"));
            // The old PC's answer: the code, back to the scan's port.
            await Task.Delay(1000);
            peer.SendTo(Encoding.UTF8.GetBytes("123456"), new IPEndPoint(IPAddress.Loopback, 9002));
            Assert.Equal("127.0.0.1", await first);

            // The second scan gets no answer and must not return the address found by the first
            // scan.
            Assert.Equal("", UdpScaner.udpScan("123456"));
        }

        [Fact]
        public async Task TCPScaner_CountsAPingThatFails()
        {
            FieldInfo finished = typeof(TCPScaner).GetField("finishTestNum", BindingFlags.NonPublic | BindingFlags.Static);
            // The counter is static, so it is set to zero first. A ping that fails must still
            // raise it to 1.
            finished.SetValue(null, 0);
            MethodInfo tester = typeof(TCPScaner).GetMethod("Tester", BindingFlags.NonPublic | BindingFlags.Static);

            // A ping to the broadcast address fails here.
            await (Task)tester.Invoke(null, new object[] { "255.255.255.255" });

            Assert.Equal(1, finished.GetValue(null));
        }
    }
}
