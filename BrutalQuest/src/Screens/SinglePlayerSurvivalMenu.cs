/*
 * Builds and runs the single-player survival menu, where the player picks a map, a character skin
 * and a character class before starting. LoadContent builds the GUI tree once, and Activate
 * refills the map list, resets the menu and checks that a network session with a local gamer
 * exists. Update polls the keyboard and the first local gamer's gamepad each frame. Those inputs
 * call MenuSelect or the two toggle methods. m_characterSkin and m_characterType are shared
 * between ChangeSkin, ChangeType, UpdateClassSkin and MenuSelect. UpdateClassSkin finds its
 * elements by the child keys added in LoadContent, so LoadContent must run before Activate.
 */
#region Using Statements
using XNaN;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using XNaN.Graphics;
using XNaN.Objects.Network;
using XNaN.GUIs;
using XNaN.Screens;
using BrutalQuest.Objects;
#endregion

namespace BrutalQuest.Screens
{
    /// <summary>
    /// Screen that displays an single player survival game menu for a user.
    /// </summary>
    public class SinglePlayerSurvivalMenu : Screen
    {
        #region Variables
        /// <summary>
        /// Holds valid skin textures.
        /// </summary>
        private Texture2D[] m_skinTextures = new Texture2D[2];

        /// <summary>
        /// Holds valid class textures.
        /// </summary>
        private Texture2D[] m_classTextures = new Texture2D[2];
        
        /// <summary>
        /// Holds valid controller textures.
        /// </summary>
        private List<Texture2D> m_controllerTextures = new List<Texture2D>();

        /// <summary>
        /// Menu to show options for this screen.
        /// </summary>
        private ButtonMenuElement m_menu;

        /// <summary>
        /// Holds player selection stuff.
        /// </summary>
        private UIElement m_playerSelectBackground;

        /// <summary>
        /// Map select list.
        /// </summary>
        private ListElement m_mapSelectList;

        /// <summary>
        /// Character type for selection.
        /// </summary>
        private CharacterTypes m_characterType;

        /// <summary>
        /// Character skin for selection.
        /// </summary>
        private CharacterSkins m_characterSkin;

        /// <summary>
        /// Controller viewer element.
        /// </summary>
        private GraphicalUIElement m_controllerViewer;
        #endregion

        #region Loading / Activating
        /// <summary>
        /// Loads the screen's content.
        /// </summary>
        public override void LoadContent()
        {
            // Background
            Background = Manager.Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background");

            base.LoadContent();

            // Load controller textures
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller0"));
            // Insertion order matters: Activate indexes this list with the first local gamer's
            // PlayerIndex cast to int, so Controller0 through Controller3, the first being added
            // just above, must stay at positions 0 to 3.
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller1"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller2"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller3"));

            // Add header
            GraphicalUIElement header = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/HeaderSurvival"));
            header.Position = new Vector2(0.1f);
            header.Size = new Vector2(0, 0.14166667f);
            header.OriginType = SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Header", header);

            // Add buttons BackBottomRight
            GraphicalUIElement buttons = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/ButtonMapSurvival"));
            buttons.Position = new Vector2(.9f);
            buttons.Size = new Vector2(0, 0.1763888f);
            buttons.OriginType = SpriteOriginType.BottomRight;
            GUIRoot.Childs.Add("Buttons", buttons);

            // Add select box
            GraphicalUIElement selectBox = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/SelectBox"), new Vector2(0.2f, 0.5f));
            selectBox.Size = new Vector2(0, 0.4333333f);
            selectBox.OriginType = SpriteOriginType.Middle;
            GUIRoot.Childs.Add("MapSelectBackground", selectBox);

            // Creates menu
            m_menu = new ButtonMenuElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/GeneralButton"),
                                            new Vector2(0.5f, 0.4f),
                                            new Vector2(0.3f, 0.1f));
            m_menu.TextChangeColorToo = true;
            m_menu.SelectedColor = Color.White;
            m_menu.UnselectedColor = new Color(80, 80, 80);
            // The second argument is the id that MenuSelect switches on, so renaming "START" or
            // "BACK" here without changing the switch makes that button do nothing.
            m_menu.AddMenu("Start", "START");
            m_menu.AddMenu("Back", "BACK");
            GUIRoot.Childs.Add("Menu", m_menu);

