/*
 * The railgun weapon: a projectile weapon with no spread that passes through targets. It starts
 * with at least 10 ammo, shows a glow effect on each successful shot and plays a humming sound
 * while it is the selected weapon. The hum state is tracked in m_hummingStarted. Update starts and
 * stops the hum, and RemovedFromScene resets it. Drop replaces the weapon with a railgun pickup
 * holding the remaining ammo.
 */
using BrutalQuest.Objects.PickUps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using static XNaN.Manager;
using XNaN.Objects.Particles;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects.Weapons
{
    class Railgun : ProjectileWeapon
    { 
        ParticleSystem m_fireGlow;

        SoundEmitter m_emitterRailgunHum;

        /// <summary>
        /// True while the hum is playing; it ensures Play and Stop run only once per selection
        /// change instead of every frame.
        /// </summary>
        bool m_hummingStarted;

        public Railgun(int ammo)
            : base(1, 20.0f, WeaponType.Railgun, 400, 2.0f, 30)
        {
            Inaccuricy = 0.0f;
            GoThrough = true;

            Sprite = Manager.Sprite.GetSpriteCopy("Railgun");
            Sprite.ChangeAnimation("BASE", true);
            Size = new Vector2(0.8f, 0.8f);

            // An ammo value below 1, such as 0 or -1 from a pickup, gives the default 10 rounds.
            if (ammo < 1)
                AddAmmo(10);
            else
                AddAmmo(ammo);

            
            m_fireGlow = Manager.Particle.GetParticleSystemCopy("RailgunFireGlow");
            m_fireGlow.Position = new Vector2(0.21f, -0.4f);
            m_fireGlow.ParticleDepth = 0;
            AddChild(m_fireGlow);

            SetProjectile(0, new Vector2(0.24f, -0.35f), new Vector2(-0.11f, -1.0f));
            SetSound("RailgunFire");
            m_emitterRailgunHum = new SoundEmitter("Main", "RailgunHum", true);
            AddChild(m_emitterRailgunHum);
            RicochetParticleEffect = "RailgunRicochet";
            // A template line with zero endpoints, alpha 1, red color, width 0.4 and time
            // multiplier 0.5; only its style matters.
            ProjectileLine = new ProjectileLine(Vector2.Zero, Vector2.Zero, 1.0f, Color.Red, 0.4f, 0.5f);


        }

        /// <summary>
        /// The glow starts only if base.Fire reports that a shot was fired, so an empty or
        /// cooling-down weapon shows no glow.
        /// </summary>
        public override bool Fire()
        {
            if (base.Fire())
            {
                m_fireGlow.Start();
                return true;
            }

            return false;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Starts the hum when the weapon becomes selected and stops it when it is deselected.
            if (!m_hummingStarted && IsSelectedWeapon)
            {
                m_emitterRailgunHum.Play(false, true);
                m_hummingStarted = true;
            }
            else if (m_hummingStarted && !IsSelectedWeapon)
            {
                m_emitterRailgunHum.Stop();
                m_hummingStarted = false;
            }
        }

        /// <summary>
        /// Stops the hum and clears the flag, so the hum starts again if the weapon returns to a
        /// scene and is selected.
        /// </summary>
        protected override void RemovedFromScene()
        {
            base.RemovedFromScene();
            m_emitterRailgunHum.Stop();
            m_hummingStarted = false;
        }

        /// <summary>
        /// The pickup is added to the scene root at the weapon's global position before base.Drop
        /// runs, carrying CurrentAmmo.
        /// </summary>
        public override void Drop()
        {
            Manager.Scene.ActiveScene.Root.AddChild(new PickUps.Railgun(GlobalPosition, CurrentAmmo));
            base.Drop();
        }
    }
}
