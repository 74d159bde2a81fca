/*
 * Runs the lobby screen of a networked session: it lists up to 16 players in prebuilt GUI slots,
 * lets local gamepads steer a small menu, toggle readiness and change colors, and moves to the
 * next screen when the game starts. LoadContent must run first, since it fills the color list,
 * textures, menu and slots that the other methods index into; Activate then subscribes to the
 * session events and fills the menu depending on whether this machine hosts. The shared m_players
 * list drives everything: CreatePlayers and GamerJoined add to it, GamerLeft and Leave remove from
 * it, and UpdatePlayerGUI maps its entries onto the slots in order. Only the host assigns colors;
 * clients ask the host with a NetLobbyChangeColor packet and learn results through
 * NetLobbyPlayerData packets read in GotPacket.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using XNaN.GUIs;
using XNaN.Objects.Network;

namespace XNaN.Screens.Net {
    /// <summary>
    /// Diese Lobby wird benutzt, wenn der Spieler in einem Netzwerkspiel ist
    /// </summary>
    public class GameLobby : Screen {
        /// <summary>
        /// Exposes the same list that CreatePlayers, GamerLeft and Leave modify, so subclasses see
        /// the current membership.
        /// </summary>
        protected List<Player> Players {
            get {
                return m_players;
            }
        }

        /// <summary>
        /// Freigeschaltete Farben (muss vorher immer geladen sein!)
        /// </summary>
        private List<Color> m_colors = new List<Color>();
        /// <summary>
        /// Texturen um den Controller des Spielers zu zeigen
        /// </summary>
        private List<Texture2D> m_controllerTextures = new List<Texture2D>();
        /// <summary>
        /// Texturen um anzuzeigen ob der Spieler bereit ist
        /// </summary>
        private List<Texture2D> m_readyTextures = new List<Texture2D>();
        /// <summary>
        /// Texturen um anzuzeigen ob der Spieler spricht
        /// </summary>
        private List<Texture2D> m_speakerTextures = new List<Texture2D>();
        /// <summary>
        /// Menu in dem man starten bzw. das Spiel verlassen kann
        /// </summary>
        private ButtonMenuElement m_mainMenu;
        /// <summary>
        /// Liste aller GUIs der Spieler
        /// </summary>
        private List<UIElement> m_playerGUI = new List<UIElement>();
        /// <summary>
        /// Ob die Lobby das erste Update durchlaufen hat
        /// </summary>
        private bool m_firstUpdate = true;
        /// <summary>
        /// Zeit bis zur nächsten Aktualisierung der Spieler im GUI
        /// </summary>
        private float m_updateTimer;
        /// <summary>
        /// Liste aller Spieler
        /// </summary>
        private List<Player> m_players = new List<Player>();
        /// <summary>
        /// Höhe des Gui eines Spielers
        /// Diese Werte muss man den Spritegrößen anpassen.
        /// </summary>
        protected float PlayerGUIHeight = 0.046f;

        /// <summary>
        /// Texture des Menu Hintergrunds
        /// </summary>
        public Texture2D MenuTexture = Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel");
        /// <summary>
        /// Sollen die Farben der Spielvarianten aktiviert werden?
        /// </summary>
        protected bool ColorsActivated = true;
        /// <summary>
        /// Groesse des Menu Hintergrunds
        /// </summary>
        public Vector2 MenuSize = new Vector2(0.20f, 0.05f);
        /// <summary>
        /// Position des Menu Hintergrunds
        /// </summary>
        public Vector2 MenuPosition = new Vector2(0.21f, 0.135f);
        /// <summary>
        /// Seperator zwischen Menupunkten anzeigen
        /// </summary>
        public bool MenuUseSeperator = true;
        /// <summary>
        /// Farbe für den ausgewählten Menupunkt
        /// </summary>
        public Color MenuSelectedColor  = Color.White;
        /// <summary>
        /// Farbe für den unausgewählten Menupunkte.
        /// </summary>
        public Color MenuUnselectedColor = Color.Gray;
        /// <summary>
        /// Textfarbe der Spieler
        /// </summary>
        public Color PlayerTextColor = Color.Black;
        /// <summary>
        /// Soll der Hintergrund der Spieler sichtbar sein
        /// </summary>
        public bool PlayerBackgroundVisible = true;
        /// <summary>
        /// Wenn das Menu Farbwechsel auch auf Text anwenden soll
        /// </summary>
        public bool MenuTextChangeColorToo;
        /// <summary>
        /// Texture im Hintergrund der Spieler
        /// </summary>
        public Texture2D PlayerTexture = Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel");
        /// <summary>
        /// Abstand zwischen den Spielern
        /// </summary>
        public float SpaceBetweenPlayers = 0.005f;
        /// <summary>
        /// Können die Spieler starten?
        /// </summary>
        public bool Startable = true;
        /// <summary>
        /// Controller der Offline-Gäste
        /// </summary>
        private List<int> m_offlineGuests;
        /// <summary>
        /// Gamepad indices of local guests without a network profile; must be set before the first
        /// Update after Activate, because that Update iterates it with no null check.
        /// </summary>
        public List<int> OfflineGuests {
            get {
                return m_offlineGuests;
            }
            set {
                m_offlineGuests = value;
            }
        }

        /// <summary>
        /// XNaNs Lobby laden
        /// Es wird immer als erstes aufgerufen!
        /// </summary>
        public override void LoadContent() {
            #region Farben laden
            // Order matters: GetAvailableColor hands out the first color no player holds, so
            // Yellow goes to the first player, Green to the second, and so on through the 11
            // colors.
            m_colors.Add(Color.Yellow);
            m_colors.Add(Color.Green);
            m_colors.Add(Color.Cyan);
            m_colors.Add(Color.Red);
            m_colors.Add(Color.Blue);
            m_colors.Add(Color.Pink);
            m_colors.Add(Color.White);
            m_colors.Add(Color.CornflowerBlue);
            m_colors.Add(Color.Moccasin);
            m_colors.Add(Color.BurlyWood);
            m_colors.Add(Color.PeachPuff);
            #endregion
            #region Texturen für GUI laden, wenn verschiedene Controller angezeigt werden sollen
            // Indexed directly by Player.GamePad in UpdatePlayerGUI, so local players must use
            // gamepads 0 to 3.
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller0"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller1"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller2"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller3"));
            #endregion
            #region Texturen GUI um Bereitschaftsstatus anzuzeigen
            // Index 0 (Checked) marks ready players and offline guests, index 1 (Unchecked) marks
            // players not yet ready.
            m_readyTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Checked"));
            m_readyTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Unchecked"));
            #endregion
            #region Texturen für Sprechsstatus
            // UpdatePlayerGUI uses index 0 for a voice-capable gamer who is silent and index 1
            // while that gamer talks.
            m_speakerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Speaker"));
            m_speakerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/SpeakerActive"));
            m_speakerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/SpeakerMute"));
            #endregion
            #region Menu
            // MenuTexture, MenuPosition, MenuSize and the menu color fields are read only here, so
            // changing them after LoadContent does not reach the menu.
            m_mainMenu = new ButtonMenuElement(MenuTexture, MenuPosition, MenuSize);
            m_mainMenu.TextChangeColorToo = MenuTextChangeColorToo;
            m_mainMenu.SelectedColor = MenuSelectedColor;
            m_mainMenu.UnselectedColor = MenuUnselectedColor;
            // No entries are added here; Activate clears and refills them because the choices
            // depend on whether this machine is host.
            GUIRoot.Childs.Add("MainMenu", m_mainMenu);
            #endregion
            #region Playerlist
            #region Background of player list
            // With the background hidden, a plain UIElement still serves as parent, so the player
            // slots keep the same positions either way.
            UIElement playerBackground = null;
            if (PlayerBackgroundVisible) {
                playerBackground = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            } else {
                playerBackground = new UIElement();
            }
            playerBackground.Position = new Vector2(0.55f, 0.1f);
            playerBackground.Size = new Vector2(0.35f, 0.8f);
            playerBackground.Color = Color.Gray;
            playerBackground.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("PlayerListBackground", playerBackground);
            #endregion
            #region Add player boxes
            // Sixteen slots are built up front and only toggled visible later; UpdatePlayerGUI
            // indexes them by player position, so the lobby can show at most 16 players.
            for (int i = 0; i < 16; i++) {
                #region Player background box
                GraphicalUIElement playerElem = new GraphicalUIElement(PlayerTexture);
                // Slots stack downward: with the defaults, slot i starts at i * (0.005 + 0.046) =
                // i * 0.051, so slot 15 starts at 0.765.
                playerElem.Position = new Vector2(0, (SpaceBetweenPlayers * i) + (PlayerGUIHeight * i));
                playerElem.Size = new Vector2(0.35f, PlayerGUIHeight);
                playerElem.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
                // Stays hidden until UpdatePlayerGUI assigns a player to this slot.
                playerElem.Visible = false;
                // Slot names such as Player3 come from the loop index; the parts inside each slot
                // are named Controller, Speaker, GamerTag and Ready, and UpdatePlayerGUI looks
                // them up by those strings.
                playerBackground.Childs.Add("Player" + i, playerElem);
                m_playerGUI.Add(playerElem);
                #endregion
                #region Icon für welchen Controller genutzt wird
                // Every icon starts with the first texture of its list, and UpdatePlayerGUI swaps
                // it later.
                GraphicalUIElement controllerIcon = new GraphicalUIElement(m_controllerTextures[0]);
                controllerIcon.OriginType = XNaN.Graphics.SpriteOriginType.Left;
                // 0.023 is half the default PlayerGUIHeight, so with the Left origin the icon sits
                // on the slot's vertical middle; the other parts use the same value, which does
                // not follow changes to PlayerGUIHeight.
                controllerIcon.Position = new Vector2(0.01f, 0.023f);
                controllerIcon.Size = new Vector2(0, 0.04f);
                playerElem.Childs.Add("Controller", controllerIcon);
                #endregion
                #region Icon für ob der Spieler spricht
                GraphicalUIElement speakerIcon = new GraphicalUIElement(m_speakerTextures[0]);
                speakerIcon.OriginType = XNaN.Graphics.SpriteOriginType.Left;
                speakerIcon.Position = new Vector2(0.04f, 0.023f);
                speakerIcon.Size = new Vector2(0, 0.04f);
                playerElem.Childs.Add("Speaker", speakerIcon);
                #endregion
                #region GamerTag im GUI
                // The text is a placeholder that UpdatePlayerGUI replaces with the player's name.
                TextUIElement gamerTag = new TextUIElement(Manager.Graphic.Font, "GamerTag");
                gamerTag.OriginType = XNaN.Graphics.SpriteOriginType.Left;
                gamerTag.Position = new Vector2(0.07f, 0.023f);
                gamerTag.Size = new Vector2(1f, 1f);
                // PlayerTextColor is read only here, so later changes to it affect no slot.
                gamerTag.Color = PlayerTextColor;
                playerElem.Childs.Add("GamerTag", gamerTag);
                #endregion
                #region GUI ob der Spieler bereit ist
                GraphicalUIElement readyIcon = new GraphicalUIElement(m_readyTextures[0]);
                // The Right origin at 0.34 puts the icon's right edge 0.01 inside the 0.35-wide
                // slot.
                readyIcon.OriginType = XNaN.Graphics.SpriteOriginType.Right;
                readyIcon.Position = new Vector2(0.34f, 0.023f);
                readyIcon.Size = new Vector2(0, 0.04f);
                playerElem.Childs.Add("Ready", readyIcon);
                #endregion
                // Called after the standard parts exist, so an override can add children to the
                // slot or adjust the named ones.
                CreatePlayerGUI(playerElem);
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// Lobby aktivieren
        /// </summary>
        public override void Activate() {
            base.Activate();

            // Without an active session, the lobby disconnects and returns to LocalLobby before
            // subscribing to any session event.
            if (!Manager.Session.HasActiveSession) {
                Manager.Session.Disconnect();
                Manager.Screen.PopUp("Session was not started correctly", 3.0f);
                Manager.Screen.Change("LocalLobby");
                return;
            }

            // Netzwerk Eventhandler
            Manager.Session.NetworkSession.GameStarted += GameStarted;
            // Each of these four subscriptions is paired with a removal in Deactivate, so Activate
            // and Deactivate must alternate or the handlers are registered twice.
            Manager.Session.NetworkSession.GamerJoined += GamerJoined;
            Manager.Session.NetworkSession.GamerLeft += GamerLeft;
            Manager.Session.NetworkSession.SessionEnded += SessionEnded;

            // Cleared first so repeated activations do not stack entries; only the host gets
            // START, and the ids START and LEAVE are what MenuSelect switches on.
            m_mainMenu.Clear();
            if (Manager.Session.NetworkSession.IsHost) {
                m_mainMenu.AddMenu("Start the game", "START");
                if (MenuUseSeperator) {
                    m_mainMenu.AddSeperator();
                }
                m_mainMenu.AddMenu("Leave", "LEAVE");
            } else {
                m_mainMenu.AddMenu("Leave", "LEAVE");
            }
            // Makes the next Update run the offline-guest setup again after every activation.
            m_firstUpdate = true;
        }
        /// <summary>
        /// Lobby deaktivieren
        /// </summary>
        public override void Deactivate() {
            base.Deactivate();

            // Netzwerk Eventhandler entfernen
            if (Manager.Session.HasActiveSession) {
                // Removal runs only while a session is active, matching the check Activate makes
                // before touching NetworkSession.
                Manager.Session.NetworkSession.GameStarted -= GameStarted;
                Manager.Session.NetworkSession.GamerJoined -= GamerJoined;
                Manager.Session.NetworkSession.GamerLeft -= GamerLeft;
                Manager.Session.NetworkSession.SessionEnded -= SessionEnded;
            }
        }

        /// <summary>
        /// Aktualisiert die Lobby
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void Update(float deltaTime) {
            // The first Update after Activate adds one Player for each offline-guest gamepad that
            // no existing player already uses, so reactivation does not duplicate guests.
            if (m_firstUpdate) {
                #region Arrayquerbeet erstellen...
                var newGuests = new List<int>();
                bool hasPlayer;
                // Any player on that gamepad counts, network player or guest; for example,
                // OfflineGuests {0, 2} with a player on gamepad 0 yields newGuests {2}.
                foreach (var i in m_offlineGuests) {
                    hasPlayer = false;
                    foreach (var player in m_players) {
                        if (player.GamePad == i) {
                            hasPlayer = true;
                        }
                    }
                    if (!hasPlayer) {
                        newGuests.Add(i);
                    }
                }
                #endregion
                // CreatePlayers gets null for network gamers, so only guests are added here;
                // network players arrive through GamerJoined.
                CreatePlayers(null, newGuests);
                UpdatePlayerGUI();
                m_firstUpdate = false;
            }

            // The check follows Session.Update, so the rest of Update only runs with an active
            // session; otherwise the lobby disconnects and returns to LocalLobby.
            Manager.Session.Update();
            if (!Manager.Session.HasActiveSession) {
                Manager.Session.Disconnect();
                Manager.Screen.Change("LocalLobby");
                Manager.Screen.PopUp("Disconnected from session", 3.0f);
                return;
            }
            // Refreshes the slots once the accumulated deltaTime exceeds 1.0, so talking and ready
            // states change on screen without an event; the timer resets to 0, dropping any
            // excess.
            m_updateTimer += deltaTime;
            if (m_updateTimer > 1.0f) {
                UpdatePlayerGUI();
                m_updateTimer = 0;
            }

            #region Eingabe verarbeiten
            // Only local players are read, each through its own gamepad, so every local controller
            // can steer the shared menu.
            foreach (var player in m_players) {
                if (!player.IsLocal) {
                    continue;
                }
                int gp = player.GamePad;
                if (Manager.Input.IsGamePadButtonPressed(gp, Buttons.DPadUp)
                    || Manager.Input.IsGamePadButtonPressed(gp, Buttons.LeftThumbstickUp)) {
                    // Up calls MenuNext and down calls MenuPrevious; MenuSwitch is an overridable
                    // hook run after every move.
                    m_mainMenu.MenuNext();
                    MenuSwitch();
                    UpdateHelpText();
                }
                if (Manager.Input.IsGamePadButtonPressed(gp, Buttons.DPadDown)
                    || Manager.Input.IsGamePadButtonPressed(gp, Buttons.LeftThumbstickDown)) {
                    m_mainMenu.MenuPrevious();
                    MenuSwitch();
                    UpdateHelpText();
                }
                if (Manager.Input.IsGamePadButtonPressed(gp, Buttons.A)) {
                    // The loop stops after a selection because LEAVE clears m_players, and
                    // continuing the foreach over the changed list would throw.
                    MenuSelect();
                    break;
                }
                // Offline guests cannot toggle readiness; for others the flag is set on the
                // network gamer, where the session's IsEveryoneReady reads it.
                if (Manager.Input.IsGamePadButtonPressed(gp, Buttons.X) && !player.IsOfflineGuest) {
                    player.Gamer.IsReady = !player.Gamer.IsReady;
                    UpdatePlayerGUI();
                }
                if (ColorsActivated && Manager.Input.IsGamePadButtonPressed(gp, Buttons.RightShoulder)) {
                    // The host picks the color itself and sends the player's data; a client only
                    // asks the host with a NetLobbyChangeColor packet and waits for the data to
                    // come back.
                    if (Manager.Session.NetworkSession.IsHost) {
                        // GetAvailableColor counts this player's own color as used, so if the
                        // player holds Yellow and nothing else is taken it returns Green, and a
                        // second press returns Yellow again.
                        player.Color = GetAvailableColor();
                        player.SendData(null);
                        UpdatePlayerGUI();
                    } else if (!player.IsOfflineGuest) {
                        LocalNetworkGamer gamer = (LocalNetworkGamer)player.Gamer;
                        // Sent reliably and in order to the host only, where GotPacket answers it.
                        gamer.SendData(Manager.Session.GetPacketWriter((byte)XNaN.Objects.Network.PacketType.NetLobbyChangeColor),
                            SendDataOptions.ReliableInOrder, Manager.Session.NetworkSession.Host);
                    }
                }
            }
            #endregion

            #region Pakete empfangen
            // Offline guests are skipped, because only a LocalNetworkGamer is read for packets.
            foreach (Player player in m_players) {
                if (!player.IsLocal || player.IsOfflineGuest) {
                    continue;
                }
                LocalNetworkGamer gamer = (LocalNetworkGamer)player.Gamer;
                // Drains every pending packet this frame; each one starts with a PacketType byte,
                // which is read before GotPacket parses the rest.
                while (gamer.IsDataAvailable) {
                    PacketReader reader = Manager.Session.GetPacketReader();
                    NetworkGamer from = null;
                    gamer.ReceiveData(reader, out from);
                    // Packets sent by gamers on this same machine are dropped, but the GUI is
                    // still refreshed for every packet received.
                    if (from != null && !from.IsLocal) {
                        byte packetType = reader.ReadByte();
                        GotPacket(packetType, reader, from);
                    }
                    UpdatePlayerGUI();
                }
            }
            #endregion
            // base.Update runs last, after input and packets have changed the players.
            base.Update(deltaTime);
        }

        /// <summary>
        /// Ausgewählten Menupunkt ausführen
        /// </summary>
        private void MenuSelect() {
            // Switches on the ids added in Activate; any other selection does nothing.
            switch (m_mainMenu.GetSelectedId()) {
                case "START":
                    // START needs Startable, every gamer ready and the session still in the Lobby
                    // state; StartGame then raises GameStarted, whose handler changes the screen.
                    if (!Startable) {
                        break;
                    }
                    if (Manager.Session.NetworkSession.IsEveryoneReady) {
                        if (Manager.Session.NetworkSession.SessionState == NetworkSessionState.Lobby) {
                            Manager.Session.NetworkSession.StartGame();
                        }
                    } else {
                        Manager.Screen.PopUp("Everyone isn't ready.", 2.0f);
                    }
                    break;
                case "LEAVE":
                    // Leave clears the players and changes to LocalLobby before the MenuBack hook
                    // runs.
                    Leave();
                    MenuBack();
                    break;
            }
        }

        #region Netzwerk Code
        /// <summary>
        /// Aktualisieren der GUI-Elemente der Spieler
        /// </summary>
        public void UpdatePlayerGUI() {
            // Player k is drawn in slot k, and the closing loop hides the slots after the last
            // player, so when a player leaves, the later players move up one slot.
            int i = 0;
            foreach (var player in m_players) {
                m_playerGUI[i].Visible = true;
                m_playerGUI[i].Color = player.Color;
                m_playerGUI[i].Childs["GamerTag"].Text = player.Name;
                if (player.IsLocal) {
                    ((GraphicalUIElement)m_playerGUI[i].Childs["Controller"]).Texture = m_controllerTextures[player.GamePad];
                    m_playerGUI[i].Childs["Controller"].Visible = true;
                } else {
                    m_playerGUI[i].Childs["Controller"].Visible = false;
                }
                // Network gamers show a speaker only when they have voice, using the active
                // texture while talking; offline guests show no speaker and are always drawn as
                // ready.
                if (!player.IsOfflineGuest) {
                    if (player.Gamer.HasVoice) {
                        if (player.Gamer.IsTalking) {
                            ((GraphicalUIElement)m_playerGUI[i].Childs["Speaker"]).Texture = m_speakerTextures[1];
                        } else {
                            ((GraphicalUIElement)m_playerGUI[i].Childs["Speaker"]).Texture = m_speakerTextures[0];
                        }
                        m_playerGUI[i].Childs["Speaker"].Visible = true;
                    } else {
                        m_playerGUI[i].Childs["Speaker"].Visible = false;
                    }
                    if (player.Gamer.IsReady) {
                        ((GraphicalUIElement)m_playerGUI[i].Childs["Ready"]).Texture = m_readyTextures[0];
                    } else {
                        ((GraphicalUIElement)m_playerGUI[i].Childs["Ready"]).Texture = m_readyTextures[1];
                    }
                } else {
                    m_playerGUI[i].Childs["Speaker"].Visible = false;
                    ((GraphicalUIElement)m_playerGUI[i].Childs["Ready"]).Texture = m_readyTextures[0];
                }
                // The overridable per-player hook runs after the standard fields are set, so it
                // can change any of them.
                UpdatePlayerGUI(player, m_playerGUI[i]);
                i++;
            }
            // i carries on from the player count, so with 3 players, slots 3 to 15 are hidden.
            for (; i < m_playerGUI.Count; i++) {
                m_playerGUI[i].Visible = false;
            }
        }
        /// <summary>
        /// Aktualisiert die GUI des Spielers. Hier kann individuell ein einzelner Spieler aktualisiert werden.
        /// </summary>
        /// <param name="player">Spieler welcher aktualisiert werden soll</param>
        /// <param name="rootElement">GUI-Element-Position eines einzelnen Spielers</param>
        protected virtual void UpdatePlayerGUI(XNaN.Objects.Network.Player player, XNaN.GUIs.UIElement rootElement) {}
        /// <summary>
        /// Aktualisiert den Hilfetext
        /// </summary>
        private void UpdateHelpText() {}
        /// <summary>
        /// Neue Spieler anlegen, falls ein offline Spieler hinzugekommen ist oder ein Online-Netzwerk spiel erstellt wurde
        /// </summary>
        /// <param name="gamers">Liste der Online-Netzwerk Spieler</param>
        /// <param name="offlineGuests">Liste welche Controller verbunden sind</param>
        protected virtual void CreatePlayers(List<Microsoft.Xna.Framework.Net.NetworkGamer> gamers, List<int> offlineGuests) {
            #region Online-Netzwerk Spieler hinzufügen
            // Only the host assigns colors here; clients receive colors later through
            // NetLobbyPlayerData packets.
            if (gamers != null) {
                foreach (var gamer in gamers) {
                    var player = new Player(gamer);
                    if (Manager.Session.NetworkSession.IsHost) {
                        // XNaN.Objects.Network.Player mit Farbe erstellen
                        player.Color = GetAvailableColor();
                    }
                    // XNaN.Objects.Network.Player zu Playerlist hinzufügen
                    m_players.Add(player);
                }
            }
            #endregion
            #region Lokalen Netzwerk Spieler hinzufuegen
            if (offlineGuests != null) {
                foreach (var j in offlineGuests) {
                    // Guest names get a random number from 0 to 998.
                    Player player = new Player("Guest " + new Random().Next(999), j);
                    if (Manager.Session.NetworkSession.IsHost) {
                        player.Color = GetAvailableColor();
                    }
                    m_players.Add(player);
                }
            }
            #endregion
        }
        /// <summary>
        /// Verfügbare Farbe holen (Farbe soll bei Netzwerkspielen verschieden sein, damit man sich besser unterscheiden kann)
        /// 
        /// Farben werden im LoadContent geladen!
        /// </summary>
        protected Color GetAvailableColor() {
            // Walks m_colors from index 0 and returns the first color no player holds; with
            // players on Yellow and Cyan, index 0 is taken and Green at index 1 is returned. If
            // all 11 are taken, the loop stops at the last index and returns PeachPuff even though
            // it is in use.
            Boolean colorIsUsed = false;
            // Starts at -1 because the loop increments before testing, so index 0 is the first one
            // checked.
            Int32 i = -1;
            do {
                colorIsUsed = false;
                i++;
                foreach (var player in m_players) {
                    if (player.Color == m_colors[i]) {
                        colorIsUsed = true;
                    }
                }
            } while (colorIsUsed && i < m_colors.Count - 1);
            return m_colors[i];
        }
        /// <summary>
        /// Session verlassen
        /// </summary>
        protected virtual void Leave() {
            // Empties the list before disconnecting and returning to LocalLobby, so the next
            // activation starts with only the guests Update adds.
            m_players.Clear();
            Manager.Session.Disconnect();
            Manager.Screen.Change("LocalLobby");
        }
        #endregion

        #region Laden
        /// <summary>
        /// GUI eines Spielers erweitern.
        /// </summary>
        protected virtual void CreatePlayerGUI(UIElement rootElement) {}
        #endregion

        /// <summary>
        /// Netzwerkspiel starten
        /// </summary>
        /// <param name="screen"></param>
        protected virtual void NextScreen(Screen screen) {
            // Only a Load screen receives the player list; any other screen named by
            // GetNextScreenName gets nothing here.
            if (screen is XNaN.Screens.Net.Load) {
                ((Load)screen).Players = m_players;
            }
        }
        /// <summary>
        /// Menu auswählen
        /// </summary>
        protected virtual void MenuSwitch() {}
        /// <summary>
        /// Menu eins zurueck gehen
        /// </summary>
        protected virtual void MenuBack() {}

        /// <summary>
        /// Gibt den Screen-Namen des nächsten Screens an (für Load-Screen)
        /// </summary>
        protected virtual string GetNextScreenName() {
            // Overriding this changes the screen that GameStarted switches to.
            return "Load";
        }

        #region Netzwerk Events
        /// <summary>
        /// Paket ist angekommen
        /// </summary>
        /// <param name="packetType"></param>
        /// <param name="reader"></param>
        /// <param name="sender"></param>
        protected virtual void GotPacket(Byte packetType, PacketReader reader, NetworkGamer sender) {
            // The reader is already past the type byte; packet types without a case here are
            // ignored.
            Byte gId;
            switch ((XNaN.Objects.Network.PacketType)packetType) {
                #region Spielerinformationen empfangen
                case XNaN.Objects.Network.PacketType.NetLobbyPlayerData:
                    // The next byte is a gamer id, and that gamer's Tag must hold its Player,
                    // which then reads the rest of the packet.
                    gId = reader.ReadByte();
                    ((XNaN.Objects.Network.Player)Manager.Session.NetworkSession.FindGamerById(gId).Tag).ReadPacket(reader);
                    break;
                #endregion
                #region Farbe ändern
                case XNaN.Objects.Network.PacketType.NetLobbyChangeColor:
                    // Only the host answers a color request: it gives the sender's player the
                    // first free color and sends that player's data.
                    if (Manager.Session.NetworkSession.IsHost) {
                        ((XNaN.Objects.Network.Player)sender.Tag).Color = GetAvailableColor();
                        ((XNaN.Objects.Network.Player)sender.Tag).SendData(null);
                    }
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Spiel wurde gesartet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GameStarted(Object sender, GameStartedEventArgs e) {
            // Manager.Screen.Change returns the new screen, which NextScreen fills with the
            // players.
            NextScreen(Manager.Screen.Change(GetNextScreenName()));
        }
        /// <summary>
        /// Spieler wurde hinzugefuegt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GamerJoined(Object sender, GamerJoinedEventArgs e) {
            #region Wenn GamerTag schon in der Liste ist nichts tun
            // A gamer already in the list is ignored, so a repeated join event adds no second
            // player.
            foreach (var player in m_players) {
                if (player.Gamer == e.Gamer) {
                    return;
                }
            }
            #endregion
            var gamers = new List<NetworkGamer>();
            gamers.Add(e.Gamer);
            CreatePlayers(gamers, null);
            #region Dem neue Spieler die Daten der anderen Spieler senden
            // The host resends the data of every other player, so the newcomer receives the state
            // of everyone who joined earlier.
            if (Manager.Session.NetworkSession.IsHost) {
                foreach (var player in m_players) {
                    if (player.Gamer != e.Gamer) {
                        player.SendData(null);
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Spieler hat Spiel verlassen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GamerLeft(Object sender, GamerLeftEventArgs e) {
            ((XNaN.Objects.Network.Player)e.Gamer.Tag).Clear();
            // The Player is found through the gamer's Tag, cleared, removed from the list, and
            // then the Tag is reset; UpdatePlayerGUI later hides the freed slot.
            m_players.Remove((XNaN.Objects.Network.Player)e.Gamer.Tag);
            e.Gamer.Tag = null;
        }
        /// <summary>
        /// Session wurde verlassen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SessionEnded(Object sender, NetworkSessionEndedEventArgs e) {
            // This handler only disconnects; switching screens is left to the active-session check
            // in Update.
            Manager.Session.Disconnect();
        }
        #endregion
    }
}
