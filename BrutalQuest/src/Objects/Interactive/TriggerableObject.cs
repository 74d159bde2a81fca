/*
 * Abstract sprite base that declares Trigger for subclasses to implement; both constructors set
 * draw depth 0.9.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using BrutalQuest.Managers;

namespace BrutalQuest.Objects.Interactive
{
    public abstract class TriggerableObject : SpriteObject
    {
        public abstract void Trigger();

        public TriggerableObject(XmlNode node)
            : base(node)
        {
            Depth = 0.9f;
        }

        public TriggerableObject()
        {
            Depth = 0.9f;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
