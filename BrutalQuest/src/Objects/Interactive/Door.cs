/*
 * A door object built from a level XML node that toggles between open and closed each time it is
 * triggered. The XML attributes set whether it needs an item and its starting state. The
 * constructor then sets the hit box and animation to match. When open, the hit box is disabled so
 * characters can pass; when closed, it is enabled and blocks them. The three sound emitters are
 * children of the door, and Trigger plays the sound matching the change.
 */
using System.Xml;
using XNaN.Objects.Collision;
using Microsoft.Xna.Framework.Input;
using XNaN;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects.Interactive
{
    public class Door : TriggerableObject
    {
        SoundEmitter m_emitterKeycardConfirm;
        SoundEmitter m_emitterOpen;
        SoundEmitter m_emitterClose;

        /// <summary>
        /// Starts false, so a missing State attribute or an unknown State value gives a closed
        /// door.
        /// </summary>
        bool m_opened;

        public string RequiredItem = "";
        public bool RequiresItem;


        public Door(XmlNode node) : base(node)
        {
            foreach (XmlAttribute att in node.Attributes)
            {
                switch (att.Name)
                {
                    case "RequiredItem":
                        // "None" is the XML value meaning no item is needed; any other value is
                        // stored as the required item name.
                        if (att.Value != "None")
                        {
                            RequiredItem = att.Value;
                            RequiresItem = true;
                        }
                        break;

                    case "State":
                        if (att.Value == "Opened")
                            m_opened = true;
                        else if (att.Value == "Closed")
                            m_opened = false;
                        break;
                }
            }

            // The hit box covers the door's full size from its local origin.
            HitBox = new HitBox(Microsoft.Xna.Framework.Vector2.Zero, Size);
            HitBoxEnabled = true;
            if (m_opened)
            {
                HitBoxEnabled = false;
                Sprite.ChangeAnimation("OPEN", false);
            }
            else
            {
                HitBoxEnabled = true;
                Sprite.ChangeAnimation("BASE", false);
            }

            m_emitterKeycardConfirm = new SoundEmitter("Main", "KeycardDoorConfirm", true);
            AddChild(m_emitterKeycardConfirm);

            m_emitterOpen = new SoundEmitter("Main", "DoorOpen", true);
            AddChild(m_emitterOpen);

            m_emitterClose = new SoundEmitter("Main", "DoorClose", true);
            AddChild(m_emitterClose);
        }

        /// <summary>
        /// Flips the state. Closing turns collision back on and plays the "CLOSE" animation with
        /// the close sound. Opening turns collision off and plays the keycard sound if an item is
        /// required, or the plain open sound if not. The item itself is not checked here.
        /// </summary>
        public override void Trigger()
        {
            if (m_opened)
            {
                HitBoxEnabled = true;
                m_opened = false;
                Sprite.ChangeAnimation("CLOSE", false);
                m_emitterClose.Play(false, true);
            }
            else
            {
                HitBoxEnabled = false;
                m_opened = true;
                Sprite.ChangeAnimation("OPEN", false);
                if (RequiresItem)
                    m_emitterKeycardConfirm.Play(false, true);
                else
                    m_emitterOpen.Play(false, true);
            }
        }
    }
}
