/*
 * Lists enemy kinds, numbered upward from 1 in the order they are declared.
 */
namespace BrutalQuest.Objects.Enemies
{
	public enum EnemyType
	{
		Humanoid = 1,
		Scientist,
		Splitter1,
		Splitter2,
		Splitter3,
		Leaper,
		SlimyHumanoid,
		ExplosiveHumanoid,
		QueenLeaper,
		SnappingHumanoid,
		RedSplitter1,
		RedSplitter2,
		RedSplitter3,
		RedSplitter4,
		SiameseHumanoid,
		/// <summary>
		/// Set to zero, so a default EnemyType value is Unknown.
		/// </summary>
		Unknown = 0
	}
}
