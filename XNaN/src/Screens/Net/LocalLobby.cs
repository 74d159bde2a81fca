/*
 * Runs a lobby where up to four gamepads sign in or join as offline guests, then start a Local,
 * System Link or LIVE game. LoadContent builds the GUI tree: a main menu, a hidden Create/Join
 * submenu, a help panel and four player panels, each with four state groups. Update polls the
 * keyboard and every pad, and pad presses change m_joined and m_guests. UpdatePlayerGUI matches
 * those lists to controller and sign-in state and runs once a second or after a change. MenuSelect
 * checks the joined count against Manager.Session limits before it creates a session or changes
 * screen, and subclasses hook in through the virtual methods at the end.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using XNaN;
using XNaN.GUIs;

namespace XNaN.Screens.Net
{
    public class LocalLobby : Screen
    {
        /// <summary>
        /// One panel per pad index, added in loop order in LoadContent so that m_playerGUI[i]
        /// always belongs to gamepad i.
        /// </summary>
        private List<GraphicalUIElement> m_playerGUI = new List<GraphicalUIElement>();
        /// <summary>
        /// Filled with four icons in pad order; index i is the signed-in icon for pad i, and index
        /// 0 also serves the guest and no-profile groups.
        /// </summary>
        private List<Texture2D> m_controllerTextures = new List<Texture2D>();

        /// <summary>
        /// One joined flag per pad index; LoadContent adds four entries, and every loop indexes 0
        /// to 3, so a list assigned through Joined needs at least four entries.
        /// </summary>
        private List<bool> m_joined = new List<bool>();
        /// <summary>
        /// Pad indices playing without a profile; Update adds an index only when it is not already
        /// a guest and has no signed-in gamer, so no index appears twice.
        /// </summary>
        private List<Int32> m_guests = new List<Int32>();

        /// <summary>
        /// Name of the local game multiplayer option
        /// </summary>
        public string LocalButtonText = "Local";

        /// <summary>
        /// Texture of the lobby menu
        /// </summary>
        public Texture2D LobbyMenuTexture = Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel");
        public Vector2 LobbyMenuSize = new Vector2(0.2f, 0.05f);
        public Vector2 LobbyMenuPosition = new Vector2(0.21f, 0.135f);
        /// <summary>
        /// When true, LoadContent puts a separator between the play options and the Back item.
        /// </summary>
        public bool LobbyMenuUseSeperator = true;
        /// <summary>
        /// If enable set the text of the lobby menu to selected color.
        /// </summary>
        public bool LobbyMenuTextChangeColorToo = false;
        public Microsoft.Xna.Framework.Color LobbyMenuSelectedColor = Microsoft.Xna.Framework.Color.White;
        public Microsoft.Xna.Framework.Color LobbyMenuUnselectedColor = Microsoft.Xna.Framework.Color.Gray;

        /// <summary>
        /// UpdatePlayerGUI tints each panel with this color when m_joined[i] is true and with
        /// NoJoinPlayerColor otherwise.
        /// </summary>
        public Microsoft.Xna.Framework.Color JoinedPlayerColor = Microsoft.Xna.Framework.Color.LightGreen;
        public Microsoft.Xna.Framework.Color NoJoinPlayerColor = Microsoft.Xna.Framework.Color.Tomato;

        /// <summary>
        /// A texture to show behind the player text.
        /// </summary>
        public Texture2D PlayerTexture = Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel");
        public Microsoft.Xna.Framework.Color PlayerTextColor = Microsoft.Xna.Framework.Color.Black;

        /// <summary>
        /// Read only in LoadContent; set it before then to leave the System Link and LIVE items out
        /// of the menu.
        /// </summary>
        public bool OnlyLocal = false;

        /// <summary>
        /// Only one of the two menus is shown at a time, and m_lobbyMenu.Visible decides which menu
        /// gets navigation, selection and help text.
        /// </summary>
        private ButtonMenuElement m_lobbyMenu;
        private ButtonMenuElement m_joinCreateMenu;

        public List<bool> Joined { get { return m_joined; } set { m_joined = value; } }
        /// <summary>
        /// Players that want to join, but doesn't have a profile to log in with.
        /// </summary>
        public List<Int32> OfflineGuests { get { return m_guests; } }

        public override void LoadContent()
        {
            base.LoadContent();

            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller0"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller1"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller2"));
            m_controllerTextures.Add(Manager.Content.Engine.Load<Texture2D>("Graphic/GUI/Controller3"));

            m_joined.Add(false);
            m_joined.Add(false);
            m_joined.Add(false);
            m_joined.Add(false);

            //Create the lobby menu
            m_lobbyMenu = new ButtonMenuElement(LobbyMenuTexture, LobbyMenuPosition, LobbyMenuSize);
            m_lobbyMenu.TextChangeColorToo = LobbyMenuTextChangeColorToo;
            m_lobbyMenu.SelectedColor = LobbyMenuSelectedColor;
            m_lobbyMenu.UnselectedColor = LobbyMenuUnselectedColor;
            // The second argument is the id that MenuSelect and UpdateHelpText switch on, so
            // labels may change but ids must stay as written.
            m_lobbyMenu.AddMenu(LocalButtonText, "LOCAL");
            if (!OnlyLocal) {
                m_lobbyMenu.AddMenu("System Link", "LINK");
                m_lobbyMenu.AddMenu("Xbox LIVE", "LIVE");
            }
            if (LobbyMenuUseSeperator) {
                m_lobbyMenu.AddSeperator();
            }
            m_lobbyMenu.AddMenu("Back", "BACK");
            GUIRoot.Childs.Add("LobbyMenu", m_lobbyMenu);

            // Starts hidden and appears only after LINK or LIVE is chosen; its Back item brings
            // the main menu back.
            m_joinCreateMenu = new ButtonMenuElement(LobbyMenuTexture, new Vector2(0.4f, 0.135f), new Vector2(0.15f, 0.05f));
            m_joinCreateMenu.TextChangeColorToo = LobbyMenuTextChangeColorToo;
            m_joinCreateMenu.SelectedColor = LobbyMenuSelectedColor;
            m_joinCreateMenu.UnselectedColor = LobbyMenuUnselectedColor;
            m_joinCreateMenu.Visible = false;
            m_joinCreateMenu.AddMenu("Create", "CREATE");
            m_joinCreateMenu.AddMenu("Join", "JOIN");
            m_joinCreateMenu.AddSeperator();
            m_joinCreateMenu.AddMenu("Back", "BACK");
            GUIRoot.Childs.Add("JoinCreateMenu", m_joinCreateMenu);

            // UpdateHelpText writes to GUIRoot.Childs["HelpTextBack"].Childs["Text"], so both keys
            // must stay as added here.
            GraphicalUIElement helpTextBack = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            helpTextBack.OriginType = Graphics.SpriteOriginType.TopLeft;
            helpTextBack.Position = new Vector2(0.1f, 0.5f);
            helpTextBack.Size = new Vector2(0.39f, 0.39f);
            GUIRoot.Childs.Add("HelpTextBack", helpTextBack);

            TextUIElement helpText = new TextUIElement(Manager.Graphic.Font, "Lobby");
            helpText.OriginType = Graphics.SpriteOriginType.TopLeft;
            helpText.Position = new Vector2(0.01f, 0.008f);
            helpText.Color = Color.Black;
            helpTextBack.Childs.Add("Text", helpText);

            //Create the player GUIs
            for (int i = 0; i < 4; i++) {
                GraphicalUIElement player = new GraphicalUIElement(PlayerTexture);
                player.OriginType = Graphics.SpriteOriginType.TopRight;
                player.Position = new Vector2(0.9f, 0.1f + i * 0.2f);
                player.Size = new Vector2(0.4f, 0.19f);
                GUIRoot.Childs.Add("Player" + i.ToString(), player);
                m_playerGUI.Add(player);

                // Each panel gets four groups, NoController, NoProfile, Guest and SignedIn, all
                // hidden at first; UpdatePlayerGUI finds them by these keys and shows one of them.
                UIElement noController = new UIElement();
                noController.Visible = false;
                noController.Position = new Vector2(-0.2f, 0.095f);
                player.Childs.Add("NoController", noController);

                TextUIElement noControllerText = new TextUIElement(Manager.Graphic.Font, "No Controller");
                noControllerText.OriginType = Graphics.SpriteOriginType.Middle;
                noControllerText.Color = PlayerTextColor;
                noController.Childs.Add("Text", noControllerText);

                UIElement noProfile = new UIElement();
                noProfile.Visible = false;
                noProfile.Position = new Vector2(-0.2f, 0.095f);
                player.Childs.Add("NoProfile", noProfile);

                TextUIElement noProfileText = new TextUIElement(Manager.Graphic.Font, "No profile");
                noProfileText.OriginType = Graphics.SpriteOriginType.TopRight;
                noProfileText.Position = new Vector2(0.18f, -0.08f);
                noProfileText.Color = PlayerTextColor;
                noProfile.Childs.Add("Text", noProfileText);

                GraphicalUIElement noProfileController = new GraphicalUIElement(m_controllerTextures[0]);
                noProfileController.Position = new Vector2(-0.15f, -0.02f);
                noProfileController.Size = new Vector2(0.05f, 0);
                noProfile.Childs.Add("Controller", noProfileController);

                TextUIElement noProfileHelp = new TextUIElement(Manager.Graphic.Font, "X = Sign in, Y = Offline guest");
                noProfileHelp.OriginType = Graphics.SpriteOriginType.Left;
                noProfileHelp.Position = new Vector2(-0.18f, 0.06f);
                noProfileHelp.Color = PlayerTextColor;
                noProfile.Childs.Add("Help", noProfileHelp);

                UIElement guest = new UIElement();
                guest.Visible = false;
                guest.Position = new Vector2(-0.2f, 0.095f);
                player.Childs.Add("Guest", guest);

                TextUIElement guestText = new TextUIElement(Manager.Graphic.Font, "Guest");
                guestText.OriginType = Graphics.SpriteOriginType.TopRight;
                guestText.Position = new Vector2(0.18f, -0.08f);
                guestText.Color = PlayerTextColor;
                guest.Childs.Add("Text", guestText);

                GraphicalUIElement guestController = new GraphicalUIElement(m_controllerTextures[0]);
                guestController.Position = new Vector2(-0.15f, -0.02f);
                guestController.Size = new Vector2(0.05f, 0);
                guest.Childs.Add("Controller", guestController);

                TextUIElement guestHelp = new TextUIElement(Manager.Graphic.Font, "B = Sign out");
                guestHelp.OriginType = Graphics.SpriteOriginType.Left;
                guestHelp.Position = new Vector2(-0.18f, 0.06f);
                guestHelp.Color = PlayerTextColor;
                guest.Childs.Add("Help", guestHelp);

                UIElement signedIn = new UIElement();
                signedIn.Visible = false;
                signedIn.Position = new Vector2(-0.2f, 0.095f);
                player.Childs.Add("SignedIn", signedIn);

                // Placeholder text; UpdatePlayerGUI replaces it with the gamertag of the profile
                // signed in on this pad.
                TextUIElement signedInGamertag = new TextUIElement(Manager.Graphic.Font, "Profile name");
                signedInGamertag.OriginType = Graphics.SpriteOriginType.TopRight;
                signedInGamertag.Position = new Vector2(0.18f, -0.08f);
                signedInGamertag.Color = PlayerTextColor;
                signedIn.Childs.Add("GamerTag", signedInGamertag);

                // The signed-in icon uses the texture matching the pad index, while the guest and
                // no-profile icons above always use texture 0.
                GraphicalUIElement signedInGamerController = new GraphicalUIElement(m_controllerTextures[i]);
                signedInGamerController.Position = new Vector2(-0.15f, -0.02f);
                signedInGamerController.Size = new Vector2(0.05f, 0);
                signedIn.Childs.Add("Controller", signedInGamerController);

                TextUIElement signedInHelp = new TextUIElement(Manager.Graphic.Font, "X = Join/Leave");
                signedInHelp.OriginType = Graphics.SpriteOriginType.Left;
                signedInHelp.Position = new Vector2(-0.18f, 0.06f);
                signedInHelp.Color = PlayerTextColor;
                signedIn.Childs.Add("Help", signedInHelp);
            }
        }

        /// <summary>
        /// Brings the panels up to date before showing the screen, returns to the main menu, and
        /// resets the submenu to its first item.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            UpdatePlayerGUI();

            m_lobbyMenu.Visible = true;
            m_joinCreateMenu.Visible = false;
            m_joinCreateMenu.MenuFirst();
            // Coming back with Back still selected would make a stray Enter leave again, so the
            // selection moves to the first item instead.
            if (m_lobbyMenu.GetSelectedId() == "BACK") {
                m_lobbyMenu.MenuFirst();
            }
        }

        /// <summary>
        /// Collects deltaTime between refreshes so that pads connected or profiles signed in
        /// without a button press still appear.
        /// </summary>
        float m_updateTimer = 0;

        public override void Update(float deltaTime)
        {
            m_updateTimer += deltaTime;
            // After more than 1.0 of accumulated time the panels are rebuilt and the count starts
            // again from zero.
            if (m_updateTimer > 1.0f) {
                UpdatePlayerGUI();
                m_updateTimer = 0;
            }
            // Up calls MenuNext and Down calls MenuPrevious on whichever menu is visible; the
            // MenuSwitch hook and the help text then follow the new selection.
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Up)) {
                if (m_lobbyMenu.Visible) {
                    m_lobbyMenu.MenuNext();
                }
                else {
                    m_joinCreateMenu.MenuNext();
                }
                MenuSwitch();
                UpdateHelpText();
            }
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Down)) {
                if (m_lobbyMenu.Visible) {
                    m_lobbyMenu.MenuPrevious();
                }
                else {
                    m_joinCreateMenu.MenuPrevious();
                }
                MenuSwitch();
                UpdateHelpText();
            }
            // Enter does the same as the A button on any pad.
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Enter)) {
                MenuSelect();
            }
            for (int i = 0; i < 4; i++) {
                // Finds the gamer signed in on pad i, or leaves null if none is.
                SignedInGamer signedInGamer = null;
                foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                    if ((int)gamer.PlayerIndex == i) {
                        signedInGamer = gamer;
                        break;
                    }
                }

                // A guest is checked first, so a guest pad ignores X and Y until B removes it and
                // clears its joined flag.
                if (m_guests.Contains(i)) {
                    if (Manager.Input.IsGamePadButtonPressed(i, Buttons.B)) {
                        m_guests.Remove(i);
                        m_joined[i] = false;
                        UpdatePlayerGUI();
                    }
                }
                else if (signedInGamer == null) {
                    // With no profile on the pad, X opens the system sign-in guide with four
                    // panes, and Y makes the pad a guest who counts as joined at once.
                    if (Manager.Input.IsGamePadButtonPressed(i, Buttons.X)) {
                        Guide.ShowSignIn(4, false);
                    }
                    else if (Manager.Input.IsGamePadButtonPressed(i, Buttons.Y)) {
                        m_guests.Add(i);
                        m_joined[i] = true;
                        UpdatePlayerGUI();
                    }
                }
                else {
                    // A signed-in pad toggles its joined flag with X; the timer reset puts off the
                    // next periodic refresh by a full interval.
                    if (Manager.Input.IsGamePadButtonPressed(i, Buttons.X)) {
                        m_joined[i] = !m_joined[i];
                        UpdatePlayerGUI();
                        m_updateTimer = 0;
                    }
                }

                // Every pad can move the menu, so two pads pressing in the same frame move the
                // selection twice.
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.DPadUp) 
                    || Manager.Input.IsGamePadButtonPressed(i, Buttons.LeftThumbstickUp)) {
                    if (m_lobbyMenu.Visible) {
                        m_lobbyMenu.MenuNext();
                    }
                    else {
                        m_joinCreateMenu.MenuNext();
                    }
                    MenuSwitch();
                    UpdateHelpText();
                }
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.DPadDown) 
                    || Manager.Input.IsGamePadButtonPressed(i, Buttons.LeftThumbstickDown)) {
                    if (m_lobbyMenu.Visible) {
                        m_lobbyMenu.MenuPrevious();
                    }
                    else {
                        m_joinCreateMenu.MenuPrevious();
                    }
                    MenuSwitch();
                    UpdateHelpText();
                }
                // Any pad's A button selects, whether or not that pad has joined.
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.A)) {
                    MenuSelect();
                }
            }
            // Runs last so the GUI update sees this frame's visibility and text changes.
            base.Update(deltaTime);
        }

        /// <summary>
        /// Checks the joined players against session limits for the selected item; on failure it
        /// shows a two-second popup and returns before the help text refresh.
        /// </summary>
        private void MenuSelect()
        {
            // Guests have their joined flag set, so this count includes them as well as joined
            // profiles.
            int joinedCount = 0;
            foreach (bool join in m_joined) {
                if (join) joinedCount++;
            }
            int maxLocalPlayers = Manager.Session.MaxLocalPlayers;
            // Network modes allow one fewer local player when MaxLocalPlayers takes up every slot:
            // MaxPlayers 4 with MaxLocalPlayers 4 gives 3, while MaxPlayers 8 with MaxLocalPlayers
            // 4 stays at 4.
            if (Manager.Session.MaxPlayers - Manager.Session.MaxLocalPlayers <= 0) maxLocalPlayers--;
            if (m_lobbyMenu.Visible) {
                switch (m_lobbyMenu.GetSelectedId()) {
                    case "LOCAL":
                        // GetJoinedGamers returns only signed-in profiles, so guests alone cannot
                        // start a game; for example, one joined profile plus two guests passes
                        // here with a joinedCount of 3.
                        if (GetJoinedGamers().Count == 0) {
                            Manager.Screen.PopUp("You need at least one signed in profile to play.", 2.0f);
                            return;
                        }
                        if (joinedCount == 0) {
                            Manager.Screen.PopUp("Need more players to join", 2.0f);
                            return;
                        }
                        else if (joinedCount < Manager.Session.MinLocalPlayers) {
                            Manager.Screen.PopUp("Need more players to join", 2.0f);
                            return;
                        }
                        else if (joinedCount > Manager.Session.MaxLocalPlayers) {
                            Manager.Screen.PopUp("Too many players have joined", 2.0f);
                            return;
                        }
                        else {
                            MenuForward();
                            Manager.Session.Type = NetworkSessionType.Local;
                            // The session gets only the signed-in gamers; guests reach the next
                            // screen through NextScreen instead.
                            Manager.Session.Create(GetJoinedGamers());
                            NextScreen(Manager.Screen.Change(GetCreateScreenName()));
                        }
                        break;
                    // LINK and LIVE only record the session type and open the submenu; the session
                    // is created later by CREATE using this type.
                    case "LINK":
                        MenuForward();
                        Manager.Session.Type = NetworkSessionType.SystemLink;
                        m_joinCreateMenu.MenuFirst();
                        m_lobbyMenu.Visible = false;
                        m_joinCreateMenu.Visible = true;
                        break;
                    case "LIVE":
                        MenuForward();
                        Manager.Session.Type = NetworkSessionType.PlayerMatch;
                        m_joinCreateMenu.MenuFirst();
                        m_lobbyMenu.Visible = false;
                        m_joinCreateMenu.Visible = true;
                        break;
                    // Calls the MenuBack hook before switching to the screen named "MainMenu".
                    case "BACK":
                        MenuBack();
                        Manager.Screen.Change("MainMenu");
                        break;
                }
            }
            else {
                switch (m_joinCreateMenu.GetSelectedId()) {
                    case "CREATE":
                        // Guests are rejected before the count checks, so a network game needs
                        // every joined player to have a profile.
                        if (m_guests.Count > 0) {
                            Manager.Screen.PopUp("Offline guests are only allowed in local games", 2.0f);
                            return;
                        }
                        else if (joinedCount == 0) {
                            Manager.Screen.PopUp("Need more players to join", 2.0f);
                            return;
                        }
                        else if (joinedCount > maxLocalPlayers) {
                            Manager.Screen.PopUp("Too many players have joined", 2.0f);
                            return;
                        }
                        else {
                            MenuForward();
                            Manager.Session.Create(GetJoinedGamers());
                            NextScreen(Manager.Screen.Change(GetCreateScreenName()));
                        }
                        break;
                    case "JOIN":
                        if (m_guests.Count > 0) {
                            Manager.Screen.PopUp("Offline guests are only allowed in local games", 2.0f);
                            return;
                        }
                        else if (joinedCount == 0) {
                            Manager.Screen.PopUp("Need more players to join", 2.0f);
                            return;
                        }
                        else if (joinedCount > maxLocalPlayers) {
                            Manager.Screen.PopUp("Too many players have joined", 2.0f);
                            return;
                        }
                        else {
                            MenuForward();
                            // The screen registered as "JoinLobby" must be a JoinLobby, or this
                            // cast throws.
                            JoinLobby jl = (JoinLobby)Manager.Screen.Change("JoinLobby");
                            jl.JoinedGamers = GetJoinedGamers();
                            NextScreen(jl); 
                        }
                        break;
                    case "QUICKJOIN":
                        if (joinedCount == 0) {
                            Manager.Screen.PopUp("Need more players to join", 2.0f);
                            return;
                        }
                        else if (joinedCount > maxLocalPlayers) {
                            Manager.Screen.PopUp("Too many players have joined", 2.0f);
                            return;
                        }
                        break;
                    // Returns to the main menu; the session type set by LINK or LIVE stays as it
                    // was.
                    case "BACK":
                        m_lobbyMenu.Visible = true;
                        m_joinCreateMenu.Visible = false;
                        MenuBack();
                        break;
                }
            }

            // Runs only when no check failed, since each failed check returns right after its
            // popup.
            UpdateHelpText();
        }

        /// <summary>
        /// For each pad this shows one state group: NoController when disconnected, otherwise
        /// Guest, SignedIn or NoProfile in that order of priority. It also clears join flags that
        /// no longer hold and then tints the panel from its flag.
        /// </summary>
        private void UpdatePlayerGUI()
        {
            for (int i = 0; i < 4; i++) {
                if (Manager.Input.NewGamePadStates[i].IsConnected) {
                    SignedInGamer signedInGamer = null;
                    foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                        if ((int)gamer.PlayerIndex == i) {
                            signedInGamer = gamer;
                            break;
                        }
                    }

                    if (m_guests.Contains(i)) {
                        m_playerGUI[i].Childs["NoController"].Visible = false;
                        m_playerGUI[i].Childs["NoProfile"].Visible = false;
                        m_playerGUI[i].Childs["Guest"].Visible = true;
                        m_playerGUI[i].Childs["SignedIn"].Visible = false;
                    }
                    else if (signedInGamer != null) {
                        m_playerGUI[i].Childs["NoController"].Visible = false;
                        m_playerGUI[i].Childs["NoProfile"].Visible = false;
                        m_playerGUI[i].Childs["Guest"].Visible = false;
                        m_playerGUI[i].Childs["SignedIn"].Visible = true;
                        // Shows the profile name, which changes when a different profile signs in
                        // on the same pad.
                        m_playerGUI[i].Childs["SignedIn"].Childs["GamerTag"].Text = signedInGamer.Gamertag;
                    }
                    else {
                        m_playerGUI[i].Childs["NoController"].Visible = false;
                        m_playerGUI[i].Childs["NoProfile"].Visible = true;
                        m_playerGUI[i].Childs["Guest"].Visible = false;
                        m_playerGUI[i].Childs["SignedIn"].Visible = false;
                        // A profile that signed out loses its join, so it has to press X again
                        // after signing back in.
                        m_joined[i] = false;
                    }
                }
                else {
                    m_playerGUI[i].Childs["NoController"].Visible = true;
                    m_playerGUI[i].Childs["NoProfile"].Visible = false;
                    m_playerGUI[i].Childs["Guest"].Visible = false;
                    m_playerGUI[i].Childs["SignedIn"].Visible = false;
                    // A guest whose controller disconnects stays joined, while any other
                    // disconnected pad is dropped.
                    if (!m_guests.Contains(i)) m_joined[i] = false;
                }
                if (m_joined[i]) {
                    m_playerGUI[i].Color = JoinedPlayerColor;
                }
                else {
                    m_playerGUI[i].Color = NoJoinPlayerColor;
                }
            }
            // The help text shows the joined count, so it is rebuilt whenever the flags may have
            // changed.
            UpdateHelpText();
        }

        /// <summary>
        /// Builds the help text for the selected menu item. For MaxPlayers 4 and MaxLocalPlayers 4,
        /// Local shows a maximum of 4 and System Link and LIVE show 3, matching the limits in
        /// MenuSelect.
        /// </summary>
        private void UpdateHelpText()
        {
            string helpString = "";
            int joinedCount = 0;
            foreach (bool join in m_joined) {
                if (join) joinedCount++;
            }
            int maxLocalPlayers = Manager.Session.MaxLocalPlayers;
            if (Manager.Session.MaxPlayers - Manager.Session.MaxLocalPlayers <= 0) maxLocalPlayers--;
            if (m_lobbyMenu.Visible) {
                switch (m_lobbyMenu.GetSelectedId()) {
                    case "LOCAL":
                        helpString = "Local\n";
                        helpString += "Play a local game.\n";
                        helpString += "Maximum local players: "
                            + Manager.Session.MaxLocalPlayers.ToString() + "\n";
                        break;
                    case "LINK":
                        helpString = "System link\n";
                        helpString += "Play over your local area network.\n";
                        helpString += "Maximum local players: "
                            + maxLocalPlayers.ToString() + "\n";
                        break;
                    case "LIVE":
                        helpString = "Xbox LIVE\n";
                        helpString += "Play an internet match over LIVE.\n";
                        helpString += "Maximum local players: "
                            + maxLocalPlayers.ToString() + "\n";
                        break;
                    case "BACK":
                        helpString = "Return to main menu";
                        break;
                }
                // Added for every main menu item, Back included; only the joined count line is
                // left out for Back.
                helpString += "\n\n";
                if (m_lobbyMenu.GetSelectedId() != "BACK") {
                    helpString += "Players joined: " + joinedCount.ToString() + "\n";
                }
            }
            else {
                // Every submenu case leaves the string empty, so the help panel is blank while the
                // submenu is showing.
                switch (m_joinCreateMenu.GetSelectedId()) {
                    case "CREATE":

                        break;
                    case "JOIN":

                        break;
                    case "QUICKJOIN":

                        break;
                    case "BACK":

                        break;
                }
            }
            GUIRoot.Childs["HelpTextBack"].Childs["Text"].Text = helpString;
        }

        /// <summary>
        /// Get the players that have joined
        /// </summary>
        /// <returns>Gamers that have joined</returns>
        protected List<SignedInGamer> GetJoinedGamers()
        {
            List<SignedInGamer> signedInGamers = new List<SignedInGamer>();
            for (int i = 0; i < 4; i++) {
                SignedInGamer signedInGamer = null;
                foreach (SignedInGamer gamer in Gamer.SignedInGamers) {
                    if ((int)gamer.PlayerIndex == i) {
                        signedInGamer = gamer;
                        break;
                    }
                }
                if (signedInGamer != null) {
                    if (m_joined[i]) {
                        signedInGamers.Add(signedInGamer);
                    }
                }
            }
            return signedInGamers;
        }

        /// <summary>
        /// Names the screen that LOCAL and CREATE change to once the session exists; subclasses can
        /// override it to use a different lobby.
        /// </summary>
        public virtual string GetCreateScreenName()
        {
            return "GameLobby";
        }

        /// <summary>
        /// Receives the screen returned by Manager.Screen.Change, and hands the guest list to it
        /// when that screen is a GameLobby.
        /// </summary>
        protected virtual void NextScreen(Screen screen)
        {
            if (screen is GameLobby) {
                ((GameLobby)screen).OfflineGuests = m_guests;
            }
        }

        /// <summary>
        /// Called after each menu navigation step, keyboard or pad; it does nothing here.
        /// </summary>
        protected virtual void MenuSwitch()
        {
        }

        /// <summary>
        /// Called when Back is chosen in either menu.
        /// </summary>
        protected virtual void MenuBack()
        {
        }

        /// <summary>
        /// Called before leaving for another screen or opening the submenu, and before the session
        /// type is set.
        /// </summary>
        protected virtual void MenuForward()
        {
        }
    }
}
