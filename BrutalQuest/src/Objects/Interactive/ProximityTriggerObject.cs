/*
 * Base for triggerable sprites that react to characters coming near them. On each update, while
 * ProximityActivated and the object itself is updated, it scans the map's updated characters. It
 * uses the first one within ProximityRange of GlobalPosition plus ProximityOffset. On fires once
 * when someone enters range, Trigger fires every frame while someone is in range, and Off fires
 * once when nobody is left.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using BrutalQuest.Managers;
using BrutalQuest.Scenes;
using System.Globalization;

namespace BrutalQuest.Objects.Interactive
{
    public abstract class ProximityTriggerObject : TriggerableObject
    {
        /// <summary>
        /// Radius around the offset point; the XML attribute of the same name overrides it.
        /// </summary>
        public float ProximityRange = 1.0f;
        public bool ProximityActivated = true;
        public Vector2 ProximityOffset = Vector2.Zero;

        /// <summary>
        /// Edge state, so On and Off run once per transition rather than every frame.
        /// </summary>
        bool m_on;

        public abstract void On(Character character);
        public abstract void Off();

        public ProximityTriggerObject(XmlNode node)
            : base(node)
        {
            // Only ProximityRange is read here, parsed with the invariant culture so '.' is always
            // the decimal separator.
            foreach (XmlAttribute attribute in node.Attributes)
                if (attribute.Name == "ProximityRange")
                    ProximityRange = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        public ProximityTriggerObject()
        { }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (ProximityActivated)
            {
                if (IsUpdated)
                {
                    bool foundOne = false;

                    for (int i = 0; i < ((Map)Scene).Characters.Count; i++)
                        if (((Map)Scene).Characters[i].IsUpdated)
                        {
                            // Squared distances avoid a square root. With range 1, a character 0.6
                            // units away on both axes gives 0.72 < 1 and counts as in range.
                            if ((((Map)Scene).Characters[i].GlobalPosition - (GlobalPosition + ProximityOffset)).LengthSquared() < ProximityRange*ProximityRange)
                            {

                                if (!m_on)
                                {
                                    m_on = true;
                                    On(((Map)Scene).Characters[i]);
                                }

                                // Trigger runs on every in-range frame, not only on entry.
                                Trigger();
                                foundOne = true;
                                // Stopping at the first match means On receives the earliest
                                // qualifying character in the list.
                                break;
                            }
                        }

                    if (!foundOne)
                    {
                        if (m_on)
                        {
                            Off();
                            m_on = false;
                        }
                    }
                }
            }
        }
    }
}
