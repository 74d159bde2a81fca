/*
 * Base class for screens: each owns a GUI root tree that Activate adds to Manager.GUI.Elements and
 * Deactivate removes. Plain screens use the key "CurrentScreen", and windows use "Window" plus
 * their stack position. Update calls Manager.GUI.Update and marks the screen as updated; Draw
 * clears to black unless AutoClearBlack is turned off. Setting Background adds, swaps or removes a
 * full-size element under the key "Background".
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using XNaN.GUIs;

namespace XNaN.Screens {
    public abstract class Screen {
        /// <summary>
        /// GUI root element
        /// </summary>
        private UIElement m_root = new UIElement();
        /// <summary>
        /// Set false on Activate and true after the first Update, so it tells whether this screen
        /// has updated since it was last entered.
        /// </summary>
        private bool m_isUpdated = false;
        private bool m_autoClearBlack = true;
        private Texture2D m_background = null;
        private GraphicalUIElement m_backgroundElement = null;

        public UIElement GUIRoot {
            get {
                return m_root;
            }
            set {
                m_root = value;
            }
        }

        public bool IsUpdated {
            get {
                return m_isUpdated;
            }
            set {
                m_isUpdated = value;
            }
        }

        public bool AutoClearBlack {
            get {
                return m_autoClearBlack;
            }
            set {
                m_autoClearBlack = value;
            }
        }

        public Texture2D Background {
            get {
                return m_background;
            }
            // With an element and a texture, only the texture is swapped; with an element and
            // null, the element is removed; with no element and a texture, one is created; with no
            // element and null, nothing happens.
            set {
                m_background = value;
                if (m_backgroundElement != null) {
                    if (m_background != null) {
                        m_backgroundElement.Texture = m_background;
                    }
                    else {
                        GUIRoot.Childs.Remove("Background");
                        m_backgroundElement = null;

                    }
                }
                else if (m_background != null) {
                    m_backgroundElement = new GraphicalUIElement(m_background);
                    m_backgroundElement.Position = Vector2.Zero;
                    m_backgroundElement.Size = Vector2.One;
                    m_backgroundElement.OriginType = Graphics.SpriteOriginType.TopLeft;
                    GUIRoot.Childs.Add("Background", m_backgroundElement);
                }
            }
        }

        /// <summary>
        /// Load screen content
        /// Called when screen is first loaded
        /// </summary>
        public virtual void LoadContent() {
        }

        /// <summary>
        /// Activate the screen
        /// Called when screen is entered
        /// </summary>
        public virtual void Activate() {
            // A window must keep the same StackPosition until Deactivate, which rebuilds the key
            // from it to find the entry to remove.
            if (this is Window) {
                Manager.GUI.Elements.Add("Window"+((Window)this).StackPosition.ToString(), m_root);
            }
            else {
                Manager.GUI.Elements.Add("CurrentScreen", m_root);
            }
            m_isUpdated = false;
        }

        /// <summary>
        /// Deactivate screen
        /// Called when exiting the screen
        /// </summary>
        public virtual void Deactivate() {
            if (this is Window) {
                Manager.GUI.Elements.Remove("Window" + ((Window)this).StackPosition.ToString());
            }
            else {
                Manager.GUI.Elements.Remove("CurrentScreen");
            }
        }

        /// <summary>
        /// Update screen
        /// </summary>
        /// <param name="deltaTime">Time passed from last update</param>
        public virtual void Update(float deltaTime) {
            // Subclasses call this after their own input handling, as LocalLobby does at the end
            // of its Update.
            Manager.GUI.Update(deltaTime);
            m_isUpdated = true;
        }

        /// <summary>
        /// Draw screen
        /// </summary>
        public virtual void Draw() {
            if (m_autoClearBlack) {
                Manager.Graphic.GraphicsDevice.Clear(Color.Black);
            }
        }
    }
}
