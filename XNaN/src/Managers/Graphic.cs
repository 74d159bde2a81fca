using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNaN.Objects;

namespace XNaN.Managers
{
	/// <summary>
	/// Manager for Graphic drawing onscreen.
	/// </summary>
	public class Graphic
	{
		/// <summary>
		/// SpriteBatch for rendering graphics. Do not modify.
		/// </summary>
		public SpriteBatch SpriteBatch { get { return m_spriteBatch; } }
		private SpriteBatch m_spriteBatch;

		/// <summary>
		/// Font used for drawing text. Default = DefaultFont.spritefont
		/// </summary>
		public SpriteFont Font { get { return m_font; } set { m_font = value; } }
		private Stack<Matrix> m_matrixStack = new Stack<Matrix>();

		/// <summary>
		/// Graphics Device for accessing drawing to the screen.
		/// </summary>
		public GraphicsDevice GraphicsDevice { get { return m_graphicsDevice; } }
		private GraphicsDevice m_graphicsDevice;

		/// <summary>
		/// Used to view if SpriteBatch.Begin() is currently called. Do not modify.
		/// </summary>
		public bool IsDrawing { get { return m_isDrawing; } }
		private bool m_isDrawing;

		/// <summary>
		/// Used to enable dynamic lightning in the game with lightning and a shadow render to a renderTarget.
		/// </summary>
		public bool DrawLighting { get { return m_drawLighting; } set { m_drawLighting = value; } }
		private bool m_drawLighting;

		/// <summary>
		/// Defines the ambientLight color, if it's set to black the scene is completly dark, if not it will be the whole brigtness of the scene.
		/// </summary>
		public Color LightAmbientColor { get { return m_lightAmbientColor; } set { m_lightAmbientColor = value; } }
		private Color m_lightAmbientColor = new Color(0.1f, 0.1f, 0.1f);

		/// <summary>
		/// Used to add lights when they are created X and remote it when they are disposed X.
		/// </summary>
		public List<LightSource> ActiveLights { get { return m_activeLights; } }
		private List<LightSource> m_activeLights = new List<LightSource>();

		/// <summary>
		/// This DrawableObject will define when all drawableObject that has a smaller zIndex, will draw the LightMap so the lower zIndex objects,
		/// don't create shadows on higher indexed objects.
		/// </summary>
		public DrawableObject DrawLightMapBefore { get { return m_drawLightMapBefore; } set { m_drawLightMapBefore = value; } }
		private DrawableObject m_drawLightMapBefore;

		private Texture2D m_lineSprite;
		private Texture2D m_cursorSprite;

		// Lightning & Shadow & LightMap
		private Texture2D m_lightAlphaClear;

		// Shadow Draw Needs
		internal VertexDeclaration ShadowVertexDecleration { get { return m_shadowVertexDecleration; } }
		internal BasicEffect ShadowBasicEffect { get { return m_shadowBasicEffect; } }
		private VertexDeclaration m_shadowVertexDecleration;
		private BasicEffect m_shadowBasicEffect;
		/// <summary>
		/// Writes only the alpha channel and replaces destination alpha with source alpha
		/// (One/Zero). Colour is left untouched, so this can reset alpha or stamp shadow geometry
		/// into alpha without changing the light colours already gathered.
		/// </summary>
		private static readonly BlendState sm_alphaWriteBlend = new BlendState { ColorWriteChannels = ColorWriteChannels.Alpha, ColorSourceBlend = Blend.One, AlphaSourceBlend = Blend.One, ColorDestinationBlend = Blend.Zero, AlphaDestinationBlend = Blend.Zero };
		/// <summary>
		/// Each light's colour is scaled by the destination alpha left by the shadow pass and added
		/// to the existing colour. Where alpha is 1 the light adds fully; where the shadow geometry
		/// lowered alpha, it adds less.
		/// </summary>
		private static readonly BlendState sm_lightBlend = new BlendState { ColorSourceBlend = Blend.DestinationAlpha, ColorDestinationBlend = Blend.One, AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.Zero };
		/// <summary>
		/// Result = destination × source colour, so the light map multiplies the scene. White
		/// leaves a pixel unchanged; the ambient clear colour darkens it.
		/// </summary>
		private static readonly BlendState sm_lightMapBlend = new BlendState { ColorSourceBlend = Blend.Zero, ColorDestinationBlend = Blend.SourceColor, AlphaSourceBlend = Blend.Zero, AlphaDestinationBlend = Blend.SourceColor };

