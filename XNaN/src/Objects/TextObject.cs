/*
 * A drawable that renders a string at its global transform's position and scale, tinted by its
 * colour with the object's Alpha. Text and Color are read from XML attributes. Save writes them
 * back in the same forms, and the DrawableObject chain then appends Depth and the base attributes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using XNaN.Managers;
namespace XNaN.Objects
{
    public class TextObject : DrawableObject
    {
        private string m_text = string.Empty;
        private Color m_color = Color.White;
        public TextObject() 
            : base()
	    {}

        public TextObject(TextObject toCopy)
            : base(toCopy)
        {
            m_text = toCopy.m_text;
            m_color = toCopy.m_color;
        }

        public TextObject(XmlNode node)
            : base(node)
        {
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    case "Text":
                        {
                            m_text = attr.Value;
                        }
                        break;
                    case "Color":
                        {
                            // Expects four comma-separated bytes in R,G,B,A order, such as
                            // "255,128,0,255". Fewer than four parts throw
                            // IndexOutOfRangeException, and values outside 0–255 throw
                            // OverflowException.
                            string[] color = attr.Value.Split(',');
                            m_color = new Color(byte.Parse(color[0]), byte.Parse(color[1]), byte.Parse(color[2]), byte.Parse(color[3]));
                        }
                        break;
                }
            }
        }

        public string Text { get { return m_text; } set { m_text = value; } }
        public Color Color { get { return m_color; } set { m_color = value; } }

        /// <summary>
        /// Decomposes the global matrix and uses only the X and Y of its translation and scale. The
        /// rotation is discarded, so a rotated parent does not rotate the text. The Color(Color,
        /// float) constructor replaces the colour's own alpha with the object's Alpha.
        /// </summary>
        public override void Draw()
        {
            Matrix gM = GlobalMatrix;
            Vector2 pos;
            Vector3 position, scale;
            Quaternion rotation;
            gM.Decompose(out scale, out rotation, out position);
            pos = new Vector2(position.X, position.Y);
            Vector2 sc = new Vector2(scale.X, scale.Y);
            Manager.Graphic.DrawText(m_text, pos, sc, new Color(m_color, Alpha), true);
        }

        /// <summary>
        /// With begin true it opens and closes a TextObject element around all attributes. It
        /// passes false to the base so DrawableObject does not throw.
        /// </summary>
        public override void Save(XmlWriter writer, bool begin)
        {
            if (begin)
            {
                writer.WriteStartElement("TextObject");
            }
            writer.WriteAttributeString("Text", m_text);
            writer.WriteAttributeString("Color", m_color.R.ToString() + "," +
                                                 m_color.G.ToString() + "," +
                                                 m_color.B.ToString() + "," +
                                                 m_color.A.ToString());
            base.Save(writer, false);
            if (begin)
            {
                writer.WriteEndElement();
            }
        }
    }
}
