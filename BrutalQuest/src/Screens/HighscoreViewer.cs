/*
 * Shows saved highscores through a three-level menu: game type, then game mode, then a campaign
 * episode or survival map, whose list appears in a side window as the selection moves.
 * m_chosenType and m_chosenMode, with -1 meaning not chosen, are the shared state. MenuSelect
 * changes them, UpdateMenu rebuilds the buttons from them and calls GetHighscore, and GetHighscore
 * builds the file name from them and the selected button id. Input is handled only after the
 * StorageSelect window opened in Activate is done, and files are read from the device chosen
 * there. Each highscore file is checked against a companion .hash file, and both are deleted when
 * they disagree.
 */
using XNaN;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using XNaN.Screens;
using XNaN.GUIs;
using XNaN.Objects.Sound;
using System.IO;

namespace BrutalQuest.Screens
{
    public class HighscoreViewer : Screen
    {
        private string[] m_gameTypes = { "Single Player", "Co-op" };

        private string[] m_gameModes = { "Campaign", "Survival" };

        private string[] m_campaignEpisodes = { "Episode 1", "Episode 2" };

        /// <summary>
        /// Each entry is a display name and the id used in the file name; e.g. "Gauntlet" reads
        /// SPS_SurvivalMap02.txt or MPS_SurvivalMap02.txt.
        /// </summary>
        private string[][] m_survivalMaps = {new string[]{"M4ss4cr3", "SurvivalMap01"}, new string[]{ "Gauntlet", "SurvivalMap02"}, new string[]{ "Siamese Nitemare", "SurvivalMap03"}, new string[]{ "SnapMan", "SurvivalSnapMan" }, new string[]{ "Prison Riot", "SurvivalRooms"}, new string[]{ "Pregnancy Ward", "SurvivalPregnancy" }};

        public override void LoadContent()
        {
            Background = Manager.Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background");

            base.LoadContent();

            GraphicalUIElement header = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/HeaderHighscore"));
            header.Position = new Vector2(0.1f);
            header.Size = new Vector2(0.0f, 0.14166667f);
            header.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Header", header);

            m_menu = new ButtonMenuElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/GeneralButton"), new Vector2(0.25f, 0.34f), new Vector2(0.3f, 0.08f));
            m_menu.TextChangeColorToo = true;
            m_menu.SelectedColor = Color.White;
            m_menu.UnselectedColor = new Color(80,80,80);
            GUIRoot.Childs.Add("Menu", m_menu);

            GraphicalUIElement highscoreWindow = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/LobbyPlayerJoinBox"), new Vector2(0.6f, 0.3f));
            highscoreWindow.Size = new Vector2(0.3f,0.6f);
            highscoreWindow.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Highscore", highscoreWindow);

            TextUIElement text = new TextUIElement(Manager.Graphic.Font, "");
            text.Position = new Vector2(0.01f, 0.01f);
            text.Size = new Vector2(0.8f);
            text.Color = Color.White;
            text.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            highscoreWindow.Childs.Add("Names", text);

            // LevelsOrTimes and Scores share the same right-aligned anchor at x 0.29 inside the
            // window and differ only in colour; their text comes from Highscore.GetList.
            TextUIElement text2 = new TextUIElement(Manager.Graphic.Font, "");
            text2.Position = new Vector2(0.29f, 0.01f);
            text2.Size = new Vector2(0.8f);
            text2.Color = Color.White;
            text2.OriginType = XNaN.Graphics.SpriteOriginType.TopRight;
            highscoreWindow.Childs.Add("LevelsOrTimes", text2);

            TextUIElement text3 = new TextUIElement(Manager.Graphic.Font, "");
            text3.Position = new Vector2(0.29f, 0.01f);
            text3.Size = new Vector2(0.8f);
            text3.Color = Color.LightPink;
            text3.OriginType = XNaN.Graphics.SpriteOriginType.TopRight;
            highscoreWindow.Childs.Add("Scores", text3);
        }

        /// <summary>
        /// The chosen type and mode are not reset here, so the menu reopens at the level where it
        /// was left. UpdateMenu runs before the storage window is set up.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            UpdateMenu();

            m_storageSelectWindow = (XNaN.Screens.Storage.Select)Manager.Screen.Get("StorageSelect");

            m_storageSelectWindow.CancelText = "Go to main menu";
            m_storageSelectWindow.OpenWithChoose = false;
            // The window opens a device chooser only when no device is found; cancelling it sends
            // Update back to the main menu.
            m_storageSelectWindow.OpenWithChooseIfNoneIsFound = true;
            m_storageSelectWindow.OpenWithStatus = "Choose storage device to use when loading and saving highscores. Highscores are saved for all profiles to see.";
            m_storageSelectWindow.Player = -1;

            Manager.Screen.OpenWindow("StorageSelect");
        }

        private ButtonMenuElement m_menu;
        private XNaN.Screens.Storage.Select m_storageSelectWindow;

