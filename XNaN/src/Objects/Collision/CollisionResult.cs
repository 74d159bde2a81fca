/*
 * Accumulates the outcome of a collision query per axis. SetX and SetY record a hit on one axis,
 * SetDual records the same hit on both, and Object holds the most recent hit object. The Found
 * flags tell the caller which axis data is valid.
 */
using System;
using Microsoft.Xna.Framework;

namespace XNaN.Objects.Collision
{
    public class CollisionResult
    {
        public object Object = null;
        public object xObject = null;
        public HitBox xHitBox = null;
        public object yObject = null;
        public HitBox yHitBox = null;
        public bool FoundXCheck = false;
        public bool FoundYCheck = false;
        public bool FoundDual = false;
        public Vector2 xPosition = Vector2.Zero;
        public Vector2 yPosition = Vector2.Zero;

        public CollisionResult()
        {
        }
        /// <summary>
        /// A single-axis hit after a dual hit clears the dual state and the Y flag, so only the X
        /// data counts. The Y fields keep their old values, but FoundYCheck is false.
        /// </summary>
        public void SetX(object hitObject, HitBox hitBox, Vector2 hitPosition)
        {
            Object = hitObject;
            xObject = hitObject;
            xHitBox = hitBox;
            xPosition = hitPosition;

            FoundXCheck = true;

            if (FoundDual)
            {
                FoundDual = false;
                FoundYCheck = false;
            }
        }
        /// <summary>
        /// Mirrors SetX: after a dual hit it clears FoundXCheck, leaving only the Y data flagged.
        /// </summary>
        public void SetY(object hitObject, HitBox hitBox, Vector2 hitPosition)
        {
            Object = hitObject;
            yObject = hitObject;
            yHitBox = hitBox;
            yPosition = hitPosition;

            FoundYCheck = true;

            if (FoundDual)
            {
                FoundDual = false;
                FoundXCheck = false;
            }
        }
        public void SetDual(object hitObject, HitBox hitBox, Vector2 hitPosition)
        {
            Object = hitObject;
            xObject = hitObject;
            xHitBox = hitBox;
            xPosition = hitPosition;
            FoundXCheck = true;
            yObject = hitObject;
            yHitBox = hitBox;
            yPosition = hitPosition;
            FoundYCheck = true;
            FoundDual = true;
        }
    }
}
