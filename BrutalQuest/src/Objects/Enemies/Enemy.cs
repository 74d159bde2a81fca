/*
 * Runs one enemy's life cycle: Spawn places it on the map, then Update, TryAttack and Attack run
 * it, and Died removes it. Spawn marks the instance as used and registers it with its spawner, if
 * it has one. It also shrinks the hit box to zero and resets health and the stuck counter. Update
 * grows the hit box back to HitBoxSize, eases the sprite back after an attack and kills the enemy
 * once the movement code reports it stuck. Died unregisters it from the spawner, detaches it,
 * credits a killing character and spawns gibs unless the enemy killed itself.
 */
using System;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Particles;
using BrutalQuest.Managers;
using BrutalQuest.Scenes;
using BrutalQuest.Objects.Interactive;

namespace BrutalQuest.Objects.Enemies
{
    public class Enemy : MovingObject
    {
        /// <summary>
        /// Seconds between attacks; TryAttack attacks once its timer is strictly above this value.
        /// </summary>
        float m_attackSpeed = 1;
        /// <summary>
        /// Vertical sprite offset set by Attack. Update moves it back toward zero at 2 units per
        /// second, so -0.25 returns in 0.125 s.
        /// </summary>
        float m_attackSpriteOffset = -0.25f;
        int m_damage = 5;

        /// <summary>
        /// Full hit box size that Update grows HitBox toward after each Spawn.
        /// </summary>
        public Vector2 HitBoxSize = new Vector2(1, 1);
        /// <summary>
        /// True from Spawn until the enemy leaves the scene or is disposed.
        /// </summary>
        public bool Used;

        Spawner m_spawner;
        public EnemyType Type;

        float m_attackTimer;
        /// <summary>
        /// Set by Attack while the attack offset is still easing back to zero.
        /// </summary>
        bool m_attacked = false;

        public Spawner Spawner
        {
            get
            {
                return m_spawner;
            }
        }

        /// <summary>
        /// The hit box starts at zero size but with collision enabled. Used stays false until
        /// Spawn.
        /// </summary>
        public Enemy(EnemyType type, int health, float forwardAcceleration, float forwardDeacceleration, float forwardMaxSpeed, 
                          float turnAcceleration, float turnDeacceleration, float turnMaxSpeed, float moveForwardTurnLimit)
            : base(health, forwardAcceleration, forwardDeacceleration, forwardMaxSpeed, turnAcceleration, turnDeacceleration, turnMaxSpeed, moveForwardTurnLimit)
        {
            Type = type;

            Used = false;

            Depth = 0.5f;

            HitBox = new HitBox(Vector2.Zero, Vector2.Zero);
            HitBoxEnabled = true;
        }

        public void SetEnemyParameters(int damage, float attackSpeed)
        {
            m_damage = damage;
            m_attackSpeed = attackSpeed;
        }

        /// <summary>
        /// The spawner is registered before the enemy joins the map, so its alive count includes
        /// this enemy from the first frame.
        /// </summary>
        public virtual void Spawn(BrutalQuest.Scenes.Map map, Vector2 position, Spawner spawner)
        {
            Used = true;
            Position = position;
            m_spawner = spawner;

            if (m_spawner != null)
                m_spawner.AddAlive(Type);

            map.Root.AddChild(this);

            // A zero-size hit box makes a new enemy grow into collision over the next frames
            // instead of overlapping neighbours at once.
            HitBox.Size = Vector2.Zero;

            ResetHealth();

            ResetIsUpdated();

            // The spawn effect removes itself when finished, so it needs no owner to clean it up.
            ParticleSystem spawnEffect = Manager.Particle.GetParticleSystemCopy("EnemySpawn");
            spawnEffect.Position = position;
            spawnEffect.ParticleDepth = 0f;
            spawnEffect.RemoveWhenDone = true;
            map.Root.AddChild(spawnEffect);
            spawnEffect.Start();

            // Clearing the stuck counter stops a value left from earlier movement from making
            // Update kill the new enemy at once.
            LongCollisions = 0;
        }

        protected override void RemovedFromScene()
        {
            base.RemovedFromScene();

            Used = false;
        }

