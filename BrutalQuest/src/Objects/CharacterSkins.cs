namespace BrutalQuest.Objects
{
	/// <summary>
	/// CharacterSkins
	/// </summary>
	public enum CharacterSkins
	{
		/// <summary>
		/// Values are implicit: Cowboy is 0 and Brain is 1.
		/// </summary>
		Cowboy,

		Brain
	}
}
