/*
 * A pickup worth 25 Uzi rounds: it shows the "AmmoUzi25" sprite at a size of 0.4 by 0.2. When
 * collected, it adds the rounds to the collector's Uzi and tells the owning player.
 */
using XNaN.Objects;
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using XNaN;

namespace BrutalQuest.Objects.PickUps
{
    public class AmmoUzi25 : PickUp
    {
        public AmmoUzi25()
        {
            Initialize();
        }

        public AmmoUzi25(AmmoUzi25 toCopy)
            : base(toCopy)
        {

        }

        public AmmoUzi25(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoUzi25");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.4f, 0.2f);
        }

        public override void Collect(Objects.Character character)
        {
            Weapons.Uzi uzi = null;

            // A character without an Uzi gets nothing and base.Collect is not reached, so the
            // pickup stays where it is.
            if (character.HasWeapon(WeaponType.Uzi))
                if ((uzi = (Weapons.Uzi)character.GetWeapon(WeaponType.Uzi)) != null)
                {
                    uzi.AddAmmo(25);
                    character.OwnerPlayer.AddGUIText("You got 25 Uzi Rounds");
                    base.Collect(character);
                }
        }
    }
}
