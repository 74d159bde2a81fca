/*
 * A pickup hands a character a rocket launcher weapon that carries the stored ammo count, as long
 * as the character lacks one and has a slot for it. It can come from XML or be spawned at a
 * position with a given ammo count.
 */
using System.Xml;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects.Sound;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.PickUps
{
    public class RocketLauncher : PickUp
    {
        /// <summary>
        /// Stays -1 unless it is set by the position and ammo constructor or copied; it is passed
        /// unchanged to the weapon's constructor.
        /// </summary>
        private int m_ammo = -1;

        public RocketLauncher()
        {
            Initialize();
        }
        
        public RocketLauncher(RocketLauncher toCopy)
            : base(toCopy)
        {
            m_ammo = toCopy.m_ammo;
        }
        
        public RocketLauncher(XmlNode node)
            : base(node)
        {
            Place(0, Position, null);
            Initialize();
        }

        public RocketLauncher(Vector2 position, int ammo)
        {
            m_ammo = ammo;
            Place(0, position, null);
            Initialize();
        }

        private void Initialize()
        {
            Sprite = Manager.Sprite.GetSpriteCopy("RocketLauncherPickup");
            Sprite.ChangeAnimation("BASE", true);
            Size = new Vector2(0.7f, 0.7f);
        }

        public override void Collect(Character character)
        {
            // A character who already owns a rocket launcher leaves the pickup untouched.
            if (character.HasWeapon(WeaponType.RocketLauncher))
                return;
            int id = character.GetWeaponChangeId();
            // An id of -1 means no slot is available, so the pickup stays in the world.
            if (id != -1)
            {
                character.AddWeapon(id, new BrutalQuest.Objects.Weapons.RocketLauncher(m_ammo));
                character.OwnerPlayer.AddGUIText("You got the Rocket Launcher");

                base.Collect(character);
            }
        }
    }
}
