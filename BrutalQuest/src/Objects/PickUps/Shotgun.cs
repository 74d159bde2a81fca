/*
 * A pickup that gives the Shotgun weapon to a character that lacks one in slots 0 to 3. It only
 * works while the character has held a weapon change on some slot for over 0.6 seconds. The new
 * weapon goes into that slot, and AddWeapon drops whatever was there.
 */
using System.Xml;

using Microsoft.Xna.Framework;

using XNaN;
using XNaN.Objects.Sound;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    public class Shotgun : PickUp
    {
        /// <summary>
        /// Ammo passed to the new weapon. It stays -1 unless the copy or position constructor sets
        /// it.
        /// </summary>
        private int m_ammo = -1;

        public Shotgun()
            : base()
        {
            Initialize();
        }

        public Shotgun(Shotgun toCopy)
            : base(toCopy)
        {
            m_ammo = toCopy.m_ammo;
        }

        public Shotgun(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);

            Initialize();
        }

        /// <summary>
        /// Builds a pickup at a given position with a given amount of ammo.
        /// </summary>
        public Shotgun(Vector2 position, int ammo)
            : base()
        {
            m_ammo = ammo;
            Place(0, position, null);

            Initialize();
        }

        private void Initialize()
        {
            this.Sprite = Manager.Sprite.GetSpriteCopy("ShotgunPickup");
            this.Sprite.ChangeAnimation("BASE", true);
            this.Size = new Vector2(0.7f, 0.7f);
        }

        public override void Collect(Character character)
        {
            if (!character.HasWeapon(WeaponType.Shotgun))
            {
                // -1 means no change has been held long enough, so the pickup stays uncollected.
                int nr = character.GetWeaponChangeId();

                if (nr != -1)
                {
                    character.AddWeapon(nr, new Weapons.Shotgun(m_ammo));
                    character.OwnerPlayer.AddGUIText("You got the Shotgun");

                    base.Collect(character);
                }
            }
        }
    }
}
