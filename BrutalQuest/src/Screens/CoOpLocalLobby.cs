#region Using Statements
using XNaN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using XNaN.Graphics;
using XNaN.Objects;
using XNaN.GUIs;
using XNaN.Screens;
using XNaN.Screens.Net;
#endregion

namespace BrutalQuest.Screens
{
    /// <summary>
    /// Screen that displays an lobby for a two player coop game.
    /// </summary>
    public class CoOpLocalLobby : LocalLobby
    {
        /// <summary>
        /// Game mode passed on to the next lobby screen.
        /// </summary>
        public GameMode GameMode;

        /// <summary>
        /// Loads the screen's content.
        /// </summary>
        public override void LoadContent()
        {
            // Settings contentManager
            OnlyLocal = true;
            // Matches the "press Continue" wording in the help text below.
            LocalButtonText = "Continue";
            Background = Manager.Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background");

            // Settings for lobby menu lists
            LobbyMenuTexture = Manager.Content.Game.Load<Texture2D>("Graphic/GUI/GeneralButton");
            LobbyMenuSize = new Vector2(0.3f, 0.1f);
            LobbyMenuTextChangeColorToo = true;
            LobbyMenuSelectedColor = Color.White;
            LobbyMenuUnselectedColor = new Color(80, 80, 80);
            LobbyMenuUseSeperator = false;
            LobbyMenuPosition = new Vector2(0.25f, 0.15f);
            LobbyMenuUseSeperator = false;
            
            // Settings for player list
            PlayerTexture = Manager.Content.Game.Load<Texture2D>("Graphic/GUI/LobbyPlayerUnderlay");
            PlayerTextColor = Color.White;

            // Adding player list images
            GraphicalUIElement joinBox = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/LobbyPlayerJoinBox"), new Vector2(0.7f, 0.5f));
            joinBox.Size = new Vector2(0.0f, 0.806944f);
            joinBox.OriginType = SpriteOriginType.Middle;
            GUIRoot.Childs.Add("PlayersBox", joinBox);
            
            // Loads the rest
            base.LoadContent();

            // Does the help boxes/text
            GraphicalUIElement helpBox = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/CoOpPlayerSelectBox"), new Vector2(0.1f, 0.7f));
            helpBox.Size = new Vector2(0.35f, 0.2f);
            helpBox.OriginType = SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("HelpBox", helpBox);

            // \r\n splits the help text over two lines. The position is relative to helpBox, and
            // Vector2(0.02f) sets both X and Y.
            TextUIElement helpText = new TextUIElement(Manager.Graphic.Font, "Choose two players to play in co-op\r\nmode, then press Continue.");
            helpText.Position = new Vector2(0.02f);
            helpText.OriginType = SpriteOriginType.TopLeft;
            helpBox.Childs.Add("Text", helpText);

            // Runs after base.LoadContent. This screen shows its own HelpBox in place of that
            // background.
            GUIRoot.Childs["HelpTextBack"].Visible = false;
        }

        /// <summary>
        /// Loads content for screen selected.
        /// </summary>
        /// <param name="screen">Screen to load content for.</param>
        protected override void NextScreen(Screen screen)
        {
            // GameMode is assigned after base.NextScreen. CoOpGameLobby reads it only from its
            // first Update onward, so the value is in place in time.
            base.NextScreen(screen);
            if (screen is CoOpGameLobby)
                ((CoOpGameLobby)screen).GameMode = GameMode;
            else if (screen is CoOpJoinLobby)
                ((CoOpJoinLobby)screen).GameMode = GameMode;
            Manager.Sound.GetCue("Main", "MenuSelect").Play();
        }

        ///<summary>
        ///Play a sound when the menu is switched
        ///</summary>
        protected override void MenuSwitch()
        {
            Manager.Sound.GetCue("Main", "MenuChange").Play();
        }

        ///<summary>
        ///Play a sound when backing up the menu.
        ///</summary>
        protected override void MenuBack()
        {
            Manager.Sound.GetCue("Main", "MenuSelect").Play();
        }

        ///<summary>
        ///Updates the sound and the screen.
        ///</summary>
        public override void Update(float deltaTime)
        {
            // The sound engine is advanced every frame before the screen itself.
            Manager.Sound.Update();
            base.Update(deltaTime);
        }
    }
}
