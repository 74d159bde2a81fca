/*
 * A shotgun-shell pick-up that adds 25 shells to a character already holding a shotgun, shows a
 * message and then calls the base Collect. Characters without a shotgun get nothing.
 */
using XNaN;
using XNaN.Objects.Collision;
using BrutalQuest.Objects.Weapons;

using Microsoft.Xna.Framework;
using System.Xml;

namespace BrutalQuest.Objects.PickUps
{
	public class AmmoShotgun25 : PickUp
	{
		public AmmoShotgun25()
		{
			Initialize();
		}

		public AmmoShotgun25(AmmoShotgun25 toCopy)
			: base(toCopy)
		{
		}

		// Construct a new pick-up from a XmlNode
		public AmmoShotgun25(XmlNode node)
			: base(node)
		{
			// Places the pick-up at its current Position before the sprite and size are set.
			Place(0, Position, null);

			Initialize();
		}

		private void Initialize()
		{
			Sprite = Manager.Sprite.GetSpriteCopy("AmmoShotgun25");
			Sprite.ChangeAnimation("BASE", false);

			Size = new Vector2(0.6f, 0.6f);
		}

		public override void Collect(Character character)
		{
			Weapons.Shotgun shotgun = null;

			// Shells are only given when the character has a shotgun and GetWeapon returns it. In
			// every other case base.Collect is skipped.
			if (character.HasWeapon(WeaponType.Shotgun))
			{
				shotgun = (Weapons.Shotgun)character.GetWeapon(WeaponType.Shotgun);

				if (shotgun != null)
				{
					shotgun.AddAmmo(25);
					character.OwnerPlayer.AddGUIText("You got 25 Shotgun Shells");
					base.Collect(character);
				}
			}
		}
	}
}
