/*
 * Runs a loaded shader effect over a texture and draws the result into the camera's viewport. The
 * texture is either one the caller passes in or a copy of the current back buffer, and the two
 * dictionaries add effect parameters on every call.
 */
using System;
using System.Collections.Generic;
using XNaN;
using XNaN.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrutalQuest
{
	public class ScreenPostProcessor
	{
		private Effect m_effect;
		private Random m_random = new Random();
		private RenderTarget2D m_tex;
		private Camera m_camera;
		public Dictionary<string, float> SingleParameters = new Dictionary<string, float>();
		public Dictionary<string, Vector2> Vector2Parameters = new Dictionary<string, Vector2>();

		public ScreenPostProcessor(string effectPath, Camera camera, bool createResolve)
		{
			m_camera = camera;
			// The target matches the back buffer's size and format, without depth, so the copied
			// pixel array fits it exactly.
			if(createResolve)
			{
				m_tex = new RenderTarget2D(Manager.Graphic.GraphicsDevice,
	                                                       Manager.Graphic.GraphicsDevice.PresentationParameters.BackBufferWidth,
	                                                       Manager.Graphic.GraphicsDevice.PresentationParameters.BackBufferHeight,
	                                                       false, Manager.Graphic.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None);
			}
			m_effect = Manager.Content.Game.Load<Effect>(effectPath);
		}

		public void PostProcess()
		{
			// Works only when the processor was built with createResolve true, because m_tex
			// exists only then.
			Color[] backBuffer = new Color[m_tex.Width * m_tex.Height];
			Manager.Graphic.GraphicsDevice.GetBackBufferData(backBuffer);
			m_tex.SetData(backBuffer);
			PostProcess(m_tex);
		}

		public void PostProcess(Texture2D texture)
		{
			m_effect.Parameters["time"].SetValue((float)Manager.GameTime.TotalGameTime.TotalSeconds);
			// Each key must name a parameter in the effect, just as "time" must.
			foreach(KeyValuePair<string, float> kvp in SingleParameters)
			{
				m_effect.Parameters[kvp.Key].SetValue(kvp.Value);
			}
			foreach(KeyValuePair<string, Vector2> kvp in Vector2Parameters)
			{
				m_effect.Parameters[kvp.Key].SetValue(kvp.Value);
			}
			
			// Immediate mode keeps the pass applied next bound for the draw, and Opaque replaces
			// the target pixels.
			Manager.Graphic.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
			m_effect.CurrentTechnique.Passes[0].Apply();
			// Source and destination are the same viewport rectangle, so that region is processed
			// in place.
			Manager.Graphic.SpriteBatch.Draw(texture,
                                      new Rectangle(m_camera.Viewport.X,
                                                    m_camera.Viewport.Y,
                                                    m_camera.Viewport.Width,
                                                    m_camera.Viewport.Height),
                                      new Rectangle(m_camera.Viewport.X,
                                                    m_camera.Viewport.Y,
                                                    m_camera.Viewport.Width,
                                                    m_camera.Viewport.Height),
                                      Color.White);
			Manager.Graphic.SpriteBatch.End();
		}
	}
}
