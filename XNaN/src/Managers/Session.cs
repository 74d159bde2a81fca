/*
 * Wraps one XNA NetworkSession and the traffic this game sends over it. Creating, finding and
 * joining sessions run asynchronously, and callers poll flags such as IsFinding, IsJoining and
 * HasJoinError while the callbacks fill in the results. Update ticks the session and pumps file
 * uploads, moving queued uploads in as active ones finish. ParsePacket feeds incoming file chunks
 * to the matching download and runs a clock sync: the host sends TimerStart, a client replies
 * TimerStartAck, and the host answers with half the round trip in TimerAdjust so the client can
 * shift its start time. Outgoing packets share one PacketWriter: GetPacketWriter appends the type
 * byte, the caller appends the payload, and SendToAllOtherMachines sends the bytes and empties the
 * writer.
 */
#region Using Statements

using System;

using System.Collections.Generic;

using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

using XNaN.Objects;
using XNaN.Objects.Network;

#endregion

namespace XNaN.Managers
{
    public class Session
    {
        #region Variables

        NetworkSessionType m_sessionType;

        NetworkSession m_session;

        AvailableNetworkSessionCollection m_availableSessions;

        /// <summary>
        /// Set by StartFindSessions and cleared in EndFind once the asynchronous search completes
        /// or fails.
        /// </summary>
        bool m_isFinding;
        bool m_isJoining;

        /// <summary>
        /// Tells EndJoin which End method matches the pending join, since both join paths share
        /// that one callback.
        /// </summary>
        bool m_isJoiningInvited;

        bool m_hasJoinError;

        int m_maxLocalPlayers = 4;
        int m_maxPlayers = 4;
        int m_minLocalPlayers = 1;

        /// <summary>
        /// Local clock value in milliseconds when the shared timer began; 0.0 means no timer has
        /// been started.
        /// </summary>
        double m_timerStart;
        /// <summary>
        /// Becomes true on the host as soon as it starts the timer, and on a client only after it
        /// applies the TimerAdjust correction.
        /// </summary>
        bool m_timerAdjusted;

        List<NetworkGamer> m_lastTopList;

        #region Packets

        PacketWriter m_packetWriter = new PacketWriter();
        PacketReader m_packetReader = new PacketReader();

        #endregion

        #region File Transfer Variables 

        Dictionary<int, FileDownload> m_fileDownloads = new Dictionary<int, FileDownload>();
        Dictionary<int, FileUpload> m_fileUploads = new Dictionary<int, FileUpload>();
        Dictionary<int, FileUpload> m_fileUploadQueue = new Dictionary<int, FileUpload>();

        #endregion

        #endregion

        #region Properties

        public NetworkSessionType Type
        {
            get { return m_sessionType; }
            set { m_sessionType = value; }
        }

        public int MaxLocalPlayers
        {
            get { return m_maxLocalPlayers; }
            // Ignored once a session exists, because the limit is only passed to
            // NetworkSession.Create.
            set { if (m_session == null) m_maxLocalPlayers = value; }
        }

        public int MaxPlayers
        {
            get { return m_maxPlayers; }
            set { if (m_session == null) m_maxPlayers = value; }
        }

        public int MinLocalPlayers
        {
            get { return m_minLocalPlayers; }
            set { m_minLocalPlayers = value; }
        }

        public NetworkSession NetworkSession { get { return m_session; } }

        public AvailableNetworkSessionCollection AvailableSessions { get { return m_availableSessions; } }

        public bool IsFinding { get { return m_isFinding; } }

        public bool IsJoining { get { return m_isJoining; } }

        public bool HasJoinError
        {
            get {
                // Reading the flag also clears it, so each join failure is reported once; a second
                // read returns false.
                bool hasJoinError = m_hasJoinError;

                m_hasJoinError = false;

                return hasJoinError; 
            }
        }

        /// <summary>
        /// Both parts are needed: a client already has a start time after TimerStart, but it only
        /// counts as started once the latency correction has arrived.
        /// </summary>
        public bool IsTimerStarted { get { return m_timerStart != 0.0 && m_timerAdjusted; } }

        public bool HasActiveSession
        {
            get
            {
                if (m_session != null)
                {
                    // A disposed session object still counts as inactive, even though the
                    // reference is kept.
                    if (!m_session.IsDisposed)
                        return true;
                    return false;   
                }
                return false;
            }
        }

