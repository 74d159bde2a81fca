namespace BrutalQuest.Screens
{
	/// <summary>
	/// GameMode
	/// </summary>
	public enum GameMode
	{
		/// <summary>
		/// Campaign is 0, so an unset GameMode is Campaign.
		/// </summary>
		Campaign,

		Survival
	}
}
