/*
 * Rocket counterpart of the plasma ammo pickup. Collecting it adds 5 rockets and shows a GUI
 * message, but only for a character that already holds a RocketLauncher; for anyone else Collect
 * does nothing.
 */
using System.Xml;
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using XNaN;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoRocketLauncher5 : PickUp
    {
        public AmmoRocketLauncher5()
        {
            Initialize();
        }

        public AmmoRocketLauncher5(AmmoRocketLauncher5 toCopy) : base(toCopy)
        {
        }

        public AmmoRocketLauncher5(XmlNode node) : base(node)
        {
            // Place runs before Initialize, so the sprite and the 0.5 size are set after
            // positioning.
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoRocketLauncher5");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.5f, 0.5f);
        }

        public override void Collect(Character character)
        {
            Weapons.RocketLauncher weapon = null;
            if (character.HasWeapon(WeaponType.RocketLauncher))
            {
                if ((weapon = (Weapons.RocketLauncher) character.GetWeapon(WeaponType.RocketLauncher)) != null)
                {
                    weapon.AddAmmo(5);
                    character.OwnerPlayer.AddGUIText("You got 5 Rockets");
                    // Reached only after the ammo was added and the message shown.
                    base.Collect(character);
                }
            }
        }
    }
}
