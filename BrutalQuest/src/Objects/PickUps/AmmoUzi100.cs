using XNaN;
using System;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using XNaN.Graphics;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    /// <summary>
    /// Adds 100 rounds to an Uzi the character owns. If the character lacks the Uzi, or the lookup
    /// returns null, Collect ends without base.Collect and the pickup stays uncollected.
    /// </summary>
    public class AmmoUzi100 : PickUp
    {
        #region Constructors
        /// <summary>
        /// Constructs a new object.
        /// </summary>
        public AmmoUzi100()
        {
            Initialize();
        }

        /// <summary>
        /// Constructs a new object from toCopy.
        /// </summary>
        /// <param name="toCopy">Object to copy from.</param>
        public AmmoUzi100(AmmoUzi100 toCopy)
            : base(toCopy)
        {
        }

        /// <summary>
        /// Constructs a new object using a specified xml node.
        /// </summary>
        /// <param name="node">Xml node to load from.</param>
        public AmmoUzi100(XmlNode node)
            : base(node)
        {
            // Correct a few properties
            Place(0, this.Position, null);

            // Initializes
            Initialize();
        }

        /// <summary>
        /// Initializes the object.
        /// </summary>
        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("AmmoUzi100");
            Sprite.ChangeAnimation("BASE", false);
            this.Size = new Vector2(.6f, .3f);
        }
        #endregion

        #region Collections
        /// <summary>
        /// Is called when the object is collected.
        /// </summary>
        /// <param name="character">Character collecting object.</param>
        public override void Collect(Character character)
        {
            Weapons.Uzi uzi = null;

            // Ownership is checked first, so GetWeapon is only asked for a type the character has.
            if (character.HasWeapon(WeaponType.Uzi))
            {
                // A direct cast throws for a weapon of another class. The null check covers only a
                // null return.
                uzi = (Weapons.Uzi)character.GetWeapon(WeaponType.Uzi);
                if (uzi != null) // If the weapon was found
                {
                    uzi.AddAmmo(100);
                    character.OwnerPlayer.AddGUIText("You got 100 Uzi Rounds");
                    base.Collect(character);
                }
            }
        }
        #endregion
    }
}
