namespace BrutalQuest.Screens
{
	/// <summary>
	/// BrutalQuestLoadState
	/// </summary>
	internal enum BrutalQuestLoadState
	{
		/// <summary>
		/// MapToLoad
		/// </summary>
		MapToLoad = 20,

		/// <summary>
		/// LoadMap
		/// </summary>
		LoadMap,

		/// <summary>
		/// Characters
		/// </summary>
		Characters,

		/// <summary>
		/// Finish
		/// </summary>
		Finish
	}
}
