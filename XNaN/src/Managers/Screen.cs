using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XNaN.GUIs;
using XNaN.Graphics;
using XNaN.Screens;

namespace XNaN.Managers
{
    #region Screen Manager

    /// <summary>
    /// Manager for managing screens.
    /// </summary>
    public class Screen
    {
        XNaN.Screens.Screen m_currentScreen;

        GraphicalUIElement m_popupBackground;

        Dictionary<string, XNaN.Screens.Screen> m_loadedScreens =
                    new Dictionary<string, XNaN.Screens.Screen>();

        Stack<Window> m_windows = new Stack<Window>();

        float m_popupTimeLimit;
        float m_popupTimer;

        public Texture2D PopUpBackground {set{m_popupBackground.Texture = value;}}
        public Color PopUpColor { set { m_popupBackground.Color = value; } }
        public Color PopUpTextColor { set { m_popupBackground.Childs["Text"].Color = value; } }

        public Screen()
        {
        }

        // Use Initialize and not LoadContent for same reason as in Manager for what to use.
        public void Initialize()
        {
            // Initialize must run before PopUp, Update or the PopUp* setters, which all use
            // m_popupBackground.
            m_popupBackground = new GraphicalUIElement(Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            m_popupBackground.Color = Color.Tomato;
            m_popupBackground.OriginType = SpriteOriginType.Middle;
            m_popupBackground.Position = new Vector2(0.5f, 0.5f);
            m_popupBackground.Size = new Vector2(0.5f, 0.3f);
            m_popupBackground.Depth = 1.0f;
            m_popupBackground.Visible = false;

            Manager.GUI.Elements.Add("XNaN PopUp", m_popupBackground);

            TextUIElement popupText = new TextUIElement(Manager.Graphic.Font, "test");
            popupText.Color = Color.Black;
            popupText.OriginType = SpriteOriginType.Middle;
            // The position is relative to the parent, so 0,0 is the background's middle.
            popupText.Position = new Vector2(0.0f, 0.0f);	// Middle of parent don't need position or size.

            m_popupBackground.Childs.Add("Text", popupText);
        }

        public void PopUp(string text, float time)
        {
            ((TextUIElement)m_popupBackground.Childs["Text"]).Font = Manager.Graphic.Font;

            // Greedy word wrap at 640 font pixels. Example: widths 300, 300, 100 with a space of
            // 10 put the first two on one line (620). The third would reach 720, so it starts a
            // new line at 110. Every word keeps a trailing space.
            string[] words = text.Split(' ');
            StringBuilder sb = new StringBuilder();

            float lineLength = 0;
            float spaceSize = Manager.Graphic.Font.MeasureString(" ").X;
            float maxLength = 640;

            foreach (string word in words)
            {
                Vector2 size = Manager.Graphic.Font.MeasureString(word);
                if ((lineLength + size.X) < maxLength)
                {
                    sb.Append(word + " ");
                    lineLength += size.X + spaceSize;
                }
                else
                {
                    // A word that would cross maxLength starts a new line. This also applies to
                    // the first word, giving a leading newline.
                    sb.Append("\n" + word + " ");	// Use "\n" in textbox to insert newlines
                    lineLength = size.X + spaceSize;
                }
            }
            m_popupBackground.Childs["Text"].Text = sb.ToString();


            m_popupBackground.Visible = true;
            // time is in seconds; Update hides the popup once the timer passes it.
            m_popupTimeLimit = time;
            m_popupTimer = 0.0f;
        }

        /// <summary>
        /// Add a screen to the Dictionary of loaded screens.
        /// </summary>
        /// <param name="id">What the screen will be referenced by in the Dictionary.</param>
        /// <param name="screen">Reference to the screen.</param>
        public void Add(string id, XNaN.Screens.Screen screen)
        {
            // LoadContent runs before the Add, so a duplicate id throws only after the content has
            // been loaded.
            screen.LoadContent();
            m_loadedScreens.Add(id, screen);
        }

        // Open a window/popup
        public Window OpenWindow(string id)
        {
            // The screen under id must be a Window, or the cast throws. StackPosition is the
            // 1-based depth after the push.
            m_windows.Push((Window)m_loadedScreens[id]);	// Get the window and push it on our window stack

            ((Window)m_loadedScreens[id]).StackPosition = m_windows.Count;
            // Call Activate to call activate on the screen (to append it to our GUI for event handling)
            m_loadedScreens[id].Activate();

            return (Window)m_loadedScreens[id];
        }

        // Close a window/popup
        public void CloseWindow()
        {
            // Closes only the top window; an empty stack is ignored.
            if (m_windows.Count > 0)	// Make sure there is an element in the stack
            {
                // Pop the window from the stack and deactivate it (remove it from the GUI elements)
                m_windows.Pop().Deactivate();
            }
        }

        /// <summary>
        /// Change the the current screen to the screen with id.
        /// </summary>
        /// <param name="id">Id of the screen to switch to.</param>
        /// <returns>Reference to the new screen.</returns>
        public XNaN.Screens.Screen Change(string id)	// InstanceChange, really... Disposal for garbage collection purposes
        {					// will have to be done manually, whether that be in this class or elsewhere
            // The dictionary indexer below throws on an unknown id, so the null check only covers
            // a null stored under that id.
            if (m_currentScreen != null)	// depends really.
            {	// Deactivate old screen (this will do nothing for the gameplay screen but will remove the GUI
                m_currentScreen.Deactivate();	// elements for GUI screens.
            }

            m_currentScreen = m_loadedScreens[id];	// Get the instance of the new screen
            if (m_currentScreen != null)
            {	// Activate the new screen and recreate the GUI element.
                m_currentScreen.Activate();
            }

            return m_currentScreen;
        }

        /// <summary>
        /// A method for getting a Screen instance from the dictionary (not how you should interact with the screens).
        /// </summary>
        /// <param name="id">String id of the Screen to get.</param>
        /// <returns>An instance of the asked for Screen.</returns>
        public XNaN.Screens.Screen Get(string id)
        {
            return m_loadedScreens[id];
        }

        /// <summary>
        /// Method for updating the current screen.
        /// </summary>
        public void Update()
        {
            // The frame time comes from Manager.GameTime, in seconds.
            float deltaTime = Convert.ToSingle(Manager.GameTime.ElapsedGameTime.TotalSeconds);

            if (m_popupBackground.Visible)
            {
                m_popupTimer += deltaTime;
                if(m_popupTimer > m_popupTimeLimit)
                    m_popupBackground.Visible = false;
            }

            // Only the top window receives Update; windows below it in the stack are not updated
            // while it is open.
            if (m_windows.Count > 0)	// We take updating from the windows first. This lets us update all screens like GameplayScreen
            {
                m_windows.Peek().Update(deltaTime);	// update only on the top window. If we have a window system where we
            }                                   // press button on parent window to open child window, parent will be in
                                                // the stack.

            if (m_currentScreen != null)	// Now update the screen, gameplay will calculate all things to be done
            {                               // in the frame, window will take input (stop updating all in lower elements)
                m_currentScreen.Update(deltaTime);
            }
        }

        /// <summary>
        /// Calls each draw method for the screens and the elements of the GUI manager.
        /// </summary>
        public void Draw()
        {
            // The current screen is drawn before the GUI elements.
            if (m_currentScreen != null)
            {
                m_currentScreen.Draw();
            }

            // GUI elements draw after the current screen, so they appear on top.
            Manager.GUI.Draw();
        }
    }
    #endregion
}
