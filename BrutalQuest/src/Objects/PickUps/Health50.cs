/*
 * A pickup that gives the collecting character 50 health and shows a message. It can be created
 * directly, copied from another instance or loaded from a level XML node.
 */
using Microsoft.Xna.Framework;
using XNaN;
using System.Xml;

namespace BrutalQuest.Objects.PickUps
{
    public class Health50 : PickUp
    {
        public Health50()
        {
            Initialize();
        }

        public Health50(Health50 toCopy)
            : base(toCopy)
        { }

        public Health50(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("Health50");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.65f, 0.65f);
        }

        /// <summary>
        /// Has no precondition, so a character that walks over it always collects it and
        /// base.Collect is always called.
        /// </summary>
        public override void Collect(Character character)
        {
            character.GiveHealth(50);

            character.OwnerPlayer.AddGUIText("You got 50 Health");
            base.Collect(character);
        }
    }
}