		/// <summary>
		/// The capacity is fixed. Writing beyond 100000 vertices or indices for one light throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal VertexPositionColor[] ShadowVertices = new VertexPositionColor[100000];
		internal int[] m_shadowIndices = new int[100000];
		internal int ShadowVerticesCount;
		private int m_lastShadowIndex;
		private int m_shadowIndexCount;
		private int m_shadowPrimitives;

		/// <summary>
		/// The maximum amount of lights rendered in the Draw Light function to the LightMap, ActiveLights List of Lights can be bigger.
		/// </summary>
		public int MaxActiveLights { get { return m_maxActiveLights; } set { m_maxActiveLights = value; } }
		private int m_maxActiveLights = 20;

		private LinkedList<int> m_drawList = new LinkedList<int>();
		private SpriteFont m_font;

		/// <summary>
		/// Creates a new GraphicManager for drawing
		/// </summary>
		/// <param name="graphicsDevice">GraphicsDevice for drawing</param>
		public Graphic(GraphicsDevice graphicsDevice)
		{
			m_graphicsDevice = graphicsDevice;
			// Identity is kept at the bottom so PushMatrix always has a parent to Peek. Popping it
			// empties the stack and makes the next push throw.
			m_matrixStack.Push(Matrix.Identity);

			// Load DefaultEngine Drawing Needs
			this.m_spriteBatch = new SpriteBatch(m_graphicsDevice);
			this.m_lineSprite = Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel");
			this.m_cursorSprite = Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/cursor");
			this.m_font = Manager.Content.Engine.Load<SpriteFont>("Graphic/Misc/DefaultFont");

			// Load In Defult Engine LightAlphaClear Needs
			m_lightAlphaClear = Manager.Content.Engine.Load<Texture2D>("Graphic/Light&Shadow/AlphaOne");

			//Load in Light insert if missing
			Manager.Sprite.LoadSpriteSheetEngine("XNaNLight", "Graphic/Light&Shadow/Light", 512, 512, true);

			// Shadow Draw Needs
			this.m_shadowVertexDecleration = VertexPositionColor.VertexDeclaration;
			this.m_shadowBasicEffect = new BasicEffect(m_graphicsDevice);
			this.m_shadowBasicEffect.TextureEnabled = false;
			this.m_shadowBasicEffect.VertexColorEnabled = true;
			this.m_shadowBasicEffect.LightingEnabled = false;
		}

		/// <summary>
		/// Pushes a matrix to draw.
		/// </summary>
		/// <param name="matrix">Matrix to push.</param>
		/// <returns>The transformed Matrik.</returns>
		public Matrix PushMatrix(ref Matrix matrix)
		{
			// The pushed matrix is applied first and then the accumulated parent transform.
			Matrix result = matrix * m_matrixStack.Peek();
			m_matrixStack.Push(result);
			return result;
		}

		/// <summary>
		/// Removes current Matrix from stack.
		/// </summary>
		public void PopMatrix()
		{
			m_matrixStack.Pop();
		}

		/// <summary>
		/// Keeps m_drawList sorted by descending Depth. A new id goes before the first node whose
		/// Depth is less than or equal to its own, so among equal depths the newest draws first.
		/// Example: depths [5,3,1] plus a new 3 gives [5,3(new),3,1].
		/// </summary>
		internal void AddToDrawList(int drawableObjectId)
		{
			if(m_drawList.Count==0)
			{
				m_drawList.AddFirst(drawableObjectId);
				return;
			}

			bool added = false;

			LinkedListNode<int> currentNode = m_drawList.First;
			do
			{
				// Both ids must already be present in Manager.Objects and be DrawableObjects, or
				// the cast throws.
				if(((DrawableObject)Manager.Objects[drawableObjectId]).Depth>=((DrawableObject)Manager.Objects[currentNode.Value]).Depth)
				{
					m_drawList.AddBefore(currentNode, drawableObjectId);
					added = true;
					break;
				}
				currentNode = currentNode.Next;
			} while (currentNode!=null);

			if(!added)
			{
				m_drawList.AddLast(drawableObjectId);
			}
		}

