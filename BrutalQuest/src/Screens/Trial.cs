#region Using Statements
using XNaN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using XNaN.GUIs;
using XNaN.Screens;
using XNaN.Objects;
using XNaN.Graphics;
#endregion

namespace BrutalQuest.Screens
{
    /// <summary>
    /// Screen that displays an message for a trial mode user.
    /// </summary>
    public class Trial : Screen
    {
        /// <summary>
        /// Content manager for loading the next screens content.
        /// </summary>
        private ContentManager m_startContent;

        /// <summary>
        /// Loads the screen's content.
        /// </summary>
        public override void LoadContent()
        {
            // This background has its own ContentManager so Continue can unload it without
            // touching the shared content.
            m_startContent = new ContentManager(Manager.Content.Game.ServiceProvider, "Content");

            Background = m_startContent.Load<Texture2D>("Graphic/Backgrounds/Trial");

            base.LoadContent();
        }

        /// <summary>
        /// Called once a frame to update the screen and anything on it. Checks
        /// for trigger buttons to continue to the next screen.
        /// </summary>
        /// <param name="deltaTime">Change in game time.</param>
        public override void Update(float deltaTime)
        {
            // Continue without buy if not trial
            if (!Guide.IsTrialMode)
            {
                // Full version users skip this screen on its first update.
                Continue();
                return;
            }

            // If enter has been pressed, continue
            if (Manager.Input.IsKeyboardButtonPressed(Keys.Enter))
            {
                Continue();

                // Do nota sound
                Manager.Sound.GetCue("Main", "MenuSelect").Play();
            }

            // If x has been pressed continue but buy it first
            if (Manager.Input.IsKeyboardButtonPressed(Keys.X))
            {
                // The keyboard buys for gamepad 0, which is PlayerIndex.One.
                Buy(0);

                // Do nota sound
                Manager.Sound.GetCue("Main", "MenuSelect").Play();
            }

            // Check each controller
            for (int i = 0; i < 4; i++)
            {
                // If one controller pressed, exit
                if (Manager.Input.IsGamePadButtonPressed(i, Buttons.A))
                {
                    Continue();

                    // Do nota sound
                    Manager.Sound.GetCue("Main", "MenuSelect").Play();
                    break;
                }
                else if (Manager.Input.IsGamePadButtonPressed(i, Buttons.X))
                {
                    Buy(i);

                    // Do nota sound
                    Manager.Sound.GetCue("Main", "MenuSelect").Play();
                    break;
                }
            }

            Manager.Sound.Update();

            base.Update(deltaTime);
        }

        /// <summary>
        /// Changes to start screen.
        /// </summary>
        public void Continue()
        {
            // The screen is changed before the content is unloaded, because this screen's
            // background comes from m_startContent.
            Manager.Screen.Change("MainMenu");
            m_startContent.Unload();
            m_startContent.Dispose();
        }

        /// <summary>
        /// Opens the marketplace for a user, asks if given gamepad is signed in.
        /// </summary>
        /// <param name="gamePad">Gamepad index signed include.</param>
        public void Buy(int gamePad)
        {
            SignedInGamer gamerBuying = null;

            // gamerBuying stays null if no signed in gamer uses this gamepad.
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == (PlayerIndex)gamePad)
                {
                    gamerBuying = gamer;
                    break;
                }
            }

            // If the gamer exists
            if (gamerBuying != null)
            {
                // If the gamer has priv
                if (gamerBuying.Privileges.AllowPurchaseContent)
                {
                    // Any exception from ShowMarketplace becomes a two second popup.
                    try
                    {
                        // Show marketplace
                        Guide.ShowMarketplace((PlayerIndex)gamePad);
                    }
                    catch
                    {
                        Manager.Screen.PopUp("Could not open marketplace", 2.0f);
                    }
                }
                else
                    Manager.Screen.PopUp("You are not signed in to Xbox LIVE on this controller", 2.0f);
            }
            else
                Manager.Screen.PopUp("Gamepad not signed in", 2.0f);
        }
    }
}
