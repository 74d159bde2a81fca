/*
 * A projectile weapon has to spin up before it fires. Each Fire call marks the gun as spinning for
 * that frame. Update raises a spin timer toward 1.5 seconds, and base.Fire runs only once the
 * timer gets there. When Fire is not called, the spin decays at half speed and the looping spin
 * sound stops at zero. Animation speed and the sound's speed variable both follow the timer.
 * Dropping the gun spawns a pickup that keeps the remaining ammo.
 */
using XNaN;
using XNaN.Objects.Particles;
using XNaN.Objects.Sound;
using BrutalQuest.Objects.PickUps;
using Microsoft.Xna.Framework;

namespace BrutalQuest.Objects.Weapons
{
    class GatlingGun : ProjectileWeapon
    {
        private ParticleSystem m_fireGlow;

        private float m_spinupCurrent;

        private float m_spinupTime = 1.5f;

        private bool m_isSpinning;

        private bool m_spinningSoundStarted;

        private float m_animationFramesPerSecond;

        private SoundEmitter m_emitterSpinup;

        public GatlingGun(int ammo)
            : base(1, 20, WeaponType.GatlingGun, 10, 0.05f, 999)
        {
            Sprite = Manager.Sprite.GetSpriteCopy("GatlingGun");
            Sprite.ChangeAnimation("BASE", true);
            Size = new Vector2(0.8f, 0.8f);
            // An ammo value below 1, such as the -1 or 0 a pickup may pass, gives the default 150
            // rounds.
            if (ammo < 1)
            {
                AddAmmo(150);
            }
            else
            {
                AddAmmo(ammo);
            }

            m_fireGlow = Manager.Particle.GetParticleSystemCopy("FireglowGatlingGun");
            m_fireGlow.Position = new Vector2(0.21f, -0.5f);
            m_fireGlow.ParticleDepth = 0.506f;
            m_fireGlow.Rotate(-0.194f);
            AddChild(m_fireGlow);

            SetProjectile(0, new Vector2(0.21f, -0.4f), new Vector2(-0.1f, -1f));
            SetSound("GatlingGunFire");
            LoopingFireSound = true;

            m_emitterSpinup = new SoundEmitter("Main", "GatlingGunSpin", true);
            AddChild(m_emitterSpinup);
            // The authored frame rate is saved once, because Update overwrites FramesPerSecond
            // every frame with a scaled value.
            m_animationFramesPerSecond = Sprite.CurrentAnimation.FramesPerSecond;
        }

        public override bool Fire()
        {
            // This flag lasts only until the end of the next Update, so the trigger must be held,
            // with Fire called each frame, to keep the barrel spinning.
            m_isSpinning = true;

            // Short-circuit evaluation keeps base.Fire from running at all during spin-up, so no
            // shot is taken and no glow starts.
            if (m_spinupCurrent >= m_spinupTime && base.Fire())
            {
                m_fireGlow.Start();
                return true;
            }
            return false;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (m_isSpinning)
            {
                if (!m_spinningSoundStarted)
                {
                    m_emitterSpinup.Play(false, true);
                    m_emitterSpinup.SetVariable("GatlingGunSpinSpeed", 0f);
                    m_spinningSoundStarted = true;
                }
                // Can overshoot by up to one frame: at 1.49 with a deltaTime of 0.016 the timer
                // reaches 1.506, which still satisfies the check in Fire.
                if (m_spinupCurrent < m_spinupTime)
                {
                    m_spinupCurrent += deltaTime;
                }
            }
            else
            {
                if (m_spinupCurrent > 0)
                {
                    // The decay runs at half the spin-up rate, so a full 1.5 seconds of spin takes
                    // 3 seconds to run down. It may dip slightly below zero, and the next frame
                    // clamps it.
                    m_spinupCurrent -= deltaTime * 0.5f;
                }
                else
                {
                    // The spin sound is stopped only after the timer has reached zero, so it keeps
                    // playing through the whole wind-down.
                    if (m_spinningSoundStarted)
                    {
                        m_emitterSpinup.Stop();
                        m_spinningSoundStarted = false;
                    }
                    m_spinupCurrent = 0;
                }
            }
            // Cleared every frame, which makes spinning depend on a fresh Fire call before the
            // next Update.
            m_isSpinning = false;

            // Scales the saved frame rate by the spin timer: at zero the barrel animation stops,
            // and at 1.5 it runs 1.5 times as fast, so 20 frames per second becomes 30.
            Sprite.CurrentAnimation.FramesPerSecond = m_animationFramesPerSecond * m_spinupCurrent;
            m_emitterSpinup.SetVariable("GatlingGunSpinSpeed", m_spinupCurrent);
        }

        protected override void RemovedFromScene()
        {
            base.RemovedFromScene();
            // Stops the looping spin sound so it does not keep playing after the gun leaves the
            // scene.
            if (m_spinningSoundStarted)
            {
                m_emitterSpinup.Stop();
                m_spinningSoundStarted = false;
            }
        }

        public override void Drop()
        {
            // The pickup is created at the gun's world position with CurrentAmmo before base.Drop
            // runs, so the rounds left carry over to whoever picks it up.
            Manager.Scene.ActiveScene.Root.AddChild(new BrutalQuest.Objects.PickUps.GatlingGun(GlobalPosition, CurrentAmmo));
            base.Drop();
        }
    }
}
