namespace BrutalQuest.Objects
{
	/// <summary>
	/// BrutalPacketType
	/// </summary>
	internal enum BrutalPacketType
	{
		/// <summary>
		/// LobbyChangeType
		/// </summary>
		LobbyChangeType = 200,

		/// <summary>
		/// LobbyChangeSkin
		/// </summary>
		LobbyChangeSkin = 201,

		/// <summary>
		/// MapToLoad
		/// </summary>
		MapToLoad,

		/// <summary>
		/// MapLoadDone
		/// </summary>
		MapLoadDone,

		/// <summary>
		/// CreateCharacter
		/// </summary>
		CreateCharacter,

		/// <summary>
		/// CharactersDone
		/// </summary>
		CharactersDone,

		/// <summary>
		/// EndRound
		/// </summary>
		EndRound,

		/// <summary>
		/// ResultOpened
		/// </summary>
		ResultOpened,

		/// <summary>
		/// ResultScore
		/// </summary>
		ResultScore,

		/// <summary>
		/// NextRound
		/// </summary>
		NextRound
	}
}