		internal void RemoveFromDrawList(int drawableObjectId)
		{
			// Removes only the first occurrence of the id.
			m_drawList.Remove(drawableObjectId);
		}

		/// <summary>
		/// Draws screne in a sorted List based on it's DrawableObjects.Depth.
		/// </summary>
		public void Draw()
		{
			if(m_drawList.Count > 0)
			{
				m_isDrawing = false;
				// Get first drawListValue's imageBatchValue
				BlendState currentMode = BlendState.Opaque;

				// DrawableObject Drawing
				LinkedListNode<int> currentNode = m_drawList.First;
				do
				{
					// Check if first draw to the lightMap has been reached.
					if (m_drawLighting && m_drawLightMapBefore == ((DrawableObject)Manager.Objects[currentNode.Value]))
					{
						// DrawLightMap begins its own SpriteBatch, so any open batch must be ended
						// first.
						if (m_isDrawing)
						{
							m_spriteBatch.End();
							m_isDrawing = false;
						}
						DrawLightMap();
					}

					// Check if is first drawn.
					if (!m_isDrawing && !(((DrawableObject)Manager.Objects[currentNode.Value]) is ModelObject))
					{
						currentMode = ((DrawableObject)Manager.Objects[currentNode.Value]).BlendMode;
						m_spriteBatch.Begin(SpriteSortMode.Deferred, currentMode);
						m_isDrawing = true;
					}

					// Check if edgeing between a 2D and a 3D drawableobject.
					else
					{
						if((((DrawableObject)Manager.Objects[currentNode.Value]) is ModelObject))
						{
							if (m_isDrawing)
								m_spriteBatch.End();
							m_isDrawing = false;

							// Turn Back on if it was on since it was turned off via depthstencilstates for rendering 2D
							m_graphicsDevice.DepthStencilState = DepthStencilState.Default;
							m_graphicsDevice.BlendState = BlendState.Opaque;
						}

						// A Deferred batch uses one BlendState for all its sprites, so a change in
						// BlendMode restarts the batch.
						if(m_isDrawing && currentMode!=((DrawableObject)Manager.Objects[currentNode.Value]).BlendMode)
						{
							m_spriteBatch.End();
							currentMode = ((DrawableObject)Manager.Objects[currentNode.Value]).BlendMode;
							m_spriteBatch.Begin(SpriteSortMode.Deferred, currentMode);
						}
					}

					((DrawableObject)Manager.Objects[currentNode.Value]).Draw();

					currentNode = currentNode.Next;
				} while (currentNode != null);

				if (m_isDrawing)
				{
					m_spriteBatch.End();
					m_isDrawing = false;
				}
			}
		}

