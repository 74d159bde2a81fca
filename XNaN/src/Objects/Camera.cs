#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using XNaN;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Managers;
#endregion

namespace XNaN.Objects
{
    /// <summary>
    /// Orthographic 2D camera. One vertical unit of world space fills the viewport height at zoom
    /// 1.
    /// </summary>
    public class Camera : TransformObject
    {
        #region Properties

        /// <summary>
        /// Is the camera prevented from changing its x-axis position
        /// </summary>
        public bool LockX
        {
            get { return m_lockX; }
            set
            {
                m_lockX = value;
                // The lock stores the X position at the moment it is enabled. Setting it to true
                // again stores the current position.
                if (m_lockX)
                {
                    m_lockXPosition = Position.X;
                }
            }
        }
        /// <summary>
        /// Is the camera prevented from changing its y-axis position
        /// </summary>
        public bool LockY
        {
            get { return m_lockY; }
            set
            {
                m_lockY = value;
                if (m_lockY)
                {
                    m_lockYPosition = Position.Y;
                }
            }
        }

        /// <summary>
        /// Zooms into the scene
        /// </summary>
        public float Zoom
        {
            get { return m_zoom; }
            set { m_zoom = value; }
        }

        /// <summary>
        /// The final projection matrix
        /// </summary>
        public Matrix Projection
        {
            get { return m_projection; }
            set { m_projection = value; }
        }

        /// <summary>
        /// The final view matrix
        /// </summary>
        public Matrix View
        {
            get { return m_view; }
            set { m_view = value; }
        }

        /// <summary>
        /// Viewport presents the area to be viewed on screen
        /// </summary>
        public Viewport Viewport
        {
            get { return m_viewport; }
            set { m_viewport = value; }
        }

        /// <summary>
        /// Current lightmap
        /// </summary>
        public RenderTarget2D LightMap
        {
            get { return m_lightMap; }
            set { m_lightMap = value; }
        }

        #endregion       

        #region Constructor, Destructor

        /// <summary>
        /// Camera constructor takes a Viewport parameter
        /// viewport is the on screen space where the camera is viewed
        /// Viewport can be calculated by dividing the screen with the aspect ratio
        /// AspectRatio.GetRelativeViewport method is available in the framework
        /// </summary>
        /// <param name="viewport">Camera's viewport</param>
        public Camera(Viewport viewport)
        {
            m_viewport = viewport;
        }

        public override void Dispose()
        {
            // The base object is disposed before the light map is released.
            base.Dispose();
            if (m_lightMap != null)
            {
                m_lightMap.Dispose();
                m_lightMap = null;
            }
        }

        /// <summary>
        /// This method creates a lightmap the size of camera's viewport
        /// LightMap is generated inside the Manager.Sprite class
        /// So call this only within Initialize or LoadContent
        /// </summary>
        public void CreateLightMap()
        {
            if (m_lightMap != null)
            {
                // The previous target is disposed before being replaced, so repeated calls do not
                // leave old targets allocated.
                m_lightMap.Dispose();
                m_lightMap = null;
            }
            PresentationParameters pp = Manager.Graphic.GraphicsDevice.PresentationParameters;
            // Matches the viewport size and the back buffer's multisample count. DiscardContents
            // means the contents are not kept once another target is set.
            m_lightMap = new RenderTarget2D(Manager.Graphic.GraphicsDevice, m_viewport.Width, m_viewport.Height, false, SurfaceFormat.Color, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }

        #endregion

        #region Update
        /// <summary>
        /// Camera update
        /// </summary>
        public override void Update(float deltaTime)
        {
            #region Locked position
            
            // The lock is applied before base.Update, so the global matrix is built from the held
            // position.
            if (m_lockX || m_lockY)
            {
                Vector2 position = Position;
                if (m_lockX)
                {
                    position.X = m_lockXPosition;
                }
                if (m_lockY)
                {
                    position.Y = m_lockYPosition;
                }
                Position = position;
            }

            #endregion

            base.Update(deltaTime);

            // Zoom divides the view size here and below, so a zoom of 0 gives infinite values.
            float ratio = this.m_viewport.Width / Convert.ToSingle(this.m_viewport.Height);
            // The negative height flips the Y axis. At 1280x720 and zoom 2 the view is 0.889 wide
            // and 0.5 high.
            this.m_projection = Matrix.CreateOrthographic((ratio) / this.m_zoom, (-1) / this.m_zoom, 0.00001f, 1000f);
            // The eye sits 500 units along +Z, inside the 1000 far plane.
            this.m_view = Matrix.CreateLookAt(GlobalMatrix.Translation + Vector3.UnitZ * 500, GlobalMatrix.Translation + GlobalMatrix.Forward, GlobalMatrix.Up);
        }

        /// <summary>
        /// Is the location viewed in the camera
        /// </summary>
        public bool Contains(ref Vector2 position, float range)
        {
            // This is a circle test with radius aspect/zoom + range, which is the full view width
            // rather than half. At 16:9, zoom 1 and range 0 the radius is 1.78, compared squared
            // against 3.16.
            float check = (1f / m_zoom) * (m_viewport.Width / Convert.ToSingle(m_viewport.Height)) + range;
            check *= check;
            if ((position - GlobalPosition).LengthSquared() < check)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns top left corner position
        /// </summary>
        public Vector2 GetTopLeft()
        {
            // Half the view width and height from GlobalPosition. At 16:9, zoom 1, at the origin
            // this gives (-0.889, -0.5).
            return new Vector2(this.GlobalPosition.X - (this.m_viewport.Width / (float)this.m_viewport.Height) * 0.5f * (1 / this.m_zoom), this.GlobalPosition.Y - (0.5f * (1 / this.m_zoom)));
        }

        /// <summary>
        /// Returns bottom right corner position
        /// </summary>
        public Vector2 GetBottomRight()
        {
            return new Vector2(this.GlobalPosition.X + (this.m_viewport.Width / (float)this.m_viewport.Height) * 0.5f * (1 / this.m_zoom), this.GlobalPosition.Y + (0.5f * (1 / this.m_zoom)));
        }
        #endregion

        #region Members

        bool m_lockX;
        bool m_lockY;
        float m_lockXPosition;
        float m_lockYPosition;

        private float m_zoom = 1.0f;
        private Matrix m_view = Matrix.Identity;
        private Matrix m_projection = Matrix.Identity;
        private Viewport m_viewport;
        private RenderTarget2D m_lightMap;

        #endregion
    }
}
