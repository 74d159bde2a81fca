/*
 * A point in a waypoint graph that stores its neighbour links. Draw renders a red cross at the
 * waypoint, writes its id as screen text and draws a red line to each neighbour.
 */
#region Using declarations

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XNaN.Managers;
using XNaN.Objects.Collision;
using XNaN.Graphics;

#endregion

namespace XNaN.Objects
{
	public class Waypoint : TransformObject
	{
		private List<Waypoint> m_neighbours = new List<Waypoint>();
		/// <summary>
		/// Links go one way: a neighbour does not list this waypoint back unless it is added to
		/// that neighbour's own list too. A link held in both lists is drawn twice.
		/// </summary>
		public List<Waypoint> Neighbours { get { return m_neighbours; } }

		public Waypoint() : base() { }
		public Waypoint(Vector2 position) : base()
		{
			this.Position = position;
		}

		public void Draw(int id)
		{
			// The cross is two lines that reach 0.08 world units on each side of Position, each
			// 0.01 thick.
			float markerSize = 0.08f;
			Manager.Graphic.DrawLine(Position - Vector2.UnitY * (markerSize), Position + Vector2.UnitY * (markerSize), 0.01f, Color.Red, true);
			Manager.Graphic.DrawLine(Position - Vector2.UnitX * (markerSize), Position + Vector2.UnitX * (markerSize), 0.01f, Color.Red, true);

			Camera camera = Manager.Camera.ActiveCamera;
			Vector2 screenPosition = Vector2.Zero;
			screenPosition.X = (camera.Viewport.Height * Position.X - camera.Viewport.Width * camera.Position.X) * camera.Zoom + camera.Viewport.Width / 2 * (1f - camera.Zoom);
			// World Y is scaled by viewport height and offset by the camera, then zoomed about the
			// viewport centre. At Zoom 1 the centre term (1 - Zoom) is zero.
			screenPosition.Y = (camera.Viewport.Height * Position.Y - camera.Viewport.Height * camera.Position.Y) * camera.Zoom + camera.Viewport.Height / 2 * (1f - camera.Zoom);
			Manager.Graphic.SpriteBatch.DrawString(Manager.Graphic.Font, id.ToString(), screenPosition, Color.White);
			foreach (Waypoint neighbour in m_neighbours)
			{
				Manager.Graphic.DrawLine(Position, neighbour.Position, 0.01f, Color.Red, true);
			}
		}
	}
}
