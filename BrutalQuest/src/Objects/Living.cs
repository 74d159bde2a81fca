/*
 * Base for anything with health, kept as an integer with a text copy that every change rewrites.
 * Hit updates player statistics and subtracts damage. It also plays blood, decal and grunt effects
 * for hits above 1, then calls Died when health reaches zero. GiveHealth caps health at the
 * maximum. Update drains health above a threshold by one point per second and fades
 * HealthDropEffect. Sound emitters and the blood particle system are child objects, added in the
 * constructors and in SetSound.
 */
using System;
using XNaN;
using XNaN.Objects;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Objects.Collision;
using XNaN.Objects.Particles;
using Microsoft.Xna.Framework;
using System.Xml;
using BrutalQuest.Scenes;
using XNaN.Objects.Sound;
using BrutalQuest.Managers;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects
{
    public abstract class Living : SpriteObject
    {
        /// <summary>
        /// Text mirror of Health; every method that changes Health updates it in the same step.
        /// </summary>
        public string HealthText = "0";
        public int Health;

        ParticleSystem m_particleHitEffect;

        public int StartHealth = 0;
        /// <summary>
        /// Set to damage / 100 on each hit and reduced by one per second down to 0. A 25-point hit
        /// gives 0.25, which lasts a quarter second.
        /// </summary>
        public float HealthDropEffect = 0;

        int m_maxHealth;
        /// <summary>
        /// Health above this value drains one point per second in Update.
        /// </summary>
        int m_healthDropOver;
        float m_healthDropTimer;


        public SoundEmitter EmitterDie = null;
        public SoundEmitter EmitterGrunt = null;

        public Color BloodColor = Color.White;

        /// <summary>
        /// Start, maximum and drain threshold all equal the given health, so there is no overheal
        /// and no drain until SetHealthParameters changes them.
        /// </summary>
        public Living(int health)
            :base()
        {
            Health = health;
            HealthText = Health.ToString();
            StartHealth = health;
            m_maxHealth = health;
            m_healthDropOver = health;

            m_particleHitEffect = Manager.Particle.GetParticleSystemCopy("BloodSplatter");
            m_particleHitEffect.ParticleDepth = 0.55f;
            AddChild(m_particleHitEffect);
        }

        /// <summary>
        /// A Health attribute sets start, max and threshold to the same value. Without
        /// BloodSplatter="true" no hit effect is created, and Hit and Died skip it because it stays
        /// null.
        /// </summary>
        public Living(XmlNode node)
            : base(node)
        {
            bool tempBlood = false;

            String tempSoundDie = "", tempSoundGrunt = "";

            foreach (XmlAttribute attribute in node.Attributes)
                switch (attribute.Name)
                {
                    case "Health":
                        {
                            SetHealthParameters(int.Parse(attribute.Value), int.Parse(attribute.Value), int.Parse(attribute.Value));
                        }break;
                    case "BloodSplatter":
                        {
                            tempBlood = bool.Parse(attribute.Value);
                        }break;
                    case "DieSound":
                        {
                            // continue skips to the next attribute, leaving the name empty so
                            // SetSound creates no emitter for "None".
                            if (attribute.Value == "None")
                                continue;

                            tempSoundDie = attribute.Value;
                        }break;
                    case "GruntSound":
                        {
                            if (attribute.Value == "None")
                                continue;

                            tempSoundGrunt = attribute.Value;
                        }break;
                }

            if (tempBlood)
            {
                m_particleHitEffect = Manager.Particle.GetParticleSystemCopy("BloodSplatter");
                m_particleHitEffect.ParticleDepth = 0.55f;
                AddChild(m_particleHitEffect);
            }

            SetSound(tempSoundGrunt, tempSoundDie);
        }

        public Living()
        {
            m_particleHitEffect = Manager.Particle.GetParticleSystemCopy("BloodSplatter");
            m_particleHitEffect.ParticleDepth = 0.55f;
            AddChild(m_particleHitEffect);
        }

        /// <summary>
        /// Resets current health to startHealth as well; maxHealth caps GiveHealth, and
        /// healthDropOver starts the drain.
        /// </summary>
        public void SetHealthParameters(int startHealth, int maxHealth, int healthDropOver)
        {
            StartHealth = startHealth;
            Health = startHealth;
            HealthText = Health.ToString();
            m_maxHealth = maxHealth;
            m_healthDropOver = healthDropOver;
        }

        /// <summary>
        /// Only current health is restored; the maximum and the drain threshold stay as they were.
        /// </summary>
        public void ResetHealth()
        {
            Health = StartHealth;

            HealthText = Health.ToString();
        }

        public void SetHealth(int health)
        {
            Health = health;
            HealthText = Health.ToString();
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // With Health 120 and threshold 100, one point is lost each time the timer passes one
            // second, until Health reaches 100. At or below the threshold the timer is zeroed, so
            // partial seconds do not carry over.
            if (Health > m_healthDropOver)
            {
                m_healthDropTimer += deltaTime;

                if (m_healthDropTimer > 1)
                {
                    m_healthDropTimer = 0;
                    Health--;

                    HealthText = Health.ToString();
                }
            }
            else
                m_healthDropTimer = 0;

            if (HealthDropEffect > 0)
            {
                HealthDropEffect -= deltaTime;

                if (HealthDropEffect < 0)
                    HealthDropEffect = 0;
            }
        }

        /// <summary>
        /// Overflow above m_maxHealth is cut off, and only the applied part is recorded. Health 90,
        /// max 100, give 25 gives 115, toMuch 15, Health 100 and HealthGained +10.
        /// </summary>
        public void GiveHealth(int health)
        {
            int toMuch = 0;

            Health += health;

            if (Health > m_maxHealth)
            {
                toMuch = Health - m_maxHealth;
                Health -= toMuch;
            }

            HealthText = Health.ToString();

            if (this is Character)
                ((Character)this).OwnerPlayer.Statistics.HealthGained += (health - toMuch);
        }

        public virtual void Hit(int damage, Living byWho, Weapon weapon)
        {
            // Zero health marks the object as dead, so later hits do nothing.
            if (Health == 0)
                return;

            // The attacker is credited with the full damage, even if it exceeds the remaining
            // health.
            if (byWho != null && byWho is Character)
                ((Character)byWho).OwnerPlayer.Statistics.DamageDelivered += damage;

            if (this is Character)
            {
                // A character whose player has exited takes no damage; the attacker's statistic
                // was already added above.
                if (((Character)this).OwnerPlayer.Exited)
                    return;

                ((Character)this).OwnerPlayer.Statistics.HealthLost += damage;
            }

            // Hits of 1 point change health but play no blood, decal or grunt.
            if (damage > 1)
            {
                Manager.Get<DecalManager>("Decal").CreateNewDecal(BloodColor, 0.5f, DecalManager.DecalType.Blood, new Vector2(Position.X, Position.Y));

                if (m_particleHitEffect != null)
                {
                    m_particleHitEffect.ParticleEmitters[0].StartColor1 = m_particleHitEffect.ParticleEmitters[0].StartColor2 = BloodColor;
                    m_particleHitEffect.ParticleEmitters[1].StartColor1 = m_particleHitEffect.ParticleEmitters[1].StartColor2 = BloodColor;

                    // The splatter is pointed away from the attacker; with no attacker it uses
                    // rotation 0.
                    if (byWho != null)
                        m_particleHitEffect.RotateTo(GlobalPosition - byWho.GlobalPosition, false);
                    else
                        m_particleHitEffect.Rotation = 0;

                    m_particleHitEffect.Start();
                }

                if (EmitterGrunt != null)
                    EmitterGrunt.Play(false, true);
            }

            Health -= damage;

            HealthDropEffect = damage /100.0f;

            HealthText = Health.ToString();
            // Health is clamped to 0 before Died, and the zero check at the top then blocks
            // further hits.
            if (Health <= 0)
            {
                Health = 0;

                Died(byWho);
            }
        }

        /// <summary>
        /// Old emitters are disposed only while still children of this object. An empty cue name
        /// leaves that emitter null.
        /// </summary>
        public void SetSound(String gruntCueName, String dieCueName)
        {
            if (EmitterGrunt != null)
                if (HasChild(EmitterGrunt))
                {
                    EmitterGrunt.Dispose();
                    EmitterGrunt = null;
                }

            if (EmitterDie != null)
                if (HasChild(EmitterDie))
                {
                    EmitterDie.Dispose();
                    EmitterDie = null;
                }

            if (gruntCueName != "")
            {
                EmitterGrunt = new SoundEmitter("Main", gruntCueName, true);
                AddChild(EmitterGrunt);
            }

            if (dieCueName != "")
            {
                EmitterDie = new SoundEmitter("Main", dieCueName, true);
                AddChild(EmitterDie);
            }
        }

        /// <summary>
        /// The death sound is skipped when the object killed itself, and any running blood effect
        /// is stopped.
        /// </summary>
        public virtual void Died(Living byWho)
        {
            Health = 0;
            HealthText = "0";

            if (byWho != this)
            {
                if (EmitterDie != null)
                    EmitterDie.Play(false, true);
            }

            if (m_particleHitEffect != null)
                m_particleHitEffect.Stop();
        }
    }
}
