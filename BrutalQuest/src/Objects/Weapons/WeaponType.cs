/*
 * Names the weapon kinds; values run from 0 for Uzi to 7 for GutRipper.
 */
namespace BrutalQuest.Objects.Weapons
{
	/// <summary>
	/// WeaponType
	/// </summary>
	public enum WeaponType
	{
		Uzi,

		Shotgun,

		GatlingGun,

		TeslaRifle,

		PlasmaGun,

		Railgun,

		RocketLauncher,

		GutRipper
	}
}
