/*
 * Builds a static map object from an XML node and gives it an enabled hit box at depth 0.7. The
 * hit box uses the base Size unless a "HitBox" attribute supplies "width,height" in invariant
 * culture, e.g. "2,0.5"; other attributes are ignored here.
 */
using System.Globalization;
using XNaN.Objects;
using XNaN.Objects.Collision;
using Microsoft.Xna.Framework;

namespace BrutalQuest.Objects
{
    public class Prop : SpriteObject
    {
        public Prop(System.Xml.XmlNode node)
            : base(node)
        {
            Vector2 size = Size;

            foreach (System.Xml.XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    // Fewer than two comma-separated values throws IndexOutOfRangeException.
                    case "HitBox":
                        var values = attribute.Value.Split(',');
                        size.X = float.Parse(values[0], CultureInfo.InvariantCulture);
                        size.Y = float.Parse(values[1], CultureInfo.InvariantCulture);
                        break;
                }
            }

            HitBox = new HitBox(Vector2.Zero, size);
            HitBoxEnabled = true;

            Depth = 0.7f;
        }
    }
}
