/*
 * Close-range weapon with effectively unlimited ammo that damages the enemy it touches each time
 * it fires. Its sprite animation is held at 0 frames per second. Fire raises the rate to 24 and
 * Update sets it back to 0 after base.Update, so the rate is 24 only between a Fire call and the
 * next Update.
 */
using BrutalQuest.Objects.Enemies;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Managers;
using XNaN.Objects.Collision;

namespace BrutalQuest.Objects.Weapons
{
    public class GutRipper : Weapon
    {
        public GutRipper()
            : base(WeaponType.GutRipper, 2, 0.01f, 9999999)
        {
            Sprite = Manager.Sprite.GetSpriteCopy("GutRipper");
            Sprite.ChangeAnimation("BASE", true);

            // Frozen until Fire sets a rate.
            Sprite.CurrentAnimation.FramesPerSecond = 0;

            Size = new Vector2(0.4f, 1.2f);

            AddAmmo(999999);

            HitBox = new HitBox(Vector2.Zero, new Vector2(0.25f));
            HitBoxEnabled = false;

            Position = new Vector2(0f, -0.8f);

            SetSound("GutRipper");

            LoopingFireSound = true;
        }

        public override bool Fire()
        {
            // Only the 0 to 24 change is written; any other rate is left alone.
            if (Sprite.CurrentAnimation.FramesPerSecond == 0)
            {
                Sprite.CurrentAnimation.FramesPerSecond = 24;
            }

            // base.Fire decides whether this shot goes off; when it refuses, no hit check runs and
            // false is returned.
            if (base.Fire())
            {
                // Only the single result from CheckOne is examined, and a hit on anything other
                // than an Enemy deals no damage.
                var hitResult = Manager.Collision.CheckOne(this, ref GlobalPosition, 2);

                if (hitResult != null)
                {
                    if (hitResult.Object is Enemy)
                    {
                        ((Enemy)hitResult.Object).Hit(Damage, Holder, this);
                    }
                }

                return true;
            }

            return false;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Because the reset comes after base.Update, a frame without a Fire call leaves the
            // animation frozen.
            if (Sprite.CurrentAnimation.FramesPerSecond == 24)
            {
                Sprite.CurrentAnimation.FramesPerSecond = 0;
            }
        }
    }
}