            // Creates player select stuff
            m_playerSelectBackground = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/SelectBox"), 
                                                                                    new Vector2(0.8f, 0.5f));
            m_playerSelectBackground.Size = new Vector2(0, 0.4333333f);
            m_playerSelectBackground.OriginType = SpriteOriginType.Middle;
            GUIRoot.Childs.Add("PlayerSelectBackground", m_playerSelectBackground);

            // Both arrays have length 2 and are indexed by casting the enum to int, so each enum
            // member used must have the value 0 or 1 or this throws IndexOutOfRangeException.
            m_skinTextures[(int)CharacterSkins.Cowboy] = Manager.Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectCowboy");
            m_skinTextures[(int)CharacterSkins.Brain] = Manager.Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectBrain");
            m_classTextures[(int)CharacterTypes.Spider] = Manager.Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectSpider");
            m_classTextures[(int)CharacterTypes.Tank] = Manager.Content.Game.Load<Texture2D>("Graphic/GUI/PlayerSelectTank");

            // Index 0 is only a placeholder texture; Activate calls UpdateClassSkin, which
            // replaces it with the texture for the current m_characterSkin.
            GraphicalUIElement characterSkin = new GraphicalUIElement(m_skinTextures[0]);
            characterSkin.OriginType = SpriteOriginType.Middle;
            characterSkin.Position = new Vector2(0, 0.0f);
            characterSkin.Size = new Vector2(0.18f, 0);
            // The key "CharacterType" holds the skin image, not the class image; UpdateClassSkin
            // looks up these exact keys, so they must match.
            m_playerSelectBackground.Childs.Add("CharacterType", characterSkin);

            GraphicalUIElement characterClass = new GraphicalUIElement(m_classTextures[0]);
            characterClass.OriginType = SpriteOriginType.Middle;
            characterClass.Position = new Vector2(0, 0.0f);
            characterClass.Size = new Vector2(0.18f, 0);
            m_playerSelectBackground.Childs.Add("ClassType", characterClass);

            // Starts empty; UpdateClassSkin writes the skin name here and the class name in the
            // element below, placed 0.18 above and below the centre.
            TextUIElement characterSkinText = new TextUIElement(Manager.Graphic.Font, "");
            characterSkinText.Position = new Vector2(0, -0.18f);
            characterSkinText.OriginType = SpriteOriginType.Middle;
            m_playerSelectBackground.Childs.Add("CharacterTypeText", characterSkinText);

            TextUIElement characterClassText = new TextUIElement(Manager.Graphic.Font, "");
            characterClassText.Position = new Vector2(0, 0.18f);
            characterClassText.OriginType = SpriteOriginType.Middle;
            m_playerSelectBackground.Childs.Add("ClassTypeText", characterClassText);
            
            // Creates map select list
            m_mapSelectList = new ListElement(new Vector2(0.1f, 0.3f), 10, Manager.Graphic.Font);
            GUIRoot.Childs.Add("MapSelectList", m_mapSelectList);

