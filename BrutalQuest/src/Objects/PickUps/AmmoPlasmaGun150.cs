/*
 * A pickup that gives 150 ammo to a character's plasma gun. It can be created directly, copied
 * from another instance or loaded from a level XML node. Collect adds the ammo, shows a message
 * and hands off to the base class only if the character already has a plasma gun.
 */
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using XNaN;
using System.Xml;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoPlasmaGun150 : PickUp
    {
        public AmmoPlasmaGun150()
        {
            Initialize();
        }

        /// <summary>
        /// Calls only the base copy constructor and does not call Initialize.
        /// </summary>
        public AmmoPlasmaGun150(AmmoPlasmaGun150 toCopy)
            : base(toCopy)
        { }

        public AmmoPlasmaGun150(XmlNode node)
            : base(node)
        {
            // The XML constructor places the object at the position read by the base constructor,
            // then sets its sprite and size.
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoPlasmaGun150");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.75f, 0.375f);
        }

        /// <summary>
        /// If the character has no plasma gun, base.Collect is not called and the pickup's own
        /// state is left unchanged.
        /// </summary>
        public override void Collect(Character character)
        {
            Weapons.PlasmaGun plasmaGun = null;
            if (character.HasWeapon(Weapons.WeaponType.PlasmaGun))
            {
                if ((plasmaGun = (Weapons.PlasmaGun)character.GetWeapon(Weapons.WeaponType.PlasmaGun)) != null)
                {
                    plasmaGun.AddAmmo(150);
                    character.OwnerPlayer.AddGUIText("You got 150 dl Plasma");
                    base.Collect(character);
                }
            }
        }
    }
}
