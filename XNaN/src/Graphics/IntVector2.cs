/*
 * Holds a mutable pair of integer coordinates. SpriteSheet.Draw takes one by value as a column and
 * row index into a sheet's grid of sprite cells, and it advances only its own copy.
 */
using Microsoft.Xna.Framework;

namespace XNaN.Graphics
{
    public struct IntVector2
    {
        private int x;
        private int y;

        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }
        public int Y
        {
            get
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }
    }
}
