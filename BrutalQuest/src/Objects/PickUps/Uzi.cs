using System;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using XNaN.Graphics;
using BrutalQuest.Objects.Weapons;
using XNaN;

namespace BrutalQuest.Objects.PickUps
{
    /// <summary>
    /// Gives a pair of Uzis to a character that has none. A character who already owns the Uzi gets
    /// nothing, not even ammo, and the pickup stays uncollected.
    /// </summary>
    public class Uzi : PickUp
    {
        #region Variables
        /// <summary>
        /// Ammo of the uzi to load with.
        /// </summary>
        private int m_ammo = -1;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new object.
        /// </summary>
        public Uzi()
        {
            Initialize();
        }

        /// <summary>
        /// Constructs a new object from toCopy.
        /// </summary>
        /// <param name="toCopy">Object to copy from.</param>
        public Uzi(Uzi toCopy)
            : base(toCopy)
        {
            // Only m_ammo is copied here. Initialize is not run, so the sprite and size come from
            // base(toCopy).
            m_ammo = toCopy.m_ammo;
        }

        /// <summary>
        /// Constructs a new object using a specified xml node.
        /// </summary>
        /// <param name="node">Xml node to load from.</param>
        public Uzi(XmlNode node)
            : base(node)
        {
            // Correct a few properties
            Place(0, this.Position, null);

            // Initializes
            Initialize();
        }

        /// <summary>
        /// Constructs a new object using various parameters.
        /// </summary>
        /// <param name="position">Position to place.</param>
        /// <param name="ammo">Ammo to place.</param>
        public Uzi(Vector2 position, int ammo)
        {
            // Set before Place and Initialize. The XmlNode constructor never sets it, so it stays
            // -1 and is passed unchanged to Weapons.Uzi.
            m_ammo = ammo;
            Place(0, position, null);
            Initialize();
        }

        /// <summary>
        /// Initializes the object.
        /// </summary>
        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("UziPickup");
            Sprite.ChangeAnimation("BASE", true);
            this.Size = new Vector2(.8f, .8f);
        }
        #endregion

        #region Collections
        /// <summary>
        /// Is called when the object is collected.
        /// </summary>
        /// <param name="character">Character collecting object.</param>
        public override void Collect(Character character)
        {
            if (!character.HasWeapon(WeaponType.Uzi))
            {
                // A return of -1 skips both adding the weapon and collecting the pickup.
                int id = character.GetWeaponChangeId();
                if (id != -1) // If there is a none firing weapon on the character
                {
                    character.AddWeapon(id, new Weapons.Uzi(m_ammo));
                    character.OwnerPlayer.AddGUIText("You got a pair of Uzis");
                    base.Collect(character);
                }
            }
        }
        #endregion
    }
}
