/*
 * A join lobby for co-op games that hands its GameMode on to the CoOpGameLobby screen it moves to.
 * The cast throws if NextScreen is given any other screen type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.GUIs;
using XNaN.Objects;
using XNaN.Screens;
using XNaN.Screens.Net;

namespace BrutalQuest.Screens
{
    public class CoOpJoinLobby : JoinLobby
    {
        public GameMode GameMode;

        public override void LoadContent()
        {
            base.LoadContent();
        }

        protected override void NextScreen(Screen screen)
        {
            CoOpGameLobby nextScreen =
                (CoOpGameLobby)screen;

            nextScreen.GameMode = GameMode;
        }
    }
}
