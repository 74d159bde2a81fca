/*
 * Drives a leaping enemy and its larger queen variant through a three-state loop kept in m_state.
 * State 0 scans for the nearest character and either leaps at it or picks a random wander point.
 * State 1 lets the chosen move run until an idle timer expires. State 2 stays locked onto a
 * character it collided with and attacks while close. Update advances the state, lets the queen
 * spawn ordinary leapers on a timer, moves via CalculateMove and picks the walk or base animation.
 * CollisionHit moves the enemy into state 2 or cuts a move short.
 */
using System;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BrutalQuest.Scenes;
using BrutalQuest.Managers;

namespace BrutalQuest.Objects.Enemies
{
    public class Leaper : Enemy
    {
        #region Variables

        /// <summary>
        /// Recreated in Spawn, so each spawn gets a freshly seeded generator for wander directions.
        /// </summary>
        private Random m_random = new Random();

        /// <summary>
        /// 0 = searching, 1 = moving until m_idleTime passes, 2 = attacking m_characterToAttack;
        /// only Update and CollisionHit change it.
        /// </summary>
        private int m_state;

        /// <summary>
        /// Compared against squared distances in Update, so this is a plain distance in world
        /// units; the queen raises it to 8.
        /// </summary>
        private float m_searchRange = 3.15f;

        /// <summary>
        /// Counts up only in state 1 and is reset when that state ends or a move is cut short by a
        /// collision.
        /// </summary>
        private float m_checkTimer;
        private float m_idleTime = 2f;

        /// <summary>
        /// Set only by a character collision and cleared when the target dies, its player exits or
        /// it moves out of reach.
        /// </summary>
        private Character m_characterToAttack;

        /// <summary>
        /// Tracks which looping animation was last started (0 base, 1 walk) so Update does not
        /// restart it every frame.
        /// </summary>
        private short m_activeAnimation;

        /// <summary>
        /// True only while a state-0 jump toward a character is in flight; a character collision
        /// during it triggers an immediate Attack, and the walk animation is suppressed meanwhile.
        /// </summary>
        private bool m_leaping;

        /// <summary>
        /// Accumulated only for the queen; see the spawning block near the end of Update.
        /// </summary>
        private float m_queenSpawningTimer;

        #endregion

        #region Functions

        public Leaper(EnemyType type)
            :
                base(type, 120, 250f, 500f, 1f, 100f, 200f, 6f, 0.2f)
        {
            // Each variant overrides the defaults passed to base; types other than these two get
            // none of the settings below.
            switch (type)
            {
                case EnemyType.Leaper:
                    Sprite = XNaN.Manager.Sprite.GetSpriteCopy("EnemyLeaper");
                    Sprite.ChangeAnimation("BASE", false);
                    Size = Vector2.One * 0.5f;
                    SetHealthParameters(100, 100, 100);
                    SetEnemyParameters(8, 2f);
                    m_idleTime = 1f;
                    BloodColor = Color.YellowGreen;
                    HitBoxSize = Size;

                    SetSound("", "GeneralEnemyHitsound");
                    break;
                case EnemyType.QueenLeaper:
                    Sprite = XNaN.Manager.Sprite.GetSpriteCopy("EnemyQueenLeaper");
                    Sprite.ChangeAnimation("BASE", false);
                    Size = Vector2.One * 3f;
                    SetHealthParameters(7000, 7000, 7000);
                    SetEnemyParameters(33, 2f);
                    m_idleTime = 2f;
                    BloodColor = Color.Violet;
                    ForwardMaxSpeed = 1.2f;

                    m_searchRange = 8f;
                    // The queen's hit box is half its drawn size, while an ordinary leaper's
                    // matches its size.
                    HitBoxSize = Size * 0.5f;

                    SetSound("", "GeneralEnemyHitsound");
                    break;
            }
        }

        public override void Spawn(Map map, Vector2 position, Spawner spawner)
        {
            base.Spawn(map, position, spawner);
            m_random = new Random();

            if (Type == EnemyType.QueenLeaper)
                (XNaN.Manager.Game as Game1).ChangeMusic("MusicBoss");
        }

