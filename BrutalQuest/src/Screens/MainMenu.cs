/*
 * The main menu screen. It is a button list whose entries are swapped in place between the top
 * level and a mode submenu shared by single player and co-op. Update reads keyboard and up to four
 * gamepads to move the selection and to confirm it, passing the confirming pad's index to
 * MenuSelect. MenuSelect switches on the selected id and either rebuilds the menu, changes the
 * background and header, or moves to another screen. m_singlePlayer, set when entering the
 * submenu, decides whether Campaign and Survival start a signed-in single session or open the
 * local co-op lobby.
 */
using XNaN.GUIs;
using XNaN;
using static XNaN.Manager;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework.Input;
using XNaN.Screens;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace BrutalQuest.Screens
{
    public class MainMenu : Screen
    {

        ButtonMenuElement m_menu;

        /// <summary>
        /// Set by the SINGLE and COOP entries and read when CAMPAIGN or SURVIVAL is chosen.
        /// </summary>
        bool m_singlePlayer;

        GraphicalUIElement m_headerElement;

        public bool SinglePlayer
        {
            get
            {
                return m_singlePlayer;
            }
        }

        Dictionary<string, Texture2D> m_backgrounds = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Both header textures load in field initializers, when the screen object is created,
        /// before LoadContent runs.
        /// </summary>
        Texture2D m_singleHeader = Content.Game.Load<Texture2D>("Graphic/GUI/HeaderSinglePlayer");
        Texture2D m_coopHeader = Content.Game.Load<Texture2D>("Graphic/GUI/HeaderCoOp");

        public override void LoadContent()
        {
            // "Single" and "Coop" load the same background texture under separate keys.
            m_backgrounds.Add("Main", Content.Game.Load<Texture2D>("Graphic/Backgrounds/MainMenuBackground"));
            m_backgrounds.Add("Single", Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background"));
            m_backgrounds.Add("Coop", Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background"));
            Background = m_backgrounds["Main"];

            base.LoadContent();

            m_headerElement = new GraphicalUIElement(m_singleHeader);
            m_headerElement.Position = new Vector2(0.1f);
            // The height is 340/2400 ≈ 0.142 and the width is 0; the header starts hidden until a
            // submenu is shown.
            m_headerElement.Size = new Vector2(0.0f, 340.0f / 2400.0f);
            m_headerElement.OriginType = XNaN.Graphics.SpriteOriginType.Middle;
            m_headerElement.Visible = false;
            GUIRoot.Childs.Add("Header", m_headerElement);

            // Ids such as "SINGLE" are what MenuSelect switches on; the first string of each entry
            // is only its label.
            m_menu = new ButtonMenuElement(Content.Game.Load<Texture2D>("Graphic/GUI/GeneralButton"), new Vector2(0.5f, 0.4f), new Vector2(0.3f, 0.1f));
            m_menu.TextChangeColorToo = true;
            m_menu.SelectedColor = Color.White;
            m_menu.UnselectedColor = new Color(80, 80, 80);
            m_menu.AddMenu("Single player", "SINGLE");
            m_menu.AddMenu("Co-op", "COOP");
            m_menu.AddMenu("How to play", "HOW");
            m_menu.AddMenu("Highscore", "HIGH");
            m_menu.AddMenu("Exit game", "EXIT");
            GUIRoot.Childs.Add("Menu", m_menu);
        }

        public override void Activate()
        {
            base.Activate();
            (Manager.Game as Game1).ChangeMusic("MusicMenu");
        }

        public override void Update(float deltaTime)
        {
            if (Input.IsKeyboardButtonPressed(Keys.Up))
            {
                m_menu.MenuNext();
                Sound.GetCue("Main", "MenuChange").Play();
            }

            if (Input.IsKeyboardButtonPressed(Keys.Down))
            {
                m_menu.MenuPrevious();
                Sound.GetCue("Main", "MenuChange").Play();
            }

            if (Input.IsKeyboardButtonPressed(Keys.Enter))
            {
                // Enter confirms as pad index 0, so single player mode matches a gamer signed in
                // on the first controller.
                MenuSelect(0);
                Sound.GetCue("Main", "MenuSelect").Play();
            }

            // Pads 0 to 3 are polled. The loop breaks after the first pad that presses A, so at
            // most one selection per frame comes from gamepads, and it uses that pad's index.
            for (int i = 0; i < 4; i++)
            {
                if (Input.IsGamePadButtonPressed(i, Buttons.DPadUp) || Input.IsGamePadButtonPressed(i, Buttons.LeftThumbstickUp))
                {
                    m_menu.MenuNext();
                    Sound.GetCue("Main", "MenuChange").Play();
                }

                if (Input.IsGamePadButtonPressed(i, Buttons.DPadDown) || Input.IsGamePadButtonPressed(i, Buttons.LeftThumbstickDown))
                {
                    m_menu.MenuPrevious();
                    Sound.GetCue("Main", "MenuChange").Play();
                }

                if (Input.IsGamePadButtonPressed(i, Buttons.A))
                {
                    MenuSelect(i);
                    Sound.GetCue("Main", "MenuSelect").Play();
                    break;
                }
            }

            // Updates the sound system each frame so the cues played above are processed.
            Sound.Update();

            base.Update(deltaTime);
        }

        /// <summary>
        /// gamePad is the controller index used to find the signed-in gamer for single player
        /// modes.
        /// </summary>
        private void MenuSelect(int gamePad)
        {
            string selected = m_menu.GetSelectedId();
            List<SignedInGamer> gamers;

            switch (selected)
            {
                case "SINGLE":
                    m_singlePlayer = true;

                    // SINGLE and COOP build the same submenu; only the flag, background and header
                    // differ.
                    m_menu.Clear();
                    m_menu.AddMenu("Campaign", "CAMPAIGN");
                    m_menu.AddMenu("Survival", "SURVIVAL");
                    m_menu.AddSeperator();
                    m_menu.AddMenu("Back", "GAMEMODEBACK");

                    Background = m_backgrounds["Single"];
                    m_headerElement.Texture = m_singleHeader;
                    m_headerElement.Visible = true;
                    break;

                case "COOP":
                    m_singlePlayer = false;

                    m_menu.Clear();
                    m_menu.AddMenu("Campaign", "CAMPAIGN");
                    m_menu.AddMenu("Survival", "SURVIVAL");
                    m_menu.AddSeperator();
                    m_menu.AddMenu("Back", "GAMEMODEBACK");

                    Background = m_backgrounds["Coop"];
                    m_headerElement.Texture = m_coopHeader;
                    m_headerElement.Visible = true;
                    break;

                case "CAMPAIGN":
                    if (m_singlePlayer)
                    {
                        gamers = new List<SignedInGamer>();
                        // Collects signed-in gamers whose PlayerIndex matches the confirming pad,
                        // cast from its int index.
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            if (gamer.PlayerIndex == (PlayerIndex)gamePad)
                                gamers.Add(gamer);
                        }

                        if (gamers.Count > 0)
                        {
                            Session.Create(gamers);
                            Manager.Screen.Change("SinglePlayerCampaignMenu");
                        }
                        else
                            Guide.ShowSignIn(1, false);
                    }
                    else
                    {
                        // Screen.Change returns the new screen, which is cast so the chosen mode
                        // can be set on the lobby.
                        var lobby = (CoOpLocalLobby)Manager.Screen.Change("LocalLobby");
                        lobby.GameMode = GameMode.Campaign;
                    }
                    break;

                case "SURVIVAL":
                    if (m_singlePlayer)
                    {
                        gamers = new List<SignedInGamer>();
                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                        {
                            if (gamer.PlayerIndex == (PlayerIndex)gamePad)
                                gamers.Add(gamer);
                        }

                        if (gamers.Count > 0)
                        {
                            Session.Create(gamers);
                            Manager.Screen.Change("SinglePlayerSurvivalMenu");
                        }
                        else
                            Guide.ShowSignIn(1, false);
                    }
                    else
                    {
                        var lobby = (CoOpLocalLobby)Manager.Screen.Change("LocalLobby");
                        lobby.GameMode = GameMode.Survival;
                    }
                    break;

                // Restores the top level list; it must match the entries built in LoadContent so
                // the same ids keep working.
                case "GAMEMODEBACK":
                    m_singlePlayer = false;

                    m_menu.Clear();
                    m_menu.AddMenu("Single player", "SINGLE");
                    m_menu.AddMenu("Co-op", "COOP");
                    m_menu.AddMenu("How to play", "HOW");
                    m_menu.AddMenu("Highscore", "HIGH");
                    m_menu.AddMenu("Exit game", "EXIT");

                    Background = m_backgrounds["Main"];
                    m_headerElement.Visible = false;
                    break;

                case "HOW":
                    Manager.Screen.Change("HowToPlay");
                    break;

                case "HIGH":
                    Manager.Screen.Change("Highscore");
                    break;

                case "EXIT":
                    Manager.Game.Exit();
                    break;
            }
        }
    }
}
