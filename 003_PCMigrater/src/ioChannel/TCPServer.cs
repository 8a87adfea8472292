/*
 * Sends a migration to a TcpClient in two phases, each on its own thread. Start runs
 * TCPServerWaitConnectEntry, which accepts peers until one sends the right 6-byte match code, then
 * stores that socket in m_remote and calls m_doUpdateConnectedStatus. StartFileTransfer runs
 * TCPServerTransferEntry, joins it, and rethrows any error it recorded. The stream holds an 8-byte
 * big-endian total, then an 8-byte length and the bytes for each queued file, matching what
 * TcpClient reads. m_bStopServer is the stop signal for both threads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using PCMigrater;
using PCMigrater.Helpers;

namespace ioChannel
{
    public class TcpServer
    {
        /// <summary>
        /// Paths waiting to be sent. sendFile adds them from any thread, and TCPServerTransferEntry
        /// drains them in order.
        /// </summary>
        private ConcurrentQueue<string> m_queue;

        private Thread m_serverThread;

        private string m_serverAddr;
        private int    m_serverPort;
        private string m_matchCode;

        public doUpdateConnectedStatus m_doUpdateConnectedStatus;

        private        Socket   m_serverSocket = null;
        private        Socket   m_remote     = null;
        private        bool     m_bServerHasClient = false;
        /// <summary>
        /// Read in the worker loops and written from other threads, hence volatile; setting it ends
        /// whichever loop is running.
        /// </summary>
        private volatile bool   m_bStopServer = false;
        /// <summary>
        /// Set by the transfer thread on failure and rethrown by StartFileTransfer after Join.
        /// </summary>
        private        Exception m_transferError = null;


        /// <summary>
        /// The code is also copied into UdpScaner.MatchCode, and setMatchCode keeps the two in
        /// step.
        /// </summary>
        public TcpServer(string serverAddr, int serverPort, string code)
        {
            m_serverAddr = serverAddr;
            m_serverPort = serverPort;
            m_matchCode = code;
            PCMigrater.UdpScaner.MatchCode = code;
            m_queue = new ConcurrentQueue<string>();
        }

        public string getMatchCode()
        {
            return m_matchCode;
        }

        public string setMatchCode(string code)
        {
            PCMigrater.UdpScaner.MatchCode = code;
            return m_matchCode = code;
        }


        /// <summary>
        /// Only queues the path; nothing is read or sent until StartFileTransfer runs.
        /// </summary>
        public void sendFile(string file)
        {
            m_queue.Enqueue(file);
            Console.WriteLine(string.Format("send file {0}, length: {1}", file,
                m_queue.IsEmpty));
        }

        /// <summary>
        /// The inverse of TcpClient.Byte2Long: 256 goes on the wire as 00 00 00 00 00 00 01 00.
        /// </summary>
        private Byte[] Long2Byte(Int64 i)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(i));
        }

        /// <summary>
        /// The inner loop ends without success only when m_bStopServer is set, so the outer loop,
        /// which binds the listener, normally runs once.
        /// </summary>
        private void TCPServerWaitConnectEntry()
        {
            Console.WriteLine("server start!");

            IPEndPoint    ipEndpoint = new IPEndPoint(IPAddress.Parse(m_serverAddr), m_serverPort);
            Socket        remote     = null;
            bool          success    = false;
            while (!m_bStopServer)
            {
                m_serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                m_serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 200);
                Console.WriteLine("Begin Listener");

                m_serverSocket.Bind(ipEndpoint);
                m_serverSocket.Listen(0);


                success = false;

                ///awaiting connection
                while (!m_bStopServer)
                {
                    // Cleared on every pass, so ServerHasClient reads true only from an accepted
                    // peer until a rejection or the end of that peer's transfer.
                    m_bServerHasClient = false;

                    // Each pass waits at most 50 microseconds for a pending connection, so the
                    // loop keeps cycling and notices the stop flag quickly.
                    if (m_serverSocket.Poll(50, SelectMode.SelectRead))
                    {
                        Console.WriteLine("Test Remote ");
                        remote = m_serverSocket.Accept();
                        try
                        {
                            MainWindow.displayInfo.DestPCName = Dns.GetHostEntry(((IPEndPoint) remote.RemoteEndPoint).Address).HostName;
                        }
                        catch
                        {
                            MainWindow.displayInfo.DestPCName = ((IPEndPoint) remote.RemoteEndPoint).Address.ToString();
                        }

                        Console.WriteLine("Client Connected!");
                        
                        m_bServerHasClient = true;
                    }
                    else
                    {
                        continue;
                    }

                    if (remote != null)
                    {
                        try
                        {
                            Console.WriteLine("Client Connected! Wait");
                            // The client sends its code just after connecting: it is given 3 s to arrive.
                            if (remote.Poll(3000000, SelectMode.SelectRead))
                            {
                                // The whole 6-byte buffer, including any bytes never filled (left
                                // zero), is decoded and compared with m_matchCode. Each read waits
                                // up to 3 s for data.
                                byte[] head = new byte[6];
                                try
                                {
                                    // The code may come in more than one segment.
                                    int got = 0, recvByte;
                                    while (got < head.Length && remote.Poll(3000000, SelectMode.SelectRead)
                                           && (recvByte = remote.Receive(head, got, head.Length - got, SocketFlags.None)) > 0)
                                        got += recvByte;
                                    // On a mismatch, reply 1, drop the peer and go back to
                                    // waiting; the client reads that 1 as a refusal.
                                    if (m_matchCode != UTF8Encoding.Default.GetString(head))
                                    {
                                        byte[] sendBuf = new byte[1];
                                        sendBuf[0] = 1;
                                        remote.Send(sendBuf, sendBuf.Length, SocketFlags.None);
                                        remote.Close();
                                        remote = null;
                                        continue;
                                    }

                                    // On a match, reply 0, which the client's Connect takes as
                                    // acceptance, and stop accepting.
                                    byte[] sendBuffer = new byte[1];
                                    sendBuffer[0] = 0;
                                    remote.Send(sendBuffer, sendBuffer.Length, SocketFlags.None);
                                    success = true;
                                    break;
                                }
                                catch
                                {
                                    // Any failure during the code exchange drops this peer and
                                    // resumes waiting.
                                    remote.Close();
                                    remote = null;

                                    continue;
                                }
                            }

                            // No data arrived within 3 s, so the peer is dropped.
                            remote.Close();
                            remote = null;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("AcceptCallback Exception " + e.ToString());
                            continue;
                        }

                        continue;
                    }
                }

                if (success)
                {
                    break;
                }
            }

            // A stop request, or a StopServer that cleared the callback, leaves m_remote unset; a
            // later transfer then has no peer and only closes the listener.
            if (!m_bStopServer && m_doUpdateConnectedStatus != null)
            {
                m_remote = remote;
                m_doUpdateConnectedStatus();
            }

            Console.WriteLine("client connected!");
        }

        /// <summary>
        /// Socket.Connected reflects the last send or receive, not a live check; IsConnected polls
        /// the peer instead.
        /// </summary>
        public bool isRemoteConnected()
        {
            if (m_remote != null)
                return m_remote.Connected;
            return false;
        }

        /// <summary>
        /// Works with whatever m_remote the wait phase stored; without one, it only closes the
        /// listening socket.
        /// </summary>
        private void TCPServerTransferEntry()
        {
            Console.WriteLine("server start!");

            Socket     remote     = m_remote;

            if (remote != null)
            {
                FileStream fs = null;
                try
                {
                    // A total of zero is sent as 1, because the client treats a 0 header with
                    // nothing pending as a failed connection.
                    if (MainWindow.displayInfo.migrateBytes == 0) MainWindow.displayInfo.migrateBytes = 1;                    
                    byte[] sendBuffer = Long2Byte(MainWindow.displayInfo.migrateBytes);
                    remote.Send(sendBuffer, sendBuffer.Length, SocketFlags.None);
                    
                    while (!m_bStopServer)
                    {
                        if (!m_queue.IsEmpty)
                        {
                            Console.WriteLine("Client Connected! is not empty");
                            string onePath = string.Empty;
                            // Only this thread dequeues, so once IsEmpty is false, TryDequeue gets
                            // a path.
                            m_queue.TryDequeue(out onePath);
                            Console.WriteLine("AcceptCallback, the path is " + onePath);
                            fs = new FileStream(onePath, FileMode.Open, FileAccess.Read);
                            //获取文件大小

                            byte[] sendSize = Long2Byte(fs.Length);
                            Console.WriteLine(String.Format("the path is {0}, length is {1}, {2}", onePath, fs.Length, sendSize.ToString()));
                            remote.Send(sendSize, sendSize.Length, SocketFlags.None);

                            long pos = 0;


                            // Example: a 5000000-byte file is read in chunks of 2097152, 2097152
                            // and 805696 bytes, with pos reaching 5000000.
                            byte[] contents = new byte[2097152];

                            do
                            {
                                int readLength = fs.Read(contents, 0, contents.Length);
                                int  sentLength = 0;

                                do
                                {
                                    // Send may take fewer bytes than asked, so each chunk is
                                    // resent from sentLength until all readLength bytes are out.
                                    // Every sent byte also advances
                                    // MigrationExecHelper.sendFileLength.
                                    int sendLength = remote.Send(contents, sentLength, readLength - sentLength, SocketFlags.None);
                                    sentLength += sendLength;
                                    MigrationExecHelper.sendFileLength += sendLength;
                                } while (sentLength < readLength);

                                pos += readLength;
                            } while (pos < fs.Length);

                            fs.Close();
                            fs = null;
                            // The run ends as soon as the queue is empty after a file, so paths
                            // queued later are not sent by this run.
                            if (m_queue.IsEmpty)
                                m_bStopServer = true;
                        }
                        else
                        {
                            Thread.Sleep(200);
                        }
                    }

                    Console.WriteLine("Client Connected! Wait end----------------------");
                }
                catch (Exception e)
                {
                    Console.WriteLine("AcceptCallback Exception " + e.ToString());
                    // Errors, including a socket closed by StopServer, are kept for
                    // StartFileTransfer to rethrow.
                    m_transferError = e;
                }
                finally
                {
                    // The peer and any half-sent file are always closed, so the client sees the
                    // end of the stream.
                    if (remote != null)
                    {
                        remote.Close();
                        remote = null;
                    }

                    if (fs != null)
                        fs.Close();
                    m_bServerHasClient = false;
                }
            }

            m_serverSocket.Close();
            Console.WriteLine("server close!");
        }

        public bool ServerHasClient()
        {
            return m_bServerHasClient;
        }

        public void Start()
        {
            // Returns at once; the wait thread reports through m_doUpdateConnectedStatus.
            m_serverThread              = new Thread(TCPServerWaitConnectEntry);
            m_serverThread.IsBackground = true;
            m_serverThread.Name         = "TCPServerWaitConnectEntry";
            m_bStopServer               = false;
            m_serverThread.Start();
        }

        public void StartFileTransfer()
        {
            m_serverThread              = new Thread(TCPServerTransferEntry);
            m_serverThread.IsBackground = true;
            m_serverThread.Name         = "TCPServerTransferEntry";
            // With an empty queue the stop flag starts set, so the thread sends only the total
            // header and closes.
            m_bStopServer               = m_queue.IsEmpty;
            m_transferError             = null;
            m_serverThread.Start();
            // Join makes this call block for the whole transfer. A recorded failure is rethrown as
            // an IOException, with the original as its inner exception.
            m_serverThread.Join();
            if (m_transferError != null)
                throw new IOException("File transfer failed.", m_transferError);
        }

        public void StopServer()
        {
            // Needs a prior Start or StartFileTransfer, since it waits on m_serverThread. Clearing
            // the callback first keeps a wait thread that ends now from storing a peer or
            // reporting a connection.
            m_doUpdateConnectedStatus = null;
            m_bStopServer               = true;
            // Closing the peer's socket ends a transfer blocked on it (Thread.Abort is not
            // supported on .NET); the accept loop ends on m_bStopServer.
            if (m_remote != null)
                m_remote.Close();
            m_remote = null;
            // Blocks, checking every 500 ms, until the last started worker has ended.
            while (m_serverThread.ThreadState != ThreadState.Stopped)
                Thread.Sleep(500);

            // A server stopped once already (by a new wait page, then the fail page) has no socket.
            m_serverSocket?.Close();
            m_serverSocket = null;
        }

        public bool Write(byte[] data)
        {
            // Always refuses; nothing is written through this method.
            Console.WriteLine("TCP Channel doesn't support write operation!");
            return false;
        }

        public bool IsConnected()
        {
            if (m_remote != null)
            {
                try
                {
                    return !(m_remote.Poll(1, SelectMode.SelectRead) && m_remote.Available == 0);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        public bool Close()
        {
            // StopServer is not inside the try, so its exceptions reach the caller; otherwise the
            // result is always true.
            StopServer();
            try
            {
                if (m_serverSocket != null)
                {
                    m_serverSocket.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("TcpServer close exception: " + e.ToString());
            }

            return true;
        }
    }
}
