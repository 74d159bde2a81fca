/*
 * Holds a named set of UI elements, updates every one each frame, and draws the visible ones in
 * ascending depth order inside a sprite batch of its own. A stack of cumulative positions lets
 * nested elements push an offset relative to the current one and pop it afterwards, so pushes and
 * pops must pair up. Initialize must run before Draw, because it creates the batch from the
 * graphics manager's device. An optional safe-area outline is drawn afterwards through the
 * graphics manager's own sprite batch.
 */
#region Using Statements
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.GUIs;
#endregion

namespace XNaN.Managers
{
    public class GUI
    {
        public GUI()
        {
            // The zero base entry keeps Peek valid in PushPosition before any push; popping more
            // than was pushed removes it, and the next Peek throws.
            m_positionStack.Push(Vector2.Zero);
        }

        public void Initialize()
        {
            m_spriteBatch = new SpriteBatch(Manager.Graphic.GraphicsDevice);
        }

        public Vector2 PushPosition(Vector2 position)
        {
            // Positions accumulate: pushing (10,5) over a current (20,0) stores and returns
            // (30,5).
            Vector2 pos = position + m_positionStack.Peek();
            m_positionStack.Push(pos);
            return pos;
        }

        public void PopPosition()
        {
            m_positionStack.Pop();
        }

        public SpriteBatch SpriteBatch
        {
            get { return m_spriteBatch; }
        }

        public void Update(float deltaTime)
        {
            foreach (UIElement element in m_elements.Values)
            {
                element.Update(deltaTime);
            }
        }

        public Dictionary<string, UIElement> Elements
        {
            get { return m_elements; }
        }

        public bool IsDrawing { get { return m_isDrawing; } }
        public bool DrawSafeArea;

        public void Draw()
        {            
            // IsDrawing reports true only while this batch is open.
            m_isDrawing = true;
            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Sorting keys by Depth makes lower depths draw first under Deferred mode, so higher
            // depths end up on top.
            var keys = from k in m_elements.Keys orderby m_elements[k].Depth select k;

            foreach (string key in keys)
            {
                if (m_elements[key].Visible == true)
                {
                    m_elements[key].Draw();
                }
            }

            m_spriteBatch.End();
            m_isDrawing = false;

            // The four lines join (0.1,0.1), (0.9,0.1), (0.9,0.9) and (0.1,0.9) into a closed
            // square, in a separate batch begun after the GUI batch has ended.
            if (DrawSafeArea == true)
            {
                Manager.Graphic.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                Manager.Graphic.DrawLine(new Vector2(0.1f, 0.1f), new Vector2(0.9f, 0.1f), 0.005f, Color.Green, false);
                Manager.Graphic.DrawLine(new Vector2(0.9f, 0.1f), new Vector2(0.9f, 0.9f), 0.005f, Color.Green, false);
                Manager.Graphic.DrawLine(new Vector2(0.9f, 0.9f), new Vector2(0.1f, 0.9f), 0.005f, Color.Green, false);
                Manager.Graphic.DrawLine(new Vector2(0.1f, 0.9f), new Vector2(0.1f, 0.1f), 0.005f, Color.Green, false);
                Manager.Graphic.SpriteBatch.End();
            }
        }

        #region Members

        Dictionary<string, UIElement> m_elements = new Dictionary<string, UIElement>();

        SpriteBatch m_spriteBatch;

        private Stack<Vector2> m_positionStack = new Stack<Vector2>();

        bool m_isDrawing = false;

        #endregion
    }
}
