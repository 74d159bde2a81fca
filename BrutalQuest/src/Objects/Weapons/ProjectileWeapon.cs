/*
 * Hitscan weapon base. Each Fire casts one ray per configured projectile from the current global
 * transform, works out what each ray struck, damages Living targets, and records shots fired and
 * hit on the holder's player statistics. For each ray it also stores a tracer line on the holder
 * and spawns ricochet particles. Subclasses must fill the per-projectile muzzle offsets and
 * directions through SetProjectile, because the arrays start as zero vectors. GoThrough chooses
 * between piercing every non-Character hit up to the first Tile and stopping at the nearest hit.
 */
using System;
using System.Collections.Generic;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.Graphics;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Particles;

namespace BrutalQuest.Objects.Weapons
{
    public class ProjectileWeapon : Weapon
    {
        /// <summary>
        /// Half-width, in radians, of the random angle added to each ray. Zero or less fires
        /// exactly along the rotated direction.
        /// </summary>
        public float Inaccuricy = 0.1f;
        /// <summary>
        /// When set, a multi-ray volley counts as one shot fired, and hit counting in Fire is gated
        /// by didHit.
        /// </summary>
        public bool CountProjetilesAsOne;
        private System.Random m_random = new System.Random();
        /// <summary>
        /// Rays per Fire; also the length of both arrays below.
        /// </summary>
        private int m_projectileCount;

        /// <summary>
        /// Local muzzle offsets and directions indexed by projectile id, transformed by
        /// GlobalMatrix and GlobalRotation on each shot.
        /// </summary>
        private Vector2[] m_projectilePositions;
        private Vector2[] m_projectileDirections;

        private float m_range;

        /// <summary>
        /// Template copied into every tracer line stored on the holder.
        /// </summary>
        protected ProjectileLine ProjectileLine = new ProjectileLine(Vector2.Zero, Vector2.Zero, 0.5f, Color.White, 0.02f, 1.5f);

        /// <summary>
        /// Piercing mode; selects the first of the two hit-handling branches in Fire.
        /// </summary>
        public bool GoThrough;
        public string RicochetParticleEffect = "Ricochet";

        /// <summary>
        /// projectileCount sizes the arrays, so SetProjectile ids must lie in 0..projectileCount-1.
        /// </summary>
        public ProjectileWeapon(int projectileCount, float range, WeaponType type, int damage, float coolDown,
            int maxAmmunition) :
            base(type, damage, coolDown, maxAmmunition)
        {
            m_projectilePositions = new Vector2[projectileCount];
            m_projectileDirections = new Vector2[projectileCount];
            m_range = range;
            m_projectileCount = projectileCount;
        }

        /// <summary>
        /// An id outside the array bounds throws IndexOutOfRangeException.
        /// </summary>
        protected void SetProjectile(int id, Vector2 position, Vector2 direction)
        {
            m_projectilePositions[id] = position;
            m_projectileDirections[id] = direction;
        }

