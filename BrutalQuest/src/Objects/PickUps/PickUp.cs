/*
 * Base for collectible sprites drawn at depth 0.8. Each update scans the map's updated characters
 * and passes the first one within ProximityRange to Collect. Subclasses override Collect and call
 * the base version once the item is used. The base version plays a pickup cue and disposes the
 * object.
 */
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using XNaN;
using XNaN.Objects;
using BrutalQuest.Scenes;

namespace BrutalQuest.Objects.PickUps
{
    public class PickUp : SpriteObject
    {
        int m_id;
        public float ProximityRange = 0.5f;

        public PickUp()
        {
            Depth = 0.8f;
        }

        public PickUp(PickUp toCopy)
            : base(toCopy)
        {
            Depth = 0.8f;
        }

        public PickUp(XmlNode node)
            : base(node)
        {
            Depth = 0.8f;
        }

        /// <summary>
        /// A null map only sets the id and position without attaching the pickup to any scene.
        /// </summary>
        public virtual void Place(int id, Vector2 position, Map map)
        {
            m_id = id;
            Position = position;

            if (map != null)
                map.Root.AddChild(this);
        }

        public virtual void Collect(Character character)
        {
            // Health25 and Health50 play the health cue; every other pickup plays the weapon cue.
            if (this is Health25 || this is Health50)
                Manager.Sound.PlayCue("Main", "HealthPickup");
            else
                Manager.Sound.PlayCue("Main", "WeaponSwitch");

            Dispose();
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            for (int i = 0; i < ((Map)Scene).Characters.Count; i++)
                if (((Map)Scene).Characters[i].IsUpdated)
                {
                    // Distances are compared squared; the default range of 0.5 means within half a
                    // unit.
                    if ((((Map)Scene).Characters[i].GlobalPosition - GlobalPosition).LengthSquared() < ProximityRange * ProximityRange)
                    {
                        Collect(((Map)Scene).Characters[i]);
                        // Collect may dispose this pickup, so the scan stops after the first
                        // collector.
                        return;
                    }
                }
        }
    }
}
