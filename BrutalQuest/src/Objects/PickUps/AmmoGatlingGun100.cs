/*
 * Pickup that adds 100 rounds to a character's gatling gun. The default and XML constructors load
 * the sprite and set the size through Initialize; the copy constructor leaves that to the base
 * copy. The XML constructor's Place call keeps the parsed position, sets id 0 and adds nothing to
 * a map.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using XNaN;
using XNaN.Objects;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoGatlingGun100 : PickUp
    {
        public AmmoGatlingGun100()
            : base()
        {
            Initialize();
        }

        public AmmoGatlingGun100(AmmoGatlingGun100 toCopy)
            : base(toCopy)
        {
        }

        public AmmoGatlingGun100(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoGatlingGun100");
            Sprite.ChangeAnimation("BASE", false);

            Size = new Vector2(0.6f, 0.3f);
        }

        /// <summary>
        /// Characters without a gatling gun get nothing and the pickup stays, so PickUp.Update
        /// calls this again on each frame they remain in range.
        /// </summary>
        public override void Collect(Character character)
        {
            Weapons.GatlingGun weapon = null;

            if (character.HasWeapon(WeaponType.GatlingGun))
                if ((weapon = character.GetWeapon(WeaponType.GatlingGun) as Weapons.GatlingGun) != null)
                {
                    weapon.AddAmmo(100);

                    character.OwnerPlayer.AddGUIText("You got 100 Gatling Gun Rounds");

                    base.Collect(character);
                }
        }
    }
}
