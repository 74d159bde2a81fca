using Microsoft.Xna.Framework;
using XNaN.Objects;

namespace XNaN.Graphics
{
    /// <summary>
    /// Float version of a rectangle. X and Y are the top-left corner, and Width and Height the
    /// size. All four are public mutable fields, so struct copies do not share changes.
    /// </summary>
    public struct SingleRectangle
    {
        public float X;

        public float Y;

        public float Width;

        public float Height;

        /// <summary>
        /// Creates a new instance of Rectangle struct, with the specified
        /// position, width, and height.
        /// </summary>
        /// <param name="x">The x coordinate of the top-left corner of the rectangle.</param>
        /// <param name="y">The y coordinate of the top-left corner of the rectangle.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public SingleRectangle(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }
    }
}