		/// <summary>
		/// Draws a straight line.
		/// </summary>
		/// <param name="start">Start point of the line.</param>
		/// <param name="end">End Point of the line.</param>
		/// <param name="thickness">Thickness of the lines</param>
		/// <param name="color">Color of the line Tint.</param>
		/// <param name="cameraRelative">Defines if the line is Camera Realtive.</param>
		public void DrawLine(Vector2 start, Vector2 end, float thickness, Color color, Boolean cameraRelative)
		{
			Rectangle destination = new Rectangle(0, 0, 0, 0);
			Vector2 difference = end - start;
			Objects.Camera camera = Manager.Camera.ActiveCamera;

			if (cameraRelative)
			{
				// Camera-relative units use the viewport height for both axes, so nothing is
				// stretched, and the camera position maps to the viewport centre. Example:
				// 800x600, zoom 1, start.X = camera X + 0.5 gives X = 600*0.5 + 400 = 700.
				destination.X = Convert.ToInt32((camera.Viewport.Height * ((start.X - camera.GlobalPosition.X) * camera.Zoom) + camera.Viewport.Width / 2));
				destination.Y = Convert.ToInt32((camera.Viewport.Height * ((start.Y - camera.GlobalPosition.Y) * camera.Zoom) + camera.Viewport.Height / 2));
				destination.Width = Convert.ToInt32(camera.Viewport.Height * difference.Length() * camera.Zoom);
				destination.Height = Convert.ToInt32(camera.Viewport.Height * thickness * camera.Zoom);
			}
			else
			{
				// Screen-relative coordinates are fractions of width and height, while the length
				// is converted with the width. Scaling Y by height/width keeps pixel length right.
				// Example at 800x600: dY 0.1 becomes 0.075, and 0.075*800 = 60 px = 0.1*600.
				difference.Y = difference.Y * (camera.Viewport.Height / Convert.ToSingle(camera.Viewport.Width)); // Qwickfix for Bug

				destination.X = Convert.ToInt32(camera.Viewport.Width * start.X);
				destination.Y = Convert.ToInt32(camera.Viewport.Height * start.Y);
				destination.Width = Convert.ToInt32(camera.Viewport.Width * difference.Length());
				destination.Height = Convert.ToInt32(camera.Viewport.Height * thickness);
			}

			difference.Normalize();
			// Acos only returns 0..π, so the sign of Y selects clockwise or counter-clockwise to
			// cover the full circle.
			float angle = Convert.ToSingle(Math.Acos(Convert.ToDouble(Vector2.Dot(difference, Vector2.UnitX))));

			if (difference.Y < 0)
			{
				angle *= -1;
			}

			m_spriteBatch.Draw(m_lineSprite, destination, null, color, angle, new Vector2(0, 0.5f), SpriteEffects.None, 0.0001f);
		}

		/// <summary>
		/// Draws a straight line, with a set texture.
		/// </summary>
		/// <param name="start">Start point of the line.</param>
		/// <param name="end">End Point of the line.</param>
		/// <param name="thickness">Thickness of the lines</param>
		/// <param name="color">Color of the line Tint.</param>
		/// <param name="cameraRelative">Defines if the line is Camera Realtive.</param>
		/// <param name="texture">Texture to draw instaed of the line.</param>
		public void DrawLine(Vector2 start, Vector2 end, float thickness, Color color, Boolean cameraRelative, Texture2D texture)
		{
			Rectangle destination = new Rectangle(0, 0, 0, 0);
			Vector2 difference = end - start;
			Objects.Camera camera = Manager.Camera.ActiveCamera;

			if (cameraRelative)
			{
				destination.X = Convert.ToInt32(camera.Viewport.Height * ((start.X - camera.GlobalPosition.X) * camera.Zoom) + camera.Viewport.Width / 2);
				destination.Y = Convert.ToInt32(camera.Viewport.Height * ((start.Y - camera.GlobalPosition.Y) * camera.Zoom) + camera.Viewport.Height / 2);
				destination.Width = Convert.ToInt32(camera.Viewport.Height * difference.Length() * camera.Zoom);
				destination.Height = Convert.ToInt32(camera.Viewport.Height * thickness * camera.Zoom);
			}
			else
			{
				difference.Y = difference.Y * (camera.Viewport.Height / Convert.ToSingle(camera.Viewport.Width)); // Qwickfix for Bug

				destination.X = Convert.ToInt32(camera.Viewport.Width * start.X);
				destination.Y = Convert.ToInt32(camera.Viewport.Height * start.Y);
				destination.Width = Convert.ToInt32(camera.Viewport.Width * difference.Length());
				destination.Height = Convert.ToInt32(camera.Viewport.Height * thickness);
			}

			difference.Normalize();
			float angle = Convert.ToSingle(Math.Acos(Convert.ToDouble(Vector2.Dot(difference, Vector2.UnitX))));

			if (difference.Y < 0)
			{
				angle *= -1;
			}
			// The origin is vertically centred on the texture, so the thickness is spread evenly
			// on both sides of the start-end axis.
			m_spriteBatch.Draw(texture, destination, null, color, angle, new Vector2(0, texture.Height / 2.0f), SpriteEffects.None, 0.0001f);
		}

