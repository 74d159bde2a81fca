/*
 * Holds one ray hit: the object struck, the hit box that was struck and where the hit occurred.
 * The constructor sets all three.
 */
#region Using declarations

using System;

using Microsoft.Xna.Framework;


#endregion

namespace XNaN.Objects.Collision
{
	public class RayCollisionResult
	{
		public object Object;
		public HitBox HitBox;
		public Vector2 Position = Vector2.Zero;

		public RayCollisionResult(object hitObject, HitBox hitBox, Vector2 hitPosition) : base()
		{
			this.Object = hitObject;
			this.HitBox = hitBox;
			this.Position = hitPosition;
		}
	}
}
