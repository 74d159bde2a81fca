namespace BrutalQuest.Objects
{
	/// <summary>
	/// CharacterTypes
	/// </summary>
	public enum CharacterTypes
	{
		/// <summary>
		/// Values are implicit: Spider is 0 and Tank is 1.
		/// </summary>
		Spider,

		Tank
	}
}
