/*
 * Defines a map pickup that gives a character a Tesla Rifle weapon built with m_ammo. The default,
 * XML and position constructors set the sprite and a 0.7 size through Initialize. Collect adds the
 * weapon only when the character has no Tesla Rifle and GetWeaponChangeId returns a slot other
 * than -1. base.Collect runs only in that case, so otherwise the pickup stays on the map.
 */
using XNaN;
using XNaN.Objects;
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using System.Xml;

namespace BrutalQuest.Objects.PickUps
{
    public class TeslaRifle : PickUp
    {
        /// <summary>
        /// Starts at -1 unless the position or copy constructor sets it, and is handed unchanged to
        /// the new weapon.
        /// </summary>
        private int m_ammo = -1;

        public TeslaRifle()
        {
            Initialize();
        }

        public TeslaRifle(TeslaRifle toCopy)
            : base(toCopy)
        {
            m_ammo = toCopy.m_ammo;
        }

        public TeslaRifle(XmlNode node)
            : base(node)
        {
            // Places the object at the Position that the base XML constructor set.
            this.Place(0, Position, null);
            Initialize();
        }

        public TeslaRifle(Vector2 position, int ammo)
        {
            m_ammo = ammo;
            this.Place(0, position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("TeslaRiflePickup");
            Sprite.ChangeAnimation("BASE", true);
            this.Size = new Vector2(0.7f, 0.7f);
        }

        public override void Collect(Character character)
        {
            if (!character.HasWeapon(WeaponType.TeslaRifle))
            {
                int id = character.GetWeaponChangeId();
                if (id != -1)
                {
                    character.AddWeapon(id, new Weapons.TeslaRifle(m_ammo));
                    character.OwnerPlayer.AddGUIText("You got the Tesla Rifle");
                    base.Collect(character);
                }
            }
        }
    }
}
