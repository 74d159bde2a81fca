/*
 * Sends one file in chunks over the network session, from a local gamer to one remote gamer.
 * StartUpload opens the file and sends a start packet carrying the file name. If opening fails,
 * the upload is marked queued so that StartUploadRetry can try again with the stored path and
 * name. SendData is then called repeatedly: it sends one chunk per call and a finished packet
 * after the last byte.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using XNaN;
using XNaN.Graphics;
using System.IO;

namespace XNaN.Objects.Network
{
    public class FileUpload
    {
        private string m_filename = "";

        private LocalNetworkGamer m_from;
        private NetworkGamer m_to;

        private bool m_sendingStarted = false;
        private bool m_sendingFinished = false;
        /// <summary>
        /// Set when the file could not be opened, and cleared on a successful open.
        /// </summary>
        private bool m_queued = false;

        private FileStream m_fileStream;

        /// <summary>
        /// Bytes already sent. SendData compares this with the stream length to detect the end of
        /// the file.
        /// </summary>
        private int m_sentBytes = 0;

        private string m_path;

        public NetworkGamer To
        {
            get { return m_to; }
        }

        public bool SendingStarted
        {
            get { return m_sendingStarted; }
        }

        public bool SendingFinished
        {
            get { return m_sendingFinished; }
        }

        public bool Queued
        {
            get { return m_queued; }
        }

        public string Filename
        {
            get { return m_filename; }
        }

        public FileUpload(LocalNetworkGamer from, NetworkGamer to)
        {
            m_from = from;
            m_to = to;
        }

        /// <summary>
        /// filename is the name sent to the receiver, and path is where the file is read locally.
        /// </summary>
        public void StartUpload(string filename, string path)
        {
            m_path = path;

            m_filename = filename;
            try
            {
                m_fileStream = new FileStream(m_path, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                m_queued = true;
                return;
            }
            m_queued = false;
            m_sendingStarted = true;

            PacketWriter packetWriter = Manager.Session.GetPacketWriter((byte)PacketType.FileTransferStarted);
            packetWriter.Write(m_filename);

            m_from.SendData(packetWriter, SendDataOptions.ReliableInOrder, m_to);
        }

        /// <summary>
        /// Reopens the path stored by StartUpload, so StartUpload must have run first.
        /// </summary>
        public void StartUploadRetry()
        {
            try
            {
                m_fileStream = new FileStream(m_path, FileMode.Open, FileAccess.Read);
            }
            catch
            {
                m_queued = true;
                return;
            }
            m_queued = false;
            m_sendingStarted = true;

            PacketWriter packetWriter = Manager.Session.GetPacketWriter((byte)PacketType.FileTransferStarted);
            packetWriter.Write(m_filename);

            m_from.SendData(packetWriter, SendDataOptions.ReliableInOrder, m_to);
        }

        /// <summary>
        /// Does nothing until sending has started. Each call sends a reliable, in-order packet
        /// holding a byte count followed by up to 1024 bytes. A 2500-byte file takes three calls
        /// that send 1024, 1024 and 452 bytes, then a fourth call that closes the file and sends
        /// the finished packet.
        /// </summary>
        public void SendData()
        {
            if (m_sendingStarted)
            {
                if (m_sentBytes == m_fileStream.Length)
                {                    
                    m_fileStream.Close();
                    m_sendingStarted = false;
                    m_sendingFinished = true;

                    PacketWriter packetWriter = Manager.Session.GetPacketWriter((byte)PacketType.FileTransferFinished);
                    m_from.SendData(packetWriter, SendDataOptions.ReliableInOrder, m_to);
                }
                else
                {
                    int count = 1024;

                    if (m_fileStream.Length - m_sentBytes < 1024)
                    {
                        count = Convert.ToInt32(m_fileStream.Length) - m_sentBytes;
                    }

                    byte[] data = new byte[count];
                    m_fileStream.Read(data, 0, count);

                    PacketWriter packetWriter = Manager.Session.GetPacketWriter((byte)PacketType.FileTransferBytes);
                    packetWriter.Write(count);
                    packetWriter.Write(data);

                    m_from.SendData(packetWriter, SendDataOptions.ReliableInOrder, m_to);
                    m_sentBytes += count;
                }
            }
        }
    }
}
