/*
 * Defines a melee enemy whose constructor picks sprite, size, health, speed, sounds, search range
 * and rescan interval from its EnemyType. Each Update runs a small state machine kept in m_state.
 * In state 0 it scans the map's characters and seeks the nearest one inside the search range, or
 * else a random point 10 units away. State 1 walks toward that point for m_idleTime seconds and
 * then rescans. State 2 attacks the character that CollisionHit recorded, for as long as it stays
 * within reach. Boss-type spawns and deaths switch the music through Game1.ChangeMusic and
 * StopMusic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using System;
using BrutalQuest.Scenes;

namespace BrutalQuest.Objects.Enemies
{
    public class Humanoid : Enemy
    {
        /// <summary>
        /// Used only for the wander direction; it is recreated in Spawn.
        /// </summary>
        private System.Random m_random = new System.Random();

        /// <summary>
        /// 0 means scan for a target, 1 means move toward SeekPoint until m_checkTimer passes
        /// m_idleTime, and 2 means attack m_characterToAttack.
        /// </summary>
        private int m_state;
        /// <summary>
        /// Seconds spent in state 1; reset whenever the enemy returns to scanning.
        /// </summary>
        private float m_checkTimer;
        /// <summary>
        /// Distance within which characters are noticed; it is compared squared against squared
        /// distances.
        /// </summary>
        private float m_searchRange = 3.3f;
        /// <summary>
        /// Seconds in state 1 before a rescan, so smaller values make the enemy follow moving
        /// characters more closely.
        /// </summary>
        private float m_idleTime = 2.0f;
        /// <summary>
        /// Set only by CollisionHit and used only in state 2; cleared when the attack ends.
        /// </summary>
        private Character m_characterToAttack;
        /// <summary>
        /// 0 while BASE is set and 1 while WALK is set; tracking it keeps ChangeAnimation from
        /// being called every frame.
        /// </summary>
        private short m_activeAnimation;
        /// <summary>
        /// Per-instance copy of the constructor argument, read by Attack and Died, while Update and
        /// Spawn read the inherited Type property.
        /// </summary>
        private EnemyType m_type = EnemyType.Humanoid;
        /// <summary>
        /// Seconds since the super weapon last fired; it only advances for SiameseHumanoid.
        /// </summary>
        private float m_siameseSuperWeaponFireTimer;
        
        /// <summary>
        /// The base constructor receives shared defaults, and each case below may override them
        /// through SetHealthParameters, SetEnemyParameters, ForwardMaxSpeed and SetSound. Plain
        /// Humanoid keeps the base enemy parameters.
        /// </summary>
        public Humanoid(EnemyType type)
            : base(type, 100, 500.0f, 500.0f, 2.0f, 100, 200, 5.0f, 0.5f)
        {
            this.BloodColor = Color.DarkRed;
            m_type = type;

            switch (type)
            {
                case EnemyType.Humanoid:
                    Sprite = Manager.Sprite.GetSpriteCopy("EnemyHumanoid");
                    Sprite.ChangeAnimation("BASE", false);

                    this.Size = new Vector2(0.8f, 0.8f);
                    this.SetHealthParameters(60, 60, 60);
                    this.SetSound("", "HumanoidDie");

                    m_searchRange = 3.5f;
                    m_idleTime = 0.75f;

                    break;
                case EnemyType.Scientist:
                    Sprite = Manager.Sprite.GetSpriteCopy("EnemyScientist");
                    Sprite.ChangeAnimation("BASE", false);

                    this.Size = new Vector2(0.8f, 0.8f);
                    this.SetHealthParameters(100, 100, 100);
                    this.SetEnemyParameters(7, 1.0f);
                    this.SetSound("", "HumanoidDie");

                    m_searchRange = 5f;
                    m_idleTime = 0.5f;

                    break;
                case EnemyType.SlimyHumanoid:
                    Sprite = Manager.Sprite.GetSpriteCopy("EnemySlimyHumanoid");
                    Sprite.ChangeAnimation("BASE", false);

                    this.Size = new Vector2(1.6f, 1.6f);
                    this.SetHealthParameters(1600, 1600, 1600);
                    this.BloodColor = Color.GreenYellow;
                    this.ForwardMaxSpeed = 4.0f;
                    this.SetSound("BigHumanoidHit", "BigHumanoidDie");
                    this.SetEnemyParameters(5, 0.25f);

                    m_searchRange = 15.0f;
                    m_idleTime = 0.5f;

                    break;
                case EnemyType.SnappingHumanoid:
                    Sprite = Manager.Sprite.GetSpriteCopy("EnemySnappingHumanoid");
                    Sprite.ChangeAnimation("BASE", false);

                    this.Size = new Vector2(1.4f, 1.4f);
                    this.SetHealthParameters(400, 400, 400);
                    this.BloodColor = Color.Purple;
                    this.ForwardMaxSpeed = 4.3f;
                    this.SetSound("BigHumanoidHit", "BigHumanoidDie");
                    this.SetEnemyParameters(5, 0.2f);

                    m_searchRange = 15.0f;
                    m_idleTime = 0.5f;

                    break;
                case EnemyType.ExplosiveHumanoid:
                    Sprite = Manager.Sprite.GetSpriteCopy("EnemyExplosiveHumanoid");
                    Sprite.ChangeAnimation("BASE", false);

                    this.Size = new Vector2(0.7f, 0.8f);
                    this.SetHealthParameters(40, 40, 40);
                    this.BloodColor = Color.OrangeRed;
                    this.ForwardMaxSpeed = 3.0f;
                    this.SetSound("", "ExplosiveLeffeGib");
                    this.SetEnemyParameters(0, 0.25f);

                    m_searchRange = 15.0f;
                    m_idleTime = 0.5f;

                    break;
                case EnemyType.SiameseHumanoid:
                    Sprite = Manager.Sprite.GetSpriteCopy("EnemySiamese");
                    Sprite.ChangeAnimation("BASE", false);

                    this.Size = new Vector2(1.8f, 1.8f);
                    this.SetHealthParameters(12000, 12000, 12000);
                    this.BloodColor = Color.Firebrick;
                    this.ForwardMaxSpeed = 2.0f;
                    this.SetSound("BigHumanoidHit", "BigHumanoidDie");
                    this.SetEnemyParameters(10, 0.5f);

                    m_searchRange = 10.0f;
                    m_idleTime = 0.2f;

                    break;
            }

            // The hit box is three quarters of the drawn size, for example 1.6 x 1.6 becomes 1.2 x
            // 1.2.
            this.HitBoxSize = new Vector2(this.Size.X * 0.75f, this.Size.Y * 0.75f);
        }

        public override void Spawn(Map map, Vector2 position, Spawner spawner)
        {
            base.Spawn(map, position, spawner);

            m_random = new System.Random();

            // SiameseHumanoid always switches to boss music, while SlimyHumanoid does so only on
            // episode 0, level 7 of the InGame screen; ChangeMusic ignores a repeated name, so
            // several spawns start only one fade.
            if (Type == EnemyType.SiameseHumanoid || (Type == EnemyType.SlimyHumanoid && ((Screens.InGame)Manager.Screen.Get("InGame")).Episode == 0 && ((Screens.InGame)Manager.Screen.Get("InGame")).Level == 7))
            {
                ((BrutalQuest.Game1)Manager.Game).ChangeMusic("MusicBoss");
            }
        }

        public override void Update(float deltaTime)
        {
            if (Type == EnemyType.SiameseHumanoid)
            {
                // Accumulates in every state, so the weapon is ready as soon as the next scan
                // finds someone in range.
                m_siameseSuperWeaponFireTimer += deltaTime;
            }

            // Distances stay squared to avoid a square root: with a search range of 3.5, a
            // character 3 units away gives 9, which is below 12.25 and so counts. The smallest
            // squared distance seen so far decides which character becomes SeekPoint.
            if (m_state == 0)
            {
                bool foundTarget = false;
                bool firedSuperWeapon = false;

                float distance = float.MaxValue;
                for (int i = 0; i < ((Map)Scene).Characters.Count; ++i)
                {
                    float distanceToCharacter = (this.GlobalPosition - ((Map)Scene).Characters[i].GlobalPosition).LengthSquared();
                    if (distanceToCharacter < m_searchRange * m_searchRange)
                    {
                        if (distanceToCharacter < distance)
                        {
                            this.SeekPoint = ((Map)Scene).Characters[i].GlobalPosition;
                            this.SpeedGoal = 1.0f;
                            m_state = 1;
                            foundTarget = true;
                            distance = distanceToCharacter;
                        }

                        // Once the timer passes 3 seconds, every character in range gets its own
                        // super weapon in this scan; the timer is reset only after the loop so
                        // none of them is skipped.
                        if (Type == EnemyType.SiameseHumanoid && m_siameseSuperWeaponFireTimer > 3.0f)
                        {
                            firedSuperWeapon = true;
                            Scene.Root.AddChild(new SuperWeapon(((Map)Scene).Characters[i], this, GlobalPosition, this.Rotation));
                        }
                    }
                }

                if (firedSuperWeapon)
                {
                    m_siameseSuperWeaponFireTimer = 0.0f;
                }

                if (!foundTarget)
                {
                    // Rotates the unit Y vector by a random angle in [0, 2π) and scales it by 10,
                    // giving a wander point 10 units away in a random direction.
                    this.SeekPoint = this.GlobalPosition + Vector2.Transform(Vector2.UnitY, Matrix.CreateRotationZ(MathHelper.TwoPi * (float)m_random.NextDouble())) * 10.0f;
                    this.SpeedGoal = 1.0f;
                    m_state = 1;
                }
            }
            else if (m_state == 1)
            {
                m_checkTimer += deltaTime;
                // After m_idleTime seconds of moving, return to scanning; for example with 0.5 the
                // target is re-chosen twice per second.
                if (m_checkTimer > m_idleTime)
                {
                    m_state = 0;
                    m_checkTimer = 0.0f;
                }
            }
            else if (m_state == 2)
            {
                // The attack ends when the target has no health, its player has exited, or its
                // squared distance is 2 or more (about 1.41 units); any of these drops the enemy
                // back to state 1.
                if (m_characterToAttack.Health == 0 || m_characterToAttack.OwnerPlayer.Exited)
                {
                    this.m_state = 1;
                    this.m_characterToAttack = null;
                }
                else if ((this.GlobalPosition - this.m_characterToAttack.GlobalPosition).LengthSquared() < 1.0f + 1.0f)
                {
                    SeekPoint = m_characterToAttack.GlobalPosition;
                    TryAttack(m_characterToAttack, deltaTime);
                }
                else
                {
                    this.m_state = 1;
                    this.m_characterToAttack = null;
                }
            }

            // Movement is calculated after the state logic, so it uses this frame's SeekPoint and
            // SpeedGoal.
            this.CalculateMove(deltaTime);

            if (m_activeAnimation != 1 && CurrentSpeed > 0.0f)
            {
                Sprite.ChangeAnimation("WALK", true);
                m_activeAnimation = 1;
            }
            else if (m_activeAnimation != 0 && CurrentSpeed == 0.0f)
            {
                Sprite.ChangeAnimation("BASE", false);
                m_activeAnimation = 0;
            }

            if (m_activeAnimation == 1)
            {
                // Walk playback speed scales with the fraction of top speed: at half of
                // ForwardMaxSpeed the animation runs at 60 frames per second, and at full speed at
                // 120.
                Sprite.CurrentAnimation.FramesPerSecond = (CurrentSpeed / ForwardMaxSpeed) * 120.0f;
            }

            base.Update(deltaTime);
        }

        protected override bool CollisionHit(CollisionResult result)
        {
            // Nothing here reacts unless the base class reports a hit.
            if (base.CollisionHit(result))
            {
                if (result.Object is Character)
                {
                    // Touching a character switches to attacking it and sets the speed goal to
                    // zero.
                    m_state = 2;
                    m_characterToAttack = (Character)result.Object;
                    SpeedGoal = 0.0f;
                }
                else if (result.Object is SuperWeapon)
                {
                    // Super weapon projectiles are not treated as hits, so a SiameseHumanoid is
                    // not blocked by its own shots.
                    return false;
                }
                else
                {
                    // Bumping into any other object while moving forces an immediate rescan, so a
                    // new seek point is chosen.
                    if (m_state == 1)
                    {
                        m_state = 0;
                        m_checkTimer = 0.0f;
                    }
                }

                return true;
            }

            return false;
        }

        public override void Attack(Character character)
        {
            // ExplosiveHumanoid attacks by dying, and Died then creates its explosion.
            if (m_type == EnemyType.ExplosiveHumanoid)
            {
                this.Died(this);
                return;
            }

            Sprite.ChangeAnimation("ATTACK", false);
            Sprite.QueueAnimation("BASE", false);
            // Resetting to 0 while the attack plays lets the next Update switch back to WALK as
            // soon as the enemy moves.
            m_activeAnimation = 0;
            base.Attack(character);
        }

        public override void Died(Living byWho)
        {
            // Creates an explosion centred on this enemy, passing itself as the explosion's
            // source.
            if (m_type == EnemyType.ExplosiveHumanoid)
            {
                ((Map)(Manager.Scene.ActiveScene)).Explosion(this.GlobalPosition, 1.5f, "ExplosionHumanoidGib", 33, this);
            }

            if (Type == EnemyType.SiameseHumanoid || (Type == EnemyType.SlimyHumanoid && ((Screens.InGame)Manager.Screen.Get("InGame")).Episode == 0 && ((Screens.InGame)Manager.Screen.Get("InGame")).Level == 7))
            {
                // The boss music stops only once Spawner.IsFinished reports true for this type,
                // not on every boss death.
                if (this.Spawner.IsFinished(Type))
                {
                    ((BrutalQuest.Game1)Manager.Game).StopMusic();
                }
            }

            base.Died(byWho);
        }
    }
}