		/// <summary>
		/// Draws a Format String Value with set Font.
		/// </summary>
		/// <param name="text">String Value to draw.</param>
		/// <param name="position">Where to draw it.</param>
		/// <param name="scale">Text Scale.</param>
		/// <param name="color">Text Tint.</param>
		/// <param name="cameraRelative">If Drawn Relative to Camera (Global Coordinates).</param>
		public void DrawText(String text, Vector2 position, Vector2 scale, Color color, Boolean cameraRelative)
		{
			// The origin is the centre of the measured text, so position marks the text's centre,
			// not its corner.
			Vector2 textSize = m_font.MeasureString(text);

			Vector2 origin = new Vector2(0);
			origin.X = textSize.X / 2;
			origin.Y = textSize.Y / 2;

			Vector2 cursor = Vector2.Zero;
			Objects.Camera camera = Manager.Camera.ActiveCamera;

			if(cameraRelative)
			{
				cursor.X = Convert.ToInt32((camera.Viewport.Height * ((position.X - camera.GlobalPosition.X) * camera.Zoom) + camera.Viewport.Width / 2));
				cursor.Y = Convert.ToInt32((camera.Viewport.Height * ((position.Y - camera.GlobalPosition.Y) * camera.Zoom) + camera.Viewport.Height / 2));
			}
			else
			{
				cursor.X = Convert.ToInt32(camera.Viewport.Width * position.X);
				cursor.Y = Convert.ToInt32(camera.Viewport.Height * position.Y);
			}

			m_spriteBatch.DrawString(m_font, text, cursor, color, 0, origin, scale, SpriteEffects.None, 0);
		}

		/// <summary>
		/// Draws Software Cursor on Current Mouse Location.
		/// </summary>
		public void DrawCursor()
		{
			// Draws into whatever batch the caller has begun; it does not call Begin itself.
			m_spriteBatch.Draw(m_cursorSprite, new Vector2(Mouse.GetState().X, Mouse.GetState().Y), Color.White);
		}

		/// <summary>
		/// Creates LightmMap, call before Draw to render focused onto the camera's target.
		/// </summary>
		public void CreateLightMap()
		{
			// Does nothing without a light map or with lighting off. Draw's DrawLightMap then also
			// finds no map, or is never reached.
			if (Manager.Camera.ActiveCamera.LightMap == null || !m_drawLighting)
				return;

			Viewport viewport = Manager.Camera.ActiveCamera.Viewport;
			// The render target starts at 0,0, so only the camera viewport's size is kept and its
			// screen offset is dropped.
			viewport.X = 0;
			viewport.Y = 0;
			m_graphicsDevice.SetRenderTarget(Manager.Camera.ActiveCamera.LightMap);
			m_graphicsDevice.Viewport = viewport;

			// Clearing to the ambient colour is what gives unlit areas their base brightness.
			GraphicsDevice.Clear(m_lightAmbientColor);
		
			// Shadow
			m_shadowBasicEffect.Projection = Manager.Camera.ActiveCamera.Projection;
			m_shadowBasicEffect.View = Manager.Camera.ActiveCamera.View;

			int drawnLights = 0;
			// Lights are taken in ActiveLights order. Only enabled lights inside the camera's
			// range count toward MaxActiveLights; the rest are skipped.
			for (int i = 0; i < m_activeLights.Count && drawnLights < m_maxActiveLights; i++)
			{
				if (m_activeLights[i].Enabled && Manager.Camera.ActiveCamera.Contains(ref m_activeLights[i].GlobalPosition, m_activeLights[i].Range))
				{
					drawnLights++;
					// The order per light matters. First alpha is reset to 1, then shadow geometry
					// is written into alpha only, then the light is added weighted by that alpha.
					// Skipping the reset would carry one light's shadows into the next.
					ClearAlphaToOne();

					GraphicsDevice.BlendState = sm_alphaWriteBlend;
					GraphicsDevice.RasterizerState = RasterizerState.CullNone;

					// Shadow
					m_lastShadowIndex = 0;
					ShadowVerticesCount = 0;
					m_shadowIndexCount = 0;
					m_shadowPrimitives = 0;

					// The scene and every drawable append their vertices to ShadowVertices and
					// their indices through AddShadowTriangles. ShadowVerticesCount and
					// m_shadowPrimitives then describe one combined draw call.
					Manager.Scene.ActiveScene.CreateShadow(m_activeLights[i]);
					if(m_drawList.Count > 0)
					{
						LinkedListNode<int> currentNode = m_drawList.First;
						do
						{
							((DrawableObject)Manager.Objects[currentNode.Value]).CreateShadow(m_activeLights[i]);
							currentNode = currentNode.Next;
						} while (currentNode != null);
					}

					if (ShadowVerticesCount > 0)
					{
						m_shadowBasicEffect.World = Matrix.Identity;
						m_shadowBasicEffect.CurrentTechnique.Passes[0].Apply();
					
						m_graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, ShadowVertices, 0, ShadowVerticesCount, m_shadowIndices, 0, m_shadowPrimitives, m_shadowVertexDecleration);
					}

					// End of Shadow

					m_spriteBatch.Begin(SpriteSortMode.Deferred, sm_lightBlend);

					// Set while the light draws so drawing code that checks IsDrawing sees an open
					// batch.
					m_isDrawing = true;
					m_activeLights[i].Draw();
					m_isDrawing = false;
					m_spriteBatch.End();
				}
			}

