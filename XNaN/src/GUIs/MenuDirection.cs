/*
 * Lists the two directions a menu can be laid out in.
 */
namespace XNaN.GUIs {
    public enum MenuDirection {
        Horizontal, Vertical
    }
}
