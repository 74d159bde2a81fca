/*
 * Weapon with two projectile origins at mirrored muzzle offsets, each paired with a child glow
 * particle system that starts only when the base weapon reports a shot. Dropping it leaves a
 * pickup that holds the remaining ammo.
 */
using XNaN.Objects;
using XNaN;
using XNaN.Objects.Network;
using XNaN.Scenes;
using Microsoft.Xna.Framework;
using BrutalQuest.Objects.PickUps;
using XNaN.Objects.Particles;
using Microsoft.Xna.Framework.Graphics;

namespace BrutalQuest.Objects.Weapons
{
	class Uzi : ProjectileWeapon
	{
		private ParticleSystem m_fireGlowLeft;
		private ParticleSystem m_fireGlowRight;
		public Uzi(int ammo)
			: base(2, 20f, WeaponType.Uzi, 5, 0.1f, 300)
		{
			Sprite = Manager.Sprite.GetSpriteCopy("Uzi");
			Sprite.ChangeAnimation("BASE", false);
			Size = new Vector2(0.68f, 0.68f);
			// Ammo below 1 falls back to 300: Uzi(0) starts with 300, Uzi(45) with 45.
			if(ammo < 1)
				AddAmmo(300);
			else
				AddAmmo(ammo);

			m_fireGlowLeft = Manager.Particle.GetParticleSystemCopy("GunfireGlow");
			m_fireGlowLeft.Position = new Vector2(-0.25f, -0.25f);
			m_fireGlowLeft.ParticleDepth = 0;
			AddChild(m_fireGlowLeft);

			m_fireGlowRight = Manager.Particle.GetParticleSystemCopy("GunfireGlow");
			m_fireGlowRight.Position = new Vector2(0.25f, -0.25f);
			m_fireGlowRight.ParticleDepth = 0;
			AddChild(m_fireGlowRight);

			// Origins 0 and 1 sit on the two glow offsets, and both aim along negative Y.
			SetProjectile(0, new Vector2(-0.25f, -0.25f), new Vector2(0, -1));
			SetProjectile(1, new Vector2(0.25f, -0.25f), new Vector2(0, -1));

			SetSound("UziFire");
			LoopingFireSound = true;
		}

		public override bool Fire()
		{
			if(base.Fire())
			{
				m_fireGlowLeft.Start();
				m_fireGlowRight.Start();
				return true;
			}
			return false;
		}

		public override void Drop()
		{
			// The pickup is created before base.Drop and takes this weapon's position and ammo;
			// with no active scene nothing is left behind.
			if(Manager.Scene.ActiveScene != null)
				Manager.Scene.ActiveScene.Root.AddChild(new BrutalQuest.Objects.PickUps.Uzi(GlobalPosition, CurrentAmmo));
			base.Drop();
		}
	}
}
