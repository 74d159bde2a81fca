/*
 * Builds a destructible map object from an XML node, reading blast range, damage, particle effect
 * and hit box size from attributes. Missing attributes fall back to 3, 10, no effect and the base
 * Size. When it dies, it asks the active Map scene for an explosion at its position, passing on
 * whoever killed it, and then disposes itself.
 */
using System;
using System.Globalization;
using BrutalQuest.Objects.Enemies;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects.Collision;

namespace BrutalQuest.Objects
{
    public class ExplodableProp : Living
    {
        float m_range = 3f;
        int m_damage = 10;
        /// <summary>
        /// Stays empty when the attribute is missing or set to "None".
        /// </summary>
        string m_explosionParticleSystem = "";

        public ExplodableProp(System.Xml.XmlNode node)
            : base(node)
        {
            Vector2 size = Size;

            foreach (System.Xml.XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Range":
                        m_range = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
                        break;

                    case "Damage":
                        m_damage = int.Parse(attribute.Value);
                        break;

                    case "ExplosionParticleSystem":
                        if (attribute.Value != "None")
                        {
                            m_explosionParticleSystem = attribute.Value;
                        }
                        break;

                    // Expects "width,height" in invariant culture, e.g. "1.5,0.5"; fewer than two
                    // values throws.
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

        public override void Died(Living byWho)
        {
            // Base death handling runs before the explosion; the cast on the next line assumes the
            // active scene is a Map and throws InvalidCastException otherwise.
            base.Died(byWho);

            ((Map)Manager.Scene.ActiveScene).Explosion(GlobalPosition, m_range, m_explosionParticleSystem,m_damage, byWho);

            Dispose();
        }
    }
}
