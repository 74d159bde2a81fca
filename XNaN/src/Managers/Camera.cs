using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Objects;

namespace XNaN.Managers
{
	/// <summary>
	/// Manager for the World renderer.
	/// </summary>
	public class Camera
	{
		/// <summary>
		/// Currently Active Camera. Set this property to return back to a different camera.
		/// </summary>
		public Objects.Camera ActiveCamera { get { return m_activeCamera; } set { m_activeCamera = value; Manager.Graphic.GraphicsDevice.Viewport = m_activeCamera.Viewport;} }
		private Objects.Camera m_activeCamera;

		/// <summary>
		/// Current List of Cameras Used. Don't overwrite, use add and remote methods to add cameras.
		/// </summary>
		public List<Objects.Camera> Cameras { get { return m_cameras; } }
		private List<Objects.Camera> m_cameras = new List<Objects.Camera>();

		/// <summary>
		/// Creates a new Camera manager.
		/// </summary>
		public Camera()
		{
		}

		/// <summary>
		/// Call this before any other method. It creates the root camera at index 0 from the device
		/// viewport, and the other methods index that camera directly.
		/// </summary>
		public void Initialize()
		{
			m_cameras.Add(new Objects.Camera(Manager.Graphic.GraphicsDevice.Viewport));
			m_activeCamera = m_cameras[0];
		}

		/// <summary>
		/// Only the root camera is resized. Split cameras keep their old size until
		/// CreateSplitCameras runs again.
		/// </summary>
		public void UpdateViewports(int width, int height)
		{
			// Fix Main Screencam
			Viewport viewPort = m_cameras[0].Viewport;
			viewPort.Width = width;
			viewPort.Height = height;
			m_cameras[0].Viewport = viewPort;
		}

		/// <summary>
		/// Creates multiple cameras for split screen gameplay.
		/// </summary>
		/// <param name="count">Amount of ways to split the screen (pass 2 or 4).</param>
		public void CreateSplitCameras(int count)
		{
			// Clears Non-Root Cameras
			if(m_cameras.Count > 1)
			{
				// The loop starts at 1 so the root camera survives. The active camera is reset to
				// the root because the others are disposed.
				for (int i = 1; i < m_cameras.Count; i++)
				{
					m_cameras[i].Dispose();
				}
				m_activeCamera = m_cameras[0];
				m_cameras.Clear();
				m_cameras.Add(m_activeCamera);
			}

			//Adds New Cameras if need
			if (count == 2)
			{
				// For a 1280x720 root at the origin, this gives two 640x720 views at X 0 and X
				// 640.
				Viewport viewPort = m_cameras[0].Viewport;
				viewPort.Width /= 2;
				m_cameras.Add(new Objects.Camera(viewPort));
				viewPort.X = viewPort.Width;
				m_cameras.Add(new Objects.Camera(viewPort));
			}
			else if (count == 4)
			{
				// This gives 640x360 quadrants at (0,0), (640,0), (0,360) and (640,360). Any count
				// other than 2 or 4 leaves only the root camera.
				Viewport viewPort = m_cameras[0].Viewport;
				viewPort.Width /= 2;
				viewPort.Height /= 2;
				m_cameras.Add(new Objects.Camera(viewPort));
				viewPort.X = viewPort.Width;
				m_cameras.Add(new Objects.Camera(viewPort));
				viewPort.X = 0;
				viewPort.Y = viewPort.Height;
				m_cameras.Add(new Objects.Camera(viewPort));
				viewPort.X = viewPort.Width;
				viewPort.Y = viewPort.Height;
				m_cameras.Add(new Objects.Camera(viewPort));
			}
		}

		/// <summary>
		/// Sets an already defined camera as active via an index value.
		/// </summary>
		/// <param name="index">The Cameras Index Value.</param>
		public void SetActiveCamera(int index)
		{
			m_activeCamera = m_cameras[index];
			Manager.Graphic.GraphicsDevice.Viewport = m_activeCamera.Viewport;
		}

		/// <summary>
		/// Sets an already defined camera as active via a camera reference.
		/// </summary>
		/// <param name="camera">The Camera to Reference.</param>
		public void SetActiveCamera(Objects.Camera camera)
		{
			m_activeCamera = camera;
			Manager.Graphic.GraphicsDevice.Viewport = m_activeCamera.Viewport;
		}
	}
}