        public List<NetworkGamer> LastTopList { get { return m_lastTopList; } set { m_lastTopList = value; } }

        #endregion

        #region Methods

        #region Methods: Session Management

        public Session()
        {
        }

        public void Create(List<SignedInGamer> players)
        {
            if (m_session == null)
            {
                // Uses the configured session type and player cap, no private slots and no session
                // properties; nothing happens if a session already exists.
                m_session = NetworkSession.Create(m_sessionType, players, m_maxPlayers, 0, null);

                // Pumps the new session once right away, so its state is current before the next
                // frame.
                Update();
            }
        }

        public void Disconnect()
        {
            if (m_session != null)
            {
                m_session.Dispose();
                // Clearing the reference lets Create or a join store a new session later.
                m_session = null;
            }
        }

        /// <summary>
        /// Sends a request to find online sessions.
        /// </summary>
        public void StartFindSessions(List<SignedInGamer> players)
        {
            // Clears the old results so callers don't read a stale list while the new search runs.
            m_availableSessions = null;

            m_isFinding = true;

            NetworkSession.BeginFind(m_sessionType, players, null, EndFind, "Finding sessions");
        }

        /// <summary>
        /// Finish asynchronously finding the list of available network sessions.
        /// </summary>
        private void EndFind(IAsyncResult result)
        {
            try
            {
                m_availableSessions = NetworkSession.EndFind(result);
            }
            catch (Exception)
            {
                // If an exception is thrown while finding sessions, just return to
                // the default state.
                m_availableSessions = null;
            }

            m_isFinding = false;
        }

        /// <summary>
        /// Joins an existing network session.
        /// </summary>
        public void StartJoin(int index)
        {
            m_isJoining = true;
            m_hasJoinError = false;

            // Requires a finished search with results; index selects an entry of
            // AvailableSessions.
            NetworkSession.BeginJoin(m_availableSessions[index], EndJoin, "Joining session");
        }

        public void StartJoinInvited()
        {
            m_isJoining = true;
            m_isJoiningInvited = true;
            m_hasJoinError = false;

            // Asks for one local slot per currently signed-in gamer.
            NetworkSession.BeginJoinInvited(Gamer.SignedInGamers.Count, EndJoin, "Joining session invited");
        }

        /// <summary>
        /// Finish asynchronously joining a network session.
        /// </summary>
        private void EndJoin(IAsyncResult result)
        {
            // Cleared before the result is read, so a failed join leaves IsJoining false and
            // HasJoinError true.
            m_isJoining = false;

            try
            {
                if (m_isJoiningInvited)
                {
                    m_session = NetworkSession.EndJoinInvited(result);

                    m_isJoiningInvited = false;
                }
                else
                    m_session = NetworkSession.EndJoin(result);
            }
            catch (Exception)
            {
                m_session = null;
                
                m_hasJoinError = true;
            }
        }

        #endregion

        #region Methods: Update Session

