/*
 * An additive sprite particle whose state is all set by Recreate from an emitter and a particle
 * system, after which Update moves velocity, scale and alpha linearly toward their end values over
 * a sampled lifetime. On expiry it drops its children, detaches from its parent and sets a removed
 * flag that makes Draw skip it; Recreate clears that flag, letting the same instance be set up
 * again. The start direction and speed can follow the system's rotation, movement and velocity.
 * When the emitter names a child particle system, a new one is attached to the particle and
 * started.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using XNaN.Graphics;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace XNaN.Objects.Particles
{
    public class Particle : SpriteObject
    {
        #region Constructor

        /// <summary>
        /// Constructor combines particle emitter and system
        /// </summary>
        public Particle(ParticleEmitter emitter, ParticleSystem system, float deltaTime)
        {
            BlendMode = BlendState.Additive;
            IsChainDisposable = false;
            // New particles get their state through the same Recreate path as ones set up again
            // later.
            Recreate(emitter, system, deltaTime);
        }

        #endregion

        #region Recreate

        /// <summary>
        /// Before this method is called, this particle is invalid
        /// Recreate method is used to reinitialize the particle from emitter and particle system data
        /// </summary>
        public void Recreate(ParticleEmitter emitter, ParticleSystem system, float deltaTime)
        {
            Scale = Vector2.One;
            Position = system.GlobalPosition;
            Rotation = 0;
            Depth = system.ParticleDepth;
            CameraDistance = system.ParticleCameraDistance;
            m_lifeTimer = 0;
            m_lifeTime = emitter.GetLifeTime();
            m_startVelocity = emitter.GetStartVelocity();
            m_endVeclocity = emitter.GetEndVelocity();

            // The emit angle is sampled from the emitter and, with InheritRotation, offset by the
            // system's global rotation.
            float angleToEmit = emitter.GetAngle();
            
            if (emitter.InheritRotation == true)
            {
                angleToEmit += system.GlobalRotation;
            }

            Vector2 direction = Vector2.Zero;
            if (emitter.InheritDirection == true)
            {
                // A LastGlobalPosition of exactly zero counts as no previous position, leaving
                // direction zero and so the emitted velocity zero.
                if (system.LastGlobalPosition != Vector2.Zero)
                {
                    direction = system.GlobalPosition - system.LastGlobalPosition;
                    
                    if (direction != Vector2.Zero)
                    {
                        direction.Normalize();
                    }

                    // The unit movement direction is turned by the emit angle: moving along +X
                    // with an angle of pi/2 emits along +Y.
                    direction = Vector2.Transform(new Vector2(direction.X, direction.Y), Matrix.CreateFromAxisAngle(Vector3.UnitZ, angleToEmit));
                }
            }
            else
            {               
                // Without InheritDirection the base direction is the system's right axis in XY,
                // turned by the emit angle.
                direction = Vector2.Transform(new Vector2(system.GlobalMatrix.Right.X, system.GlobalMatrix.Right.Y), Matrix.CreateFromAxisAngle(Vector3.UnitZ, angleToEmit));
            }

            m_velocity = direction * m_startVelocity;
            if (emitter.InheritVelocity == true)
            {
                if (system.LastGlobalPosition != Vector2.Zero)
                {
                    // Adds the system's own velocity, its displacement over deltaTime: a move of
                    // (2,0) in 0.5 seconds adds (4,0).
                    m_velocity += (system.GlobalPosition - system.LastGlobalPosition) / deltaTime;
                }
            }

            // Direction becomes the unit vector of the combined velocity, which aims the end
            // velocity below.
            direction = m_velocity;
            if(direction != Vector2.Zero)
            {
                direction.Normalize();
            }
            Rotation = system.GlobalRotation;

            if (emitter.IgnoreEndVelocity == true)
            {
                m_velocityChange = Vector2.Zero;
            }
            else
            {
                // Update subtracts this change times deltaTime, so velocity reaches direction
                // times end speed at lifeTime: (10,0) with end speed 2 and life 4 gives (2,0) per
                // second, ending at (2,0).
                m_velocityChange = (m_velocity - (direction * m_endVeclocity)) / m_lifeTime;
            }

            m_endScale = emitter.GetEndScale();
            // Scale starts at One, so an end scale of (3,3) over a life of 2 changes by (1,1) per
            // second; alpha is stepped the same way from its start to its end value.
            m_endScaleChange = (m_endScale - Scale) / m_lifeTime;
            Alpha = emitter.GetStartAlpha();
            m_endAlpha = emitter.GetEndAlpha();
            m_endAlphaChange = (m_endAlpha - Alpha) / m_lifeTime;

            // Each particle gets its own Sprite instance built from the emitter's and set to the
            // BASE animation.
            Sprite = new Sprite(emitter.Sprite);
            Sprite.ChangeAnimation("BASE", true);
           
            Size = emitter.GetSize();

            Color = emitter.GetColor();

            if (emitter.ChildParticleSystem != null)
            {
                // A new system built from the emitter's child template is attached as this
                // particle's child and started.
                ParticleSystem childSystem = new ParticleSystem(emitter.ChildParticleSystem);
                this.AddChild(childSystem);
                childSystem.Start();
            }
            m_removed = false;
            LeaveInDrawList = false;
        }

        #endregion

        #region Update

        /// <summary>
        /// Particle update
        /// Object is removed from others when its time in life is used
        /// </summary>
        public override void Update(float deltaTime)
        {
            m_lifeTimer += deltaTime;
            // Expiry is checked before any step, so the frame that passes lifeTime moves nothing
            // and skips base.Update.
            if (m_lifeTimer > m_lifeTime)
            {
                this.LeaveInDrawList = true;
                m_removed = true;
                ResetIsUpdated();
                RemoveAllChildren();
                RemoveFromParent();
                return;
            }

            // Each value moves by its per-second change times deltaTime, reaching its end value
            // when the timer equals lifeTime.
            m_velocity -= m_velocityChange * deltaTime;
            Scale += (m_endScaleChange * deltaTime);
            Position += (m_velocity * deltaTime);

            Alpha += (m_endAlphaChange * deltaTime);
            base.Update(deltaTime);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Particle draw
        /// Nothing is drawn if flag set removed is true
        /// </summary>
        public override void Draw()
        {
            // After expiry the particle is marked LeaveInDrawList yet draws nothing until Recreate
            // clears m_removed.
            if (m_removed == false)
            {
                base.Draw();
            }
        }

        #endregion

        #region Members

        float m_startVelocity;
        float m_endVeclocity;
        float m_lifeTime;
        float m_lifeTimer;

        float m_endAlphaChange;

        Vector2 m_velocity = Vector2.Zero;
        Vector2 m_velocityChange = Vector2.Zero;

        Vector2 m_endScale = Vector2.Zero;
        Vector2 m_endScaleChange = Vector2.Zero;

        float m_endAlpha = 1;

        bool m_removed;

        #endregion
    }
}
