/*
 * Groups one enemy type's spawn settings with fields that track its current spawn progress.
 */
using BrutalQuest.Objects.Enemies;
using System;

namespace BrutalQuest.Objects
{
	public struct SpawnInfo
	{
		public EnemyType Type;

		public int Count;

		public int MaxAlive;

		public float Rate;

		public float Timer;

		public int CurrentCount;

		public int CurrentAlive;
	}
}