        public override bool Fire()
        {
            // When the base Weapon.Fire refuses the shot, nothing is cast and false is returned.
            if (base.Fire())
            {
                Single rotation = GlobalRotation;
                Vector2 direction = new Vector2();
                Vector2 source = new Vector2();
                Vector2 end = new Vector2();
                List<RayCollisionResult> collisionResults = null;
                // Statistics are updated before any ray is cast, so the volley counts as fired
                // even if every ray misses; a 6-ray shotgun adds 1 or 6.
                if (CountProjetilesAsOne)
                {
                    this.Holder.OwnerPlayer.Statistics.ShotsFired++;
                }
                else
                {
                    this.Holder.OwnerPlayer.Statistics.ShotsFired +=
                        this.m_projectileCount;
                }

                // Shared across the rays of one volley so that CountProjetilesAsOne can limit hit
                // counting.
                bool didHit = false;
                for (int i = 0; i < m_projectileCount; i++)
                {
                    source = Vector2.Transform(m_projectilePositions[i], GlobalMatrix);
                    if (Inaccuricy > 0)
                    {
                        direction = Vector2.Transform(m_projectileDirections[i],
                            Matrix.CreateRotationZ(rotation + (((Single)m_random.NextDouble() / (0.5f / Inaccuricy)) - Inaccuricy)));
                    }
                    else
                    {
                        direction = Vector2.Transform(m_projectileDirections[i],
                            Matrix.CreateRotationZ(rotation));
                    }
                    // The end point lies range times the direction's length away, so an
                    // unnormalised direction lengthens the ray.
                    end = source + direction * m_range;

                    RayCollisionResult collisionResult = null;
                    // Sentinel for the nearest-hit search. The first candidate is always taken, so
                    // this value never filters anything.
                    Single lastLengthSquared = 999999f;
                    Single lengthSquared = 0;

                    // The squared range is passed along. If the ray reports no hit, no tracer is
                    // recorded for this projectile.
                    if (XNaN.Manager.Collision.CheckRay(ref source, ref end, out collisionResults, false, m_range * m_range))
                    {
                        if (GoThrough)
                        {
                            // Hits are kept sorted by ascending squared distance from the muzzle,
                            // with one entry per object.
                            LinkedList<RayCollisionResult> results = new LinkedList<RayCollisionResult>();
                            for (int j = 0; j < collisionResults.Count; j++)
                            {
                                // Characters are skipped entirely, so piercing rays pass straight
                                // through them.
                                if (!(collisionResults[j].Object is Character))
                                {
                                    lengthSquared = (collisionResults[j].Position - source).LengthSquared();
                                    if (results.Count == 0)
                                    {
                                        results.AddLast(collisionResults[j]);
                                    }
                                    else
                                    {
                                        LinkedListNode<RayCollisionResult> node = null;
                                        Boolean wasOnList = false;

                                        // For an entry on the same object, the entry is replaced
                                        // only if the new point is closer, then the scan stops.
                                        // Otherwise the scan tracks the nearest existing entry
                                        // lying farther than the new hit, which becomes the
                                        // insertion point.
                                        foreach (var entry in results)
                                        {
                                            if (entry.Object == collisionResults[j].Object)
                                            {
                                                if (lengthSquared <
                                                    (entry.Position - source).LengthSquared())
                                                {
                                                    results.Find(entry).Value = collisionResults[j];
                                                    node = null;
                                                    wasOnList = true;
                                                    break;
                                                }
                                                node = null;
                                                wasOnList = true;
                                                break;
                                            }
                                            Single tmpDistanceSquared = (entry.Position - source).LengthSquared();
                                            if (lengthSquared < tmpDistanceSquared)
                                            {
                                                if (node == null)
                                                {
                                                    node = results.Find(entry);
                                                }
                                                else
                                                {
                                                    if (tmpDistanceSquared < ((node.Value.Position - source).LengthSquared()))
                                                    {
                                                        node = results.Find(entry);
                                                    }
                                                }
                                            }
                                        }
                                        // Example: existing distances 1, 4, 9 and a new hit at 5.
                                        // Only 9 is farther, so the new hit goes before it, giving
                                        // 1, 4, 5, 9. With no farther entry it goes last.
                                        if (!wasOnList)
                                        {
                                            if (node != null)
                                            {
                                                results.AddBefore(node, collisionResults[j]);
                                            }
                                            else
                                            {
                                                results.AddLast(collisionResults[j]);
                                            }
                                        }
                                    }
                                }
                            }
                            var hit = false;
                            if (results.Count > 0)
                            {
                                // Walks the hits from nearest outward, giving each one a tracer
                                // from the muzzle and a ricochet effect.
                                foreach (var collResult in results)
                                {
                                    // ProjectileI++ % 10 cycles through slots 0..9, overwriting
                                    // older tracers; for example, ProjectileI 23 writes slot 3.
                                    this.Holder.ProjectileLines[
                                        this.Holder.ProjectileI++%10] = new ProjectileLine(source, collResult.Position,
                                        this.ProjectileLine);
                                    var ricochet = Manager.Particle.GetParticleSystemCopy(RicochetParticleEffect);
                                    ricochet.Position = collResult.Position;
                                    ricochet.RemoveWhenDone = true;
                                    ricochet.Start();
                                    Manager.Scene.ActiveScene.Root.AddChild(ricochet);

                                    // Each Living object on the list takes full Damage, so one
                                    // piercing ray can damage several of them.
                                    if (collResult.Object is Living)
                                    {
                                        ((Living) collResult.Object).Hit(this.Damage, this.Holder, this);

                                        if (Holder != null)
                                        {
                                            // This reduces to: count the hit unless
                                            // CountProjetilesAsOne is set and an earlier ray
                                            // already hit.
                                            if ((!didHit && CountProjetilesAsOne) || !CountProjetilesAsOne)
                                            {
                                                this.Holder.OwnerPlayer.Statistics.ShotsHit++;
                                            }
                                            hit = true;
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        // The first Tile ends the walk and anything farther is
                                        // ignored. Other non-Living objects only get their tracer
                                        // and effect.
                                        if (collResult.Object is Tile)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // didHit is replaced by this ray's outcome, not combined with
                                // earlier rays.
                                didHit = hit;
                                results.Clear();
                            }
                            else
                            {
                                // Every hit was a Character, so the tracer runs to the full end
                                // point.
                                this.Holder.ProjectileLines[this.Holder.ProjectileI++%10] = new ProjectileLine(source, end,
                                    this.ProjectileLine);
                            }
                        }
                        else
                        {
                            // Nearest-hit search that skips Characters and the holder. The first
                            // candidate is taken unconditionally; later ones replace it only if
                            // strictly closer.
                            for (int j = 0; j < collisionResults.Count; j++)
                            {
                                if ((!(collisionResults[j].Object is Character) && collisionResults[j].Object != this.Holder))
                                {
                                    if (collisionResult != null)
                                    {
                                        if (!((lengthSquared = (collisionResults[j].Position - source).LengthSquared()) <
                                              lastLengthSquared))
                                        {
                                            continue;
                                        }
                                    }
                                    collisionResult = collisionResults[j];
                                    lastLengthSquared = (collisionResults[j].Position - source).LengthSquared();
                                }
                            }

                            if (collisionResult != null)
                            {
                                // A non-Living nearest hit still stops the ray but deals no
                                // damage.
                                if (collisionResult.Object is Living)
                                {
                                    ((Living) collisionResult.Object).Hit(this.Damage * m_shotsFired, this.Holder, this);

                                    if (Holder != null)
                                    {
                                        if ((!didHit && CountProjetilesAsOne) || !CountProjetilesAsOne)
                                        {
                                            this.Holder.OwnerPlayer.Statistics.ShotsHit++;
                                        }
                                        didHit = true;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                // The tracer ends at the impact point whether or not the target
                                // was Living.
                                this.Holder.ProjectileLines[this.Holder.ProjectileI++%10] = new ProjectileLine(source, collisionResult.Position,
                                    this.ProjectileLine);

                                var ricochet = Manager.Particle.GetParticleSystemCopy(RicochetParticleEffect);
                                ricochet.Position = collisionResult.Position;
                                ricochet.RemoveWhenDone = true;
                                ricochet.Start();
                                Manager.Scene.ActiveScene.Root.AddChild(ricochet);
                            }
                            else
                            {
                                // Every candidate was filtered out, so the tracer spans the full
                                // range.
                                this.Holder.ProjectileLines[this.Holder.ProjectileI++%10] = new ProjectileLine(source, end,
                                    this.ProjectileLine);
                            }
                        }
                    }
                }
                // True whenever the shot was allowed, regardless of what it hit.
                return true;
            }
            return false;
        }
    }
}