            // Controller viewer
            m_controllerViewer = new GraphicalUIElement(m_controllerTextures[0]);
            m_controllerViewer.Position = new Vector2(0.1f, 0.9f);
            m_controllerViewer.Size = new Vector2(0.05f, 0.0f);
            m_controllerViewer.OriginType = SpriteOriginType.Left;
            GUIRoot.Childs.Add("ControllerViewer", m_controllerViewer);
        }

        /// <summary>
        /// Activates the screen each time it is changed to.
        /// </summary>
        public override void Activate()
        {
            // The selection fields keep their values between activations, so coming back to this
            // screen shows the previous choice rather than a reset one.
            UpdateClassSkin(m_playerSelectBackground);

            base.Activate();

            // Activate runs each time the screen is shown, so without this Clear every visit would
            // append a second copy of the six maps.
            m_mapSelectList.Clear();

            // Only the display labels differ between trial and full mode; the ids are the same,
            // and MenuSelect is what actually blocks every map except "SurvivalRooms" in trial
            // mode.
            if (Guide.IsTrialMode)
            {
                m_mapSelectList.Add("M4ss4cr3 (N/A in trial)", "SurvivalMap01");
                m_mapSelectList.Add("Gauntlet (N/A)", "SurvivalMap02");
                m_mapSelectList.Add("Siamese Nitemare (N/A)", "SurvivalMap03");
                m_mapSelectList.Add("SnapMan (N/A)", "SurvivalSnapMan");
                m_mapSelectList.Add("Prison Riot", "SurvivalRooms");
                m_mapSelectList.Add("Pregnancy Ward (N/A)", "SurvivalPregnancy");
            }
            else
            {
                m_mapSelectList.Add("M4ss4cr3", "SurvivalMap01");
                m_mapSelectList.Add("Gauntlet", "SurvivalMap02");
                m_mapSelectList.Add("Siamese Nitemare", "SurvivalMap03");
                m_mapSelectList.Add("SnapMan", "SurvivalSnapMan");
                m_mapSelectList.Add("Prison Riot", "SurvivalRooms");
                m_mapSelectList.Add("Pregnancy Ward", "SurvivalPregnancy");
            }
            

            m_mapSelectList.UpdateList();
            // Resets the selection so each visit starts on the first menu entry, which is "Start"
            // given the AddMenu order in LoadContent.
            m_menu.MenuFirst();

            ((Game1)Manager.Game).ChangeMusic("MusicMenu");

            // If there is no session, go back to start
            if (!Manager.Session.HasActiveSession || Manager.Session.NetworkSession.LocalGamers.Count == 0)
            {
                // Returning here is required: the last line of Activate indexes LocalGamers[0],
                // which would throw when no local gamer exists.
                Manager.Session.Disconnect();
                Manager.Screen.Change("MainMenu");
                return;
            }

            // Updates and checks for disconneciton
            Manager.Session.Update();
            // Session.Update can end the session, so HasActiveSession is checked again after it
            // before the gamer list is used.
            if (!Manager.Session.HasActiveSession)
            {
                Manager.Session.Disconnect();
                Manager.Screen.Change("MainMenu");
                return;
            }

            // Sets first player's controller for system menu
            m_controllerViewer.Texture = m_controllerTextures[(int)Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex];
        }
        #endregion

        #region Updating
        /// <summary>
        /// Called once a frame to update the screen and anything on it.
        /// </summary>
        /// <param name="deltaTime">Change in game time.</param>
        public override void Update(float deltaTime)
        {
            // Updates and checks for disconneciton
            Manager.Session.Update();
            // The same guard runs every frame because LocalGamers[0] is read further down; without
            // it a dropped session or a gamer leaving would throw instead of returning to the main
            // menu.
            if (!Manager.Session.HasActiveSession || Manager.Session.NetworkSession.LocalGamers.Count == 0)
            {
                Manager.Session.Disconnect();
                Manager.Screen.Change("MainMenu");
                return;
            }

            if (Manager.Input.IsKeyboardButtonPressed(Keys.Up))
            {
                m_menu.MenuNext();
                Manager.Sound.GetCue("Main", "MenuChange").Play();
            }
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Down))
            {
                m_menu.MenuPrevious();
                Manager.Sound.GetCue("Main", "MenuChange").Play();
            }
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Enter))
            {
                MenuSelect();
                Manager.Sound.GetCue("Main", "MenuSelect").Play();
                // Returning right after MenuSelect skips the gamepad checks and Sound.Update for
                // this frame, so no further input is handled after MenuSelect may have changed
                // screens.
                base.Update(deltaTime);
                return;
            }

            if (Manager.Input.IsKeyboardButtonPressed(Keys.E))
            {
                ChangeType();
            }
            if (Manager.Input.IsKeyboardButtonPressed(Keys.R))
            {
                ChangeSkin();
            }
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Y))
            {
                m_mapSelectList.MoveDown();
            }

            // Only the controller of the first local gamer drives this menu; for example, a gamer
            // signed in as PlayerIndex.Two gives gamePad 1, and presses on other pads are ignored.
            int gamePad = (int)Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex;

            if (Manager.Input.IsGamePadButtonPressed(gamePad, Buttons.DPadUp) || Manager.Input.IsGamePadButtonPressed(gamePad, Buttons.LeftThumbstickUp))
            {
                m_menu.MenuNext();
                Manager.Sound.GetCue("Main", "MenuChange").Play();
            }
            if (Manager.Input.IsGamePadButtonPressed(gamePad, Buttons.DPadDown) || Manager.Input.IsGamePadButtonPressed(gamePad, Buttons.LeftThumbstickDown))
            {
                m_menu.MenuPrevious();
                Manager.Sound.GetCue("Main", "MenuChange").Play();
            }
            if (Manager.Input.IsGamePadButtonPressed(gamePad, Buttons.A))
            {
                // Unlike the Enter path, no early return follows, so the shoulder and Y checks and
                // Sound.Update still run in the same frame after a selection.
                MenuSelect();
                Manager.Sound.GetCue("Main", "MenuSelect").Play();
            }

            if (Manager.Input.IsGamePadButtonPressed(gamePad, Buttons.LeftShoulder))
            {
                ChangeType();
            }
            if (Manager.Input.IsGamePadButtonPressed(gamePad, Buttons.RightShoulder))
            {
                ChangeSkin();
            }
            if (Manager.Input.IsGamePadButtonPressed(gamePad, Buttons.Y))
            {
                m_mapSelectList.MoveDown();
            }

            Manager.Sound.Update();
            base.Update(deltaTime);
        }
        #endregion

        #region Menu Logic
        /// <summary>
        /// Checks current menu selected id and preforms neccesary actions.
        /// </summary>
        private void MenuSelect()
        {
            // Any id other than the two handled cases falls through the switch and does nothing.
            switch (m_menu.GetSelectedId())
            {
                case "START":
                    // In trial mode any map other than "SurvivalRooms" leaves the screen
                    // unchanged. The caller still plays the select sound.
                    if (Guide.IsTrialMode && m_mapSelectList.GetSelectedId() != "SurvivalRooms")
                        break;
                    // The cast assumes the screen registered as "Load" is a Load instance; if it
                    // is not, this throws InvalidCastException. Game mode, map and players are
                    // assigned to it after the change call.
                    Load loadScreen = (Load)Manager.Screen.Change("Load");
                    loadScreen.GameMode = GameMode.Survival;
                    loadScreen.MapToLoad = m_mapSelectList.GetSelectedId();
                    List<Player> localPlayers = new List<Player>();

                    // Create players
                    localPlayers.Add(new BrutalPlayer(Manager.Session.NetworkSession.LocalGamers[0], true, false));

                    // Set character skin and type
                    ((BrutalPlayer)localPlayers[0]).Skin = m_characterSkin;
                    ((BrutalPlayer)localPlayers[0]).Type = m_characterType;

                    // Set players
                    loadScreen.Players = localPlayers;

                    // Stop music
                    ((Game1)Manager.Game).StopMusic();
                    break;
                case "BACK":
                    // Disconnecting before leaving matches the no-session paths in Activate and
                    // Update, which also disconnect and then change to "MainMenu".
                    Manager.Session.Disconnect();
                    Manager.Screen.Change("MainMenu");
                    break;
            }
        }
        #endregion

        #region ChangingSkin
        /// <summary>
        /// Change character skin.
        /// </summary>
        private void ChangeSkin()
        {
            // Acts as a two-way toggle: Cowboy becomes Brain, and any other value, Brain included,
            // becomes Cowboy.
            if (m_characterSkin == CharacterSkins.Cowboy)
                m_characterSkin = CharacterSkins.Brain;
            else
                m_characterSkin = CharacterSkins.Cowboy;

            UpdateClassSkin(m_playerSelectBackground);
        }

        /// <summary>
        /// Change character class.
        /// </summary>
        private void ChangeType()
        {
            // Same toggle pattern: Spider becomes Tank, and any other value becomes Spider.
            if (m_characterType == CharacterTypes.Spider)
                m_characterType = CharacterTypes.Tank;
            else
                m_characterType = CharacterTypes.Spider;

            UpdateClassSkin(m_playerSelectBackground);
        }

        /// <summary>
        /// Updates class and skin GUIs.
        /// </summary>
        /// <param name="rootElement">Root to search.</param>
        private void UpdateClassSkin(UIElement rootElement)
        {
            ((GraphicalUIElement)rootElement.Childs["CharacterType"]).Texture = m_skinTextures[(int)m_characterSkin];
            ((GraphicalUIElement)rootElement.Childs["ClassType"]).Texture = m_classTextures[(int)m_characterType];

            // Both strings are overwritten by the branches below, so these empty values are never
            // shown.
            string typeText = "";
            string skinText = "";

            // Every skin other than Brain, not just Cowboy, is labelled "Alien Gunslinger".
            if (m_characterSkin == CharacterSkins.Brain)
                skinText = "Cerebral Enforcer";
            else
                skinText = "Alien Gunslinger";

            if (m_characterType == CharacterTypes.Spider)
                typeText = "Spider";
            else
                typeText = "Tank";

            // The skin name goes to "CharacterTypeText" and the class name to "ClassTypeText",
            // matching where LoadContent placed the skin and class images.
            rootElement.Childs["CharacterTypeText"].Text = skinText;
            rootElement.Childs["ClassTypeText"].Text = typeText;
        }
        #endregion
    }
}
