/*
 * Shows nine tutorial images one at a time as the screen background: A on any of the four gamepads
 * advances, B goes back, and stepping past either end returns to the main menu. Each page is
 * loaded into a private ContentManager that is unloaded before the next load, so only the current
 * page's texture is held.
 */
using XNaN;
using XNaN.Screens;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;

namespace BrutalQuest.Screens
{
    public class HowToPlay : Screen
    {
        #region Variables

        /// <summary>
        /// m_screenCount must equal this array's length; Update compares the index against it to
        /// detect the last page.
        /// </summary>
        private string[] m_screenPaths = new string[9] { "Graphic/Backgrounds/HowToPlay/HowToPlay1",
                "Graphic/Backgrounds/HowToPlay/HowToPlay2",
                "Graphic/Backgrounds/HowToPlay/HowToPlay3",
                "Graphic/Backgrounds/HowToPlay/HowToPlay4",
                "Graphic/Backgrounds/HowToPlay/HowToPlay5",
                "Graphic/Backgrounds/HowToPlay/HowToPlay6",
                "Graphic/Backgrounds/HowToPlay/HowToPlay7",
                "Graphic/Backgrounds/HowToPlay/HowToPlay8",
                "Graphic/Backgrounds/HowToPlay/HowToPlay9"};

        private int m_screenCount = 9;

        private int m_currentScreen;

        /// <summary>
        /// Created in LoadContent and kept apart from the shared content, so Unload frees just the
        /// tutorial pages.
        /// </summary>
        private ContentManager m_localContent;

        #endregion

        #region Functions

        public override void LoadContent()
        {
            base.LoadContent();

            m_localContent = new ContentManager(XNaN.Manager.Content.Game.ServiceProvider, "Content");
        }

        public override void Activate()
        {
            base.Activate();
            m_currentScreen = 0;
            Background = m_localContent.Load<Texture2D>(m_screenPaths[m_currentScreen]);
        }

        public override void Update(float deltaTime)
        {
            XNaN.Manager.Sound.Update();

            // The first pad with a press wins and returns at once, skipping base.Update for that
            // frame.
            for (int i = 0; i < 4; i++)
            {
                if (XNaN.Manager.Input.IsGamePadButtonPressed(i, Buttons.A))
                {
                    // Unload frees the texture Background still points at, so Background is always
                    // reassigned or nulled right after.
                    m_localContent.Unload();

                    m_currentScreen++;

                    if (m_currentScreen != m_screenCount)
                        Background = m_localContent.Load<Texture2D>(m_screenPaths[m_currentScreen]);
                    else
                    {
                        Background = null;
                        XNaN.Manager.Screen.Change("MainMenu");
                    }
                    return;
                }
                else if (XNaN.Manager.Input.IsGamePadButtonPressed(i, Buttons.B))
                {
                    m_localContent.Unload();

                    m_currentScreen--;

                    // An index of -1 means B was pressed on the first page.
                    if (m_currentScreen != -1)
                        Background = m_localContent.Load<Texture2D>(m_screenPaths[m_currentScreen]);
                    else
                    {
                        Background = null;
                        XNaN.Manager.Screen.Change("MainMenu");
                    }
                    return;
                }
            }

            base.Update(deltaTime);
        }

        #endregion
    }
}
