/*
 * Pickup that gives 50 plasma ammo, but only to a character already carrying a PlasmaGun. It can
 * be built directly or from an XmlNode. Collect finishes only when that weapon is found; otherwise
 * nothing happens and the pickup stays where it is.
 */
using System.Xml;
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using XNaN;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoPlasmaGun50 : PickUp
    {
        public AmmoPlasmaGun50()
        {
            Initialize();
        }

        /// <summary>
        /// Unlike the other two constructors, this one does not call Initialize.
        /// </summary>
        public AmmoPlasmaGun50(AmmoPlasmaGun50 toCopy) : base(toCopy)
        {
        }

        public AmmoPlasmaGun50(XmlNode node) : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoPlasmaGun50");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.4f, 0.4f);
        }

        public override void Collect(Character character)
        {
            Weapons.PlasmaGun weapon = null;
            // Both the HasWeapon check and a non-null GetWeapon result are required before the
            // ammo is added and base.Collect runs.
            if (character.HasWeapon(WeaponType.PlasmaGun))
            {
                if ((weapon = (Weapons.PlasmaGun) character.GetWeapon(WeaponType.PlasmaGun)) != null)
                {
                    weapon.AddAmmo(50);
                    character.OwnerPlayer.AddGUIText("You got 50 dl Plasma");
                    base.Collect(character);
                }
            }
        }
    }
}
