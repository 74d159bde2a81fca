/*
 * Weapon base for guns whose shots fly over time. The constructor stores the projectile settings.
 * Each allowed Fire counts one shot, takes the muzzle position and a randomly spread direction
 * from the current global transform, and adds a new TravellingProjectile to the active scene root.
 * From then on the projectile handles its own collision, damage and hit statistics.
 */
using System;
using BrutalQuest.Objects.PickUps;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Graphics;
using XNaN.Objects;

namespace BrutalQuest.Objects.Weapons
{
    public class TravellingWeapon : Weapon
    {
        private Vector2 m_size = Vector2.One;
        /// <summary>
        /// Every projectile this weapon fires receives this same Sprite instance.
        /// </summary>
        private Sprite m_sprite = null;
        private Vector2 m_position = Vector2.Zero;
        private Vector2 m_direction = -Vector2.UnitY;
        private System.Random m_random = new System.Random();
        private float m_speed;
        private float m_lifeTime;
        private float m_inaccuricy;
        private string m_ricochetParticleEffect = "Ricochet";
        private string m_travelParticleEffect;
        private bool m_explode;
        private Single m_range;
        
        public TravellingWeapon(Sprite sprite, String travelParticleEffect, float speed, Vector2 size, float lifeTime, Vector2 position,
            Vector2 direction, float inaccuricy, String ricochetParticleEffect, WeaponType type, int damage, float coolDown,
            int maxAmmunition, Boolean explode, float range) :
            base(type, damage, coolDown, maxAmmunition)
        {
            m_sprite = sprite;
            // Starts the BASE animation once on that shared sprite.
            m_sprite.ChangeAnimation("BASE", true);
            m_speed = speed;
            m_size = size;
            m_lifeTime = lifeTime;
            m_position = position;
            m_direction = direction;
            m_inaccuricy = inaccuricy;
            m_ricochetParticleEffect = ricochetParticleEffect;
            m_travelParticleEffect = travelParticleEffect;
            m_explode = explode;
            m_range = range;
        }

        public override Boolean Fire()
        {
            if (base.Fire())
            {
                // One shot is counted per Fire; ShotsHit is incremented later by the projectile
                // itself.
                this.Holder.OwnerPlayer.Statistics.ShotsFired++;
                Vector2 direction = new Vector2();
                Vector2 source = Vector2.Transform(m_position, GlobalMatrix);
                if (m_inaccuricy > 0)
                {
                    // Same spread formula as ProjectileWeapon, giving an offset in [-I, I). With I
                    // = 0.1 and r = 0.2 it is 0.04 - 0.1 = -0.06 rad.
                    direction = Vector2.Transform(m_direction,
                        Matrix.CreateRotationZ(GlobalRotation + (((Single) m_random.NextDouble() / (0.5f / m_inaccuricy)) - m_inaccuricy)));
                }
                else
                {
                    direction = Vector2.Transform(m_direction,
                        Matrix.CreateRotationZ(GlobalRotation));
                }
                // Velocity is direction times speed, so an unnormalised direction changes the real
                // speed. The holder and this weapon are passed on so damage and statistics are
                // credited to them.
                Manager.Scene.ActiveScene.Root.AddChild(new TravellingProjectile(this.Holder, this, Damage, m_sprite, m_travelParticleEffect,
                    m_size, m_speed, m_lifeTime, source, direction*m_speed, m_ricochetParticleEffect, m_explode, m_range));
                return true;
            }
            return false;
        }
    }
}
