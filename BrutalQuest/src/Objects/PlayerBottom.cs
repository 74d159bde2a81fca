/*
 * Sprite object for a player's lower body: it copies the named sprite, switches to its WALK
 * animation, starts it and draws at depth 0.51.
 */
using BrutalQuest.Objects.Weapons;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Collision;

namespace BrutalQuest.Objects
{
    class PlayerBottom : SpriteObject
    {
        public PlayerBottom(string spriteName)
        {
            Sprite = Manager.Sprite.GetSpriteCopy(spriteName);
            Sprite.ChangeAnimation("WALK", true);
            Sprite.CurrentAnimation.Start();

            Depth = 0.51f;
        }
    }
}
