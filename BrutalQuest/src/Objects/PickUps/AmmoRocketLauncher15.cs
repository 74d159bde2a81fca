/*
 * A rocket pick-up. When a character that already holds a rocket launcher collects it, it adds 15
 * rockets, shows a message and passes on to the base Collect. Without a launcher, Collect does
 * nothing.
 */
using XNaN;
using XNaN.Objects.Collision;
using BrutalQuest.Objects.Weapons;

using Microsoft.Xna.Framework;
using System.Xml;

namespace BrutalQuest.Objects.PickUps
{
	public class AmmoRocketLauncher15 : PickUp
	{
		public AmmoRocketLauncher15()
		{
			Initialize();
		}

		public AmmoRocketLauncher15(AmmoRocketLauncher15 toCopy)
			: base(toCopy)
		{
		}

		// Construct a new pick-up from a XmlNode
		public AmmoRocketLauncher15(XmlNode node)
			: base(node)
		{
			// Places the pick-up at its current Position, then sets up the sprite and size.
			Place(0, Position, null);

			Initialize();
		}

		private void Initialize()
		{
			Sprite = Manager.Sprite.GetSpriteCopy("AmmoRocketLauncher15");
			Sprite.ChangeAnimation("BASE", false);

			Size = new Vector2(1.0f, 0.5f);
		}

		public override void Collect(Character character)
		{
			Weapons.RocketLauncher launcher = null;

			// Both the ownership check and a non-null launcher are needed. Otherwise no ammo is
			// added and base.Collect is skipped.
			if (character.HasWeapon(WeaponType.RocketLauncher))
			{
				launcher = (Weapons.RocketLauncher)character.GetWeapon(WeaponType.RocketLauncher);

				if (launcher != null)
				{
					launcher.AddAmmo(15);
					character.OwnerPlayer.AddGUIText("You got 15 Rockets");
					base.Collect(character);
				}
			}
		}
	}
}
