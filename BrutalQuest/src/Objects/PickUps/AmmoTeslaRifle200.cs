/*
 * A pickup that adds 200 ammo to a TeslaRifle the character already holds in slots 0 to 3. Without
 * one, Collect does nothing and the pickup stays in place.
 */
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using XNaN;
using XNaN.Objects.Sound;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoTeslaRifle200 : PickUp
    {
        public AmmoTeslaRifle200()
            : base()
        {
            Initialize();
        }

        public AmmoTeslaRifle200(AmmoTeslaRifle200 toCopy)
            : base(toCopy)
        {
        }

        /// <summary>
        /// The base constructor reads the node. The pickup is then placed at the position that
        /// reading produced.
        /// </summary>
        public AmmoTeslaRifle200(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);

            Initialize();
        }

        private void Initialize()
        {
            this.Sprite = Manager.Sprite.GetSpriteCopy("AmmoTeslaRifle200");
            this.Sprite.ChangeAnimation("BASE", false);
            this.Size = new Vector2(0.6f, 0.3f);
        }

        /// <summary>
        /// base.Collect is reached only after ammo was actually added, so a character without the
        /// rifle cannot use up the pickup.
        /// </summary>
        public override void Collect(Character character)
        {
            Weapons.TeslaRifle rifle;

            if (character.HasWeapon(WeaponType.TeslaRifle))
            {
                rifle = character.GetWeapon(WeaponType.TeslaRifle) as Weapons.TeslaRifle;

                if (rifle != null)
                {
                    rifle.AddAmmo(200);
                    character.OwnerPlayer.AddGUIText("You got 200 MJ Tesla Energy");

                    base.Collect(character);
                }
            }
        }
    }
}
