/*
 * Defines a map pickup that gives a character the Gatling gun weapon with the ammo count stored in
 * m_ammo. The default, XML and position constructors load the pickup sprite and size through
 * Initialize. Collect adds the weapon only when the character does not already own one and
 * GetWeaponChangeId returns a slot other than -1. base.Collect is reached only in that case, so
 * otherwise the pickup stays where it is.
 */
using System.Xml;
using XNaN;
using XNaN.Objects;
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;

namespace BrutalQuest.Objects.PickUps
{
    public class GatlingGun : PickUp
    {
        /// <summary>
        /// Passed to the new weapon; it is only set by the position constructor and copied by the
        /// copy constructor, otherwise it stays 0.
        /// </summary>
        private int m_ammo;

        public GatlingGun()
        {
            Initialize();
        }

        public GatlingGun(GatlingGun toCopy)
            : base(toCopy)
        {
            m_ammo = toCopy.m_ammo;
        }

        public GatlingGun(XmlNode node)
            : base(node)
        {
            // Places the object at the Position that the base XML constructor set.
            this.Place(0, Position, null);
            Initialize();
        }

        public GatlingGun(Vector2 position, int ammo)
        {
            m_ammo = ammo;
            this.Place(0, position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("GatlingGunPickup");
            Sprite.ChangeAnimation("BASE", true);
            this.Size = new Vector2(0.8f, 0.8f);
        }

        public override void Collect(Character character)
        {
            if (!character.HasWeapon(WeaponType.GatlingGun))
            {
                int id = character.GetWeaponChangeId();
                if (id != -1)
                {
                    character.AddWeapon(id, new Weapons.GatlingGun(m_ammo));
                    character.OwnerPlayer.AddGUIText("You got the Gatling Gun");
                    base.Collect(character);
                }
            }
        }
    }
}
