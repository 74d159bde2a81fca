/*
 * A pickup adds 250 rounds to a character's existing gatling gun and shows a message. It is only
 * consumed when the character already carries that weapon; otherwise it stays in place.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects.Sound;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoGatlingGun250 : PickUp
    {
        public AmmoGatlingGun250()
        {
            Initialize();
        }
        
        public AmmoGatlingGun250(AmmoGatlingGun250 toCopy)
            : base(toCopy)
        {

        }
        
        public AmmoGatlingGun250(XmlNode node)
            : base(node)
        {
            // Position comes from the XML loaded by the base constructor, so placing has to come
            // after base(node).
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoGatlingGun250");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(1f, 0.5f);
        }

        public override void Collect(Character character)
        {
            BrutalQuest.Objects.Weapons.GatlingGun gatlingGun = null;
            // Both conditions must hold before any ammo is given. The assignment inside the
            // condition stores the weapon, and the cast throws InvalidCastException if the slot
            // holds another type.
            if (character.HasWeapon(WeaponType.GatlingGun) && (gatlingGun = (BrutalQuest.Objects.Weapons.GatlingGun)character.GetWeapon(WeaponType.GatlingGun)) != null)
            {
                gatlingGun.AddAmmo(250);
                character.OwnerPlayer.AddGUIText("You got 250 Gatling Gun Rounds");

                // Only reached after the ammo is added, so a character without the gun leaves the
                // pickup in place.
                base.Collect(character);
            }
        }
    }
}
