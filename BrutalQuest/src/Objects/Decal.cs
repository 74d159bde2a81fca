/*
 * A pooled floor sprite that is set up again in place for each use rather than built anew.
 * Initialize clears the update flag through ResetIsUpdated and gives the decal a faint alpha, a
 * colour, a random size and a random frame. Update forwards to the base update only while
 * IsUpdated is false.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using XNaN.Graphics;
using XNaN.Objects;

namespace BrutalQuest.Objects
{
    class Decal : SpriteObject
    {
        private Random m_rand;

        public Decal(float fScale, Random rand)
        {
            // The shared Random is kept for the size and frame picks that Initialize makes.
            m_rand = rand;
            IsChainDisposable = false;
        }

        public void Initialize(Color cColor, float fScale, Vector2 vPosition)
        {
            ResetIsUpdated();

            Sprite.ChangeAnimation("BASE", false);
            Alpha = 0.1f;
            Color = cColor;

            // The size falls from fScale up to just under 1.5 × fScale. For example, fScale 2
            // gives a value in [2, 3).
            float sc = (float)(fScale + m_rand.NextDouble() * (fScale * 0.5f));
            Scale = new Vector2(sc, sc);
            Depth = 0.85f;

            // The upper bound of Next is exclusive, so any frame from 0 to NumberOfFrames - 1 can
            // be picked.
            Sprite.CurrentAnimation.CurrentFrame = m_rand.Next(0, Sprite.CurrentAnimation.NumberOfFrames);

            Position = vPosition;
        }

        public override void Update(float deltaTime)
        {
            if (!IsUpdated)
            {
                base.Update(deltaTime);
            }
        }
    }
}
