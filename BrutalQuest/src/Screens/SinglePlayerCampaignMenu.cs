/*
 * Runs the single-player campaign menu for the first local gamer of an active network session.
 * Activate checks the session, then opens the shared storage-select window. Update ignores menu
 * input until that window reports Done, then reads the save and episode files via FetchStorage and
 * rebuilds the menu from them. Navigation, class and skin toggles and selection come from the
 * keyboard and from that gamer's gamepad. MenuSelect sets up the SinglePlayerCampaignStarter
 * screen for a new episode or a saved game, or leaves; a lost session or a cancelled storage
 * choice also disconnects and returns to the main menu.
 */
using System;
using System.Collections.Generic;
using XNaN;
using XNaN.Screens;
using XNaN.Screens.Storage;
using XNaN.GUIs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using BrutalQuest.Objects;
using System.IO;

namespace BrutalQuest.Screens
{
    public class SinglePlayerCampaignMenu : Screen
    {
        #region Variables
        private ButtonMenuElement m_menu;

        /// <summary>
        /// Indexed by (int)m_characterSkin in UpdateClassSkin, so slot order must follow the
        /// CharacterSkins values.
        /// </summary>
        private Texture2D[] m_skinTextures = new Texture2D[2];

        /// <summary>
        /// Indexed by (int)m_characterType, so slot order must follow the CharacterTypes values.
        /// </summary>
        private Texture2D[] m_classTextures = new Texture2D[2];

        private GraphicalUIElement m_playerSelectBackground;

        /// <summary>
        /// False until FetchStorage reads the container without error; Update retries every frame
        /// while it is false and the storage window is done.
        /// </summary>
        private bool m_storageFetched;

        /// <summary>
        /// 0 when no single-player save file exists and -1 when one does; any nonzero value adds
        /// the load entry and is passed on as the starter's CurrentLevel.
        /// </summary>
        private int m_level;

        /// <summary>
        /// Parsed from the episode file, 0 when the file is missing or unreadable; 0 offers episode
        /// 1, 1 offers both, any other value marks both cleared.
        /// </summary>
        private int m_episode;

        private CharacterTypes m_characterType;

        private CharacterSkins m_characterSkin;

        /// <summary>
        /// The shared StorageSelect screen, configured and opened by Activate; its Done and
        /// Canceled flags are polled every Update.
        /// </summary>
        private Select m_storageSelectWindow;

        private GraphicalUIElement m_controllerViewer;

        /// <summary>
        /// One texture per controller slot, indexed by the gamer's PlayerIndex, so the four loads
        /// must stay in 0 to 3 order.
        /// </summary>
        private List<Texture2D> m_controllerTextures = new List<Texture2D>();
        #endregion

