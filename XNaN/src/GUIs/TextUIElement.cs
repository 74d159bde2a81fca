/*
 * Draws a string through the GUI manager's shared sprite batch, treating GlobalPosition as a
 * fraction of the viewport and turning it into pixels on every draw. Text with newlines is split
 * and drawn line by line, each line one scaled glyph height below the last, while single-line text
 * is drawn in one call. OriginType picks the anchor point of each drawn string and Size is the
 * draw scale. ListItemElement adds a string id to a text element without changing how it draws.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XNaN.Graphics;

namespace XNaN.GUIs
{
    public class TextUIElement : UIElement
    {
        /// <summary>
        /// Font used both to measure and to draw the text; Draw calls MeasureString on it, so it
        /// must be set before the element is drawn.
        /// </summary>
        SpriteFont m_font;

        public SpriteFont Font
        {
            get { return m_font; }
            set { m_font = value; }
        }

        public TextUIElement(SpriteFont font, string text)
        {	
            m_font = font;
            Text = text;
            // Size is passed to DrawString as the scale, so one draws the font at its own pixel
            // size.
            Size = Vector2.One;
        }

        public TextUIElement(SpriteFont font, string text, Vector2 position)
        {
            m_font = font;
            Text = text;
            Position = position;
            Size = Vector2.One;
        }
		
        public override void Draw()
        {
            #region MultiLine
                    
            if (Text.Contains('\n'))
            {
                // Carriage returns are stripped so text with \r\n endings keeps no trailing \r on
                // each line; the cleaned text is written back to Text.
                Text = Text.Replace("\r", "");
                // Reciprocals of the viewport size; dividing a relative position by them turns it
                // into pixels, e.g. X 0.5 on an 800 wide viewport gives 400.
                float x_r = 1.0f / Manager.Graphic.GraphicsDevice.Viewport.Width;
                float y_r = 1.0f / Manager.Graphic.GraphicsDevice.Viewport.Height;

				// Line height in relative units from the pixel height of "A" scaled by Size.Y;
				// e.g. a 20 pixel glyph on a 600 high viewport at scale 1 gives about 0.033 per
				// line.
				float lineSpace = m_font.MeasureString("A").Y * y_r * Size.Y;

                // GlobalPosition after multipling with inverse ratio. X and Y are depended on different ratios so use different numbers.
                Vector2 glPos = new Vector2();
                glPos.X = GlobalPosition.X / x_r; // Same as ->  / Ratio * (1.0f / x_r)

                string[] lines = Text.Split('\n');
                int lineCount = lines.Count();

                for (int i = 0; i < lineCount; i++)
                {
                    if (lines[i].Length > 0)
                    {
                        // Line i sits i line heights below the element; empty lines are not drawn
                        // but still keep their slot because i counts them.
                        glPos.Y = (GlobalPosition.Y + (lineSpace * i)) / y_r;

                        // Each line is measured on its own, so a middle or right origin aligns
                        // each line by its own width rather than the widest line's.
                        Vector2 stringSize = m_font.MeasureString(lines[i]);
                        Vector2 origin = new Vector2(0);
                        switch (OriginType)
                        {
                            case (SpriteOriginType.TopLeft): origin.X = 0; origin.Y = 0; break;			// Top Left
                            case (SpriteOriginType.TopMiddle): origin.X = stringSize.X / 2; origin.Y = 0; break; // Top Middle
                            case (SpriteOriginType.TopRight): origin.X = stringSize.X; origin.Y = 0; break;	// Top Right
                            case (SpriteOriginType.Left): origin.X = 0; origin.Y = stringSize.Y / 2; break;
                            case (SpriteOriginType.Middle): origin.X = stringSize.X / 2; origin.Y = stringSize.Y / 2; break;
                            case (SpriteOriginType.Right): origin.X = stringSize.X; origin.Y = stringSize.Y / 2; break;
                            case (SpriteOriginType.BottomLeft): origin.X = 0; origin.Y = stringSize.Y; break;
                            case (SpriteOriginType.BottomMiddle): origin.X = stringSize.X / 2; origin.Y = stringSize.Y; break;
                            case (SpriteOriginType.BottomRight): origin.X = stringSize.X; origin.Y = stringSize.Y; break;
                        }
                        // The origin is in unscaled string pixels; DrawString scales by Size about
                        // that origin, with no rotation and layer depth zero.
                        Manager.GUI.SpriteBatch.DrawString(m_font, lines[i], glPos, Color, 0.0f, origin, Size, SpriteEffects.None, 0f);
                    }
                }
            #endregion
            } else {
            #region Single line
            // Calculate Ratio
            float x_ratio = 1.0f / Manager.Graphic.GraphicsDevice.Viewport.Width;
            float y_ratio = 1.0f / Manager.Graphic.GraphicsDevice.Viewport.Height;
            // MeasureString using the member font
            Vector2 stringSize = m_font.MeasureString(Text);
            // GlobalPosition after multipling with inverse ratio. X and Y are depended on different ratios so use different numbers.
            Vector2 glPos = new Vector2();
            glPos.X = GlobalPosition.X / x_ratio;
            glPos.Y = GlobalPosition.Y / y_ratio;
            // Create Vector2 variable for origin. Initial value is 0 because default OriginType is TopLeft
            Vector2 origin = new Vector2(0);
            // Switch for various OriginTypes.
            switch (OriginType)
            {
                case (SpriteOriginType.TopLeft): origin.X = 0; origin.Y = 0; break;			// Top Left
                case (SpriteOriginType.TopMiddle): origin.X = stringSize.X / 2; origin.Y = 0; break; // Top Middle
                case (SpriteOriginType.TopRight): origin.X = stringSize.X; origin.Y = 0; break;	// Top Right
                case (SpriteOriginType.Left): origin.X = 0; origin.Y = stringSize.Y / 2; break;
                case (SpriteOriginType.Middle): origin.X = stringSize.X / 2; origin.Y = stringSize.Y / 2; break;
                case (SpriteOriginType.Right): origin.X = stringSize.X; origin.Y = stringSize.Y / 2; break;
                case (SpriteOriginType.BottomLeft): origin.X = 0; origin.Y = stringSize.Y; break;
                case (SpriteOriginType.BottomMiddle): origin.X = stringSize.X / 2; origin.Y = stringSize.Y; break;
                // E.g. text measuring 50 by 20 gives origin (50, 20), so its bottom right corner
                // lands on glPos.
                case (SpriteOriginType.BottomRight): origin.X = stringSize.X; origin.Y = stringSize.Y; break;
            }
            Manager.GUI.SpriteBatch.DrawString(m_font, Text, glPos, Color, 0.0f, origin, Size, SpriteEffects.None, 0f);
            #endregion
            }
            
            base.Draw();
        }
    }

    /// <summary>
    /// A text element tagged with a string id; the id takes no part in drawing and the position
    /// stays at its default.
    /// </summary>
    public class ListItemElement : TextUIElement
    {
        string m_id;

        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public ListItemElement(SpriteFont font, string text, string id)
            : base(font, text)
        {
            m_id = id;
        }
    }
}
