/*
 * A homing projectile that chases one Character and hits it for 10 damage credited to the Enemy
 * that fired it. It disposes itself after 5 seconds, when the target's health is 0 or its owner
 * has exited, or on the update after it hits or dies. Only contact with a Character is handled;
 * every other collision returns false.
 */
using System;

using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Objects.Particles;
using BrutalQuest.Objects;
using BrutalQuest.Objects.Enemies;


namespace BrutalQuest.Objects
{
    public class SuperWeapon : MovingObject
    {
        private ParticleSystem m_particleSystem;

        private Character m_hunting;
        private Enemy m_hunter;

        private bool m_disposeNextFrame;

        /// <summary>
        /// Seconds since creation; the projectile is disposed once this passes 5.
        /// </summary>
        private float m_lifeTimer;

        public SuperWeapon(Character hunt, Enemy hunter, Vector2 startPosition, float startRotation)
            : base(25, 10f, 10f, 4f, 5f, 100f, 2.5f, 0.5f)
        {
            m_hunting = hunt;
            m_hunter = hunter;

            this.Position = startPosition;
            this.Rotation = startRotation;

            this.HitBox = new HitBox(Vector2.Zero, new Vector2(0.1f, 0.1f));
            this.HitBoxEnabled = true;

            m_particleSystem = Manager.Particle.GetParticleSystemCopy("WierdBall");
            m_particleSystem.ParticleDepth = 0.0f;
            m_particleSystem.Start();

            this.AddChild(m_particleSystem);
        }

        public override void Update(float deltaTime)
        {
            // A hit or death only sets this flag. The object is disposed at the start of the next
            // update, not inside the collision or death handling.
            if (m_disposeNextFrame)
            {
                this.Dispose();
                return;
            }

            m_lifeTimer += deltaTime;

            if (m_lifeTimer > 5.0f)
            {
                this.Dispose();
                return;
            }

            if (m_hunting.Health == 0 || m_hunting.OwnerPlayer.Exited)
            {
                this.Dispose();
                return;
            }

            // The seek point is refreshed every frame, so the projectile turns toward wherever the
            // target has moved.
            SeekPoint = m_hunting.GlobalPosition;
            SpeedGoal = 1.0f;

            CalculateMove(deltaTime);

            base.Update(deltaTime);
        }

        protected override bool CollisionHit(CollisionResult result)
        {
            if (result.Object is Character)
            {
                (result.Object as Character).Hit(10, m_hunter, null);
                // The projectile is disposed on the next update, so one contact deals damage once.
                m_disposeNextFrame = true;

                return true;
            }

            return false;
        }

        public override void Died(Living byWho)
        {
            // The flag is set before base.Died runs, and disposal again waits for the next Update.
            m_disposeNextFrame = true;
            base.Died(byWho);
        }
    }
}
