/*
 * Builds a row or column of buttons and keeps one of them highlighted as the current choice. Each
 * AddMenu or AddMenuSprite call places a new button at the next slot, stores it both in the
 * element's child collection and in its own ordered list, and colors it by whether it is the first
 * button. MenuNext, MenuPrevious and MenuFirst move the highlight through that list, wrapping at
 * both ends, and GetSelectedId reports the id of the highlighted button. Direction, ButtonSize,
 * the colors and TextChangeColorToo are read when a button is added, so they must be set before
 * adding buttons to affect them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNaN;
using XNaN.Graphics;

namespace XNaN.GUIs
{
    public class ButtonMenuElement : UIElement
    {
        /// <summary>
        /// Buttons in the order they were added. The selection index points into this list, and
        /// separators never appear in it.
        /// </summary>
        private List<ButtonElement> m_menuItems = new List<ButtonElement>();

        /// <summary>
        /// Slot counter used for layout and child keys. It grows with every button and every
        /// separator, so it can exceed the number of buttons.
        /// </summary>
        private int m_menuCount = 0;
        /// <summary>
        /// Index of the highlighted button. It starts at 0, which is why the first added button is
        /// given the selected color.
        /// </summary>
        private int m_selectedItem = 0;

        private Color m_selectedColor = new Color(0.9f, 0.5f, 0.1f);
        private Color m_unselectedColor = new Color(0.6f, 0.3f, 0.03f);

        private MenuDirection m_direction = MenuDirection.Vertical;

        private Texture2D m_buttonTexture;

        /// <summary>
        /// Size given to each new button. One slot step is this size plus a 0.01 gap along the menu
        /// direction.
        /// </summary>
        private Vector2 m_buttonSize = new Vector2(0.25f, 0.05f);

        /// <summary>
        /// When true, the button's text element is recolored along with the button, both at
        /// creation and on every selection change.
        /// </summary>
        private bool m_textChangeColorToo = false;

        public Color SelectedColor
        {
            get { return m_selectedColor; }
            set { m_selectedColor = value; }
        }

        public Color UnselectedColor
        {
            get { return m_unselectedColor; }
            set { m_unselectedColor = value; }
        }

        public MenuDirection Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        public Texture2D ButtonTexture
        {
            get { return m_buttonTexture; }
            set { m_buttonTexture = value; }
        }

        public Vector2 ButtonSize
        {
            get { return m_buttonSize; }
            set { m_buttonSize = value; }
        }

        public bool TextChangeColorToo
        {
            get { return m_textChangeColorToo; }
            set { m_textChangeColorToo = value; }
        }

        public ButtonMenuElement() : base()
        {

        }

        /// <summary>
        /// Stores the shared texture that AddMenu uses. AddMenuSprite ignores it and uses the
        /// sprite passed in.
        /// </summary>
        public ButtonMenuElement(Texture2D buttonTexture, Vector2 position, Vector2 buttonSize)
            : base()
        {
            m_buttonTexture = buttonTexture;
            Position = position;
            m_buttonSize = buttonSize;
        }

        /// <summary>
        /// Appends a textured button at slot m_menuCount. For example, in a vertical menu with
        /// ButtonSize.Y 0.05 and two earlier slots, the new button sits at y = (0.05 + 0.01) * 2 =
        /// 0.12, relative to the menu.
        /// </summary>
        public void AddMenu(string text, string id)
        {
            ButtonElement newButton = new ButtonElement(text, id, m_buttonTexture);
            if (m_direction == MenuDirection.Vertical)
            {
                newButton.Position = new Vector2(0.0f, (m_buttonSize.Y + 0.01f) * (float)m_menuCount);
            }
            else
            {
                newButton.Position = new Vector2((m_buttonSize.X + 0.01f) * (float)m_menuCount, 0.0f);
            }

            newButton.Size = m_buttonSize;

            // The first button in the list matches the initial selection index 0, so it starts
            // selected. Every later button starts unselected.
            if (m_menuItems.Count == 0)
            {
                newButton.Color = m_selectedColor;
                
                if(m_textChangeColorToo)
                {
                    newButton.ButtonTextElement.Color = m_selectedColor;
                }
            }
            else
            {
                newButton.Color = m_unselectedColor;
                
                if (m_textChangeColorToo)
                {
                    newButton.ButtonTextElement.Color = m_unselectedColor;
                }
            }
            // The child key uses the slot counter, so keys stay distinct across separators until
            // Clear resets the counter.
            Childs.Add("Button" + m_menuCount.ToString(), newButton);
            m_menuItems.Add(newButton);
            m_menuCount++;
        }

        /// <summary>
        /// Places, sizes and colors the button the same way as AddMenu, but builds it from the
        /// given sprite instead of the shared texture.
        /// </summary>
        public void AddMenuSprite(string text, string id, Sprite sprite)
        {
            ButtonElement newButton = new ButtonElement(text, id, sprite);
            if (m_direction == MenuDirection.Vertical)
            {
                newButton.Position = new Vector2(0.0f, (m_buttonSize.Y + 0.01f) * (float)m_menuCount);
            }
            else
            {
                newButton.Position = new Vector2((m_buttonSize.X + 0.01f) * (float)m_menuCount, 0.0f);
            }

            newButton.Size = m_buttonSize;

            if (m_menuItems.Count == 0)
            {
                newButton.Color = m_selectedColor;

                if (m_textChangeColorToo)
                {
                    newButton.ButtonTextElement.Color = m_selectedColor;
                }
            }
            else
            {
                newButton.Color = m_unselectedColor;

                if (m_textChangeColorToo)
                {
                    newButton.ButtonTextElement.Color = m_unselectedColor;
                }
            }
            Childs.Add("Button" + m_menuCount.ToString(), newButton);
            m_menuItems.Add(newButton);
            m_menuCount++;
        }

        /// <summary>
        /// Advances only the slot counter, which leaves an empty slot in the layout. The selection
        /// list is untouched, so navigation passes straight over the gap.
        /// </summary>
        public void AddSeperator()
        {
            m_menuCount++;
        }

        /// <summary>
        /// Resets the counter, the list, the selection and the children together, so the next added
        /// button is again slot 0 and selected.
        /// </summary>
        public void Clear()
        {
            m_menuCount = 0;
            m_menuItems.Clear();
            m_selectedItem = 0;
            Childs.Clear();
        }

        /// <summary>
        /// Moves the highlight one entry toward the start of the list, wrapping from index 0 to the
        /// last button. The old button is recolored before the index changes, so only one button
        /// carries the selected color. Does nothing on an empty menu.
        /// </summary>
        public void MenuNext()
        {
            if (m_menuItems.Count == 0)
            {
                return;
            }

            m_menuItems[m_selectedItem].Color = m_unselectedColor;
            if (m_textChangeColorToo)
            {
                m_menuItems[m_selectedItem].ButtonTextElement.Color = m_unselectedColor;
            }

            m_selectedItem--;
            if (m_selectedItem < 0)
            {
                m_selectedItem = m_menuItems.Count - 1;
            }

            m_menuItems[m_selectedItem].Color = m_selectedColor;

            if (m_textChangeColorToo)
            {
                m_menuItems[m_selectedItem].ButtonTextElement.Color = m_selectedColor;
            }
        }

        /// <summary>
        /// Moves the highlight one entry toward the end of the list, wrapping from the last button
        /// back to index 0. Does nothing on an empty menu.
        /// </summary>
        public void MenuPrevious()
        {
            if (m_menuItems.Count == 0)
            {
                return;
            }

            m_menuItems[m_selectedItem].Color = m_unselectedColor;
            if (m_textChangeColorToo)
            {
                m_menuItems[m_selectedItem].ButtonTextElement.Color = m_unselectedColor;
            }

            m_selectedItem++;
            if (m_selectedItem >= m_menuItems.Count)
            {
                m_selectedItem = 0;
            }

            m_menuItems[m_selectedItem].Color = m_selectedColor;

            if (m_textChangeColorToo)
            {
                m_menuItems[m_selectedItem].ButtonTextElement.Color = m_selectedColor;
            }
        }

        /// <summary>
        /// Unhighlights the current button and highlights index 0.
        /// </summary>
        public void MenuFirst()
        {
            if (m_menuItems.Count == 0)
            {
                return;
            }

            m_menuItems[m_selectedItem].Color = m_unselectedColor;
            if (m_textChangeColorToo)
            {
                m_menuItems[m_selectedItem].ButtonTextElement.Color = m_unselectedColor;
            }

            m_selectedItem = 0;

            m_menuItems[m_selectedItem].Color = m_selectedColor;

            if (m_textChangeColorToo)
            {
                m_menuItems[m_selectedItem].ButtonTextElement.Color = m_selectedColor;
            }
        }

        public string GetSelectedId()
        {
            // An empty menu returns an empty string instead of indexing into the list.
            if (m_menuItems.Count == 0)
            {
                return "";
            }
            return m_menuItems[m_selectedItem].Id;
        }
    }
}
