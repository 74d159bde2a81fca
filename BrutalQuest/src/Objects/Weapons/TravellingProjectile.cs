/*
 * Moving projectile spawned by TravellingWeapon. Each Update advances it by velocity times
 * deltaTime and asks the collision manager whether that step hits something. On impact it either
 * calls Map.Explosion, damages a Living target, or just spawns a ricochet effect, and in every
 * impact case it disposes itself. Characters and collision triggers are flown through. The
 * projectile also disposes itself once its accumulated time exceeds its life time.
 */
using System;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Graphics;
using XNaN.Objects;
using XNaN.Objects.Collision;

namespace BrutalQuest.Objects.Weapons
{
    public class TravellingProjectile : SpriteObject
    {
        private float m_speed;
        private float m_lifeTime;
        private float m_lifeTimer;
        private Vector2 m_velocity = Vector2.Zero;
        private Character m_owner;
        private Weapon m_weapon;
        private int m_damage;
        private String m_ricochetParticleEffect;
        private Boolean m_explode;
        private Single m_range;

        /// <summary>
        /// Update uses velocity as given, so the caller must already have scaled it by speed.
        /// </summary>
        public TravellingProjectile(Character owner, Weapon weapon, int damage, Sprite sprite,
            String travelParticleEffect, Vector2 size, float speed, float lifeTime, Vector2 position,
            Vector2 velocity, String ricochetParticleEffect, Boolean explode, Single range)
        {
            m_owner = owner;
            m_weapon = weapon;
            m_damage = damage;
            Sprite = sprite;
            Size = size;
            // The hit box matches the projectile's size and starts disabled.
            HitBox = new HitBox(Vector2.Zero, size);
            HitBoxEnabled = false;
            m_speed = speed;
            m_lifeTime = lifeTime;
            Position = position;
            m_velocity = velocity;
            // Orients the sprite along the direction of travel.
            RotateTo(m_velocity, false);
            m_ricochetParticleEffect = ricochetParticleEffect;
            m_explode = explode;
            m_range = range;
            // The optional trail effect is started at once and attached as a child, so it moves
            // with the projectile.
            if (travelParticleEffect != null)
            {
                var travelParticle = XNaN.Manager.Particle.GetParticleSystemCopy(travelParticleEffect);
                travelParticle.Start();
                AddChild(travelParticle);
            }
        }

        /// <summary>
        /// Clears the owner and weapon references before base disposal.
        /// </summary>
        public override void Dispose()
        {
            m_owner = null;
            m_weapon = null;
            base.Dispose();
        }

        public override void Update(Single deltaTime)
        {
            // The life time check comes first, so an expired projectile is removed without a final
            // collision test. With lifeTime 4, it ends on the first frame where the summed
            // deltaTime exceeds 4.
            m_lifeTimer += deltaTime;
            if (m_lifeTimer > m_lifeTime)
            {
                this.Dispose();
                return;
            }

            if (IsUpdated)
            {
                // The candidate position is tested before moving, so impacts are detected ahead of
                // the step.
                Vector2 endPosition = GlobalPosition + m_velocity * deltaTime;

                HitTestResult testResult;
                if ((testResult = XNaN.Manager.Collision.CheckOne(this, ref endPosition, 3F)) != null)
                {
                    // Explosive projectiles detonate on anything except Characters and collision
                    // triggers. A Living target adds a hit to the owner's statistics, and damage
                    // is left to Map.Explosion.
                    if (m_explode && !(testResult.Object is Character) && !(testResult.Object is BrutalQuest.Objects.Interactive.CollisionTrigger))
                    {
                        if (testResult.Object is Living)
                        {
                            m_owner.OwnerPlayer.Statistics.ShotsHit++;
                        }
                        // The projectile moves onto the impact step and updates before any effect
                        // spawns, so effects appear at the contact point. The cast requires the
                        // active scene to be a Map.
                        this.Translate(m_velocity * deltaTime);
                        base.Update(deltaTime);
                        ((Map) Manager.Scene.ActiveScene).Explosion(GlobalPosition, m_range,
                            m_ricochetParticleEffect, m_damage, m_owner);
                        this.Dispose();
                        return;
                    }
                    // Non-explosive projectiles damage only Living objects that are not
                    // Characters.
                    if (testResult.Object is Living && !(testResult.Object is Character))
                    {
                        if (testResult.Object != m_owner)
                        {
                            this.Translate(m_velocity * deltaTime);
                            base.Update(deltaTime);

                            ((Living) testResult.Object).Hit(m_damage, m_owner, m_weapon);
                            m_owner.OwnerPlayer.Statistics.ShotsHit++;

                            var ricochet = Manager.Particle.GetParticleSystemCopy(m_ricochetParticleEffect);
                            ricochet.Position = GlobalPosition;
                            ricochet.RemoveWhenDone = true;
                            ricochet.Start();
                            Manager.Scene.ActiveScene.Root.AddChild(ricochet);
                            this.Dispose();
                            return;
                        }
                    }
                    else
                    {
                        // Any other object that is not a Character or trigger stops the projectile
                        // with only a ricochet effect.
                        if (!(testResult.Object is Character) && !(testResult.Object is BrutalQuest.Objects.Interactive.CollisionTrigger))
                        {
                            this.Translate(m_velocity * deltaTime);
                            base.Update(deltaTime);


                            var ricochet = Manager.Particle.GetParticleSystemCopy(m_ricochetParticleEffect);
                            ricochet.Position = GlobalPosition;
                            ricochet.RemoveWhenDone = true;
                            ricochet.Start();
                            Manager.Scene.ActiveScene.Root.AddChild(ricochet);
                            this.Dispose();
                            return;
                        }
                    }
                }

                // No hit, or a Character or trigger in the way: the projectile keeps flying.
                this.Translate(m_velocity * deltaTime);
            }
            // When IsUpdated is false, the projectile is neither moved nor collision-tested, but
            // base.Update still runs.
            base.Update(deltaTime);
        }
    }
}
