/*
 * Builds a tree of screen elements keyed by name, where each element's Position is relative to its
 * parent. Update walks the tree depth-first. It pushes each element's position onto Manager.GUI so
 * its children inherit that offset, and stores the returned value as GlobalPosition. Draw reads
 * those global positions, so Update must run before Draw each frame. GraphicalUIElement renders
 * either an animated Sprite or a plain texture scaled from viewport-relative units to pixels, and
 * then draws its children after itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNaN.Graphics;

namespace XNaN.GUIs
{
	public class UIElement
	{
		/// <summary>
		/// Children are keyed by name. The key is not read by the update or draw walks, which
		/// iterate Values in the dictionary's order.
		/// </summary>
		private Dictionary<string, UIElement> m_childElements = new Dictionary<string, UIElement>();
		private Vector2 m_position = Vector2.Zero;
		private Vector2 m_size = Vector2.One;
		/// <summary>
		/// Set only by Update from the GUI position stack. It stays zero until the first Update.
		/// </summary>
		private Vector2 m_globalPosition = Vector2.Zero;
		private float m_rotation;
		private bool m_visible = true;
		private Color m_color = Color.White;
		private string m_text;
		private SpriteOriginType m_origin = SpriteOriginType.Middle;
		private float m_depth = 0.5f;

		public UIElement()
		{

		}

		public UIElement(Vector2 position)
		{
			m_position = position;
		}

		public Dictionary<string, UIElement> Childs
		{
			get { return m_childElements; }
		}

		public Vector2 Position
		{
			get { return m_position; }
			set { m_position = value; }
		}

		public Vector2 Size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		public float Rotation
		{
			get { return m_rotation; }
			set { m_rotation = value; }
		}

		public Vector2 GlobalPosition
		{
			get { return m_globalPosition; }
		}

		public bool Visible
		{
			get { return m_visible; }
			set { m_visible = value; }
		}

		public Color Color
		{
			get { return m_color; }
			set { m_color = value; }
		}

		public String Text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public SpriteOriginType OriginType
		{
			get { return m_origin; }
			set { m_origin = value; }
		}

		public float Depth
		{
			get { return m_depth; }
			set { m_depth = value; }
		}

		public virtual void Update(float deltaTime)
		{
			// The value returned by PushPosition becomes this element's global position. Children
			// are updated while it is still pushed, and the Pop afterwards restores the parent's
			// offset for the next sibling.
			m_globalPosition = Manager.GUI.PushPosition(m_position);

			foreach (UIElement element in m_childElements.Values)
			{
				element.Update(deltaTime);
			}

			Manager.GUI.PopPosition();
		}

		/// <summary>
		/// Only the children's Visible flags are checked. An element's own flag is checked by its
		/// parent, so a hidden element skips its whole subtree, while the root is drawn regardless.
		/// </summary>
		public virtual void Draw()
		{
			foreach (UIElement element in m_childElements.Values)
			{
				if (element.Visible)
				{
					element.Draw();
				}
			}
		}
	}

	public class GraphicalUIElement : UIElement
	{
		private Texture2D m_texture;
		private Sprite m_sprite;

		public Sprite Sprite
		{
			get { return m_sprite; }
			set
			{
				// Every assigned sprite is switched to its BASE animation. The call dereferences
				// the value, so null cannot be assigned.
				m_sprite = value;
				m_sprite.ChangeAnimation("BASE", true);
			}
		}

		public Texture2D Texture
		{
			get { return m_texture; }
			set { m_texture = value; }
		}

		public GraphicalUIElement(Texture2D texture)
		{
			m_texture = texture;
		}

		public GraphicalUIElement(Texture2D texture, Vector2 position)
		{
			m_texture = texture;
			Position = position;
		}

		public GraphicalUIElement(Sprite sprite)
		{
			m_sprite = sprite;
			m_sprite.ChangeAnimation("BASE", true);
		}

		public GraphicalUIElement(Sprite sprite, Vector2 position)
		{
			m_sprite = sprite;
			Position = position;
			m_sprite.ChangeAnimation("BASE", true);
		}

		/// <summary>
		/// Advances the sprite's animation before the base update recomputes GlobalPosition, so
		/// both are current when Draw runs.
		/// </summary>
		public override void Update(float deltaTime)
		{
			if (m_sprite != null)
			{
				m_sprite.Update(deltaTime);
			}

			base.Update(deltaTime);
		}

		public override void Draw()
		{
			if (m_sprite != null)
			{
				// The sprite path keeps viewport-relative units and passes zero rotation and
				// depth, ignoring Rotation and Depth.
				SingleRectangle rectangle = new SingleRectangle(GlobalPosition.X, GlobalPosition.Y, Size.X, Size.Y);

				m_sprite.Draw(ref rectangle, 0.0f, 0.0f, 0.0f,
															Color, OriginType, false, SpriteEffects.None);
			}
			else
			{
				// Position and Size are fractions of the viewport. Dividing by 1/width equals
				// multiplying by the width, so X 0.5 on an 800-pixel viewport gives 400.
				float unitWidth = 1.0f / Manager.Graphic.GraphicsDevice.Viewport.Width;
				float unitHeight = 1.0f / Manager.Graphic.GraphicsDevice.Viewport.Height;

				Rectangle rectangle;
				rectangle = new Rectangle();

				//Position on screen
				rectangle.X = Convert.ToInt32(GlobalPosition.X / unitWidth);
				rectangle.Y = Convert.ToInt32(GlobalPosition.Y / unitHeight);

				//Set sheet sprite size
				if (Size.X != 0)
				{
					rectangle.Width = Convert.ToInt32(Size.X / unitWidth);
				}

				// A zero size on one axis is derived from the other through the texture's aspect
				// ratio. On an 800x600 viewport with a 64x32 texture, Size (0.25, 0) gives
				// 200x100, and Size (0, 0.5) gives height 300 and then width 600. With both zero,
				// the result is 0x0.
				if (Size.Y == 0)
				{
					rectangle.Height = Convert.ToInt32(rectangle.Width * (m_texture.Height / Convert.ToSingle(m_texture.Width)));
				}
				else
				{
					rectangle.Height = Convert.ToInt32(Size.Y / unitHeight);
				}

				if (Size.X == 0)
				{
					rectangle.Width = Convert.ToInt32(rectangle.Height * (m_texture.Width / Convert.ToSingle(m_texture.Height)));
				}

				// The origin is in texture pixels, as SpriteBatch expects. It picks the anchor
				// point in the source image that lands on the destination position and about which
				// Rotation turns.
				Vector2 origin = new Vector2(0.0f);

				switch (OriginType)
				{
					case SpriteOriginType.TopLeft:
						origin.X = 0.0f;
						origin.Y = 0.0f;
						break;
					case SpriteOriginType.TopMiddle:
						origin.X = m_texture.Width / 2.0f;
						origin.Y = 0.0f;
						break;
					case SpriteOriginType.TopRight:
						origin.X = m_texture.Width;
						origin.Y = 0.0f;
						break;
					case SpriteOriginType.Left:
						origin.X = 0.0f;
						origin.Y = m_texture.Height / 2.0f;
						break;
					case SpriteOriginType.Middle:
						origin.X = m_texture.Width / 2.0f;
						origin.Y = m_texture.Height / 2.0f;
						break;
					case SpriteOriginType.Right:
						origin.X = m_texture.Width;
						origin.Y = m_texture.Height / 2.0f;
						break;
					case SpriteOriginType.BottomLeft:
						origin.X = 0.0f;
						origin.Y = m_texture.Height;
						break;
					case SpriteOriginType.BottomMiddle:
						origin.X = m_texture.Width / 2.0f;
						origin.Y = m_texture.Height;
						break;
					case SpriteOriginType.BottomRight:
						origin.X = m_texture.Width;
						origin.Y = m_texture.Height;
						break;
				}

				Manager.GUI.SpriteBatch.Draw(m_texture, rectangle, null, Color, Rotation, origin, SpriteEffects.None, Depth);
			}

			// Children are drawn after this element.
			base.Draw();
		}
	}
}
