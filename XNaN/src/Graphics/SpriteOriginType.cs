/*
 * Lists nine anchor points for a sprite's origin, in three rows of three.
 */
namespace XNaN.Graphics {
    public enum SpriteOriginType {
        TopLeft, TopMiddle, TopRight,
        Left, Middle, Right,
        BottomLeft, BottomMiddle, BottomRight
    }
}