        #region Functions
        public override void LoadContent()
        {
            Background = XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background");
            base.LoadContent();

            m_controllerTextures.Add(XNaN.Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller0"));
            m_controllerTextures.Add(XNaN.Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller1"));
            m_controllerTextures.Add(XNaN.Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller2"));
            m_controllerTextures.Add(XNaN.Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller3"));

            GraphicalUIElement header = new GraphicalUIElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/HeaderCampaign"));
            header.Position = new Vector2(0.1f);
            header.Size = new Vector2(0f, 0.14166667f);
            header.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Header", header);

            GraphicalUIElement buttonBase = new GraphicalUIElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/ButtonMapCampaign"));
            buttonBase.Position = new Vector2(0.9f);
            buttonBase.Size = new Vector2(0f, 0.1208333f);
            buttonBase.OriginType = XNaN.Graphics.SpriteOriginType.BottomRight;
            GUIRoot.Childs.Add("Buttons", buttonBase);

            m_menu = new ButtonMenuElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/GeneralButton"), new Vector2(0.5f, 0.4f), new Vector2(0.3f, 0.1f));
            m_menu.TextChangeColorToo = true;
            m_menu.SelectedColor = Color.White;
            m_menu.UnselectedColor = new Color(80, 80, 80);
            
            // Placeholder entry; the menu is cleared and rebuilt once storage is fetched.
            m_menu.AddMenu("Back", "BACK");

            GUIRoot.Childs.Add("Menu", m_menu);

            m_playerSelectBackground = new GraphicalUIElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/SelectBox"), new Vector2(0.8f, 0.5f));
            m_playerSelectBackground.Size = new Vector2(0f, 0.4333333f);
            m_playerSelectBackground.OriginType = XNaN.Graphics.SpriteOriginType.Middle;
            GUIRoot.Childs.Add("PlayerSelectBackground", m_playerSelectBackground);

            m_skinTextures[0] = XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectCowboy");
            m_skinTextures[1] = XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectBrain");

            m_classTextures[0] = XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectSpider");
            m_classTextures[1] = XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectTank");

            // The child names below are the keys UpdateClassSkin looks up; "CharacterType" shows
            // the skin picture and "ClassType" the class picture.
            GraphicalUIElement subElement = new GraphicalUIElement(m_skinTextures[0]);
            subElement.OriginType = XNaN.Graphics.SpriteOriginType.Middle;
            subElement.Position = new Vector2(0f, 0f);
            subElement.Size = new Vector2(0.18f, 0f);

            m_playerSelectBackground.Childs.Add("CharacterType", subElement);

            subElement = new GraphicalUIElement(m_classTextures[0]);
            subElement.OriginType = XNaN.Graphics.SpriteOriginType.Middle;
            subElement.Position = new Vector2(0f, 0f);
            subElement.Size = new Vector2(0.18f, 0f);
            
            m_playerSelectBackground.Childs.Add("ClassType", subElement);

            TextUIElement subTextElement = new TextUIElement(XNaN.Manager.Graphic.Font, "");
            subTextElement.Position = new Vector2(0f, -0.18f);
            subTextElement.OriginType = XNaN.Graphics.SpriteOriginType.Middle;

            m_playerSelectBackground.Childs.Add("CharacterTypeText", subTextElement);

            subTextElement = new TextUIElement(XNaN.Manager.Graphic.Font, "");
            subTextElement.Position = new Vector2(0f, 0.18f);
            subTextElement.OriginType = XNaN.Graphics.SpriteOriginType.Middle;

            m_playerSelectBackground.Childs.Add("ClassTypeText", subTextElement);

            m_controllerViewer = new GraphicalUIElement(m_controllerTextures[0]);
            m_controllerViewer.Position = new Vector2(0.1f, 0.9f);
            m_controllerViewer.Size = new Vector2(0.05f, 0f);
            m_controllerViewer.OriginType = XNaN.Graphics.SpriteOriginType.BottomLeft;

            GUIRoot.Childs.Add("ControllerViewer", m_controllerViewer);
        }

        public override void Activate()
        {
            base.Activate();

            // Bails out before any later line indexes LocalGamers[0].
            if (!XNaN.Manager.Session.HasActiveSession || XNaN.Manager.Session.NetworkSession.LocalGamers.Count == 0)
            {
                XNaN.Manager.Session.Disconnect();
                XNaN.Manager.Screen.Change("MainMenu");
                return;
            }

            // Hidden until an entry that starts a new episode is selected.
            m_playerSelectBackground.Visible = false;

            m_storageFetched = false;
            // FetchStorage later switches OpenWithChoose on and replaces the status text when a
            // read fails.
            m_storageSelectWindow = XNaN.Manager.Screen.Get("StorageSelect") as Select;
            m_storageSelectWindow.CancelText = "Exit campaign";
            m_storageSelectWindow.OpenWithChoose = false;
            m_storageSelectWindow.OpenWithChooseIfNoneIsFound = true;
            m_storageSelectWindow.OpenWithStatus =
                "Choose storage device to use when saving your progress. This save will only be accessible from your profile.";
            // The window works on behalf of the first local gamer's controller.
            m_storageSelectWindow.Player = (int)XNaN.Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex;
            XNaN.Manager.Screen.OpenWindow("StorageSelect");

            // Refreshes the panel pictures and labels from the kept type and skin before the panel
            // is shown.
            UpdateClassSkin(m_playerSelectBackground);

            (XNaN.Manager.Game as Game1).ChangeMusic("MusicMenu");

            // The session is updated and checked again before LocalGamers[0] is read for the
            // controller icon.
            XNaN.Manager.Session.Update();

            if (!XNaN.Manager.Session.HasActiveSession)
            {
                XNaN.Manager.Session.Disconnect();
                XNaN.Manager.Screen.Change("MainMenu");
                return;
            }

            // PlayerIndex values 0 to 3 map directly onto m_controllerTextures.
            m_controllerViewer.Texture = m_controllerTextures[(int)XNaN.Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex];
        }

        public override void Update(float deltaTime)
        {
            // Nothing below runs until the storage window reports done, though the sound and base
            // updates still run every frame.
            if (m_storageSelectWindow.Done)
            {
                // Cancelling the storage choice leaves the campaign entirely.
                if (m_storageSelectWindow.Canceled)
                {
                    XNaN.Manager.Session.Disconnect();
                    XNaN.Manager.Screen.Change("MainMenu");
                    return;
                }

                // The session may have dropped while the window was open, so it is checked again
                // before LocalGamers[0] is used.
                XNaN.Manager.Session.Update();

                if (!XNaN.Manager.Session.HasActiveSession || XNaN.Manager.Session.NetworkSession.LocalGamers.Count == 0)
                {
                    XNaN.Manager.Session.Disconnect();
                    XNaN.Manager.Screen.Change("MainMenu");
                    return;
                }

                // Retried every frame until a read succeeds; on failure FetchStorage reopens the
                // storage window.
                if (!m_storageFetched)
                {
                    FetchStorage();

                    if (m_storageFetched)
                    {
                        // Example: an episode file holding 1 plus an existing save (m_level -1)
                        // gives "Start Episode 1 (cleared)", "Start Episode 2", "Load saved game"
                        // and "Back".
                        m_menu.Clear();

                        if (m_episode == 0)
                            m_menu.AddMenu("Start Episode 1", "NEW1");
                        else if (m_episode == 1)
                        {
                            m_menu.AddMenu("Start Episode 1 (cleared)", "NEW1");
                            m_menu.AddMenu("Start Episode 2", "NEW2");
                        }
                        else
                        {
                            m_menu.AddMenu("Start Episode 1 (cleared)", "NEW1");
                            m_menu.AddMenu("Start Episode 2 (cleared)", "NEW2");
                        }

                        if (m_level != 0)
                            m_menu.AddMenu("Load saved game", "LOAD");

                        m_menu.AddMenu("Back", "BACK");

                        // The character panel is visible only while a NEW id is selected; the same
                        // check repeats after every navigation step.
                        m_playerSelectBackground.Visible = m_menu.GetSelectedId() == "NEW1" || m_menu.GetSelectedId() == "NEW2" || m_menu.GetSelectedId() == "NEW3";
                    }
                }

                // Up calls MenuNext and Down calls MenuPrevious, for keys and pad alike.
                if (XNaN.Manager.Input.IsKeyboardButtonPressed(Keys.Up))
                {
                    m_menu.MenuNext();
                    m_playerSelectBackground.Visible = m_menu.GetSelectedId() == "NEW1" || m_menu.GetSelectedId() == "NEW2" || m_menu.GetSelectedId() == "NEW3";
                    XNaN.Manager.Sound.GetCue("Main", "MenuChange").Play();
                }
                if (XNaN.Manager.Input.IsKeyboardButtonPressed(Keys.Down))
                {
                    m_menu.MenuPrevious();
                    m_playerSelectBackground.Visible = m_menu.GetSelectedId() == "NEW1" || m_menu.GetSelectedId() == "NEW2" || m_menu.GetSelectedId() == "NEW3";
                    XNaN.Manager.Sound.GetCue("Main", "MenuChange").Play();
                }
                // Selection changes screens, so the handler returns right after the base update
                // and skips the remaining input and the sound update.
                if (XNaN.Manager.Input.IsKeyboardButtonPressed(Keys.Enter))
                {
                    MenuSelect();
                    XNaN.Manager.Sound.GetCue("Main", "MenuSelect").Play();
                    base.Update(deltaTime);
                    return;
                }
                // E and R, like the left and right shoulders below, toggle class and skin.
                if (XNaN.Manager.Input.IsKeyboardButtonPressed(Keys.E))
                    ChangeType();
                if (XNaN.Manager.Input.IsKeyboardButtonPressed(Keys.R))
                    ChangeSkin();

                // Only the first local gamer's pad is read here; other controllers are ignored.
                int player = (int)XNaN.Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex;

                if (XNaN.Manager.Input.IsGamePadButtonPressed(player, Buttons.DPadUp) || XNaN.Manager.Input.IsGamePadButtonPressed(player, Buttons.LeftThumbstickUp))
                {
                    m_menu.MenuNext();
                    m_playerSelectBackground.Visible = m_menu.GetSelectedId() == "NEW1" || m_menu.GetSelectedId() == "NEW2" || m_menu.GetSelectedId() == "NEW3";
                    XNaN.Manager.Sound.GetCue("Main", "MenuChange").Play();
                }
                if (XNaN.Manager.Input.IsGamePadButtonPressed(player, Buttons.DPadDown) || XNaN.Manager.Input.IsGamePadButtonPressed(player, Buttons.LeftThumbstickDown))
                {
                    m_menu.MenuPrevious();
                    m_playerSelectBackground.Visible = m_menu.GetSelectedId() == "NEW1" || m_menu.GetSelectedId() == "NEW2" || m_menu.GetSelectedId() == "NEW3";
                    XNaN.Manager.Sound.GetCue("Main", "MenuChange").Play();
                }
                if (XNaN.Manager.Input.IsGamePadButtonPressed(player, Buttons.A))
                {
                    MenuSelect();
                    XNaN.Manager.Sound.GetCue("Main", "MenuSelect").Play();
                    base.Update(deltaTime);
                    return;
                }
                if (XNaN.Manager.Input.IsGamePadButtonPressed(player, Buttons.LeftShoulder))
                    ChangeType();
                if (XNaN.Manager.Input.IsGamePadButtonPressed(player, Buttons.RightShoulder))
                    ChangeSkin();
            }

            XNaN.Manager.Sound.Update();
            base.Update(deltaTime);
        }

        private void MenuSelect()
        {
            SinglePlayerCampaignStarter starter;

            // -1 stays for ids that do not start an episode; the value is only passed on for NEW
            // ids.
            int episode = -1;

            switch (m_menu.GetSelectedId())
            {
                case "NEW1":
                    episode = 0;
                    break;
                case "NEW2":
                    episode = 1;
                    break;
                case "NEW3":
                    episode = 2;
                    break;
            }

            // The new-episode and load paths set up the starter alike except for level, Episode,
            // LoadNow and the player's type and skin, which the load path does not set.
            switch (m_menu.GetSelectedId())
            {
                case "NEW1":
                case "NEW2":
                case "NEW3":
                    // Change returns the new screen, and its fields are filled in after the change
                    // is requested.
                    starter = XNaN.Manager.Screen.Change("SinglePlayerCampaignStarter") as SinglePlayerCampaignStarter;
                    {
                        starter.Choosing = false;
                        starter.ClearScene = false;
                        starter.CurrentLevel = 0;
                        starter.Episode = episode;
                        starter.LoadNow = false;
                        starter.Player = new BrutalPlayer(XNaN.Manager.Session.NetworkSession.LocalGamers[0], true, false);
                        starter.Player.Type = m_characterType;
                        starter.Player.Skin = m_characterSkin;
                        starter.SaveNow = false;

                        (XNaN.Manager.Game as Game1).StopMusic();
                    }
                    break;
                case "LOAD":
                    starter = XNaN.Manager.Screen.Change("SinglePlayerCampaignStarter") as SinglePlayerCampaignStarter;
                    {
                        starter.Choosing = false;
                        starter.ClearScene = false;
                        // Passes m_level, which is -1 whenever a save exists, together with
                        // LoadNow true.
                        starter.CurrentLevel = m_level;
                        starter.LoadNow = true;
                        starter.Player = new BrutalPlayer(XNaN.Manager.Session.NetworkSession.LocalGamers[0], true, false);
                        starter.SaveNow = false;

                        (XNaN.Manager.Game as Game1).StopMusic();
                    }
                    break;
                // Disconnects the session before leaving, as the other exits to the main menu do.
                case "BACK":
                    XNaN.Manager.Session.Disconnect();
                    XNaN.Manager.Screen.Change("MainMenu");
                    break;
            }
        }

        /// <summary>
        /// Two-way toggle: either value flips to the other, then the panel is redrawn.
        /// </summary>
        private void ChangeSkin()
        {
            if (m_characterSkin == CharacterSkins.Cowboy)
                m_characterSkin = CharacterSkins.Brain;
            else
                m_characterSkin = CharacterSkins.Cowboy;

            UpdateClassSkin(m_playerSelectBackground);
        }

        private void ChangeType()
        {
            if (m_characterType == CharacterTypes.Spider)
                m_characterType = CharacterTypes.Tank;
            else
                m_characterType = CharacterTypes.Spider;

            UpdateClassSkin(m_playerSelectBackground);
        }

        /// <summary>
        /// Sets both pictures by casting the enums to array indexes, then the labels: Brain reads
        /// "Cerebral Enforcer" and any other skin "Alien Gunslinger"; Spider reads "Spider" and any
        /// other type "Tank".
        /// </summary>
        private void UpdateClassSkin(UIElement rootElement)
        {
            (rootElement.Childs["CharacterType"] as GraphicalUIElement).Texture = m_skinTextures[(int)m_characterSkin];
            (rootElement.Childs["ClassType"] as GraphicalUIElement).Texture = m_classTextures[(int)m_characterType];

            string classText = "";
            string skinText = "";

            if (m_characterSkin == CharacterSkins.Brain)
                skinText = "Cerebral Enforcer";
            else
                skinText = "Alien Gunslinger";

            if (m_characterType == CharacterTypes.Spider)
                classText = "Spider";
            else
                classText = "Tank";

            rootElement.Childs["CharacterTypeText"].Text = skinText;
            rootElement.Childs["ClassTypeText"].Text = classText;
        }

        /// <summary>
        /// Reads progress from the selected device's container; any exception in the outer block
        /// leaves m_storageFetched false and reopens the storage window in choose mode with an
        /// error status.
        /// </summary>
        private void FetchStorage()
        {
            try
            {
                StorageContainer container = m_storageSelectWindow.StorageDevice.OpenContainer("Br00t4l Qwest");
                string path = Path.Combine(container.Path, "SinglePlayerSave.txt");

                // Only the file's existence is checked; its contents are not read here.
                if (!File.Exists(path))
                    m_level = 0;
                else
                    m_level = -1;

                path = Path.Combine(container.Path, "SingleEpisode.txt");

                if (File.Exists(path))
                {
                    StreamReader reader = null;
                    try
                    {
                        reader = File.OpenText(path);
                        // The whole file must be one integer; a read or parse failure falls to the
                        // catch, which closes the reader and uses episode 0.
                        m_episode = int.Parse(reader.ReadToEnd());
                        reader.Close();
                    }
                    catch
                    {
                        if (reader != null)
                            reader.Close();
                        m_episode = 0;
                    }
                }
                else
                    m_episode = 0;

                // m_storageFetched is set only after every step above has finished and the
                // container is disposed.
                container.Dispose();

                m_storageFetched = true;
            }
            catch
            {
                m_storageSelectWindow.OpenWithChoose = true;
                m_storageSelectWindow.OpenWithStatus = "There was an error reading storage, please try again.";
                XNaN.Manager.Screen.OpenWindow("StorageSelect");
            }
        }
        #endregion
    }
}