        public override void Update(float deltaTime)
        {
            switch (m_state)
            {
                case 0:
                    // closestRange starts far above any squared search range, so the first
                    // character in range always wins; each later one must be closer still, leaving
                    // the seek point on the nearest.
                    bool foundPlayer = false;
                    float closestRange = 999999f;
                    float t;

                    for (int i = 0; i < ((Map)Scene).Characters.Count; i++)
                    {
                        t = (GlobalPosition - ((Map)Scene).Characters[i].GlobalPosition).LengthSquared();

                        // Example: with the 3.15 default the squared limit is 9.9225, so a
                        // character 3 units away (t = 9) qualifies and one 3.2 away (t = 10.24)
                        // does not.
                        if (t < m_searchRange * m_searchRange && t < closestRange)
                        {
                            SeekPoint = ((Map)Scene).Characters[i].GlobalPosition;
                            SpeedGoal = 8f;
                            Sprite.ChangeAnimation("ATTACK", false);
                            Sprite.QueueAnimation("BASE", false);
                            m_activeAnimation = 0;
                            m_leaping = true;

                            m_state = 1;

                            foundPlayer = true;
                            closestRange = t;
                        }
                    }

                    if (!foundPlayer)
                    {
                        // Rotates the unit Y vector by a random angle in [0, 2π) and scales it by
                        // 10, giving a wander point 10 units away in any direction with a slow
                        // speed goal of 1.
                        SeekPoint = GlobalPosition + Vector2.Transform(Vector2.UnitY, Matrix.CreateRotationZ(MathHelper.TwoPi * (float)m_random.NextDouble())) * 10f;
                        SpeedGoal = 1f;
                        m_leaping = false;
                        m_state = 1;
                    }
                    break;
                case 1:
                    m_checkTimer += deltaTime;

                    // The enemy rescans after about m_idleTime seconds: 1 for a leaper, 2 for a
                    // queen.
                    if (m_checkTimer > m_idleTime)
                    {
                        m_state = 0;
                        m_checkTimer = 0f;
                    }
                    break;
                case 2:
                    // Leaves the lock when the target is dead or its player has gone; this check
                    // comes first so TryAttack is never called on such a target.
                    if (m_characterToAttack.Health == 0 || m_characterToAttack.OwnerPlayer.Exited)
                    {
                        m_state = 1;
                        m_characterToAttack = null;
                    }
                    else if ((GlobalPosition - m_characterToAttack.GlobalPosition).LengthSquared() < 2f)
                    {
                        // A squared distance under 2 means closer than about 1.41 units; the seek
                        // point follows the target while TryAttack handles the attack.
                        SeekPoint = m_characterToAttack.GlobalPosition;
                        TryAttack(m_characterToAttack, deltaTime);
                    }
                    else
                    {
                        m_state = 1;
                        // The target got away: drop it and restart the idle timer so the next scan
                        // waits a full m_idleTime.
                        m_checkTimer = 0f;
                        m_characterToAttack = null;
                    }
                    break;
            }


            if (Type == EnemyType.QueenLeaper)
            {
                m_queenSpawningTimer += deltaTime;

                // Resets to zero instead of subtracting 2, so any overshoot is dropped; one
                // ordinary leaper is placed at the queen's own position each time.
                if (m_queenSpawningTimer > 2f)
                {
                    m_queenSpawningTimer = 0f;

                    XNaN.Manager.Get<EnemyManager>("Enemy").Place(EnemyType.Leaper, (Map)Scene, GlobalPosition);
                }
            }

            CalculateMove(deltaTime);

            // Walk starts only when moving outside a leap, and a full stop switches back to base;
            // neither branch fires again while its animation index already matches.
            if (m_activeAnimation != 1 && CurrentSpeed > 0f && !m_leaping)
            {
                Sprite.ChangeAnimation("WALK", true);
                m_activeAnimation = 1;
            }
            else if (m_activeAnimation != 0 && CurrentSpeed == 0f)
            {
                Sprite.ChangeAnimation("BASE", false);
                m_activeAnimation = 0;
            }

            // Walk playback scales with speed: a queen moving at 0.6 of its 1.2 maximum plays at
            // 0.6 / 1.2 * 120 = 60 frames per second.
            if (m_activeAnimation == 1)
                Sprite.CurrentAnimation.FramesPerSecond = CurrentSpeed / ForwardMaxSpeed * 120f;

            base.Update(deltaTime);
        }

        protected override bool CollisionHit(CollisionResult result)
        {
            // Only hits the base class accepts are handled; returning false reports no hit to the
            // caller.
            if (base.CollisionHit(result))
            {
                if (result.Object is Character)
                {
                    // Touching any character locks onto it in state 2 and stops forward drive; a
                    // leap that lands on it also attacks at once and ends the leap.
                    m_state = 2;
                    m_characterToAttack = result.Object as Character;
                    SpeedGoal = 0f;

                    if (m_leaping)
                    {
                        Attack(result.Object as Character);
                        m_leaping = false;
                    }
                }
                else
                {
                    // A queen does not count ordinary leapers as hits, and every leaper ignores
                    // queens and SuperWeapon objects.
                    if (Type == EnemyType.QueenLeaper)
                    {
                        if (result.Object is Leaper && (result.Object as Leaper).Type == EnemyType.Leaper)
                            return false;
                    }

                    if (result.Object is Leaper && (result.Object as Leaper).Type == EnemyType.QueenLeaper)
                        return false;

                    if (result.Object is SuperWeapon)
                        return false;

                    // Hitting anything else during a move cancels it and restarts the idle timer,
                    // so the next scan comes after a full wait.
                    if (m_state == 1)
                    {
                        m_leaping = false;
                        SpeedGoal = 0f;
                        m_checkTimer = 0f;
                        m_characterToAttack = null;
                    }
                }

                return true;
            }

            return false;
        }

        public override void Attack(Character character)
        {
            Sprite.ChangeAnimation("ATTACK", false);
            Sprite.QueueAnimation("BASE", false);
            // Marking base as active lets Update switch to walk again once the queued base
            // animation is back.
            m_activeAnimation = 0;

            base.Attack(character);
        }

        public override void Died(Living byWho)
        {
            // Music stops only when the spawner's IsFinished check for the queen type passes.
            if (Type == EnemyType.QueenLeaper)
                if (Spawner.IsFinished(Type))
                    (XNaN.Manager.Game as Game1).StopMusic();

            base.Died(byWho);
        }

        #endregion
    }
}
