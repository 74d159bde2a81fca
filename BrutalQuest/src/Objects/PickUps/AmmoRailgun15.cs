/*
 * Pickup that gives a character 15 railgun slugs, but only if they already carry a railgun. The
 * default and XML constructors load its sprite and size through Initialize, while the copy
 * constructor leaves that setup to the base copy.
 */
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Managers;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoRailgun15 : PickUp
    {
        public AmmoRailgun15()
        {
            Initialize();
        }

        public AmmoRailgun15(AmmoRailgun15 toCopy)
            : base(toCopy)
        {
        }

        public AmmoRailgun15(System.Xml.XmlNode node)
            : base(node)
        {
            // Places the pickup at the position read from the node before its sprite is set up.
            Place(0, Position, null);
            Initialize();
        }

        void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoRailgun15");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.75f, 0.355f);
        }

        /// <summary>
        /// A character without a railgun, or whose GetWeapon returns null, gets nothing and
        /// base.Collect is not called.
        /// </summary>
        public override void Collect(Character character)
        {
            Weapons.Railgun railgun = null;

            if (character.HasWeapon(WeaponType.Railgun))
            {
                railgun = (Weapons.Railgun)character.GetWeapon(WeaponType.Railgun);

                if (railgun != null)
                {
                    railgun.AddAmmo(15);
                    character.OwnerPlayer.AddGUIText("You got 15 Railgun Slugs");
                    base.Collect(character);
                }
            }
        }
    }
}
