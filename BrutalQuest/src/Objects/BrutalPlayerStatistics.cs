/*
 * Holds six public integer counters for a player's kills, shots, health changes and damage dealt;
 * the constructor sets each of them to zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects
{
    public struct BrutalPlayerStatistics
    {
        public int Kills;

        public int ShotsFired;

        public int ShotsHit;

        public int HealthLost;

        public int HealthGained;

        public int DamageDelivered;

        /// <summary>
        /// A struct constructor must assign every field before it returns, so each counter is set
        /// here explicitly.
        /// </summary>
        public BrutalPlayerStatistics(bool zero)
        {
            Kills = 0;
            ShotsFired = 0;
            ShotsHit = 0;
            HealthLost = 0;
            HealthGained = 0;
            DamageDelivered = 0;
        }
    }
}
