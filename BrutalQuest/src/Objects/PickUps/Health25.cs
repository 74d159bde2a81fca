/*
 * A pickup always gives 25 health and a message when collected. It is sized 0.5 by 0.5 and placed
 * at its XML position.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects.PickUps
{
    public class Health25 : PickUp
    {
        public Health25()
        {
            Initialize();
        }
        
        public Health25(Health25 toCopy)
            : base(toCopy)
        {

        }
        
        public Health25(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("Health25");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.5f, 0.5f);
        }

        public override void Collect(Character character)
        {
            // No condition applies, so a character at full health still consumes this pickup; any
            // cap is left to GiveHealth.
            character.GiveHealth(25);
            character.OwnerPlayer.AddGUIText("You got 25 Health");

            base.Collect(character);
        }
    }
}
