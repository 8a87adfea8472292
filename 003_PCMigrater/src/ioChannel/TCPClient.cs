/*
 * Receives a migration from a TcpServer. It finds the server with UdpScaner, connects over TCP,
 * proves itself with the match code, then pulls the size header and the files. Connect must
 * succeed before Start, because PerformConnection and the read methods all use the static
 * m_clientSocket that Connect fills. Start runs PerformConnection on a background thread and waits
 * for it, so the caller blocks until the transfer ends. Outcomes reach the UI through
 * MainWindow.displayInfo, MigrationExecHelper.sendFileLength and the three doMigrate callbacks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using ioChannel;
using PCMigrater;
using PCMigrater.Helpers;

namespace ioChannel
{
public     class TcpClient
    {
        /// <summary>
        /// Static, like the port and the code, so the static tryConnect can read and set it; all
        /// instances share this one socket.
        /// </summary>
        private static Socket m_clientSocket;
        private        string m_serverAddr;
        private static int    m_serverPort;
        private        string m_path;
        private static string m_matchCode;
        
        /// <summary>
        /// Counts finished tryConnect tasks. Each task adds exactly one, whether or not it
        /// connected, and Connect resets the count to 0.
        /// </summary>
        private static int finishTestNum;


        /// <summary>
        /// Invoked on the client thread. m_StartTransferFiles fires once the size header arrives,
        /// m_doMigrate after a successful receive, and m_ConnectFail on failure. Any of them may be
        /// null.
        /// </summary>
        public doMigrate m_doMigrate;
        public doMigrate m_StartTransferFiles;
        public doMigrate m_ConnectFail;

        public Thread ClientThread;

        public TcpClient(string Addr, int Port, string matchCode)
        {
            m_serverAddr = Addr;
            m_serverPort = Port;
            m_matchCode  = matchCode;
        }

        /// <summary>
        /// Makes one handshake attempt against the given address on a thread-pool task, using the
        /// shared port and code. Success stores the socket in m_clientSocket, a refusal closes it,
        /// and any exception is logged and swallowed.
        /// </summary>
        private static Task tryConnect(string addr)
        {
            return Task.Run(() =>
            {
                try
                {
                    string serverAddr = addr;
                    int    serverPort = m_serverPort;

                    IPAddress   ipAddress  = IPAddress.Parse(serverAddr);
                    IPEndPoint  ipEndpoint = new  IPEndPoint(ipAddress, serverPort);
                    Socket      socket     = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(ipEndpoint);

                    Console.WriteLine("try to connect " + ipAddress + " - " + m_matchCode);

                    socket.Send(UTF8Encoding.UTF8.GetBytes(m_matchCode), UTF8Encoding.UTF8.GetBytes(m_matchCode).Length, SocketFlags.None);
                    // Stays 1 (refused) when the server closes without answering.
                    byte[] buff = new byte[] { 1 };
                    socket.Receive(buff, buff.Length, SocketFlags.None);
                    if (buff[0] == 0)
                    {
                        m_clientSocket = socket;
                        Console.WriteLine("try to connect  connected");

                        try
                        {
                            // Reverse DNS gives a display name; if the lookup throws, the IP text
                            // is shown instead.
                            MainWindow.displayInfo.SrcPCName = Dns.GetHostEntry(ipAddress).HostName;
                        }
                        catch
                        {
                            MainWindow.displayInfo.SrcPCName = ipAddress.ToString();
                        }
                    }
                    else
                        socket.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine("connect error: " + e.ToString());
                }
                Interlocked.Increment(ref finishTestNum);
            });
        }

        /// <summary>
        /// Returns true only after the server accepted the code. The socket stays open in
        /// m_clientSocket, and the server address is kept for Disconnect.
        /// </summary>
        public bool Connect()
        {
            bool connected = false;
            finishTestNum = 0;
            m_clientSocket = null;
            string hostIp = PCMigrater.UdpScaner.udpScan(m_matchCode);
            // An empty scan result means no server answered for this code, so no TCP attempt is
            // made and false is returned.
            if ("" != hostIp)
            {
                Socket socket = null;
                try
                {
                    IPAddress  ipAddress  = IPAddress.Parse(hostIp);
                    IPEndPoint ipEndpoint = new IPEndPoint(ipAddress, m_serverPort);
                    socket                = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(ipEndpoint);

                    Console.WriteLine("try to connect " + ipAddress + " - " + m_matchCode);

                    // The server reads a 6-byte code and answers with one byte: 0 for a match, 1
                    // otherwise.
                    socket.Send(UTF8Encoding.UTF8.GetBytes(m_matchCode), UTF8Encoding.UTF8.GetBytes(m_matchCode).Length, SocketFlags.None);
                    // Stays 1 (refused) when the server closes without answering.
                    byte[] buff = new byte[] { 1 };
                    socket.Receive(buff, buff.Length, SocketFlags.None);
                    if (buff[0] == 0)
                    {
                        m_serverAddr   = hostIp;
                        connected        = true;
                        m_clientSocket = socket;
                        Console.WriteLine("try to connect  connected");
                        try
                        {
                            MainWindow.displayInfo.SrcPCName = Dns.GetHostEntry(ipAddress).HostName;
                        }
                        catch
                        {
                            MainWindow.displayInfo.SrcPCName = ipAddress.ToString();
                        }
                    }
                    else
                    {
                        socket.Close();
                        connected = false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("connect error: " + e.ToString());
                    // socket is still null if Parse threw before it was created, hence the
                    // null-conditional close.
                    socket?.Close();
                }
            }

            return connected;
        }

        /// <summary>
        /// Join makes Start synchronous: it returns only after PerformConnection has finished,
        /// including the whole file receive.
        /// </summary>
        public void Start()
        {
            ClientThread              = new Thread(PerformConnection);
            ClientThread.IsBackground = true;
            ClientThread.Start();
            ClientThread.Join();
        }

        public void Disconnect()
        {
            // Uses the address saved by a successful Connect; before that, m_serverAddr holds the
            // constructor's Addr.
            PCMigrater.UdpScaner.sendDisconnect(m_serverAddr);
        }

        public void Stop()
        {
            // Closing the socket ends the client thread blocked on it; Thread.Abort is not supported on .NET.
            if (m_clientSocket != null) m_clientSocket.Close();
        }

        public void setPath(string path)
        {
            m_path = path;
        }

        private void PerformConnection()
        {
            Console.WriteLine("client start! path is " + m_path);
            byte[] data = new byte[8];

            try
            {
                // The first 8 bytes are the sender's total migration size. Any exception while
                // reading them counts as a failed connection.
                ReceiveLength(data);
            }
            catch
            {
                if (m_ConnectFail != null)
                {
                    m_ConnectFail();
                }

                return;
            }

            long  dataSize     = Byte2Long(data);

            // A zero header with nothing pending means the peer closed before sending it, since
            // ReceiveLength then leaves the buffer all zero. The server never sends 0 as a real
            // total, because it raises 0 to 1.
            if (dataSize == 0 && m_clientSocket.Available == 0)
            {
                if (m_ConnectFail != null)
                {
                    m_ConnectFail();
                }
            }
            else
            {
                // The sender's total replaces the local migrateBytes, so the size shown is the
                // source machine's.
                MainWindow.displayInfo.migrateBytes  = dataSize;
                MainWindow.displayInfo.MigrateSize = MigrateDisplayInfo.Bytes2String(MainWindow.displayInfo.migrateBytes);
                if (m_StartTransferFiles != null)
                {
                    m_StartTransferFiles();
                }

                // DoReceiveFiles is handed this client to read from. Its result picks which
                // callback runs, and the socket is closed afterwards either way.
                bool result = MigrationExecHelper.DoReceiveFiles(this, m_path);
                if (!result)
                {
                    if (m_ConnectFail != null)
                    {
                        m_ConnectFail();
                    }
                }
                else
                {
                    if (m_doMigrate != null)
                    {
                        m_doMigrate();
                    }
                }

                Close();
            }
        }

        /// <summary>
        /// Example: wire bytes 00 00 00 00 00 00 01 00, read by BitConverter on a little-endian
        /// machine, give 0x0001000000000000, and NetworkToHostOrder swaps that to 256.
        /// TcpServer.Long2Byte writes this layout.
        /// </summary>
        private long Byte2Long(byte[] b)
        {
            long value = BitConverter.ToInt64(b, 0);
            return IPAddress.NetworkToHostOrder(value);
        }

        /// <summary>
        /// Always refuses; this side only receives.
        /// </summary>
        public bool Write(byte[] data)
        {
            Console.WriteLine("TCP Channel doesn't support write operation!");
            return false;
        }

        public byte[] Read()
        {
            byte[] emptyBuf = Encoding.UTF8.GetBytes("");
            m_clientSocket.Receive(emptyBuf, emptyBuf.Length, SocketFlags.None);

            //读file名长度
            byte[] fileNameLenBuf = new byte[8];
            ReceiveLength(fileNameLenBuf);
            Int64 fileNameLen = Byte2Long(fileNameLenBuf);

            //读name
            byte[] fileNameBuf = ReceiveBytes(fileNameLen);

            return fileNameBuf;
        }

        /// <summary>
        /// Loops until exactly length bytes have arrived, because one Receive may return fewer.
        /// Example: a length of 5000000 takes at least three reads of up to 2097152 bytes. A length
        /// of 0 returns an empty array without touching the socket.
        /// </summary>
        private byte[] ReceiveBytes(long length)
        {
            if (length < 0)
            {
                throw new InvalidDataException("Invalid length received: " + length);
            }

            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buf       = new byte[(int)Math.Min(length, 2 * 1024 * 1024)];
                long   remaining = length;
                while (remaining > 0)
                {
                    int recvByte = m_clientSocket.Receive(buf, (int)Math.Min(buf.Length, remaining), SocketFlags.None);
                    if (recvByte <= 0)
                    {
                        throw new IOException("Connection closed while receiving data.");
                    }

                    ms.Write(buf, 0, recvByte);
                    remaining -= recvByte;
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Fills lengthBuf with an 8-byte length however TCP splits it; all zero (length 0) when the peer
        /// closed before it.
        /// </summary>
        private void ReceiveLength(byte[] lengthBuf)
        {
            int recvByte = m_clientSocket.Receive(lengthBuf, lengthBuf.Length, SocketFlags.None);
            if (recvByte > 0)
                ReceiveBytes(lengthBuf.Length - recvByte).CopyTo(lengthBuf, recvByte);
        }

        /// <summary>
        /// Reads one whole file into memory, using the same 8-byte length prefix as
        /// ReadFile(string).
        /// </summary>
        public byte[] ReadFile()
        {
            //读file大小
            byte[] fileSizeBuf = new byte[8];
            ReceiveLength(fileSizeBuf);
            Int64 fileSize = Byte2Long(fileSizeBuf);

            Console.WriteLine(String.Format("read file {0}", fileSize));
            //接收文件
            byte[] fsBuf = ReceiveBytes(fileSize);

            return fsBuf;
        }

        /// <summary>
        /// Streams one file straight to disk in chunks of up to 2 MiB, overwriting any existing
        /// file at path. Each chunk is added to MigrationExecHelper.sendFileLength, the progress
        /// counter the sending side also increments.
        /// </summary>
        public void ReadFile(string path)
        {
            //读file大小
            byte[] fileSizeBuf = new byte[8];
            ReceiveLength(fileSizeBuf);
            Int64 fileSize = Byte2Long(fileSizeBuf);

            // Closed on every path, also when a cancel closes the socket mid-file.
            using FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);

            int recvByte = 0;

            Console.WriteLine(String.Format("read file {0}", fileSize));
            long pos     = 0;
            long remaining = fileSize - pos;

            do
            {
                //接收文件
                byte[] fsBuf = new byte[2 * 1024 * 1024];
                recvByte = m_clientSocket.Receive(fsBuf, remaining>2*1024*1024 ?2 * 1024 * 1024:(int)remaining, SocketFlags.None);
                // A zero read while bytes remain means the peer closed. For an empty file, the
                // single pass asks for 0 bytes, gets 0, and the loop ends, leaving an empty file.
                if (recvByte == 0 && remaining > 0)
                {
                    throw new IOException("Connection closed while receiving data.");
                }
                MigrationExecHelper.sendFileLength += recvByte;

                fs.Write(fsBuf, 0, recvByte);
                pos     += recvByte;
                remaining =  fileSize - pos;
            } while (remaining != 0);
        }

        /// <summary>
        /// A read poll is true when data is pending or when the peer has closed. So true with
        /// nothing available is taken as closed: a peer that shut down gives Poll true and
        /// Available 0, and false is returned.
        /// </summary>
        public bool IsConnected()
        {
            if (m_clientSocket != null)
            {
                try
                {
                    return !(m_clientSocket.Poll(1, SelectMode.SelectRead) && m_clientSocket.Available == 0);
                }
                catch (Exception e)
                {
                    Console.WriteLine("TCP Client check connect fail" + e.StackTrace);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, and the result is always true.
        /// </summary>
        public bool Close()
        {
            try
            {
                if (m_clientSocket != null)
                {
                    try
                    {
                        m_clientSocket.Close();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Close exception: " + e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("client close " + e.ToString());
            }


            return true;
        }
    }
}
