/*
 * Defines a small byte-channel contract (open by path, write, read, close) whose mode is fixed at
 * construction. It also gives a file-backed implementation in which the server side creates or
 * truncates the file and the client side opens or creates it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Timers;
using System.Windows;

namespace ioChannel
{
    class FileChannle : Channel
    {
        private string fPath;
        private FileStream fStream;

        public FileChannle(ChannelModeEnum mode) : base(mode)
        {
        }

        /// <summary>
        /// Open must run before Write or Read, because both use fStream without a null check.
        /// </summary>
        public override bool Open(string path)
        {
            fPath = path;
            //作为server
            if (channelMode == ChannelModeEnum.Server)
            {
                //创建新文件
                fStream = new FileStream(fPath, FileMode.Create);
            }
            else
            {
                if (File.Exists(fPath) == false)
                {
                    Console.WriteLine("File not exists!");
                }

                // Opened to be read: an existing file keeps its data.
                fStream = new FileStream(fPath, FileMode.OpenOrCreate);
            }

            return true;
        }

        public override bool Write(byte[] data)
        {
            fStream.Write(data, 0, data.Length);
            return true;
        }

        /// <summary>
        /// The buffer is sized to the whole stream length, so right after Open this returns the
        /// file's full contents in one array.
        /// </summary>
        public override byte[] Read()
        {
            byte[] fileContent = new byte[fStream.Length];
            fStream.Read(fileContent, 0, fileContent.Length);
            return fileContent;
        }

        /// <summary>
        /// Close can be called before Open, since fStream is checked for null. Only a writable
        /// stream is flushed and closed, and the result is always true.
        /// </summary>
        public override bool Close()
        {
            if (fStream != null)
            {
                if (fStream.CanWrite)
                {
                    fStream.Flush();
                    fStream.Close();
                }
            }

            return true;
        }
    }

    abstract class Channel
    {
        protected ChannelModeEnum channelMode;
        public    abstract bool   Open(string path);

        public abstract bool   Write(byte[] data);
        public abstract byte[] Read();
        public    abstract bool Close();

        public Channel(ChannelModeEnum mode) { channelMode = mode; }
    }
}
