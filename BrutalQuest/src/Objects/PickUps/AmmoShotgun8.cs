/*
 * A pickup gives eight shells to a character who already has a shotgun and shows a message.
 * Without a shotgun the pickup is left where it is.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects.Sound;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoShotgun8 : PickUp
    {
        public AmmoShotgun8()
        {
            Initialize();
        }
        
        public AmmoShotgun8(AmmoShotgun8 toCopy)
            : base(toCopy)
        {

        }
        
        public AmmoShotgun8(XmlNode node)
            : base(node)
        {
            // Uses the Position read by base(node), so it must follow the base constructor.
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoShotgun8");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.3f, 0.3f);
        }

        public override void Collect(Character character)
        {
            BrutalQuest.Objects.Weapons.Shotgun shotgun = null;
            // The weapon is stored inside the condition and must be non-null; a weapon of another
            // type in that slot makes the cast throw.
            if (character.HasWeapon(WeaponType.Shotgun) && (shotgun = (BrutalQuest.Objects.Weapons.Shotgun)character.GetWeapon(WeaponType.Shotgun)) != null)
            {
                shotgun.AddAmmo(8);
                character.OwnerPlayer.AddGUIText("You got 8 Shotgun Shells");

                // Reached only after ammo is granted, so the pickup is consumed only when the
                // shells were actually given.
                base.Collect(character);
            }
        }
    }
}
