/*
 * Plasma rifle that fires travelling projectiles rather than instant rays. The constructor fixes
 * the projectile behaviour, and Drop turns the gun back into a pickup that keeps the remaining
 * ammo.
 */
using System;
using BrutalQuest.Objects.PickUps;
using BrutalQuest.Scenes;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Graphics;
using XNaN.Objects;
using XNaN.Objects.Particles;

namespace BrutalQuest.Objects.Weapons
{
    public class PlasmaGun : TravellingWeapon
    {
        /// <summary>
        /// Base arguments in order: projectile sprite, no trail effect, speed 20, projectile size
        /// 0.25, life time 4, muzzle offset (0.25, -0.25), unnormalised direction (-0.11, -1),
        /// spread 0.1, ricochet effect, type, damage 40, cool-down 0.2, capacity 300, no explosion,
        /// range 0.
        /// </summary>
        public PlasmaGun(Int32 ammo) :
            base(
                Manager.Sprite.GetSpriteCopy("PlasmaProjectile"),
                null,
                20f, new Vector2(0.25f, 0.25f), 4f, new Vector2(0.25f, -0.25f),
                new Vector2(-0.11f, -1f),
                0.1f, "PlasmaGunRicochet", WeaponType.PlasmaGun, 40, 0.2f, 300, false, 0f)
        {
            this.Sprite = Manager.Sprite.GetSpriteCopy("PlasmaGun");
            this.Sprite.ChangeAnimation("BASE", false);
            this.Size= new Vector2(0.8f, 0.8f);
            // An ammo count below 1, including zero or negative, means a fresh gun loaded with 75.
            if (ammo < 1)
            {
                this.AddAmmo(75);
            }
            else
            {
                this.AddAmmo(ammo);
            }
            this.SetSound("PlasmaGunFire");
        }

        public override Boolean Fire()
        {
            if (base.Fire())
            {
                return true;
            }
            return false;
        }

        public override void Drop()
        {
            // GlobalPosition and CurrentAmmo are read before base.Drop runs.
            Manager.Scene.ActiveScene.Root.AddChild(new PickUps.PlasmaGun(GlobalPosition, CurrentAmmo));
            base.Drop();
        }
    }
}