        /// <summary>
        /// -1 means not chosen. Otherwise type 0 is single player and 1 is co-op, and mode 0 is
        /// campaign and 1 is survival, matching the button ids "0" and "1" built in UpdateMenu.
        /// </summary>
        int m_chosenType = -1;
        int m_chosenMode = -1;

        public override void Update(float deltaTime)
        {
            // Until the storage window reports Done, no menu input is read, but sound and the base
            // screen still update below.
            if (m_storageSelectWindow.Done)
            {
                if (m_storageSelectWindow.Canceled)
                {
                    Manager.Screen.Change("MainMenu");
                    return;
                }
                
                if (Manager.Input.IsKeyboardButtonPressed(Keys.Up))
                {
                    m_menu.MenuNext();
                    Manager.Sound.GetCue("Main", "MenuChange").Play();
                    // At the list level, moving the selection reloads the highscore at once, so
                    // browsing needs no confirm.
                    if (m_chosenMode > -1)
                        GetHighscore();
                }

                if (Manager.Input.IsKeyboardButtonPressed(Keys.Down))
                {
                    m_menu.MenuPrevious();
                    Manager.Sound.GetCue("Main", "MenuChange").Play();
                    if (m_chosenMode > -1)
                        GetHighscore();
                }

                // Enter always reaches MenuSelect; on a list item none of its branches match, so
                // only UpdateMenu runs and rebuilds the menu.
                if (Manager.Input.IsKeyboardButtonPressed(Keys.Enter))
                {
                    MenuSelect();
                    Manager.Sound.GetCue("Main", "MenuSelect").Play();
                }

                for (int p = 0; p < 4; p++)
                {
                    if (Manager.Input.IsGamePadButtonPressed(p, Buttons.DPadUp) || Manager.Input.IsGamePadButtonPressed(p, Buttons.LeftThumbstickUp))
                    {
                        m_menu.MenuNext();
                        Manager.Sound.GetCue("Main", "MenuChange").Play();
                        if (m_chosenMode > -1)
                            GetHighscore();
                    }

                    if (Manager.Input.IsGamePadButtonPressed(p, Buttons.DPadDown) || Manager.Input.IsGamePadButtonPressed(p, Buttons.LeftThumbstickDown))
                    {
                        m_menu.MenuPrevious();
                        Manager.Sound.GetCue("Main", "MenuChange").Play();
                        if (m_chosenMode > -1)
                            GetHighscore();
                    }

                    // A selects only before a mode is chosen or on Back, so at the list level it
                    // does nothing for an episode or map. The break ends the loop, so once a pad's
                    // A is handled, no later pad is read this frame.
                    if (Manager.Input.IsGamePadButtonPressed(p, Buttons.A))
                    {
                        if (m_chosenMode == -1 || m_menu.GetSelectedId() == "BACK")
                        {
                            MenuSelect();
                            Manager.Sound.GetCue("Main", "MenuSelect").Play();
                        }
                        break;
                    }
                }
            }

            Manager.Sound.Update();

            base.Update(deltaTime);
        }

        private void MenuSelect()
        {
            // Button ids for type and mode are indices as strings, so int.Parse("1") picks co-op
            // or survival. Back steps one level up: from the type menu to MainMenu, from the mode
            // menu to the type menu, and from the list to the mode menu with the three text
            // columns cleared.
            if (m_chosenType == -1)
            {
                if (m_menu.GetSelectedId() == "BACK")
                {
                    Manager.Screen.Change("MainMenu");
                    return;
                }
                m_chosenType = int.Parse(m_menu.GetSelectedId());
            }
            else if (m_chosenMode == -1)
            {
                if (m_menu.GetSelectedId() == "BACK")
                {
                    m_chosenType = -1;
                }
                else
                {
                    m_chosenMode = int.Parse(m_menu.GetSelectedId());
                }
            }
            else if (m_menu.GetSelectedId() == "BACK")
            {
                m_chosenMode = -1;
                GUIRoot.Childs["Highscore"].Childs["Names"].Text = "";
                GUIRoot.Childs["Highscore"].Childs["LevelsOrTimes"].Text = "";
                GUIRoot.Childs["Highscore"].Childs["Scores"].Text = "";
            }

            UpdateMenu();
        }