        /// <summary>
        /// Ticks an active network session, keeping the NetworkSession
        /// object updated and pumping pending file uploads.
        /// </summary>
        public void Update()
        {
            if (m_session != null)
            {
                m_session.Update();

                foreach (KeyValuePair<int, FileUpload> fileUpload in m_fileUploads)
                {
                    // Each unfinished upload sends one more chunk per tick, in dictionary order,
                    // until a finished one is found.
                    if (!fileUpload.Value.SendingFinished)
                    {
                        fileUpload.Value.SendData();
                    }
                    else
                    {
                        // After this removal the loop must end, because the dictionary changed
                        // while it is being enumerated. The break below does this, so uploads
                        // after the finished one wait until the next tick.
                        m_fileUploads.Remove(fileUpload.Key);

                        if (m_fileUploadQueue.Count > 0)
                        {
                            foreach (KeyValuePair<int, FileUpload> fileUploadQueued in m_fileUploadQueue)
                            {
                                // Each queued upload is retried in turn, and the first one whose
                                // retry clears Queued is promoted to active. The inner break is
                                // needed for the same reason as the outer one.
                                fileUploadQueued.Value.StartUploadRetry();

                                if (!fileUploadQueued.Value.Queued)
                                {
                                    m_fileUploads.Add(fileUploadQueued.Key, fileUploadQueued.Value);
                                    m_fileUploadQueue.Remove(fileUploadQueued.Key);

                                    break;
                                }
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles file transfer and timer synchronization packets.
        /// </summary>
        public void ParsePacket(NetworkGamer sender, byte packetType, PacketReader reader)
        {
            FileDownload fileDownload = null;

            // If more than one download expects this sender, the last match in the dictionary is
            // used.
            foreach (KeyValuePair<int, FileDownload> fileDl in m_fileDownloads)
            {
                if (fileDl.Value.From == sender)
                    fileDownload = fileDl.Value;
            }
            
            switch ((PacketType)packetType)
            {
                case PacketType.FileTransferStarted:
                    if (fileDownload != null)
                    {
                        string fileName = reader.ReadString();

                        // Names that are empty, "." or "..", or that contain characters the
                        // platform disallows in file names, are dropped, and the download does not
                        // start.
                        if (IsPlainFileName(fileName))
                            fileDownload.StartDownload(fileName);
                    }

                    break;
                case PacketType.FileTransferBytes:
                    if (fileDownload != null)
                    {
                        Int32 dataLength = reader.ReadInt32();

                        // Rejects negative lengths and lengths longer than what is left in the
                        // packet. For example, 10 bytes left and a length of 12 is dropped before
                        // any bytes are read.
                        if (dataLength < 0 || dataLength > reader.Length - reader.Position)
                            break;

                        fileDownload.WriteData(reader.ReadBytes(dataLength), dataLength);
                    }

                    break;
                case PacketType.FileTransferFinished:
                    if (fileDownload != null)
                    {
                        fileDownload.FinishDownload();
                    }

                    break;
                case PacketType.TimerStart:
                    // Only the first TimerStart after ClearTimer is accepted; repeats are ignored
                    // and get no acknowledgement.
                    if (m_timerStart == 0.0)
                    {
                        // Set the local Timer Host to the time we received this packet.
                        m_timerStart = Manager.GameTime.TotalGameTime.TotalMilliseconds;

                        // Acknowledge the packet to the Timer Client.
                        PacketWriter packetWriter = GetPacketWriter((byte)PacketType.TimerStartAck);

                        m_session.LocalGamers[0].SendData(packetWriter, SendDataOptions.Reliable, sender);
                    }

                    break;
                case PacketType.TimerStartAck:
                    // Calculate the current trip time.
                    double totalTime = GetTimeElapsed();

                    // Halve it to get the trip time one-way.
                    totalTime /= 2.0;

                    // The host's timer started at SynchronizeClients, so the elapsed time here is
                    // one full round trip. For example, an ack at 80 ms gives a 40 ms adjustment.
                    PacketWriter pw = GetPacketWriter((byte)PacketType.TimerAdjust);

                    pw.Write(totalTime);

                    ((LocalNetworkGamer)NetworkSession.Host).SendData(pw, SendDataOptions.Reliable, sender);

                    break;
                case PacketType.TimerAdjust:
                    if (!m_timerAdjusted)
                    {
                        double adjustment = reader.ReadDouble();

                        // The client's start was taken when the packet arrived, which is about one
                        // one-way trip after the host's start. Moving the start earlier by that
                        // amount lines the two clocks up.
                        m_timerStart -= adjustment;

                        m_timerAdjusted = true;
                    }

                    break;
                default:
                    break;
            }
        }

        public void SynchronizeClients()
        {
            // Only the host starts a sync, and m_session must not be null here.
            if (m_session.IsHost)
            {
                m_timerStart = Manager.GameTime.TotalGameTime.TotalMilliseconds;
                m_timerAdjusted = true;

                PacketWriter packetWriter = GetPacketWriter((byte)PacketType.TimerStart);

                Manager.Session.SendToAllOtherMachines(packetWriter, SendDataOptions.Reliable);
            }
        }

        public double GetTimeElapsed()
        {
            // Returns the total game time itself when the timer is cleared, because the start is
            // then 0.0.
            return Manager.GameTime.TotalGameTime.TotalMilliseconds - m_timerStart;
        }

        public float GetTimeElapsedSingle()
        {
            return Convert.ToSingle(GetTimeElapsed());
        }

        public void ClearTimer()
        {
            // Resetting both values lets the next TimerStart and TimerAdjust pair be accepted
            // again.
            m_timerStart = 0.0;
            m_timerAdjusted = false;
        }

        #endregion

        #region Methods: Packets And Data

        public PacketWriter GetPacketWriter(byte type)
        {
            // Appends the type byte to the shared writer without clearing it. The bytes must be
            // sent by a path that empties the writer, or they pile up into the next packet.
            m_packetWriter.Write(type);

            return m_packetWriter;
        }

        public PacketReader GetPacketReader()
        {
            return m_packetReader;
        }

        #endregion

        #region Methods: Files And Network Transfers

        private static bool IsPlainFileName(string fileName)
        {
            // Rejects names that refer to a directory rather than a file.
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                return false;

            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public void WaitForFile(int id, NetworkGamer from, string path)
        {
            // Dictionary.Add throws if id is already waiting; ClearFileDownloads frees all ids.
            m_fileDownloads.Add(id, new FileDownload(from, path));
        }

        public bool IsFileDownloadDone(int id)
        {
            // Throws KeyNotFoundException for an id that was never registered with WaitForFile.
            return m_fileDownloads[id].SendingFinished;
        }

        public void ClearFileDownloads()
        {
            m_fileDownloads.Clear();
        }

        public void SendFile(int id, LocalNetworkGamer from, NetworkGamer to, string path, string filename)
        {
            FileUpload f = new FileUpload(from, to);
            f.StartUpload(filename, path);

            // StartUpload decides whether this upload can start now or must wait; queued uploads
            // are promoted by Update as active ones finish.
            if(f.Queued)
                m_fileUploadQueue.Add(id, f);
            else
                m_fileUploads.Add(id, f);
        }

        public bool IsFileUploadDone(int id)
        {
            // An id counts as done when it isn't queued and either has finished or isn't active.
            // Since Update removes finished uploads, an unknown id also reports done.
            return !m_fileUploadQueue.ContainsKey(id) && (!m_fileUploads.ContainsKey(id) || m_fileUploads[id].SendingFinished);
        }

        public void ClearFileUploads()
        {
            m_fileUploads.Clear();
            m_fileUploadQueue.Clear();
        }

        public void SendToAllOtherMachines(PacketWriter writer, SendDataOptions sendOptions)
        {
            // Copies the whole written packet out of the writer, from offset zero, so the same
            // bytes can go to each machine.
            byte[] buffer = new byte[writer.Length];

            writer.Seek(0, SeekOrigin.Begin);

            writer.BaseStream.Read(buffer, 0, writer.Length);

            List<NetworkMachine> machines = new List<NetworkMachine>();

            for (int index = 0; index < Manager.Session.NetworkSession.RemoteGamers.Count; index++)
            {
                // Sends once per remote machine, addressed to the first remote gamer seen on it.
                // For example, two gamers on machine A and one on B give two sends.
                if (!machines.Contains(Manager.Session.NetworkSession.RemoteGamers[index].Machine))
                {
                    machines.Add(Manager.Session.NetworkSession.RemoteGamers[index].Machine);
                    NetworkSession.LocalGamers[0].SendData(buffer, 0, writer.Length, sendOptions, Manager.Session.NetworkSession.RemoteGamers[index]);
                }
            }

            writer.Seek(0, SeekOrigin.Begin);
            // Emptying the writer readies the shared writer for the next GetPacketWriter call.
            writer.BaseStream.SetLength(0); // Truncate the stream (e.g. for PacketWriters).
        }

        public void SendToAllOtherMachines(LocalNetworkGamer sender, PacketWriter writer, SendDataOptions sendOptions)
        {
            byte[] buffer = new byte[writer.Length];

            writer.Seek(0, SeekOrigin.Begin);

            // Works like the overload above, except that the given local gamer sends the data
            // instead of the first local gamer.
            writer.BaseStream.Read(buffer, 0, writer.Length);

            List<NetworkMachine> machines = new List<NetworkMachine>();

            for (int index = 0; index < Manager.Session.NetworkSession.RemoteGamers.Count; index++)
            {
                if (!machines.Contains(Manager.Session.NetworkSession.RemoteGamers[index].Machine))
                {
                    machines.Add(Manager.Session.NetworkSession.RemoteGamers[index].Machine);
                    sender.SendData(buffer, 0, writer.Length, sendOptions, Manager.Session.NetworkSession.RemoteGamers[index]);
                }
            }

            writer.Seek(0, SeekOrigin.Begin);
            // Leaves the writer empty, as the other overload does.
            writer.BaseStream.SetLength(0); // Truncate the stream (e.g. for PacketWriters).
        }

        #endregion

        #endregion
    }
}
