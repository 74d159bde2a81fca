/*
 * Pickup that adds five slugs to a character's railgun. The default and XML constructors set the
 * sprite and size through Initialize; copies rely on the base copy constructor. Place in the XML
 * constructor keeps the parsed position with id 0 and no map.
 */
using Microsoft.Xna.Framework;
using System.Xml;
using XNaN;
using XNaN.Objects;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoRailgun5 : PickUp
    {
        public AmmoRailgun5()
            : base()
        {
            Initialize();
        }

        public AmmoRailgun5(AmmoRailgun5 toCopy)
            : base(toCopy)
        {
        }

        public AmmoRailgun5(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoRailgun5");
            Sprite.ChangeAnimation("BASE", false);

            Size = new Vector2(0.5f, 0.25f);
        }

        /// <summary>
        /// The pickup is consumed only when the character holds a railgun; otherwise it stays and
        /// is retried while in range.
        /// </summary>
        public override void Collect(Character character)
        {
            Weapons.Railgun weapon = null;

            if (character.HasWeapon(WeaponType.Railgun))
                if ((weapon = character.GetWeapon(WeaponType.Railgun) as Weapons.Railgun) != null)
                {
                    weapon.AddAmmo(5);

                    character.OwnerPlayer.AddGUIText("You got 5 Railgun Slugs");

                    base.Collect(character);
                }
        }
    }
}
