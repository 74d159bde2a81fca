/*
 * Two-player co-op lobby screen built on the framework's network game lobby. It sets up menu and
 * player-panel graphics and gives joining players alternating skins. Each gamepad can toggle its
 * class with the right shoulder and swap skins with the left shoulder, and the host alone can
 * cycle the episode or survival map with Y. The host applies every change: clients send bare
 * request packets, the host acts on them and sends the resulting ids and values, and clients copy
 * those in GotPacket. The selected entry also decides whether a trial can start, and NextScreen
 * hands it to the campaign starter or the Load screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using XNaN;
using static XNaN.Manager;
using XNaN.GUIs;
using XNaN.Objects.Network;
using XNaN.Objects;

namespace BrutalQuest.Screens
{
    public class CoOpGameLobby : XNaN.Screens.Net.GameLobby
    {
        #region Member Variables
        /// <summary>
        /// Chooses between the episode list and the survival map list when cycling, labelling,
        /// naming the next screen and preparing it.
        /// </summary>
        public Screens.GameMode GameMode;
        private TextUIElement m_levelChooser;
        private int m_selectedMap;
        /// <summary>
        /// Each entry is a display name followed by the map name that NextScreen hands to the Load
        /// screen.
        /// </summary>
        private string[][] m_survivalMaps = new string[][] { new string[] { "M4ss4cr3", "SurvivalMap01" }, new string[] { "Gauntlet", "SurvivalMap02" }, new string[] { "Siamese Nitemare", "SurvivalMap03" }, new string[] { "SnapMan", "SurvivalSnapMan" }, new string[] { "Prison Riot", "SurvivalRooms" }, new string[] { "Pregnancy Ward", "SurvivalPregnancy" } };
        private string[] m_episodes = new string[] { "Episode 1", "Episode 2"};
        /// <summary>
        /// Activate sets this again, so the first Update after each activation only refreshes the
        /// map label and skips the input handling and player-count check.
        /// </summary>
        private bool m_firstUpdate = true;

        /// <summary>
        /// UpdatePlayerGUI indexes these by the numeric value of a player's skin and type, so the
        /// element order must match those enum values.
        /// </summary>
        private Texture2D[] m_skinTextures = new Texture2D[2];
        private Texture2D[] m_classTextures = new Texture2D[2];
        #endregion

        #region Load, Activate
        public CoOpGameLobby()
            : base()
        {
            // Player colour choice is turned off here; CreatePlayers gives every player white.
            PlayerGUIHeight = 0.31666f;
            ColorsActivated = false;
        }

        public override void LoadContent()
        {
            // Menu and player-panel appearance is set before base.LoadContent. The episode label,
            // map text and button strip are then added to GUIRoot under their own keys.
            Background = Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background");

            MenuTexture = Content.Game.Load<Texture2D>("Graphic/GUI/GeneralButton");
            MenuSize = new Vector2(0.3f, 0.1f);
            MenuTextChangeColorToo = true;
            MenuSelectedColor = Color.White;
            MenuUnselectedColor = new Color(80, 80, 80);
            MenuUseSeperator = false;
            MenuPosition = new Vector2(0.25f, 0.15f);

            PlayerBackgroundVisible = false;
            PlayerTexture = Content.Game.Load<Texture2D>("Graphic/GUI/CoOpPlayerSelectBox");
            PlayerTextColor = Color.White;

            SpaceBetweenPlayers = 0.1625f;


            base.LoadContent();

            m_skinTextures[0] = Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectCowboy");
            m_skinTextures[1] = Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectBrain");
            m_classTextures[0] = Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectSpider");
            m_classTextures[1] = Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectTank");

            GraphicalUIElement episodeLabel = new GraphicalUIElement(Content.Game.Load<Texture2D>("Graphic/GUI/EpisodeLabel"));
            episodeLabel.Position = new Vector2(0.1f, 0.5f);
            episodeLabel.Size = new Vector2(0f, 0.0847222f);
            episodeLabel.OriginType = XNaN.Graphics.SpriteOriginType.Left;
            GUIRoot.Childs.Add("LevelChooserBack", episodeLabel);

            // Starts empty; UpdateMapName fills it with the selected episode or map.
            m_levelChooser = new TextUIElement(Graphic.Font, "");
            m_levelChooser.Color = Color.White;
            m_levelChooser.OriginType = XNaN.Graphics.SpriteOriginType.Left;
            m_levelChooser.Position = new Vector2(0.12f, 0.5f);
            GUIRoot.Childs.Add("LevelChooser", m_levelChooser);

            GraphicalUIElement nextLevelButtons = new GraphicalUIElement(Content.Game.Load<Texture2D>("Graphic/GUI/ButtonMapCoOp"));
            nextLevelButtons.Position = new Vector2(0.1f, 0.9f);
            nextLevelButtons.Size = new Vector2(0f, 0.2305555f);
            nextLevelButtons.OriginType = XNaN.Graphics.SpriteOriginType.BottomMiddle;
            GUIRoot.Childs.Add("Buttons", nextLevelButtons);
        }

        public override void Activate()
        {
            base.Activate();
            // Each activation starts back at the first episode or map.
            m_selectedMap = 0;
            m_firstUpdate = true;

            ((Game1)XNaN.Manager.Game).ChangeMusic("MusicMenu");
        }
        #endregion

        #region Update
        /// <summary>
        /// A new player gets the opposite skin of the last player already in the list, and Cowboy
        /// when the list is empty. Players appended earlier in this same call count too. Example:
        /// with one Cowboy present the next player becomes Brain, and a third would be Cowboy
        /// again.
        /// </summary>
        protected override void CreatePlayers(List<NetworkGamer> gamers, List<int> offlineGuests)
        {
            Objects.CharacterSkins skin;
            if (gamers != null)
            {
                foreach (NetworkGamer g in gamers)
                {
                    skin = Objects.CharacterSkins.Cowboy;
                    foreach (Objects.BrutalPlayer p in Players)
                    {
                        if (p.Skin == Objects.CharacterSkins.Cowboy)
                        {
                            skin = Objects.CharacterSkins.Brain;
                        }
                        else
                        {
                            skin = Objects.CharacterSkins.Cowboy;
                        }
                    }
                    // The third argument is true for every player after the first one in the list.
                    Objects.BrutalPlayer m = new Objects.BrutalPlayer(g, false, Players.Count > 0);
                    m.Color = Color.White;
                    m.Skin = skin;
                    Players.Add(m);
                }
            }
            if (offlineGuests != null)
            {
                foreach (int i in offlineGuests)
                {
                    skin = Objects.CharacterSkins.Cowboy;
                    foreach (Objects.BrutalPlayer p in Players)
                    {
                        if (p.Skin == Objects.CharacterSkins.Cowboy)
                        {
                            skin = Objects.CharacterSkins.Brain;
                        }
                        else
                        {
                            skin = Objects.CharacterSkins.Cowboy;
                        }
                    }
                    // Each guest name uses a fresh Random for a number from 0 to 998.
                    Objects.BrutalPlayer m = new Objects.BrutalPlayer("Guest " + new Random().Next(999).ToString(), i, false, Players.Count > 0);
                    m.Color = Color.White;
                    m.Skin = skin;
                    Players.Add(m);
                }
            }
        }

        public override void Update(float deltaTime)
        {
            Sound.Update();
            if (m_firstUpdate)
            {
                m_firstUpdate = false;
                UpdateMapName();
            }
            else
            {
                // With fewer than two players the lobby is left and base.Update is skipped for
                // this frame.
                if (Players.Count < 2)
                {
                    Leave();
                    return;
                }
                else
                {
                    foreach (Objects.BrutalPlayer p in Players)
                    {
                        int pad = p.GamePad;
                        if (XNaN.Manager.Input.IsGamePadButtonPressed(pad, Buttons.RightShoulder))
                        {
                            // The host applies the change and sends out the result; a client sends
                            // an empty request packet of the same type, which the host handles in
                            // GotPacket.
                            if (Session.NetworkSession.IsHost)
                            {
                                ChangeType(p);
                            }
                            else
                            {
                                ((LocalNetworkGamer)p.Gamer).SendData(Session.GetPacketWriter((byte)Objects.BrutalPacketType.LobbyChangeType), SendDataOptions.ReliableInOrder);
                            }
                        }
                        if (XNaN.Manager.Input.IsGamePadButtonPressed(pad, Buttons.LeftShoulder))
                        {
                            if (Session.NetworkSession.IsHost)
                            {
                                // The skin action always swaps the first two players' skins,
                                // whichever pad pressed it.
                                if (Players.Count > 1)
                                {
                                    ChangeSkin((Objects.BrutalPlayer)Players[0], (Objects.BrutalPlayer)Players[1]);
                                }
                                else
                                {
                                    ChangeSkin((Objects.BrutalPlayer)Players[0], null);
                                }
                            }
                            else
                            {
                                ((LocalNetworkGamer)p.Gamer).SendData(Session.GetPacketWriter((byte)Objects.BrutalPacketType.LobbyChangeSkin), SendDataOptions.ReliableInOrder);
                            }
                        }
                        if (XNaN.Manager.Input.IsGamePadButtonPressed(pad, Buttons.Y))
                        {
                            // Only the host's pads cycle the map; on clients Y does nothing here.
                            if (Session.NetworkSession.IsHost)
                            {
                                ChangeMap();
                            }
                        }
                    }
                }
            }

            base.Update(deltaTime);
        }
        /// <summary>
        /// Toggles between Spider and Tank. Outside local sessions the host then sends the gamer id
        /// byte followed by the type as a 16-bit value, which clients read back in that order in
        /// GotPacket.
        /// </summary>
        private void ChangeType(Objects.BrutalPlayer player)
        {
            if (player.Type == Objects.CharacterTypes.Spider)
            {
                player.Type = Objects.CharacterTypes.Tank;
            }
            else
            {
                player.Type = Objects.CharacterTypes.Spider;
            }
            if (Session.Type != NetworkSessionType.Local)
            {
                PacketWriter w = Session.GetPacketWriter((byte)Objects.BrutalPacketType.LobbyChangeType);
                w.Write(player.Gamer.Id);
                w.Write((short)player.Type);
                ((LocalNetworkGamer)Session.NetworkSession.Host).SendData(w, SendDataOptions.ReliableInOrder);
            }
            UpdatePlayerGUI();
        }
        private void ChangeSkin(Objects.BrutalPlayer player1, Objects.BrutalPlayer player2)
        {
            // Swaps the two skins, so Cowboy and Brain become Brain and Cowboy. Outside local
            // sessions it then sends both id and skin pairs in the order GotPacket reads them.
            if (player2 != null)
            {
                Objects.CharacterSkins oldSkin = player1.Skin;
                player1.Skin = player2.Skin;
                player2.Skin = oldSkin;
                if (Session.Type != NetworkSessionType.Local)
                {
                    PacketWriter w = Session.GetPacketWriter((byte)Objects.BrutalPacketType.LobbyChangeSkin);
                    w.Write(player1.Gamer.Id);
                    w.Write((short)player1.Skin);
                    w.Write(player2.Gamer.Id);
                    w.Write((short)player2.Skin);
                    ((LocalNetworkGamer)Session.NetworkSession.Host).SendData(w, SendDataOptions.ReliableInOrder);
                }
            }
            else
            {
                // With no second player the single skin just toggles and nothing is sent.
                if (player1.Skin == Objects.CharacterSkins.Cowboy)
                {
                    player1.Skin = Objects.CharacterSkins.Brain;
                }
                else
                {
                    player1.Skin = Objects.CharacterSkins.Cowboy;
                }
            }
            UpdatePlayerGUI();
        }
        private void ChangeMap()
        {
            if (GameMode == Screens.GameMode.Campaign)
            {
                // Advances with wraparound: with 2 episodes index 1 goes to 0, and with 6 survival
                // maps index 5 goes to 0.
                m_selectedMap = (m_selectedMap + 1) % m_episodes.Count();
            }
            else
            {
                m_selectedMap = (m_selectedMap + 1) % m_survivalMaps.Count();
            }
            UpdateMapName();
        }
        private void UpdateMapName()
        {
            if (GameMode == Screens.GameMode.Campaign)
            {
                // In trial mode only the first episode can start; the others are labelled
                // unavailable and Startable is cleared.
                if (Guide.IsTrialMode && m_selectedMap > 0)
                {
                    m_levelChooser.Text = "Episode: " + m_episodes[m_selectedMap] + " (N/A in trial)";
                    Startable = false;
                }
                else
                {
                    m_levelChooser.Text = "Episode: " + m_episodes[m_selectedMap];
                    Startable = true;
                }
            }
            else
            {
                // In trial mode only index 4, the Prison Riot entry, can start.
                if (Guide.IsTrialMode && m_selectedMap != 4)
                {
                    m_levelChooser.Text = "Map: " + m_survivalMaps[m_selectedMap][0] + " (N/A in trial)";
                    Startable = false;
                }
                else
                {
                    m_levelChooser.Text = "Map: " + m_survivalMaps[m_selectedMap][0];
                    Startable = true;
                }
            }
            

        }
        /// <summary>
        /// On the host an incoming packet is a request and its body is ignored. On a client it
        /// carries the host's result, read in the exact order ChangeType or ChangeSkin wrote it.
        /// </summary>
        protected override void GotPacket(byte packetType, PacketReader reader, NetworkGamer sender)
        {
            switch (packetType)
            {
                case (byte)Objects.BrutalPacketType.LobbyChangeType:
                    {
                        if (Session.NetworkSession.IsHost)
                        {
                            // The requesting player is found through the sender's Tag.
                            ChangeType((Objects.BrutalPlayer)sender.Tag);
                        }
                        else
                        {
                            Objects.BrutalPlayer p1 = (Objects.BrutalPlayer)Session.NetworkSession.FindGamerById(reader.ReadByte()).Tag;
                            p1.Type = (Objects.CharacterTypes)reader.ReadInt16();

                            UpdatePlayerGUI();
                        }
                        break;
                    }
                case (byte)Objects.BrutalPacketType.LobbyChangeSkin:
                    {
                        if (Session.NetworkSession.IsHost)
                        {
                            // A skin request always swaps the session's first two gamers, not the
                            // sender specifically.
                            ChangeSkin((Objects.BrutalPlayer)Session.NetworkSession.AllGamers[0].Tag, (Objects.BrutalPlayer)Session.NetworkSession.AllGamers[1].Tag);
                        }
                        else
                        {
                            // Reads two id and skin pairs, matching the four writes in ChangeSkin.
                            Objects.BrutalPlayer p1 = (Objects.BrutalPlayer)Session.NetworkSession.FindGamerById(reader.ReadByte()).Tag;
                            p1.Skin = (Objects.CharacterSkins)reader.ReadInt16();
                            Objects.BrutalPlayer p2 = (Objects.BrutalPlayer)Session.NetworkSession.FindGamerById(reader.ReadByte()).Tag;
                            p2.Skin = (Objects.CharacterSkins)reader.ReadInt16();

                            UpdatePlayerGUI();
                        }

                        break;
                    }
                default:
                    {
                        base.GotPacket(packetType, reader, sender);
                        break;
                    }
            }

        }

        #endregion
        #region Drawing
        /// <summary>
        /// The four children are stored under keys that UpdatePlayerGUI looks up, so the names must
        /// stay in step. Each panel starts with the first skin and class textures.
        /// </summary>
        protected override void CreatePlayerGUI(UIElement rootElement)
        {
            GraphicalUIElement m = new GraphicalUIElement(m_skinTextures[0]);
            m.OriginType = XNaN.Graphics.SpriteOriginType.Left;
            m.Position = new Vector2(-0.01f, 0.2f);
            m.Size = new Vector2(0.18f, 0f);
            rootElement.Childs.Add("CharacterType", m);

            GraphicalUIElement n = new GraphicalUIElement(m_classTextures[0]);
            n.OriginType = XNaN.Graphics.SpriteOriginType.Right;
            n.Position = new Vector2(0.34f, 0.1f);
            n.Size = new Vector2(0.18f, 0f);
            rootElement.Childs.Add("ClassType", n);

            TextUIElement p = new TextUIElement(Graphic.Font, "");
            p.Position = new Vector2(0.08f, 0.29f);
            p.OriginType = XNaN.Graphics.SpriteOriginType.TopMiddle;
            rootElement.Childs.Add("CharacterTypeText", p);

            TextUIElement q = new TextUIElement(Graphic.Font, "");
            q.Position = new Vector2(0.25f, 0.29f);
            q.OriginType = XNaN.Graphics.SpriteOriginType.TopMiddle;
            rootElement.Childs.Add("ClassTypeText", q);
        }
        protected override void UpdatePlayerGUI(Player player, UIElement rootElement)
        {
            String type = "";
            String skin = "";

            // Any type other than Spider shows as Tank, and any skin other than Brain shows the
            // gunslinger text.
            if (((Objects.BrutalPlayer)player).Type == Objects.CharacterTypes.Spider)
            {
                type = "Spider";
            }
            else
            {
                type = "Tank";
            }
            if (((Objects.BrutalPlayer)player).Skin == Objects.CharacterSkins.Brain)
            {
                skin = "Cerebral Enforcer";
            }
            else
            {
                skin = "Alien Gunslinger";
            }

            // The labels and textures are refreshed together from the same skin and type values.
            rootElement.Childs["CharacterTypeText"].Text = skin;
            rootElement.Childs["ClassTypeText"].Text = type;
            ((GraphicalUIElement)rootElement.Childs["CharacterType"]).Texture = m_skinTextures[(int)((Objects.BrutalPlayer)player).Skin];
            ((GraphicalUIElement)rootElement.Childs["ClassType"]).Texture = m_classTextures[(int)((Objects.BrutalPlayer)player).Type];
        }
        #endregion
        #region Misc
        protected override void NextScreen(XNaN.Screens.Screen screen)
        {
            // The campaign starter gets the selected episode index, level 0 and the shared player
            // list. The Load screen gets the survival map name and survival mode, and only that
            // branch calls base.NextScreen.
            if (screen is CoOpCampaignStarter)
            {
                CoOpCampaignStarter c = (CoOpCampaignStarter)screen;
                c.Choosing = false;
                c.ClearScene = false;
                c.Episode = m_selectedMap;
                c.CurrentLevel = 0;
                c.Players = Players;
                c.SaveNow = false;
            }
            else if(screen is Load)
            {
                ((Load)screen).MapToLoad = m_survivalMaps[m_selectedMap][1];
                ((Load)screen).GameMode = Screens.GameMode.Survival;
                base.NextScreen(screen);
            }
            // Every screen passed in, including both branches above, gets the select cue and a
            // music stop.
            XNaN.Manager.Sound.GetCue("Main", "MenuSelect").Play();
            ((Game1)XNaN.Manager.Game).StopMusic();
        }
        /// <summary>
        /// Campaign goes on to the co-op campaign starter and survival to the Load screen; these
        /// names match the types NextScreen checks.
        /// </summary>
        protected override string GetNextScreenName()
        {
            if (GameMode == Screens.GameMode.Campaign)
            {
                return "CoOpCampaignStarter";
            }
            else
            {
                return "Load";
            }
        }
        /// <summary>
        /// Menu movement plays the change cue and menu back plays the select cue.
        /// </summary>
        protected override void MenuSwitch()
        {
            XNaN.Manager.Sound.GetCue("Main", "MenuChange").Play();
        }
        protected override void MenuBack()
        {
            XNaN.Manager.Sound.GetCue("Main", "MenuSelect").Play();
        }
        #endregion
    }
}
