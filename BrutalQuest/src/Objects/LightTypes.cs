namespace BrutalQuest.Objects
{
	/// <summary>
	/// LightTypes
	/// </summary>
	public enum LightTypes
	{
		/// <summary>
		/// STATIC is 0, so an unset LightTypes value is STATIC.
		/// </summary>
		STATIC,

		FLICKER,

		PULSE
	}
}
