/*
 * A projectile weapon fires blue tesla shots with a looping fire sound, a spark effect when shots
 * ricochet and a visible projectile line. A muzzle glow starts only on shots that actually fire.
 * Dropping the rifle leaves a pickup that keeps the remaining ammo.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.Objects.Particles;
using BrutalQuest.Objects.PickUps;

namespace BrutalQuest.Objects.Weapons
{
    class TeslaRifle : ProjectileWeapon
    {
        private ParticleSystem m_fireGlow;

        public TeslaRifle(int ammo)
            : base(1, 20, WeaponType.TeslaRifle, 4, 0.01f, 999)
        {
            Sprite = Manager.Sprite.GetSpriteCopy("TeslaRifle");
            Sprite.ChangeAnimation("BASE", true);
            Size = new Vector2(0.8f, 0.8f);
            // Any ammo value below 1 gives the default 600 rounds.
            if (ammo < 1)
            {
                AddAmmo(600);
            }
            else
            {
                AddAmmo(ammo);
            }

            m_fireGlow = Manager.Particle.GetParticleSystemCopy("GunfireGlowBlue");
            m_fireGlow.Position = new Vector2(0.21f, -0.4f);
            m_fireGlow.ParticleDepth = 0;
            AddChild(m_fireGlow);

            SetProjectile(0, new Vector2(0.21f, -0.4f), new Vector2(-0.1f, -1f));
            SetSound("TeslaRifleFire");
            LoopingFireSound = true;
            RicochetParticleEffect = "TeslaHitspark";
            // The line starts with zero endpoints; it is given its look here, in cornflower blue.
            ProjectileLine = new ProjectileLine(Vector2.Zero, Vector2.Zero, 0.5f, Color.CornflowerBlue, 0.08f, 3f);
        }

        public override bool Fire()
        {
            // The glow starts only when the base weapon reports a shot, so a failed fire shows no
            // flash.
            if (base.Fire())
            {
                m_fireGlow.Start();
                return true;
            }
            return false;
        }

        public override void Drop()
        {
            // Spawns the matching pickup at the rifle's world position, carrying CurrentAmmo,
            // before the base drop logic runs.
            Manager.Scene.ActiveScene.Root.AddChild(new BrutalQuest.Objects.PickUps.TeslaRifle(GlobalPosition, CurrentAmmo));
            base.Drop();
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
        }
    }
}
