/*
 * A positioned light that draws its sprite at its global transform, tinted by its color, faded by
 * the object's alpha and scaled by its range. Draw does nothing while the light is disabled or
 * after disposal has cleared the sprite. Dispose also takes the light out of the graphics
 * manager's active light list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNaN;
using XNaN.Graphics;

namespace XNaN.Objects
{
    public class LightSource : TransformObject
    {
        private Sprite m_sprite;
        private Color m_color = Color.White;
        /// <summary>
        /// Multiplies the transform scale when drawing, so a range of 2 with scale (1, 1) draws at
        /// (2, 2).
        /// </summary>
        private float m_range = 1.0f;

        private bool m_enabled = true;
        private bool m_flipVertical = false;
        private bool m_flipHorizontal = false;

        private bool m_useRotation = false;

        public Sprite Sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        public float Range
        {
            get { return m_range; }
            set { m_range = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool UseRotation
        {
            get { return m_useRotation; }
            set { m_useRotation = value; }
        }

        public bool FlipHorizontal
        {
            get { return m_flipHorizontal; }
            set { m_flipHorizontal = value; }
        }

        public bool FlipVertical
        {
            get { return m_flipVertical; }
            set { m_flipVertical = value; }
        }

        /// <summary>
        /// The sprite must not be null here, because its BASE animation is selected immediately.
        /// </summary>
        public LightSource(Sprite sprite, Color color, float range)
        {
            m_sprite = sprite;
            m_sprite.ChangeAnimation("BASE", false);
            m_color = color;
            m_range = range;
        }

        public void Draw()
        {
            if (m_sprite != null && m_enabled)
            {
                // The two flip flags map onto SpriteEffects and are combined with a bitwise OR
                // when both are set.
                SpriteEffects effect = SpriteEffects.None;
                if (m_flipHorizontal && m_flipVertical)
                {
                    effect = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                }
                else if (m_flipHorizontal)
                {
                    effect = SpriteEffects.FlipHorizontally;
                }
                else if (m_flipVertical)
                {
                    effect = SpriteEffects.FlipVertically;
                }

                // Alpha scales the RGB channels themselves, so fading darkens the light toward
                // black. For example, color (1, 0.5, 0) at alpha 0.5 becomes (0.5, 0.25, 0).
                Vector3 colorAlpha = m_color.ToVector3() * Alpha;
                Vector2 scale = Scale * m_range;

                // The global rotation is passed only when UseRotation is set. Otherwise the sprite
                // is drawn unrotated, whatever the transform's rotation.
                if (m_useRotation)
                {
                    m_sprite.Draw(ref GlobalPosition, ref scale, GlobalRotation, 0.0f, 0.0f, new Color(colorAlpha), SpriteOriginType.Middle, true, effect);
                }
                else
                {
                    m_sprite.Draw(ref GlobalPosition, ref scale, 0.0f, 0.0f, 0.0f, new Color(colorAlpha), SpriteOriginType.Middle, true, effect);
                }
            }
        }

        public override void Dispose()
        {
 	        base.Dispose();
            // The sprite is cleared only when the light was still registered, which also makes
            // Draw skip the light afterwards.
            if (Manager.Graphic.ActiveLights.Contains(this))
            {
                Manager.Graphic.ActiveLights.Remove(this);
                m_sprite = null;
            }
        }
    }
}
