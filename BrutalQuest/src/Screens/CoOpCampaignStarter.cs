/*
 * Runs the pause between co-op campaign levels as a small state machine driven by flags and
 * advanced one step per Update. The checks run in a fixed order: episode finished, scene teardown,
 * the save/exit prompt, saving, exit to lobby, and otherwise loading the current map. A flag set
 * in one frame is acted on in a later frame by the first branch whose flag still holds. Activate
 * resets the prompt and save flags, and m_helpText also marks which message within the prompt and
 * save phases has already been shown. The only thing saved is the current level number.
 */
using System;
using System.Linq;
using XNaN.GUIs;
using XNaN.Screens.Net;
using BrutalQuest.Objects;
using XNaN;
using XNaN.Screens;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace BrutalQuest.Screens
{
    public class CoOpCampaignStarter : XNaN.Screens.Net.InGame
    {
        /// <summary>
        /// Index into m_levels: 0 for the first episode's maps, 1 for the second.
        /// </summary>
        public int Episode
        {
            get { return m_episode; }
            set { m_episode = value; }
        }
        private int m_episode;

        /// <summary>
        /// Index of the map within the episode; once it equals the episode's map count of 8, Update
        /// ends the episode.
        /// </summary>
        public int CurrentLevel
        {
            get { return m_currentLevel; }
            set { m_currentLevel = value; }
        }
        private int m_currentLevel;

        public bool SaveNow
        {
            get { return m_saveNow; }
            set { m_saveNow = value; }
        }
        private bool m_saveNow;

        public string[][] Levels
        {
            get { return m_levels; }
        }

        public bool ClearScene
        {
            get { return m_clearScene; }
            set { m_clearScene = value; }
        }
        private bool m_clearScene;

        public bool Choosing
        {
            get { return m_choosing; }
            set { m_choosing = value; }
        }
        private bool m_choosing = true;

        public override void LoadContent()
        {
            base.LoadContent();
            m_helpText = new TextUIElement(Manager.Graphic.Font, "");
            m_helpText.Position = new Vector2(0.5f);
            m_helpText.OriginType = XNaN.Graphics.SpriteOriginType.Middle;
            GUIRoot.Childs.Add("HelpText", m_helpText);
        }

        public override void Activate()
        {
            base.Activate();
            m_saveNow = false;
            m_storageError = false;
            m_clearScene = false;
            m_choosing = true;
            m_exitNow = false;
            m_helpText.Text = "";
        }

        /// <summary>
        /// One row of eight map names per episode, indexed as m_levels[m_episode][m_currentLevel];
        /// for example, episode 1, level 2 gives "MP_E2M3".
        /// </summary>
        private string[][] m_levels = { new string[]{"MP_E1M1", "MP_E1M2", "MP_E1M3", "MP_E1M4", 
                                                    "MP_E1M5", "MP_E1M6", "MP_E1M7", "MP_E1M8" },
                                      new string[]{ "MP_E2M1", "MP_E2M2", "MP_E2M3", "MP_E2M4",
                                                    "MP_E2M5", "MP_E2M6", "MP_E2M7", "MP_E2M8" }
                                      };

        private TextUIElement m_helpText;
        /// <summary>
        /// Set once a storage failure has been reported, so the popup appears once and the A/X
        /// recovery prompt is read on later frames.
        /// </summary>
        private bool m_storageError;
        /// <summary>
        /// Set by the X and B choices; acted on only after any saving has finished, because the
        /// save branch is checked first.
        /// </summary>
        private bool m_exitNow;

        public override void Update(float deltaTime)
        {
            // Sound is updated every frame, whether or not the state machine below advances.
            Manager.Sound.Update();

            if (IsUpdated)
            {
                // A level index past the last map completes the episode; for episode 0 at level 8,
                // GameOver gets Level 7, the last map played. The players are disposed before the
                // same Players list is handed to GameOver.
                if (m_currentLevel == m_levels[m_episode].Count())
                {
                    foreach (Objects.BrutalPlayer p in Players)
                        p.Dispose();

                    GameOver gameOverScreen = (GameOver)Manager.Screen.Change("GameOver");
                    gameOverScreen.Players = Players;
                    gameOverScreen.SinglePlayer = false;
                    gameOverScreen.GameMode = GameMode.Campaign;
                    gameOverScreen.Episode = m_episode;
                    gameOverScreen.Level = m_currentLevel - 1;
                    gameOverScreen.Time = 0;
                    gameOverScreen.FinishedEpisode = true;
                    return;
                }
                else if (m_clearScene)
                {
                    // Tears down the finished map: the scene, the loaded map, the particle pool,
                    // the camera and the session timer are reset, then each player is prepared for
                    // a new level. Clearing the flag lets the next frame reach the prompt.
                    Manager.Scene.ClearActiveScene();
                    Manager.Scene.RemoveLoadedScene("BrutalMap");
                    Manager.Particle.DisposePool();
                    Manager.Camera.SetActiveCamera(0);

                    Manager.Session.ClearTimer();

                    Manager.RemoveNullObjectsAtEnd();
                    m_clearScene = false;

                    foreach (Objects.BrutalPlayer p in Players)
                        p.NewLevel();
                    return;
                }
                else if (m_choosing)
                {
                    // An empty help text means the prompt has not been shown yet; it is set in one
                    // frame and buttons are only read from the next frame on.
                    if (m_helpText.Text == "")
                    {
                        m_helpText.Text = "[A] Save and continue\r\n[B] Save and exit\r\n[X] Exit without saving";

                        base.Update(deltaTime);
                        return;
                    }
                    else
                    {
                        // All four pads are polled and later checks overwrite earlier ones, so if
                        // one pad presses A and another presses X in the same frame, X wins. A
                        // leads to saving and then loading the map; B leads to saving and then the
                        // lobby; X goes straight to the lobby.
                        for (int i = 0; i < 4; i++)
                        {
                            if (Manager.Input.IsGamePadButtonPressed(i, Buttons.A))
                            {
                                m_choosing = false;
                                m_saveNow = true;
                                m_exitNow = false;
                            }
                            if (Manager.Input.IsGamePadButtonPressed(i, Buttons.X))
                            {
                                m_choosing = false;
                                m_saveNow = false;
                                m_exitNow = true;
                            }
                            if (Manager.Input.IsGamePadButtonPressed(i, Buttons.B))
                            {
                                m_saveNow = true;
                                m_choosing = false;
                                m_exitNow = true;
                            }
                        }
                    }
                }
                else if (m_saveNow)
                {
                    if (m_helpText.Text == "")
                    {
                        m_helpText.Text = "Saving...";

                        base.Update(deltaTime);
                        return;
                    }

                    // ChooseStorage is requested only while the text reads "Saving...", and the
                    // text changes at once, so the request is made once rather than every frame.
                    if (!Manager.Storage.IsConnected && m_helpText.Text == "Saving...")
                    {
                        Manager.Storage.ChooseStorage((int)Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex);

                        m_storageError = false;
                        m_helpText.Text = "Choosing storage";
                        base.Update(deltaTime);
                        return;
                    }

                    // Reached when no storage selection is running and no device is connected;
                    // setting m_storageError here keeps the popup from repeating.
                    if (!m_storageError && !Manager.Storage.IsChoosing && !Manager.Storage.IsConnected)
                    {
                        Manager.Screen.PopUp("There was an error with your storage,\r\nplease choose a new one", 2.0f);
                        m_storageError = true;
                        m_helpText.Text = "[A] Choose new storage\r\n[X] Continue without saving\r\n";
                        base.Update(deltaTime);
                        return;
                    }

                    if (m_storageError)
                    {
                        // A restarts the storage choice and clears the error. X drops the save, so
                        // on later frames the exit branch or the map-load branch runs, depending
                        // on exitNow.
                        for (int i = 0; i < 4; i++)
                        {
                            if (Manager.Input.IsGamePadButtonPressed(i, Buttons.A))
                            {
                                Manager.Storage.ChooseStorage((int)Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex);

                                m_storageError = false;
                                m_helpText.Text = "Choosing storage";
                                base.Update(deltaTime);
                                return;
                            }
                            if (Manager.Input.IsGamePadButtonPressed(i, Buttons.X))
                            {
                                m_saveNow = false;
                            }
                        }
                    }

                    // Writes only the level number as text, e.g. "3", to MultiPlayerSave.txt
                    // inside the container. Clearing m_saveNow lets the next frame move on to
                    // exiting or loading.
                    if (!m_storageError && !Manager.Storage.IsChoosing && Manager.Storage.IsConnected)
                    {
                        StorageContainer container = null;
                        StreamWriter writer = null;
                        try
                        {
                            // Open a storage container.
                            container = Manager.Storage.StorageDevice.OpenContainer("Br00t4l Qwest");

                            // Get the path of the save game.
                            string filename = Path.Combine(container.Path, "MultiPlayerSave.txt");

                            // Open the file, creating it if necessary.
                            writer = File.CreateText(filename);
                            writer.Write(m_currentLevel.ToString());
                            writer.Flush();
                            writer.Close();

                            container.Dispose();

                            m_saveNow = false;
                        }
                        catch
                        {
                            // Any failure while opening or writing closes what was opened and
                            // leads to the same recovery prompt as a missing device.
                            if (writer != null)
                                writer.Close();
                            if (container != null)
                                container.Dispose();
                            Manager.Screen.PopUp("There was an error with your storage,\r\nplease choose a new one", 2.0f);
                            m_storageError = true;
                            m_helpText.Text = "[A] Choose new storage\r\n[X] Continue without saving\r\n";
                            base.Update(deltaTime);
                            return;
                        }
                    }
                }
                else if (m_exitNow)
                {
                    // Players is emptied before the lobby screen takes over.
                    Players.Clear();
                    Manager.Screen.Change("GameLobby");
                }
                else
                {
                    // Default step: hands the current map, episode, level index and players to the
                    // Load screen. The level number itself is not advanced here.
                    Load loadScreen = (Load)Manager.Screen.Change("Load");
                    loadScreen.MapToLoad = m_levels[m_episode][m_currentLevel];
                    loadScreen.Episode = m_episode;
                    loadScreen.Players = Players;
                    loadScreen.Level = m_currentLevel;
                    loadScreen.GameMode = GameMode.Campaign;
                    return;
                }
            }

            base.Update(deltaTime);
        }
    }
}
