/*
 * A pickup that puts 50 ammo into the character's Tesla rifle and shows a message. The item is
 * collected through base.Collect only when the character has that rifle; otherwise Collect does
 * nothing. The default and XML constructors load the sprite copy and set the size through
 * Initialize. The XML constructor calls Place first with the position the base constructor read.
 */
using XNaN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNaN.Graphics;
using XNaN.Objects;
using System.Xml;
using BrutalQuest.Objects;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoTeslaRifle50 : PickUp
    {
        public AmmoTeslaRifle50()
        {
            Initialize();
        }

        public AmmoTeslaRifle50(AmmoTeslaRifle50 toCopy)
            : base(toCopy)
        {
        }

        public AmmoTeslaRifle50(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            // GetSpriteCopy gives each pickup its own sprite, so changing this pickup's animation
            // state does not touch the shared definition.
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoTeslaRifle50");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.3f, 0.15f);
        }

        public override void Collect(Character character)
        {
            Weapons.TeslaRifle rifle = null;

            // The pickup is guarded twice, by HasWeapon and by the null check. The cast throws if
            // the stored weapon is not a TeslaRifle.
            if (character.HasWeapon(WeaponType.TeslaRifle))
            {
                rifle = (Weapons.TeslaRifle)character.GetWeapon(WeaponType.TeslaRifle);

                if (rifle != null)
                {
                    rifle.AddAmmo(50);

                    character.OwnerPlayer.AddGUIText("You got 50 MJ Tesla Energy");

                    // Call the base method
                    base.Collect(character);
                }
            }
        }
    }
}
