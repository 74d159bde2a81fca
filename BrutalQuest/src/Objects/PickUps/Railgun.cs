/*
 * Defines a map pickup that gives a character a Railgun weapon built with m_ammo. The default, XML
 * and position constructors set the sprite and size through Initialize. Collect hands over the
 * weapon only if the character has no Railgun and GetWeaponChangeId returns a slot other than -1.
 * Only then does it announce the weapon and call base.Collect; otherwise the pickup is left in
 * place.
 */
using XNaN;
using XNaN.Objects;
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using System.Xml;

namespace BrutalQuest.Objects.PickUps
{
    public class Railgun : PickUp
    {
        /// <summary>
        /// Starts at -1 unless the position constructor or the copy constructor sets it, and is
        /// passed unchanged to the new weapon.
        /// </summary>
        private int m_ammo = -1;

        public Railgun()
        {
            Initialize();
        }

        public Railgun(Railgun toCopy)
            : base(toCopy)
        {
            m_ammo = toCopy.m_ammo;
        }

        public Railgun(XmlNode node)
            : base(node)
        {
            // Places the object at the Position that the base XML constructor set.
            this.Place(0, Position, null);
            Initialize();
        }

        public Railgun(Vector2 position, int ammo)
        {
            m_ammo = ammo;
            this.Place(0, position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("RailgunPickup");
            Sprite.ChangeAnimation("BASE", true);
            this.Size = new Vector2(0.8f, 0.8f);
        }

        public override void Collect(Character character)
        {
            if (!character.HasWeapon(WeaponType.Railgun))
            {
                int id = character.GetWeaponChangeId();
                if (id != -1)
                {
                    character.AddWeapon(id, new Weapons.Railgun(m_ammo));
                    character.OwnerPlayer.AddGUIText("You got the Railgun");
                    base.Collect(character);
                }
            }
        }
    }
}
