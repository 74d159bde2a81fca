/*
 * Shows a scrolling list of text items, with at most a fixed number visible at once and one item
 * highlighted. Add creates hidden items, MoveUp and MoveDown shift the highlight with wraparound,
 * and UpdateList chooses which window of items is shown and where each row goes. Items stay hidden
 * until UpdateList runs, so callers must call it after adding items. The move methods call it
 * themselves.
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
using XNaN.Graphics;

namespace XNaN.GUIs
{
    public class ListElement : UIElement
    {
        private List<ListItemElement> m_listItems = new List<ListItemElement>();

        /// <summary>
        /// Kept in step with m_listItems.Count by Add and Clear. UpdateList uses it for its window
        /// bounds.
        /// </summary>
        private int m_itemCount = 0;
        private int m_selectedItem = 0;

        private Color m_selectedColor = new Color(1.0f, 1.0f, 1.0f);
        private Color m_unselectedColor = new Color(0.6f, 0.6f, 0.6f);

        private SpriteFont m_font;

        /// <summary>
        /// Maximum number of rows shown. Half of it, by integer division, sets how far from either
        /// end the selection must be before the window scrolls.
        /// </summary>
        private int m_visibleItems = 8;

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

        public SpriteFont Font
        {
            get { return m_font; }
            set { m_font = value; }
        }

        public ListElement(int visibleItems) : base()
        {
            m_visibleItems = visibleItems;
        }

        public ListElement(Vector2 postition, int visibleItems, SpriteFont font)
            : base()
        {
            Position = postition;
            m_visibleItems = visibleItems;
            m_font = font;            
        }

        /// <summary>
        /// New items are hidden and anchored at their top-left corner, so the row offsets set in
        /// UpdateList line up their top edges. Each item uses the font held at the time of the
        /// call.
        /// </summary>
        public void Add(string text, string id)
        {
            ListItemElement newListItem = new ListItemElement(m_font, text, id);
            newListItem.Visible = false;
            newListItem.OriginType = SpriteOriginType.TopLeft;

            m_listItems.Add(newListItem);
            Childs.Add("Item" + m_itemCount.ToString(), newListItem);
            m_itemCount++;
        }

        public void Clear()
        {
            m_listItems.Clear();
            Childs.Clear();
            m_itemCount = 0;
            m_selectedItem = 0;
        }

        /// <summary>
        /// Moves the highlight toward index 0, wrapping to the last item, then lays the list out
        /// again. The list must not be empty, because the current item is read first.
        /// </summary>
        public void MoveUp()
        {
            m_listItems[m_selectedItem].Color = m_unselectedColor;

            m_selectedItem--;
            if(m_selectedItem < 0)
            {
                m_selectedItem = m_listItems.Count- 1;
            }
            
            m_listItems[m_selectedItem].Color = m_selectedColor;

            UpdateList();
        }

        /// <summary>
        /// Moves the highlight toward the end of the list, wrapping to index 0, then lays the list
        /// out again.
        /// </summary>
        public void MoveDown()
        {
            m_listItems[m_selectedItem].Color = m_unselectedColor;

            m_selectedItem++;
            if (m_selectedItem >= m_listItems.Count)
            {
                m_selectedItem = 0;
            }

            m_listItems[m_selectedItem].Color = m_selectedColor;

            UpdateList();
        }

        public string GetSelectedId()
        {
            return m_listItems[m_selectedItem].Id;
        }

        /// <summary>
        /// Hides every item, then shows one window of consecutive items with rows spaced 0.025
        /// apart. With 8 visible rows (half 4) and 20 items: selection 3 shows items 0-7, selection
        /// 17 shows items 12-19, and selection 10 shows items 6-13 with the selected item on the
        /// fifth row.
        /// </summary>
        public void UpdateList()
        {
            int halfVisible = m_visibleItems / 2;

            foreach (ListItemElement item in m_listItems)
            {
                item.Visible = false;
            }

            // Near the top, the window starts at item 0 and is capped by both the visible row
            // count and the item count.
            if (m_selectedItem <= halfVisible)
            {
                for (int i = 0; i < m_visibleItems && i < m_itemCount; i++)
                {
                    m_listItems[i].Position = new Vector2(0.0f, 0.025f * i);

                    if (m_selectedItem == i)
                    {
                        m_listItems[i].Color = m_selectedColor;
                    }
                    else
                    {
                        m_listItems[i].Color = m_unselectedColor;
                    }
                    m_listItems[i].Visible = true;
                }
            }
            else if (m_selectedItem >= m_itemCount - halfVisible)
            {
                // Near the bottom, the window ends at the last item. Its start is clamped to 0
                // when there are fewer items than visible rows.
                int i = m_itemCount - m_visibleItems;
                if(i < 0)
                {
                    i = 0;
                }
                for (int j = i; j < m_itemCount; j++)
                {
                    m_listItems[j].Position = new Vector2(0.0f, 0.025f * (float)(j - i));

                    if (m_selectedItem == j)
                    {
                        m_listItems[j].Color = m_selectedColor;
                    }
                    else
                    {
                        m_listItems[j].Color = m_unselectedColor;
                    }
                    m_listItems[j].Visible = true;
                }
            }
            else
            {
                // In the middle, the selection sits halfVisible rows below the window start. j
                // counts rows from 0.
                int j = 0;
                for (int i = m_selectedItem - halfVisible; i < m_selectedItem - halfVisible + m_visibleItems; i++)
                {
                    m_listItems[i].Position = new Vector2(0.0f, 0.025f * (float)j);

                    if (m_selectedItem == i)
                    {
                        m_listItems[i].Color = m_selectedColor;
                    }
                    else
                    {
                        m_listItems[i].Color = m_unselectedColor;
                    }
                    m_listItems[i].Visible = true;
                    j++;
                }
            }
        }
    }
}
