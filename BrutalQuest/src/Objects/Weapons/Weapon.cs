/*
 * Base weapon held by a character. It tracks ammunition against a cap and a cooldown timer that
 * advances only while the weapon is selected. Fire spends several shots at once when more than one
 * cooldown period has built up. The fire sound plays either once per shot or as a loop that is
 * started and stopped on frame edges. In survival mode the stock is set huge and is never deducted
 * or topped up.
 */
using System;

using Microsoft.Xna.Framework;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN;
using static XNaN.Manager;
using XNaN.Graphics;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects.Weapons
{
    public class Weapon : SpriteObject
    {
        #region Member Variables
        protected int Damage;
        private float m_coolDownTimer;
        private float m_cooldown;
        protected bool FiredThisFrame;
        protected bool FiredLastFrame;
        protected bool LoopingFireSound;
        private int m_maxAmmunition;
        private int m_currentAmmunition;
        protected short m_shotsFired;

        protected bool Survival;

        private bool m_isSelectedWeapon;

        public SoundEmitter EmitterWeaponFire;

        public WeaponType Type;
        public Character Holder;
        #endregion

        #region Initialize, Update and Misc
        public Weapon(WeaponType type, int damage, float coolDown, int maxAmmunition)
        {
            Damage = damage;
            m_cooldown = coolDown;

            // Starting the timer full lets the first Fire after selection shoot at once.
            m_coolDownTimer = m_cooldown;

            m_currentAmmunition = 0;
            m_maxAmmunition = maxAmmunition;

            Depth = 0.505f;

            m_isSelectedWeapon = false;

            Visible = false;

            Type = type;

            // The game mode is read from the Load screen at construction; the Survival flag stops
            // Fire and AddAmmo from changing the huge stock set here.
            if (((Screens.Load)Screen.Get("Load")).GameMode == Screens.GameMode.Survival)
            {
                SetAmmo(99999999);
                Survival = true;
            }
        }
        public override void Dispose()
        {
            base.Dispose();
            Holder = null;
        }
        public static Weapon GetWeaponByType(WeaponType type)
        {
            switch (type)
            {
                case WeaponType.Uzi: return new Uzi(-1);
                case WeaponType.Shotgun: return new Shotgun(-1);
                case WeaponType.GatlingGun: return new GatlingGun(-1);
                case WeaponType.TeslaRifle: return new TeslaRifle(-1);
                case WeaponType.PlasmaGun: return new PlasmaGun(-1);
                case WeaponType.Railgun: return new Railgun(-1);
                case WeaponType.GutRipper: return new GutRipper();
                case WeaponType.RocketLauncher:
                    {
                        return new RocketLauncher(-1);
                    }
                default: return null;
            }
        }
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            if (m_isSelectedWeapon)
            {
                // The timer is capped at one cooldown before the frame time is added, so idle time
                // never banks more than one shot plus one frame. Example: cooldown 0.1, timer 0.3,
                // delta 0.05 gives a clamp to 0.1 and then 0.15.
                if (m_coolDownTimer >= m_cooldown)
                {
                    m_coolDownTimer = m_cooldown;
                }
                m_coolDownTimer += deltaTime;
            }

            if (LoopingFireSound)
            {
                // The looping sound starts on the first frame with a Fire call and stops on the
                // first frame without one. FiredThisFrame is reset after this check, so it
                // reflects only the Fire calls made since the previous Update.
                if (FiredThisFrame && !FiredLastFrame)
                {
                    EmitterWeaponFire.Play(false, true);
                }
                else if (!FiredThisFrame && FiredLastFrame)
                {
                    EmitterWeaponFire.Stop();
                }
            }


            FiredLastFrame = FiredThisFrame;
            FiredThisFrame = false;
        }
        public virtual bool Fire()
        {
            // This flag is set whenever ammo remains, even while cooling down, so a held trigger
            // keeps a looping sound running between shots.
            if (m_currentAmmunition > 0)
            {
                FiredThisFrame = true;
            }
            if (m_coolDownTimer >= m_cooldown)
            {
                // Shots are the whole cooldown periods elapsed, capped at the remaining ammo.
                // Example: cooldown 0.05 and timer 0.13 give 2 shots and leave 0.03; with only 1
                // round left, 1 shot is spent and the timer keeps 0.08.
                m_shotsFired = (short)(m_coolDownTimer / m_cooldown);
                if (m_currentAmmunition > 0)
                {
                    if (m_shotsFired > m_currentAmmunition)
                    {
                        m_shotsFired = (short)m_currentAmmunition;
                    }
                    m_coolDownTimer -= m_cooldown * m_shotsFired;
                    if (!Survival)
                    {
                        m_currentAmmunition -= m_shotsFired;
                    }
                    if ((EmitterWeaponFire != null) && !LoopingFireSound)
                    {
                        EmitterWeaponFire.Play(false, true);
                    }
                    return true;
                }
            }
            return false;
        }
        public virtual void AddAmmo(int nAmmunition)
        {
            if (!Survival)
            {
                m_currentAmmunition += nAmmunition;
                if (m_currentAmmunition > m_maxAmmunition)
                {
                    // Trims the excess so the count ends at the cap: with max 50 and current 45,
                    // adding 10 gives 55, minus 5, so 50.
                    m_currentAmmunition -= m_currentAmmunition - m_maxAmmunition;
                }
            }
        }
        public void SetAmmo(int ammunition)
        {
            m_currentAmmunition = ammunition;
        }
        public virtual void Selected()
        {
            m_isSelectedWeapon = true;
            Visible = true;
        }
        public virtual void DeSelected()
        {
            m_isSelectedWeapon = false;
            Visible = false;
        }
        public int CurrentAmmo
        {
            get
            {
                return m_currentAmmunition;
            }
        }
        public int MaxAmmo
        {
            get
            {
                return m_maxAmmunition;
            }
        }
        public bool IsSelectedWeapon
        {
            get
            {
                return m_isSelectedWeapon;
            }
        }
        public void SetSound(String fireSound)
        {
            // Any previous emitter is removed first, and an empty name installs no new one.
            if (EmitterWeaponFire != null && HasChild(EmitterWeaponFire))
            {
                RemoveChild(EmitterWeaponFire);
            }
            if (fireSound != "")
            {
                EmitterWeaponFire = new SoundEmitter("Main", fireSound, true);
                AddChild(EmitterWeaponFire);
            }
        }
        public virtual void Drop()
        {
            this.Dispose();
        }
        #endregion
    }
}
