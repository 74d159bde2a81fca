// Stand-in for Microsoft.Xna.Framework.Net (XNA 3.1): sessions on this machine only; see README.md.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Kinds of session; on this machine all of them hold only its own signed-in gamers.
    /// </summary>
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch
    }

    /// <summary>
    /// Whether a session is in its lobby or playing a game.
    /// </summary>
    public enum NetworkSessionState
    {
        Lobby,
        Playing
    }

    /// <summary>
    /// How data is sent; on this machine everything arrives, in order.
    /// </summary>
    public enum SendDataOptions
    {
        Reliable,
        ReliableInOrder
    }

    /// <summary>
    /// Search and match properties of a session: none are kept on this machine.
    /// </summary>
    public sealed class NetworkSessionProperties
    {
    }

    /// <summary>
    /// A session of the gamers signed in on this machine.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        private readonly List<NetworkGamer> m_allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> m_localGamers = new List<LocalNetworkGamer>();
        private readonly GamerCollection<NetworkGamer> m_allGamerCollection;
        private readonly GamerCollection<LocalNetworkGamer> m_localGamerCollection;
        private readonly GamerCollection<NetworkGamer> m_remoteGamerCollection = new GamerCollection<NetworkGamer>(new List<NetworkGamer>());
        private readonly NetworkMachine m_machine;
        private readonly List<KeyValuePair<EventHandler<GamerJoinedEventArgs>, NetworkGamer>> m_unannouncedGamers = new List<KeyValuePair<EventHandler<GamerJoinedEventArgs>, NetworkGamer>>();
        private readonly Queue<EventArgs> m_stateEvents = new Queue<EventArgs>();
        private NetworkSessionState m_sessionState = NetworkSessionState.Lobby;
        private bool m_isDisposed;

        private NetworkSession()
        {
            m_allGamerCollection = new GamerCollection<NetworkGamer>(m_allGamers);
            m_localGamerCollection = new GamerCollection<LocalNetworkGamer>(m_localGamers);
            m_machine = new NetworkMachine(m_allGamerCollection);
        }

        /// <summary>
        /// Raised by <see cref="Update"/>; as in XNA, a newly attached handler is told of every gamer
        /// already in the session (at the next Update).
        /// </summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined
        {
            add
            {
                foreach (NetworkGamer gamer in m_allGamers)
                {
                    m_unannouncedGamers.Add(new KeyValuePair<EventHandler<GamerJoinedEventArgs>, NetworkGamer>(value, gamer));
                }
            }
            remove
            {
                m_unannouncedGamers.RemoveAll(joined => joined.Key == value);
            }
        }

        /// <summary>
        /// Raised by <see cref="Update"/> after <see cref="StartGame"/>.
        /// </summary>
        public event EventHandler<GameStartedEventArgs> GameStarted;

        /// <summary>
        /// Raised by <see cref="Update"/> after <see cref="EndGame"/>.
        /// </summary>
        public event EventHandler<GameEndedEventArgs> GameEnded;

        /// <summary>
        /// Never raised: nobody leaves a session on this machine but by disposing it.
        /// </summary>
        public event EventHandler<GamerLeftEventArgs> GamerLeft
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Never raised: a session on this machine ends only when disposed.
        /// </summary>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Makes a session holding <paramref name="localGamers"/>; the first of them is the host.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            NetworkSession session = new NetworkSession();

            foreach (SignedInGamer signedInGamer in localGamers)
            {
                LocalNetworkGamer gamer = new LocalNetworkGamer(session, (byte)session.m_allGamers.Count, signedInGamer);

                session.m_allGamers.Add(gamer);
                session.m_localGamers.Add(gamer);
            }

            return session;
        }

        /// <summary>
        /// Looks for sessions; completes at once, calling <paramref name="callback"/>.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return CompletedAsyncResult.Complete(new AvailableNetworkSessionCollection(), callback, asyncState);
        }

        /// <summary>
        /// The sessions found: none, as no other machine is there.
        /// </summary>
        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((CompletedAsyncResult)result).Result;
        }

        /// <summary>
        /// Joins a found session; completes at once, calling <paramref name="callback"/>.
        /// </summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return CompletedAsyncResult.Complete(null, callback, asyncState);
        }

        /// <summary>
        /// Throws <see cref="NetworkSessionJoinException"/>: there is no session to join.
        /// </summary>
        public static NetworkSession EndJoin(IAsyncResult result)
        {
            throw new NetworkSessionJoinException("No session to join on this machine.");
        }

        /// <summary>
        /// Joins the session of an invitation; completes at once, calling <paramref name="callback"/>.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(int maxLocalGamers, AsyncCallback callback, object asyncState)
        {
            return CompletedAsyncResult.Complete(null, callback, asyncState);
        }

        /// <summary>
        /// Throws <see cref="NetworkSessionJoinException"/>: there is no invitation.
        /// </summary>
        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            throw new NetworkSessionJoinException("No invitation to join on this machine.");
        }

        /// <summary>
        /// Every gamer of the session, host first.
        /// </summary>
        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return m_allGamerCollection; }
        }

        /// <summary>
        /// The gamers of this machine: all of them.
        /// </summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return m_localGamerCollection; }
        }

        /// <summary>
        /// The gamers of other machines: none.
        /// </summary>
        public GamerCollection<NetworkGamer> RemoteGamers
        {
            get { return m_remoteGamerCollection; }
        }

        /// <summary>
        /// The host: the first local gamer.
        /// </summary>
        public NetworkGamer Host
        {
            get { return m_allGamers.Count > 0 ? m_allGamers[0] : null; }
        }

        /// <summary>
        /// True: this machine made the session and hosts it.
        /// </summary>
        public bool IsHost
        {
            get { return true; }
        }

        /// <summary>
        /// True when every gamer is ready.
        /// </summary>
        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer gamer in m_allGamers)
                {
                    if (!gamer.IsReady)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Lobby, or Playing between <see cref="StartGame"/> and <see cref="EndGame"/>.
        /// </summary>
        public NetworkSessionState SessionState
        {
            get { return m_sessionState; }
        }

        /// <summary>
        /// True once the session is disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return m_isDisposed; }
        }

        internal NetworkMachine Machine
        {
            get { return m_machine; }
        }

        /// <summary>
        /// The gamer with <paramref name="gamerId"/>, or null.
        /// </summary>
        public NetworkGamer FindGamerById(byte gamerId)
        {
            foreach (NetworkGamer gamer in m_allGamers)
            {
                if (gamer.Id == gamerId)
                {
                    return gamer;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the session from the lobby to playing; the next Update raises GameStarted.
        /// </summary>
        public void StartGame()
        {
            if (m_sessionState == NetworkSessionState.Lobby)
            {
                m_sessionState = NetworkSessionState.Playing;
                m_stateEvents.Enqueue(new GameStartedEventArgs());
            }
        }

        /// <summary>
        /// Moves the session back to the lobby; the next Update raises GameEnded.
        /// </summary>
        public void EndGame()
        {
            if (m_sessionState == NetworkSessionState.Playing)
            {
                m_sessionState = NetworkSessionState.Lobby;
                m_stateEvents.Enqueue(new GameEndedEventArgs());
            }
        }

        /// <summary>
        /// Raises the pending events, in order.
        /// </summary>
        public void Update()
        {
            KeyValuePair<EventHandler<GamerJoinedEventArgs>, NetworkGamer>[] joinedGamers = m_unannouncedGamers.ToArray();

            m_unannouncedGamers.Clear();

            foreach (KeyValuePair<EventHandler<GamerJoinedEventArgs>, NetworkGamer> joined in joinedGamers)
            {
                joined.Key(this, new GamerJoinedEventArgs(joined.Value));
            }

            while (m_stateEvents.Count > 0)
            {
                EventArgs stateEvent = m_stateEvents.Dequeue();

                if (stateEvent is GameStartedEventArgs)
                {
                    GameStarted?.Invoke(this, (GameStartedEventArgs)stateEvent);
                }
                else
                {
                    GameEnded?.Invoke(this, (GameEndedEventArgs)stateEvent);
                }
            }
        }

        /// <summary>
        /// Ends the session; no event is raised.
        /// </summary>
        public void Dispose()
        {
            m_isDisposed = true;
        }

        internal void Deliver(byte[] data, LocalNetworkGamer sender, NetworkGamer recipient)
        {
            foreach (LocalNetworkGamer gamer in m_localGamers)
            {
                if (recipient == null || recipient == gamer)
                {
                    gamer.Enqueue(data, sender);
                }
            }
        }
    }

    /// <summary>
    /// A machine of a session; on this machine there is one, holding every gamer.
    /// </summary>
    public sealed class NetworkMachine
    {
        private readonly GamerCollection<NetworkGamer> m_gamers;

        internal NetworkMachine(GamerCollection<NetworkGamer> gamers)
        {
            m_gamers = gamers;
        }

        /// <summary>
        /// The gamers on this machine.
        /// </summary>
        public GamerCollection<NetworkGamer> Gamers
        {
            get { return m_gamers; }
        }
    }

    /// <summary>
    /// A gamer in a session.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        private readonly NetworkSession m_session;
        private readonly byte m_id;

        internal NetworkGamer(NetworkSession session, byte id, string gamertag)
            : base(gamertag)
        {
            m_session = session;
            m_id = id;
        }

        /// <summary>
        /// The gamer's number in the session.
        /// </summary>
        public byte Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// True for a gamer of this machine.
        /// </summary>
        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        /// <summary>
        /// True for the session's host.
        /// </summary>
        public bool IsHost
        {
            get { return m_session.Host == this; }
        }

        /// <summary>
        /// Whether the gamer is ready to start the game.
        /// </summary>
        public bool IsReady { get; set; }

        /// <summary>
        /// False: no headset here.
        /// </summary>
        public bool HasVoice
        {
            get { return false; }
        }

        /// <summary>
        /// False: no headset here.
        /// </summary>
        public bool IsTalking
        {
            get { return false; }
        }

        /// <summary>
        /// The machine the gamer plays on.
        /// </summary>
        public NetworkMachine Machine
        {
            get { return m_session.Machine; }
        }

        internal NetworkSession Session
        {
            get { return m_session; }
        }
    }

    /// <summary>
    /// A gamer of this machine: a signed-in profile in a session, who sends and receives data.
    /// </summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private readonly SignedInGamer m_signedInGamer;
        private readonly Queue<(NetworkGamer Sender, byte[] Data)> m_inbox = new Queue<(NetworkGamer Sender, byte[] Data)>();

        internal LocalNetworkGamer(NetworkSession session, byte id, SignedInGamer signedInGamer)
            : base(session, id, signedInGamer.Gamertag)
        {
            m_signedInGamer = signedInGamer;
        }

        /// <summary>
        /// The profile of this gamer.
        /// </summary>
        public SignedInGamer SignedInGamer
        {
            get { return m_signedInGamer; }
        }

        /// <summary>
        /// True while received data waits to be read.
        /// </summary>
        public bool IsDataAvailable
        {
            get { return m_inbox.Count > 0; }
        }

        /// <summary>
        /// Sends the writer's bytes to every gamer of the session, this one included, and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            SendData(data, options, null);
        }

        /// <summary>
        /// Sends the writer's bytes to <paramref name="recipient"/> (null: every gamer) and empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            data.Flush();

            byte[] bytes = ((MemoryStream)data.BaseStream).ToArray();

            data.BaseStream.SetLength(0);

            Session.Deliver(bytes, this, recipient);
        }

        /// <summary>
        /// Sends <paramref name="count"/> bytes of <paramref name="data"/> from <paramref name="offset"/> to <paramref name="recipient"/>.
        /// </summary>
        public void SendData(byte[] data, int offset, int count, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = new byte[count];

            Array.Copy(data, offset, bytes, 0, count);

            Session.Deliver(bytes, this, recipient);
        }

        /// <summary>
        /// Reads the oldest received data into <paramref name="data"/>; returns its length.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            (NetworkGamer Sender, byte[] Data) packet = m_inbox.Dequeue();

            data.Fill(packet.Data);
            sender = packet.Sender;

            return packet.Data.Length;
        }

        internal void Enqueue(byte[] data, NetworkGamer sender)
        {
            m_inbox.Enqueue((sender, data));
        }
    }

    /// <summary>
    /// Writes data to send, into memory.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        /// <summary>
        /// Makes an empty writer.
        /// </summary>
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// The number of bytes written.
        /// </summary>
        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        /// <summary>
        /// Writes a Vector2 as two floats.
        /// </summary>
        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        /// <summary>
        /// Writes a Color as its packed value.
        /// </summary>
        public void Write(Color value)
        {
            Write(value.PackedValue);
        }
    }

    /// <summary>
    /// Reads received data.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        /// <summary>
        /// Makes an empty reader.
        /// </summary>
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        /// <summary>
        /// The number of bytes received.
        /// </summary>
        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        /// <summary>
        /// The number of bytes read so far.
        /// </summary>
        public int Position
        {
            get { return (int)BaseStream.Position; }
        }

        /// <summary>
        /// Reads a Vector2 written by <see cref="PacketWriter.Write(Vector2)"/>.
        /// </summary>
        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        /// <summary>
        /// Reads a Color written by <see cref="PacketWriter.Write(Color)"/>.
        /// </summary>
        public Color ReadColor()
        {
            return new Color(ReadUInt32());
        }

        internal void Fill(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;

            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    /// <summary>
    /// The sessions found by <see cref="NetworkSession.EndFind"/>.
    /// </summary>
    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection()
            : base(new List<AvailableNetworkSession>())
        {
        }
    }

    /// <summary>
    /// A session found on another machine; there is never one here.
    /// </summary>
    public sealed class AvailableNetworkSession
    {
        private AvailableNetworkSession()
        {
        }

        /// <summary>
        /// The host's name.
        /// </summary>
        public string HostGamertag { get; }

        /// <summary>
        /// The number of gamers in the session.
        /// </summary>
        public int CurrentGamerCount { get; }

        /// <summary>
        /// The number of free public places.
        /// </summary>
        public int OpenPublicGamerSlots { get; }
    }

    /// <summary>
    /// Thrown when joining a session fails.
    /// </summary>
    public class NetworkSessionJoinException : Exception
    {
        internal NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Names the gamer who joined.
    /// </summary>
    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>
        /// The gamer who joined.
        /// </summary>
        public NetworkGamer Gamer { get; }
    }

    /// <summary>
    /// Names the gamer who left.
    /// </summary>
    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>
        /// The gamer who left.
        /// </summary>
        public NetworkGamer Gamer { get; }
    }

    /// <summary>
    /// Arguments of <see cref="NetworkSession.GameStarted"/>.
    /// </summary>
    public class GameStartedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of <see cref="NetworkSession.GameEnded"/>.
    /// </summary>
    public class GameEndedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of <see cref="NetworkSession.SessionEnded"/>.
    /// </summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }
}