        private void GetHighscore()
        {
            // There is nothing to show before a mode is chosen or while Back is selected; the
            // columns keep their previous text in that case.
            if (m_chosenMode == -1 || m_menu.GetSelectedId() == "BACK")
                return;

            Objects.Highscore temp = null;

            GUIRoot.Childs["Highscore"].Childs["Names"].Text = "";
            GUIRoot.Childs["Highscore"].Childs["LevelsOrTimes"].Text = "";
            GUIRoot.Childs["Highscore"].Childs["Scores"].Text = "";

            StorageContainer container = null;
            try
            {
                container = m_storageSelectWindow.StorageDevice.OpenContainer("Br00t4l Qwest");
                string file = "";
                string checkfile = "";
                // File names are a prefix plus the selected id. Single player campaign episode "1"
                // gives SP_Ep1.txt and SP_Ep1.hash; co-op survival "SurvivalMap01" gives
                // MPS_SurvivalMap01.txt and MPS_SurvivalMap01.hash.
                if (m_chosenType == 0)
                {
                    if (m_chosenMode == 0)
                    {
                        file = "SP_Ep" + m_menu.GetSelectedId() + ".txt";
                        checkfile = "SP_Ep" + m_menu.GetSelectedId() + ".hash";
                        temp = new Objects.Highscore(Screens.GameMode.Campaign);
                    }
                    else
                    {
                        file = "SPS_" + m_menu.GetSelectedId() + ".txt";
                        checkfile = "SPS_" + m_menu.GetSelectedId() + ".hash";
                        temp = new Objects.Highscore(Screens.GameMode.Survival);
                    }
                }
                else
                {
                    if (m_chosenMode == 0)
                    {
                        file = "MP_Ep" + m_menu.GetSelectedId() + ".txt";
                        checkfile = "MP_Ep" + m_menu.GetSelectedId() + ".hash";
                        temp = new Objects.Highscore(Screens.GameMode.Campaign);
                    }
                    else
                    {
                        file = "MPS_" + m_menu.GetSelectedId() + ".txt";
                        checkfile = "MPS_" + m_menu.GetSelectedId() + ".hash"; 
                        temp = new Objects.Highscore(Screens.GameMode.Survival);
                    }
                }

                string filename = Path.Combine(container.Path, file);
                string filehashname = Path.Combine(container.Path, checkfile);

                StreamReader reader = null;
                int hash = 0;

                if (File.Exists(filename))
                {
                    reader = File.OpenText(filename);
                    string fileContents = reader.ReadToEnd();
                    reader.Close();

                    // The check value is the plain sum of character codes; contents "AB" give 65 +
                    // 66 = 131.
                    foreach (char a in fileContents)
                        hash += (int)a;
                }
                else
                {
                    // A missing highscore returns before the display step, leaving only this
                    // message in the Names column.
                    container.Dispose();
                    GUIRoot.Childs["Highscore"].Childs["Names"].Text = "Highscore not found.";
                    return;
                }

                // -1 stands for a missing or unparsable hash file. Character codes are
                // non-negative, so -1 cannot match a sum that stays within int range, and such a
                // file is treated as corrupt.
                int hash2 = -1;
                if (File.Exists(filehashname))
                {
                    reader = File.OpenText(filehashname);
                    try
                    {
                        hash2 = int.Parse(reader.ReadToEnd());
                    }
                    catch
                    {
                        hash2 = -1;
                    }
                    reader.Close();
                }

                // On a mismatch both files are deleted and the columns stay empty.
                if (File.Exists(filename) && hash == hash2)
                {
                    temp.Load(filename);
                }
                else
                {
                    if (File.Exists(filename))
                        File.Delete(filename);
                    if (File.Exists(filehashname))
                        File.Delete(filehashname);

                    container.Dispose();
                    Manager.Screen.PopUp("Highscore corrupt, deleted.", 2.0f);
                    return;
                }

                container.Dispose();
            }
            catch
            {
                // Any exception, from opening the container to temp.Load, ends here. It then falls
                // through to the display step, which shows whatever temp holds, or empty text if
                // temp was never created.
                if (container != null)
                    container.Dispose();
                Manager.Screen.PopUp("Error reading highscore", 2.0f);
            }

            string names = "";
            string LorT = "";
            string scores = "";

            if (temp != null) temp.GetList(out names, out LorT, out scores, 0.8f);
            GUIRoot.Childs["Highscore"].Childs["Names"].Text = names;
            GUIRoot.Childs["Highscore"].Childs["LevelsOrTimes"].Text = LorT;
            GUIRoot.Childs["Highscore"].Childs["Scores"].Text = scores;
        }

        /// <summary>
        /// The buttons always end with Back; the ids added here are what MenuSelect parses and what
        /// GetHighscore puts into file names.
        /// </summary>
        private void UpdateMenu()
        {
            m_menu.Clear();

            if (m_chosenType == -1)
            {
                for (int i = 0; i < m_gameTypes.Count(); i++)
                    m_menu.AddMenu(m_gameTypes[i], i.ToString());
            }
            else if (m_chosenMode == -1)
            {
                for (int i = 0; i < m_gameModes.Count(); i++)
                    m_menu.AddMenu(m_gameModes[i], i.ToString());
            }
            else if (m_chosenMode == 0)
            {
                for (int i = 0; i < m_campaignEpisodes.Count(); i++)
                    m_menu.AddMenu(m_campaignEpisodes[i], i.ToString());
            }
            else
            {
                for (int i = 0; i < m_survivalMaps.Count(); i++)
                    m_menu.AddMenu(m_survivalMaps[i][0], m_survivalMaps[i][1]);
            }

            m_menu.AddMenu("Back", "BACK");


            // Refreshes the side window for the selected button; it returns at once unless a mode
            // has been chosen.
            GetHighscore();
        }
    }
}
