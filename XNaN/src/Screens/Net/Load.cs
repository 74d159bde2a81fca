/*
 * Runs the network loading screen, stepping the local machine through four states: loading start,
 * clock synchronization, waiting for other players and a timed game start. Each state first sets
 * the on-screen text, which raises TextChanged, and does its work only on later frames. NextState
 * advances the state and clears the flag, so every state shows its text for at least one frame.
 * Update pumps the session, leaves for the local lobby if the session is lost, runs the current
 * state and then reads incoming packets for each local, non-guest player. Activate subscribes to
 * session events and resets progress, and Players must be set before the screen updates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using XNaN.GUIs;
using XNaN.Objects.Network;
using XNaN.Graphics;

namespace XNaN.Screens.Net
{
    public class Load : Screen
    {
        private TextUIElement m_loadingText;

        /// <summary>
        /// Current step stored as a byte, which RunState reads as XNaNNetLoadState.
        /// </summary>
        private byte m_state = 0;

        private float m_waitTimer = 0.0f;
        private bool m_textChanged = false;

        private List<Player> m_players;

        /// <summary>
        /// Host-side count of gamers whose machines have reported done loading, including the
        /// host's own gamers.
        /// </summary>
        private int m_playersDoneLoading = 0;

        private bool m_sentDoneLoading = false;

        /// <summary>
        /// Session time at which every machine switches to the game. A value of 0 means no time has
        /// been set yet.
        /// </summary>
        private float m_startGameAt = 0.0f;

        public byte State
        {
            get { return m_state; }
        }

        /// <summary>
        /// Setting the text also marks it as changed, which is what lets the current state proceed
        /// on later frames.
        /// </summary>
        public string LoadingText
        {
            set 
            {
                m_loadingText.Text = value;
                m_textChanged = true;
            }
        }

        public bool TextChanged
        {
            get { return m_textChanged; }
        }

        public List<Player> Players
        {
            get { return m_players; }
            set { m_players = value; }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            
            m_loadingText = new TextUIElement(Manager.Graphic.Font, "Loading...");
            m_loadingText.OriginType = SpriteOriginType.Middle;
            m_loadingText.Position = new Vector2(0.5f);
            m_loadingText.Size = new Vector2(2.0f);
            GUIRoot.Childs.Add("LoadingText", m_loadingText);
        }

        /// <summary>
        /// Handlers are attached on every activation and removed by Deactivate, so each activation
        /// must be paired with a deactivation to avoid handlers being attached twice. The counters
        /// are reset so the screen can be run again.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            Manager.Session.NetworkSession.GameStarted += GameStarted;
            Manager.Session.NetworkSession.GamerJoined += GamerJoined;
            Manager.Session.NetworkSession.GamerLeft += GamerLeft;
            Manager.Session.NetworkSession.SessionEnded += SessionEnded;

            m_state = 0;
            m_textChanged = false;
            m_waitTimer = 0.0f;

            m_playersDoneLoading = 0;
            m_sentDoneLoading = false;
            m_startGameAt = 0.0f;
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Handlers are removed only while a session exists, because the session object is the
            // way to reach the events.
            if (Manager.Session.HasActiveSession)
            {
                Manager.Session.NetworkSession.GameStarted -= GameStarted;
                Manager.Session.NetworkSession.GamerJoined -= GamerJoined;
                Manager.Session.NetworkSession.GamerLeft -= GamerLeft;
                Manager.Session.NetworkSession.SessionEnded -= SessionEnded;
            }
        }

        public override void Update(float deltaTime)
        {
            Manager.Session.Update();

            // Losing the session ends loading at once: the screen disconnects, changes to the
            // lobby and shows a timed popup.
            if (!Manager.Session.HasActiveSession)
            {
                Manager.Session.Disconnect();
                Manager.Screen.Change("LocalLobby");
                Manager.Screen.PopUp("Disconnected from session", 3.0f);
                return;
            }

            RunState(deltaTime);

            foreach (Player p in m_players)
            {
                if (p.IsLocal && !p.IsOfflineGuest)
                {
                    LocalNetworkGamer local = (LocalNetworkGamer)p.Gamer;
                    // Drains all waiting packets each frame. Packets from local gamers or without
                    // a sender are read but skipped, and the rest are dispatched by their first
                    // byte.
                    while (local.IsDataAvailable)
                    {
                        PacketReader packetReader = Manager.Session.GetPacketReader();

                        NetworkGamer sender;
                        local.ReceiveData(packetReader, out sender);
                        if (sender != null && !sender.IsLocal)
                        {
                            byte packetType = packetReader.ReadByte();
                            GotPacket(packetType, packetReader, sender);
                        }
                    }
                }
            }

            base.Update(deltaTime);
        }

        /// <summary>
        /// In the first state, for example, frame 1 sets "Loading started", and later frames add
        /// deltaTime until the wait passes 1.0, then move on.
        /// </summary>
        public virtual void RunState(float deltaTime)
        {
            switch ((XNaNNetLoadState)State)
            {
                case XNaNNetLoadState.LoadStart:
                    if (TextChanged)
                    {
                        m_waitTimer += deltaTime;

                        if (m_waitTimer > 1.0f)
                        {
                            m_waitTimer = 0.0f;

                            NextState();
                        }
                    }
                    else
                    {
                        LoadingText = "Loading started";
                    }
                    break;
                case XNaNNetLoadState.Synchronize:
                    if (TextChanged)
                    {
                        // Only the host starts clock synchronization, and only once, since it
                        // first checks whether the session timer is already running.
                        if (Manager.Session.NetworkSession.IsHost)
                        {
                            if (!Manager.Session.IsTimerStarted)
                            {
                                Manager.Session.SynchronizeClients();
                            }
                        }

                        if (Manager.Session.IsTimerStarted)
                        {
                            // With no remote gamers there is nothing to wait for, so the state
                            // advances without the pause.
                            if (Manager.Session.NetworkSession.RemoteGamers.Count == 0)
                            {
                                NextState();
                                return;
                            }

                            m_waitTimer += deltaTime;

                            if (m_waitTimer > 1.0f)
                            {
                                m_waitTimer = 0.0f;

                                NextState();
                            }
                        }
                    }
                    else
                    {
                        LoadingText = "Synchronizing";
                    }
                    break;
                case XNaNNetLoadState.WaitingForOther:
                    if (TextChanged)
                    {
                        // The host counts its own machine's gamers once, and each client's done
                        // packet adds that machine's gamers in GotPacket. For example, a host with
                        // 2 gamers and one client machine with 1 gamer reaches 3 of 3 after that
                        // client's packet arrives.
                        if (Manager.Session.NetworkSession.IsHost)
                        {
                            if (!m_sentDoneLoading)
                            {
                                m_playersDoneLoading += Manager.Session.NetworkSession.Host.Machine.Gamers.Count;
                                m_sentDoneLoading = true;
                            }

                            if (m_playersDoneLoading >= Manager.Session.NetworkSession.AllGamers.Count)
                            {
                                NextState();
                            }
                        }
                        else
                        {
                            // A client reports to the host once, through its first local gamer. It
                            // then stays in this state until the host's start packet arrives in
                            // GotPacket, which advances it.
                            if (!m_sentDoneLoading)
                            {
                                PacketWriter packetWriter = Manager.Session.GetPacketWriter((byte)PacketType.NetLoadDoneLoading);
                                Manager.Session.NetworkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder, Manager.Session.NetworkSession.Host);
                                m_sentDoneLoading = true;
                            }
                        }
                    }
                    else
                    {
                        LoadingText = "Waiting for other players";
                    }
                    break;
                case XNaNNetLoadState.Start:
                    if (TextChanged)
                    {
                        // Zero means no start time yet. Only the host reaches this state without a
                        // time, because clients receive theirs with the start packet.
                        if (m_startGameAt == 0.0f)
                        {
                            if (Manager.Session.NetworkSession.IsHost)
                            {
                                // Places the start time 2000 units of session elapsed time ahead
                                // and broadcasts it, so all machines share one switch time.
                                m_startGameAt = Manager.Session.GetTimeElapsedSingle() + 2000.0f;

                                PacketWriter packetWriter = Manager.Session.GetPacketWriter((byte)PacketType.NetLoadStartGame);
                                packetWriter.Write(m_startGameAt);
                                Manager.Session.SendToAllOtherMachines(packetWriter, SendDataOptions.ReliableInOrder);
                            }
                        }
                        else
                        {
                            // Each machine switches once its session clock passes the shared time,
                            // first handing the player list to the InGame screen.
                            if (Manager.Session.GetTimeElapsedSingle() > m_startGameAt)
                            {
                                InGame ig = (InGame)Manager.Screen.Get("InGame");
                                ig.Players = m_players;
                                NextScreen(ig);

                                Manager.Screen.Change("InGame");
                            }
                        }
                    }
                    else
                    {
                        LoadingText = "Starting game";
                    }
                    break;
                default:
                    // Any state value outside the four named states simply advances.
                    NextState();
                    break;
            }
        }

        protected void NextState()
        {
            m_state++;

            m_textChanged = false;
        }

        /// <summary>
        /// Jumps straight to state 199 and clears the text flag.
        /// </summary>
        protected void NextStateLast()
        {
            m_state = 199;

            m_textChanged = false;
        }

        /// <summary>
        /// Hook for derived screens to pass data to the next screen just before the change. It is
        /// empty here.
        /// </summary>
        protected virtual void NextScreen(Screen screen)
        {
        }

        /// <summary>
        /// Handles the two loading packets and passes any other packet type to the session's
        /// general parser.
        /// </summary>
        protected virtual void GotPacket(byte packetType, PacketReader reader, NetworkGamer sender)
        {
            PacketType pt = (PacketType)packetType;

            switch (pt)
            {
                case PacketType.NetLoadDoneLoading:
                    this.m_playersDoneLoading += sender.Machine.Gamers.Count;
                    break;
                case PacketType.NetLoadStartGame:
                    // Receiving the start time also advances the client from waiting to the start
                    // state.
                    this.m_startGameAt = reader.ReadSingle();
                    NextState();
                    break;
                default:
                    Manager.Session.ParsePacket(sender, packetType, reader);
                    break;
            }
        }

        private void GameStarted(object sender, GameStartedEventArgs e)
        {
        }

        private void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
        }

        /// <summary>
        /// Clears the leaving player's data, removes the player from the list and detaches it from
        /// the gamer's tag.
        /// </summary>
        private void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            ((Player)e.Gamer.Tag).Clear();
            m_players.Remove((Player)e.Gamer.Tag);
            e.Gamer.Tag = null;
        }

        private void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            Manager.Session.Disconnect();
        }
    }
}
