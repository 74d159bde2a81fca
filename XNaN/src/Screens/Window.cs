/*
 * A screen type for windows, such as the storage selector. It adds only an integer stack position
 * that is visible inside this assembly.
 */
#region Using declarations

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


using XNaN.GUIs;
using XNaN.Managers;
using XNaN.Graphics;

#endregion

namespace XNaN.Screens
{
	/// <summary>
	/// A window screen.
	/// </summary>
	public class Window : Screen
	{
		internal int StackPosition;
	}
}
