/*
 * A pickup that gives a character the plasma gun, passing along a stored ammo amount. Level XML
 * and the default constructor leave that amount at -1. The position-and-ammo constructor sets it,
 * and the copy constructor copies it. Collect succeeds only if the character lacks the weapon and
 * GetWeaponChangeId returns a slot.
 */
using XNaN;
using Microsoft.Xna.Framework;
using System.Xml;

namespace BrutalQuest.Objects.PickUps
{
    public class PlasmaGun : PickUp
    {
        /// <summary>
        /// Handed unchanged to the Weapons.PlasmaGun constructor on collect; -1 is the value used
        /// when no amount is given.
        /// </summary>
        int m_ammo = -1;

        public PlasmaGun()
        {
            Initialize();
        }

        public PlasmaGun(PlasmaGun toCopy)
            : base(toCopy)
        {
            m_ammo = toCopy.m_ammo;
        }

        /// <summary>
        /// Just a standart node loaded in. Has no attached bullets (standart)
        /// </summary>
        public PlasmaGun(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        /// <summary>
        /// Lets code create the pickup at a given point carrying a specific ammo count; it does not
        /// call a base constructor that takes a node.
        /// </summary>
        public PlasmaGun(Vector2 position, int ammo)
        {
            m_ammo = ammo;

            Place(0, position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("PlasmaGunPickup");
            Sprite.ChangeAnimation("BASE", true);
            Size = new Vector2(0.7f, 0.7f);
        }
        /// <summary>
        /// If the character already owns a plasma gun, or GetWeaponChangeId returns -1, nothing
        /// happens and base.Collect is not called.
        /// </summary>
        public override void Collect(Character character)
        {
            if (!character.HasWeapon(Weapons.WeaponType.PlasmaGun))
            {
                var id = character.GetWeaponChangeId();
                if (id != -1)
                {
                    character.AddWeapon(id, new Weapons.PlasmaGun(m_ammo));
                    character.OwnerPlayer.AddGUIText("You got the Plasma Gun");
                    base.Collect(character);
                }
            }
        }
    }
}
