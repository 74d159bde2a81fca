/*
 * Lists the sides a hit test can check, plus All for every side.
 */
namespace XNaN.Objects.Collision {
    public enum HitTestDirection {
        Top,
        Bottom,
        Left,
        Right,
        All
    }
}
