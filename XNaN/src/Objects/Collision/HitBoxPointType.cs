/*
 * Lists nine reference points on a hit box, in three rows of three.
 */
namespace XNaN.Objects.Collision {
    public enum HitBoxPointType {
        TopLeft, TopMiddle, TopRight,
        Left, Middle, Right,
        BottomLeft, BottomMiddle, BottomRight
    }
}
