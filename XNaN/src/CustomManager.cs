/*
 * Declares CustomManager, a class with only an empty parameterless constructor and no state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XNaN.GUIs;
using XNaN.Graphics;
using XNaN.Screens;

namespace XNaN
{
    public class CustomManager
    {
        public CustomManager()
        {
        }
    }
}
