/*
 * Holds the outcome of a hit test: the hit object's position, the object itself and, optionally,
 * the hit box involved. The position and the object are fixed at construction, while the hit box
 * can also be set afterwards. The two-argument constructor leaves the hit box null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNaN.Objects.Collision
{
    public class HitTestResult
    {
        private Vector2 m_position = Vector2.Zero;
        private object m_hitObject;

        private HitBox m_hitBox;

        public Vector2 Position
        {
            get { return m_position; }
        }

        public object Object
        {
            get { return m_hitObject; }
        }

        public HitBox HitBox
        {
            get { return m_hitBox; }
            set { m_hitBox = value; }
        }

        public HitTestResult(Vector2 hitObjectPosition, object hitObject)
        {
            m_position = hitObjectPosition;
            m_hitObject = hitObject;
        }

        public HitTestResult(Vector2 hitObjectPosition, object hitObject, HitBox hitBox)
        {
            m_position = hitObjectPosition;
            m_hitObject = hitObject;
            m_hitBox = hitBox;
        }
    }
}