        /// <summary>
        /// Clearing m_spawner after RemoveAlive means a second Died call does not decrement the
        /// spawner's alive count again.
        /// </summary>
        public override void Died(Living byWho)
        {
            LongCollisions = 0;

            base.Died(byWho);

            if (m_spawner != null)
            {
                m_spawner.RemoveAlive(Type);
                m_spawner = null;
            }

            RemoveFromParent();

            // Only a Character killer is credited with a kill; deaths caused by other enemies or
            // by the enemy itself are not counted.
            if (byWho is BrutalQuest.Objects.Character)
                ((Character)byWho).OwnerPlayer.Statistics.Kills++;

            // Self-inflicted deaths, such as the stuck check in Update, get no gibs, and the base
            // class also skips the death sound.
            if (byWho != this)
            {
                ParticleSystem gib = Manager.Particle.GetParticleSystemCopy("Gib");
                gib.Position = GlobalPosition;
                gib.ParticleDepth = 0;
                // Emitters 0 and 1 of the gib effect are tinted with this enemy's BloodColor, so
                // the effect needs at least two emitters.
                gib.ParticleEmitters[0].StartColor1 = gib.ParticleEmitters[0].StartColor2 = BloodColor;
                gib.ParticleEmitters[1].StartColor1 = gib.ParticleEmitters[1].StartColor2 = BloodColor;
                gib.Start();
                Manager.Scene.ActiveScene.Root.AddChild(gib);
            }
        }

        public override void Dispose()
        {	
            Used = false;
            m_spawner = null;
            RemoveFromParent();
        }

        /// <summary>
        /// Leftover time is dropped on reset. With m_attackSpeed 1 and deltaTime 0.3, the timer
        /// reads 0.3, 0.6, 0.9 and 1.2, so the attack fires on the fourth call.
        /// </summary>
        public void TryAttack(Character character, float deltaTime)
        {   
            m_attackTimer += deltaTime;

            if (m_attackTimer > m_attackSpeed)
            {
                Attack(character);
                m_attackTimer = 0;
            }
        }

        public virtual void Attack(Character character)
        {
            // No weapon is passed, so the hit counts as a bare enemy attack.
            character.Hit(m_damage, this, null);
            Offset = new Vector2(0, m_attackSpriteOffset);
            UseOffset = true;
            m_attacked = true;
        }

        /// <summary>
        /// The attack offset eases back, then each hit-box axis grows by deltaTime per second,
        /// clamped to HitBoxSize. With HitBoxSize (1,1), the box reaches full size one second after
        /// Spawn.
        /// </summary>
        public override void Update(float deltaTime)
        {
            if (m_attacked)
            {
                Offset.Y += deltaTime * 2;

                if (Offset.Y > 0)
                {
                    Offset.Y = 0;
                    m_attacked = false;
                    UseOffset = false;
                }
            }

            if (HitBox.Size.X < HitBoxSize.X)
            {
                HitBox.Size.X += deltaTime;
                if (HitBox.Size.X > HitBoxSize.X)
                    HitBox.Size.X = HitBoxSize.X;
            }
            if (HitBox.Size.Y < HitBoxSize.Y)
            {
                HitBox.Size.Y += deltaTime;
                if (HitBox.Size.Y > HitBoxSize.Y)
                    HitBox.Size.Y = HitBoxSize.Y;
            }

            // MovingObject raises LongCollisions for repeated long push-outs and sets it to 100
            // when the enemy is off the tile map. Above 30 the enemy kills itself and skips the
            // base update for this frame.
            if (LongCollisions > 30)
            {
                LongCollisions = 0;
                Died(this);
                return;
            }

            base.Update(deltaTime);
        }

        /// <summary>
        /// Exact, case-sensitive name match; "Splitter" and "RedSplitter" map to their ...1
        /// members, and any other name gives EnemyType.Unknown.
        /// </summary>
        public static EnemyType GetTypeFromName(string name)
        {
            switch (name)
            {
                case "Humanoid":
                    return EnemyType.Humanoid;
                case "Splitter":
                    return EnemyType.Splitter1;
                case "Scientist":
                    return EnemyType.Scientist;
                case "Leaper":
                    return EnemyType.Leaper;
                case "SlimyHumanoid":
                    return EnemyType.SlimyHumanoid;
                case "ExplosiveHumanoid":
                    return EnemyType.ExplosiveHumanoid;
                case "QueenLeaper":
                    return EnemyType.QueenLeaper;
                case "SnappingHumanoid":
                    return EnemyType.SnappingHumanoid;
                case "RedSplitter":
                    return EnemyType.RedSplitter1;
                case "SiameseHumanoid":
                    return EnemyType.SiameseHumanoid;
                default:
                    return EnemyType.Unknown;
            }
        }

        /// <summary>
        /// Decides whether a hit blocks movement. Enemies block each other, Exit objects and
        /// collision triggers are passed through, and everything else blocks. Since this is an
        /// Enemy, CalculateMove sends every hit here, including tiles.
        /// </summary>
        protected override bool CollisionHit(CollisionResult result)
        {
            if (result.Object is BrutalQuest.Objects.Enemies.Enemy)
                return true;



            if (result.Object is BrutalQuest.Objects.Exit)
                return false;

            if (result.Object is CollisionTrigger)
                return false;


            return true;
        }

    }
}
