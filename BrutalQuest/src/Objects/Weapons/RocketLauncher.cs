/*
 * The rocket launcher weapon. It fires a travelling rocket projectile set up through the base
 * constructor and starts with at least 25 ammo. Drop puts a rocket launcher pickup holding the
 * remaining ammo back into the scene.
 */
using BrutalQuest.Objects.PickUps;
using Microsoft.Xna.Framework;
using XNaN;
using static XNaN.Manager;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Particles;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects.Weapons
{
    public class RocketLauncher : TravellingWeapon
    {
        public RocketLauncher(int ammo)
            : base(XNaN.Manager.Sprite.GetSpriteCopy("RocketProjectile"), "MissileEffect", 7.0f, new Vector2(0.5f, 0.5f), 4.0f, new Vector2(0.25f, -0.25f), new Vector2(-0.11f, -1.0f), 0.01f, "ExplosionRocketLauncher", WeaponType.RocketLauncher, 350, 0.8f, 50, true, 2.25f)
        {
            Sprite = Manager.Sprite.GetSpriteCopy("RocketLauncher");
            Sprite.ChangeAnimation("BASE", false);
            Size = new Vector2(0.8f, 0.8f);

            // An ammo value below 1 gives the default 25 rockets.
            if (ammo < 1)
                AddAmmo(25);
            else
                AddAmmo(ammo);

            SetSound("RocketLauncherFire");
        }

        /// <summary>
        /// Returns whatever base.Fire reports, with no extra effect.
        /// </summary>
        public override bool Fire()
        {
            if (base.Fire())
                return true;
            return false;
        }

        /// <summary>
        /// Creates the pickup before base.Drop runs, at the launcher's global position and carrying
        /// CurrentAmmo.
        /// </summary>
        public override void Drop()
        {
            Manager.Scene.ActiveScene.Root.AddChild(new PickUps.RocketLauncher(GlobalPosition, CurrentAmmo));
            base.Drop();
        }
    }
}