			// A final reset leaves the light map's alpha at 1 before it is multiplied onto the
			// scene.
			ClearAlphaToOne();

			// Restores the back buffer and the camera's real viewport, including its offset.
			GraphicsDevice.SetRenderTarget(null);
			m_graphicsDevice.Viewport = Manager.Camera.ActiveCamera.Viewport;
		}

		/// <summary>
		/// vertexCount is the number of vertices the caller has just appended. Indices are built
		/// from m_lastShadowIndex, the first of those vertices. Any count other than 3, 4 or 6 adds
		/// no indices and does not move the base.
		/// </summary>
		internal void AddShadowTriangles(int vertexCount)
		{
			switch (vertexCount)
			{
				// No shadow
				default:
					break;

				// Triangle
				case 3:

					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 1;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 2;

					m_lastShadowIndex += 3;
					++m_shadowPrimitives;
					break;

				// Quad
				case 4:

					// The four vertices are expected in perimeter order. The triangles are (0,1,2)
					// and (2,3,0).
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 1;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 2;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 2;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 3;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex;

					m_lastShadowIndex += 4;
					m_shadowPrimitives += 2;
					break;

				// Quad
				case 6:

					// Six vertices are read as three pairs along a strip. The triangles are
					// (0,1,2), (2,1,3), (3,4,2) and (4,3,5), giving 12 indices and 4 primitives.
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 1;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 2;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 2;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 1;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 3;

					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 3;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 4;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 2;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 4;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 3;
					m_shadowIndices[m_shadowIndexCount++] = m_lastShadowIndex + 5;

					m_lastShadowIndex += 6;
					m_shadowPrimitives += 4;
					break;
			}
		}

		/// <summary>
		/// Multiplies the whole light map over the back buffer at the viewport origin using
		/// sm_lightMapBlend.
		/// </summary>
		private void DrawLightMap()
		{
			if (Manager.Camera.ActiveCamera.LightMap == null)
				return;

			m_spriteBatch.Begin(SpriteSortMode.Deferred, sm_lightMapBlend);

			m_spriteBatch.Draw(Manager.Camera.ActiveCamera.LightMap, Vector2.Zero, Color.White);
			m_spriteBatch.End();
		}

		private void ClearAlphaToOne()
		{
			m_spriteBatch.Begin(SpriteSortMode.Deferred, sm_alphaWriteBlend);
			m_spriteBatch.Draw(m_lightAlphaClear, new Rectangle(0, 0, Manager.Camera.ActiveCamera.Viewport.Width , Manager.Camera.ActiveCamera.Viewport.Height), Color.White);
			m_spriteBatch.End();
		}
	}
}
