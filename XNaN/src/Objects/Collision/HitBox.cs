/*
 * A rectangle defined relative to an object's position that can return any of nine points on its
 * corners, edge midpoints or center. GetPoint adds the box offset to the given origin and then a
 * fraction of Size, with Y growing toward the bottom.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNaN.Objects.Collision
{
    public class HitBox
    {
        public Vector2 Offset = Vector2.Zero;
        public Vector2 Size = Vector2.One;

        public HitBox(Vector2 offset, Vector2 size)
        {
            Offset = offset;
            Size = size;
        }

        /// <summary>
        /// Copies both vectors. Vector2 is a value type, so later changes to either box do not
        /// affect the other.
        /// </summary>
        public HitBox(HitBox toCopy)
        {
            Offset = toCopy.Offset;
            Size = toCopy.Size;
        }

        /// <summary>
        /// For example, with origin (10,10), Offset (1,2) and Size (4,6), Middle gives (13,15) and
        /// BottomRight gives (15,18). Any value outside the listed point types falls through to
        /// Vector2.Zero.
        /// </summary>
        public Vector2 GetPoint(Vector2 origin, HitBoxPointType type)
        {
            switch (type)
            {
                case HitBoxPointType.TopLeft:
                    return origin + Offset;
                case HitBoxPointType.TopMiddle:
                    return origin + Offset + new Vector2(Size.X / 2.0f, 0.0f);
                case HitBoxPointType.TopRight:
                    return origin + Offset + new Vector2(Size.X, 0.0f);
                case HitBoxPointType.Left:
                    return origin + Offset + new Vector2(0.0f, Size.Y / 2.0f);
                case HitBoxPointType.Middle:
                    return origin + Offset + new Vector2(Size.X / 2.0f, Size.Y / 2.0f);
                case HitBoxPointType.Right:
                    return origin + Offset + new Vector2(Size.X, Size.Y / 2.0f);
                case HitBoxPointType.BottomLeft:
                    return origin + Offset + new Vector2(0.0f, Size.Y);
                case HitBoxPointType.BottomMiddle:
                    return origin + Offset + new Vector2(Size.X / 2.0f, Size.Y);
                case HitBoxPointType.BottomRight:
                    return origin + Offset + new Vector2(Size.X, Size.Y);
            }
            
            return Vector2.Zero;
        }
    }
}
