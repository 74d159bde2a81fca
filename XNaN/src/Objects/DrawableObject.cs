/*
 * Base for scene objects that draw themselves, adding depth, visibility, blend mode and an
 * optional shadow hull on top of TransformObject. It keeps the graphics manager's draw list in
 * step through CheckShouldDraw, which runs on visibility changes and on scene add and remove.
 * Changing Depth while listed removes the Id and adds it back. CreateShadow appends shadow quads
 * for a light to the manager's shared shadow vertex buffer. Save writes Depth and refuses to open
 * an element itself, so a subclass must write the start element.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using XNaN.Managers;

namespace XNaN.Objects
{
    public abstract class DrawableObject : TransformObject
    {
        private bool m_visible = true;
        /// <summary>
        /// Default depth; the XML constructor overrides it from the Depth attribute.
        /// </summary>
        private float m_depth = 0.5f;
        /// <summary>
        /// Records whether this Id is currently in the manager's draw list, keeping add and remove
        /// calls paired.
        /// </summary>
        private bool m_addedToDrawList = false;
        /// <summary>
        /// When true, CheckShouldDraw never removes the object once it has been listed; Dispose
        /// still removes it.
        /// </summary>
        private bool m_leaveInDrawList = false;
        private BlendState m_blendMode = BlendState.NonPremultiplied;
        /// <summary>
        /// Hull points are offsets from GlobalPosition; null means CreateShadow emits nothing.
        /// </summary>
        private Vector2[] m_shadowHull = null;

        public DrawableObject() 
            : base()
        {
        }

        public Vector2[] ShadowHull { get { return m_shadowHull; } set { m_shadowHull = value; } }

        /// <summary>
        /// The base constructor reads its attributes first; Depth is parsed with the invariant
        /// culture, so "0.25" reads the same on every locale, and malformed text throws
        /// FormatException.
        /// </summary>
        public DrawableObject(XmlNode node) 
            : base(node)
        {
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    case "Depth":
                        m_depth = float.Parse(attr.Value, CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        /// <summary>
        /// Only depth is copied here; visibility, blend mode, shadow hull and LeaveInDrawList take
        /// their defaults, and the copy starts unlisted.
        /// </summary>
        public DrawableObject(DrawableObject toCopy)
            : base(toCopy)
        {
            m_depth = toCopy.m_depth;
        }

        public bool Visible 
        { 
            get { return m_visible; } 
            set 
            { 
                m_visible = value;
                CheckShouldDraw(); 
            } 
        }
        public float Depth
        {
            get { return m_depth; }
            set
            {
                // The Id is removed while the old depth is still stored and added back after the
                // new one is set.
                if (m_addedToDrawList)
                {
                    Manager.Graphic.RemoveFromDrawList(this.Id);
                    m_depth = value;
                    Manager.Graphic.AddToDrawList(this.Id);
                }
                else
                {
                    m_depth = value;
                }
            }
        }
        public bool LeaveInDrawList { get { return m_leaveInDrawList; } set { m_leaveInDrawList = value; } }
        public BlendState BlendMode { get { return m_blendMode; } set { m_blendMode = value; } }

        protected override void AddedToScene()
        {
            CheckShouldDraw();
            base.AddedToScene();
        }

        protected override void RemovedFromScene()
        {
            CheckShouldDraw();
            base.RemovedFromScene();
        }

        /// <summary>
        /// Listing requires all four conditions: IsChild, IsInSceneTree, IsInActiveScene and
        /// Visible. Example: a listed object set to Visible false is removed and the flag cleared,
        /// and setting Visible true again re-adds it. With LeaveInDrawList true, it stays listed
        /// and the flag stays true.
        /// </summary>
        internal void CheckShouldDraw()
        {
            if (m_addedToDrawList)
            {
                if (!IsChild || !IsInSceneTree || !IsInActiveScene || !m_visible)
                {
                    if (!m_leaveInDrawList)
                    {
                        Manager.Graphic.RemoveFromDrawList(this.Id);
                        m_addedToDrawList = false;
                    }
                }
            }
            else
            {
                if (IsChild && IsInSceneTree && IsInActiveScene && m_visible)
                {
                    Manager.Graphic.AddToDrawList(this.Id);
                    m_addedToDrawList = true;
                }
            }
        }

        public override void Dispose()
        {
            // Removes the Id whenever either flag is set, then clears both flags and the hull
            // before the base dispose runs.
            if (m_leaveInDrawList || m_addedToDrawList)
            {
                Manager.Graphic.RemoveFromDrawList(this.Id);
            }
            m_addedToDrawList = false;
            m_leaveInDrawList = false;
            m_shadowHull = null;
            base.Dispose();
        }

        public abstract void Draw();

        /// <summary>
        /// For each hull edge it writes four transparent vertices: the two edge points, then the
        /// second and first points pushed away from the light by 100 times their offset from it.
        /// Then it reports four vertices to AddShadowTriangles. Example: a light at (0,0) and an
        /// edge point at (10,0) give a far vertex at (10,0) + (1000,0) = (1010,0). Each edge
        /// advances ShadowVerticesCount by four.
        /// </summary>
        internal virtual void CreateShadow(LightSource light)
        {
            if (m_shadowHull != null)
            {
                VertexPositionColor vertex = new VertexPositionColor();
                int shadowHullVertices = m_shadowHull.Count();
                // Two points form a single edge and produce one quad.
                if (shadowHullVertices == 2)
                {
                    Vector3 direction0 = (new Vector3(this.GlobalPosition + m_shadowHull[0], 0) - new Vector3(light.GlobalPosition, 0));
                    Vector3 direction1 = (new Vector3(this.GlobalPosition + m_shadowHull[1], 0) - new Vector3(light.GlobalPosition, 0));
                    vertex = new VertexPositionColor();
                    vertex.Color = Color.Transparent;
                    vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[0], 0);
                    Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                    vertex = new VertexPositionColor();
                    vertex.Color = Color.Transparent;
                    vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[1], 0);
                    Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;

                    vertex = new VertexPositionColor();
                    vertex.Color = Color.Transparent;
                    vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[1], 0) + direction1 * 100;
                    Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                    vertex = new VertexPositionColor();
                    vertex.Color = Color.Transparent;
                    vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[0], 0) + direction0 * 100;
                    Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                    Manager.Graphic.AddShadowTriangles(4);
                }
                else if (shadowHullVertices == 3)
                {
                    // With three points, only i = 0 and 1 run, giving edges 0–1 and 1–2.
                    for (int i = 0; i < 2; ++i)
                    {
                        Vector3 direction0 = (new Vector3(this.GlobalPosition + m_shadowHull[i], 0) - new Vector3(light.GlobalPosition, 0));
                        Vector3 direction1 = (new Vector3(this.GlobalPosition + m_shadowHull[(i + 1) % 3], 0) - new Vector3(light.GlobalPosition, 0));
                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[i], 0);
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[(i + 1) % 3], 0);
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;

                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[(i + 1) % 3], 0) + direction1 * 100;
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[i], 0) + direction0 * 100;
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                        Manager.Graphic.AddShadowTriangles(4);
                    }
                }
                else
                {
                    // With four or more points, i runs to n/2 − 1 and pairs point i with point i +
                    // 2 mod n. For example, n = 4 gives edges 0–2 and 1–3, and n = 5 gives 0–2 and
                    // 1–3. Hulls of zero or one point emit nothing.
                    for (int i = 0; i < shadowHullVertices / 2; ++i)
                    {
                        Vector3 direction0 = (new Vector3(this.GlobalPosition + m_shadowHull[i], 0) - new Vector3(light.GlobalPosition, 0));
                        Vector3 direction1 = (new Vector3(this.GlobalPosition + m_shadowHull[(i + 2) % shadowHullVertices], 0) - new Vector3(light.GlobalPosition, 0));
                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[i], 0);
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[(i + 2) % shadowHullVertices], 0);
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;

                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[(i + 2) % shadowHullVertices], 0) + direction1 * 100;
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                        vertex = new VertexPositionColor();
                        vertex.Color = Color.Transparent;
                        vertex.Position = new Vector3(this.GlobalPosition + m_shadowHull[i], 0) + direction0 * 100;
                        Manager.Graphic.ShadowVertices[Manager.Graphic.ShadowVerticesCount++] = vertex;
                        Manager.Graphic.AddShadowTriangles(4);
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses call this with begin false after opening their own element; begin true throws
        /// because no element name exists at this level.
        /// </summary>
        public override void Save(XmlWriter writer, bool begin)
        {
            if (begin)
            {
                throw new Exception("DrawableObject cant stand on its own legs");
            }
            writer.WriteAttributeString("Depth", m_depth.ToString(CultureInfo.InvariantCulture));
            base.Save(writer, false);
        }
    }
}
