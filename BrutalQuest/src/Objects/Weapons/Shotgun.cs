/*
 * Six-pellet hitscan shotgun. The base is set up with 6 rays, range 5, damage 20, cool-down 1 and
 * capacity 74. The constructor places every pellet at one muzzle point with a fixed fan of
 * directions, and a successful Fire also restarts the muzzle glow particles.
 */
using System;
using BrutalQuest.Objects.PickUps;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Graphics;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Particles;

namespace BrutalQuest.Objects.Weapons
{
    internal class Shotgun : ProjectileWeapon
    {
        private ParticleSystem m_fireGlowRight;

        public Shotgun(Int32 ammo) :
            base(6, 5, WeaponType.Shotgun, 20, 1f, 74)
        {
            Sprite = Manager.Sprite.GetSpriteCopy("Shotgun");
            Sprite.ChangeAnimation("BASE", false);
            Scale = new Vector2(0.68f, 0.68f);
            // An ammo count below 1 means a fresh gun loaded with 30.
            if (ammo < 1)
            {
                AddAmmo(30);
            }
            else
            {
                AddAmmo(ammo);
            }


            // Glow effect attached as a child, so it follows the gun's transform; it is started
            // only on a successful Fire.
            m_fireGlowRight = Manager.Particle.GetParticleSystemCopy("FireglowShotgun");
            m_fireGlowRight.Position = new Vector2(0.31f, -0.65f);
            m_fireGlowRight.ParticleDepth = 0f;
            this.AddChild(m_fireGlowRight);
            // All pellets share offset (0.31, -0.6). Their x components of ±0.1, ±0.2 and ±0.4 fan
            // them out symmetrically, and normalising keeps each ray at the full range of 5 before
            // the base 0.1 random spread is added.
            SetProjectile(0, new Vector2(0.31f, -0.6f), Vector2.Normalize(new Vector2(-0.1f, -1f)));
            SetProjectile(1, new Vector2(0.31f, -0.6f), Vector2.Normalize(new Vector2(-0.4f, -1f)));
            SetProjectile(2, new Vector2(0.31f, -0.6f), Vector2.Normalize(new Vector2(-0.2f, -1f)));
            SetProjectile(3, new Vector2(0.31f, -0.6f), Vector2.Normalize(new Vector2(0.2f, -1f)));
            SetProjectile(4, new Vector2(0.31f, -0.6f), Vector2.Normalize(new Vector2(0.4f, -1f)));
            SetProjectile(5, new Vector2(0.31f, -0.6f), Vector2.Normalize(new Vector2(0.1f, -1f)));

            this.SetSound("ShotgunFire");
        }

        public override Boolean Fire()
        {
            if (base.Fire())
            {
                m_fireGlowRight.Start();
                return true;
            }
            return false;
        }

        public override void Drop()
        {
            // GlobalPosition and CurrentAmmo are read before base.Drop runs.
            Manager.Scene.ActiveScene.Root.AddChild(new PickUps.Shotgun(GlobalPosition, CurrentAmmo));
            base.Drop();
        }
    }
}
