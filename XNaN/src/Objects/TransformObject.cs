/*
 * Gives a scene object a 2D transform (position, rotation in radians, scale, alpha) and can let a
 * Farseer physics Body drive that transform. Update builds a local matrix, pushes it on
 * Manager.Graphic's matrix stack, keeps the returned matrix as the global transform, updates
 * children through the base class, then pops it. The body and its geoms join the scene's
 * PhysicsSimulator when the object is added to a PhysicsScene tree, and leave it when removed or
 * when the body is swapped. CheckCollisionEnabled keeps this object's Id registered in
 * Manager.Collision. It runs whenever the hit box, its enabled flag, scene membership or disposal
 * changes. The XML constructor and Save use the same attribute names, with invariant-culture
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;
using XNaN.Objects.Collision;
using XNaN.Scenes;

using System.Globalization;

namespace XNaN.Objects
{
    public class TransformObject : ContainerObject
    {
        /// <summary>
        /// Defaults to 1 and is read from and written to the "Alpha" XML attribute.
        /// </summary>
        private float m_alpha = 1f;
        /// <summary>
        /// With no body attached these three fields are the transform; with a body they are only a
        /// cache that the PhysicsBody setter copies into and out of the body.
        /// </summary>
        private Vector2 m_position = Vector2.Zero;
        private float m_rotation;
        private Vector2 m_scale = Vector2.One;

        // global matrix
        private Matrix m_global = Matrix.Identity;
        /// <summary>
        /// Rebuilt on each Update that recomputes matrices; m_global holds what
        /// Manager.Graphic.PushMatrix returned for it.
        /// </summary>
        private Matrix m_local = Matrix.Identity;

        /// <summary>
        /// Set to true at the end of every Update, even when the body branch skips rebuilding
        /// matrices, and cleared only by ResetIsUpdated.
        /// </summary>
        private bool m_isUpdated;

        private Body m_physicsBody;
        private List<Geom> m_physicsGeoms = new List<Geom>();
        private HitBox m_hitBox;
        private bool m_hitBoxEnabled;
        /// <summary>
        /// True while Id is registered with Manager.Collision, so CheckCollisionEnabled adds or
        /// removes exactly once per state change.
        /// </summary>
        private bool m_collisionAdded;

        /// <summary>
        /// Translation part of m_global, refreshed only when Update rebuilds matrices; otherwise it
        /// keeps its last value.
        /// </summary>
        public Vector2 GlobalPosition = Vector2.Zero;

        /// <summary>
        /// The setter writes both the cache and the body, so detaching the body later keeps the
        /// latest value.
        /// </summary>
        public float Rotation
        {
            get
            {
                if (m_physicsBody == null)
                    return m_rotation;
                else
                    return m_physicsBody.Rotation;
            }
            set
            {
                m_rotation = value;
                if (m_physicsBody != null)
                    m_physicsBody.Rotation = value;
            }
        }

        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        public Vector2 Position
        {
            get
            {
                if (m_physicsBody == null)
                    return m_position;
                else
                    return m_physicsBody.Position;
            }
            set
            {
                m_position = value;
                if (m_physicsBody != null)
                    m_physicsBody.Position = value;
            }
        }

        /// <summary>
        /// A rotation about Z gives a quaternion with W = cos(θ/2), so 2·acos(W) is |θ| and the
        /// sign of Z restores the direction. Example: θ = -π/2 gives W ≈ 0.7071, acos = π/4, ×2 =
        /// π/2, and Z &lt; 0 makes it -π/2.
        /// </summary>
        public float GlobalRotation
        {
            get
            {
                Vector3 scale, translation;
                Quaternion rot;
                GlobalMatrix.Decompose(out scale, out rot, out translation);

                float angle = Convert.ToSingle(Math.Acos(Convert.ToDouble(rot.W))) * 2;
                if (rot.Z < 0)
                {
                    angle *= -1;
                }

                return angle;
            }
        }

        public Vector2 Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }
        /// <summary>
        /// Both reflect the last Update that rebuilt matrices.
        /// </summary>
        public Matrix GlobalMatrix { get { return m_global; } }
        public Matrix LocalMatrix { get { return m_local; } }

        public bool IsUpdated
        {
            get
            {
                return m_isUpdated;
            }
        }

        public bool IsRayQueryable = true;

        /// <summary>
        /// Before the swap, the old body's pose is copied into the cache so the object stays where
        /// physics left it. The old body and its geoms leave the simulation, and the geom list is
        /// cleared because AddPhysicsGeom only accepts geoms of the current body. The new body then
        /// gets the cached pose. Setting null detaches the object at its last physics pose.
        /// </summary>
        public Body PhysicsBody
        {
            get { return m_physicsBody; }
            set
            {
                if(m_physicsBody != null)
                {
                    m_position = m_physicsBody.Position;
                    m_rotation = m_physicsBody.Rotation;

                    if(IsInSceneTree && Scene is PhysicsScene)
                        RemovePhysicsFromSimulation();
                    m_physicsGeoms.Clear();
                }
                m_physicsBody = value;
                if (m_physicsBody != null)
                {
                    m_physicsBody.Position = m_position;
                    m_physicsBody.Rotation = m_rotation;

                    if (IsInSceneTree && Scene is PhysicsScene)
                        AddPhysicsToSimulation();
                }
            }

        }
        /// <summary>
        /// Re-evaluates collision registration, so assigning null can unregister a non-TileMap
        /// object.
        /// </summary>
        public HitBox HitBox
        {
            get { return m_hitBox; }
            set 
            { 
                m_hitBox = value;
                CheckCollisionEnabled();
            }
        }
        public bool HitBoxEnabled
        {
            get { return m_hitBoxEnabled; }
            set
            {
                m_hitBoxEnabled = value;
                CheckCollisionEnabled();
            }
        }

        public TransformObject()
        {            
        }

        /// <summary>
        /// Copies the cached pose fields rather than the properties; the PhysicsBody setter then
        /// writes these cached values into the cloned body.
        /// </summary>
        public TransformObject(TransformObject toCopy)
            : base()
        {
            m_position = toCopy.m_position;
            m_rotation = toCopy.m_rotation;
            m_scale = toCopy.m_scale;
            m_alpha = toCopy.m_alpha;

            if (toCopy.PhysicsBody != null)
            {
                PhysicsBody = new Body(toCopy.PhysicsBody);
            }

            foreach (Geom g in toCopy.m_physicsGeoms)
            {
                AddPhysicsGeom(new Geom(PhysicsBody, g));
            }

            // Assigned to the field directly, so nothing is registered with Manager.Collision
            // until AddedToScene runs.
            if (toCopy.HitBox != null)
                m_hitBox = new HitBox(toCopy.HitBox);
            m_hitBoxEnabled = toCopy.m_hitBoxEnabled;

        }

        /// <summary>
        /// Attributes not listed here are ignored and missing ones keep their defaults. float.Parse
        /// throws on text that is not a number, and "12.5" parses to 12.5 under any current
        /// culture.
        /// </summary>
        public TransformObject(XmlNode node)
            : base(node)
        {
            foreach (XmlAttribute att in node.Attributes)
            {
                switch (att.Name)
                {
                    case "Rotation":
                        m_rotation = float.Parse(att.Value,CultureInfo.InvariantCulture);
                        break;
                    case "X":
                        m_position.X = float.Parse(att.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Y":
                        m_position.Y = float.Parse(att.Value, CultureInfo.InvariantCulture);
                        break;
                    case "ScaleX":
                        m_scale.X = float.Parse(att.Value, CultureInfo.InvariantCulture);
                        break;
                    case "ScaleY":
                        m_scale.Y = float.Parse(att.Value, CultureInfo.InvariantCulture);
                        break;
                    case "Alpha":
                        m_alpha = float.Parse(att.Value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Pushing before base.Update makes children compute against this matrix, and popping
        /// afterwards keeps siblings unaffected. With a body and ChildDepth of 2 or more, no matrix
        /// is rebuilt and children are not updated.
        /// </summary>
        public override void Update(float deltaTime)
        {
            if (m_physicsBody == null)
            {
                // Scale × RotationZ × Translation applies scale first, then rotation, then
                // translation. Example: scale (2,2), rotation 0, position (10,5) maps (1,0) to
                // (2,0) and then to (12,5).
                m_local = Matrix.CreateScale(new Vector3(m_scale, 1f));
                m_local *= Matrix.CreateRotationZ(m_rotation);
                m_local *= Matrix.CreateTranslation(new Vector3(m_position, 0));
                m_global = Manager.Graphic.PushMatrix(ref m_local);

                GlobalPosition = new Vector2(m_global.Translation.X, m_global.Translation.Y);

                base.Update(deltaTime);

                Manager.Graphic.PopMatrix();
            }
            else if(ChildDepth < 2)
            {
                // Torque above 1,000,000 is cleared before the body matrix is read.
                if (this.m_physicsBody.Torque > 1000000)
                    m_physicsBody.ClearTorque();

                m_local = Matrix.CreateScale(new Vector3(m_scale, 1f));
                // The body matrix supplies rotation and translation; only the scale comes from
                // this object.
                m_local *= m_physicsBody.GetBodyMatrix();
                m_global = Manager.Graphic.PushMatrix(ref m_local);

                GlobalPosition = new Vector2(m_global.Translation.X, m_global.Translation.Y);

                base.Update(deltaTime);

                Manager.Graphic.PopMatrix();
            }

            m_isUpdated = true;
        }

        /// <summary>
        /// Physics is added before base.AddedToScene runs.
        /// </summary>
        protected override void AddedToScene()
        {
            if (m_physicsBody != null && Scene is PhysicsScene)
            {
                AddPhysicsToSimulation();
            }

            CheckCollisionEnabled();

           base.AddedToScene();
        }

        /// <summary>
        /// Physics is removed while Scene is still reachable. CheckCollisionEnabled runs after
        /// base.RemovedFromScene so it sees the state left by the removal.
        /// </summary>
        protected override void RemovedFromScene()
        {
            if (m_physicsBody != null && Scene is PhysicsScene)
            {
                RemovePhysicsFromSimulation();
            }

            base.RemovedFromScene();

            CheckCollisionEnabled();
        }

        /// <summary>
        /// The casts assume Scene is a PhysicsScene; every caller here checks that first.
        /// </summary>
        private void AddPhysicsToSimulation()
        {
            ((PhysicsScene)Scene).PhysicsSimulator.Add(m_physicsBody);
            foreach (Geom g in m_physicsGeoms)
            {
                ((PhysicsScene)Scene).PhysicsSimulator.Add(g);
            }
        }
        /// <summary>
        /// Geoms are removed before their body, the reverse of the adding order.
        /// </summary>
        private void RemovePhysicsFromSimulation()
        {
            foreach (Geom g in m_physicsGeoms)
            {
                ((PhysicsScene)Scene).PhysicsSimulator.Remove(g);
            }
            ((PhysicsScene)Scene).PhysicsSimulator.Remove(m_physicsBody);
        }

        /// <summary>
        /// Registration needs four things: the object is in the scene tree, the scene is active,
        /// the hit box is enabled, and there is a hit box or the object is a TileMap. The removal
        /// test is the exact negation, so repeated calls do nothing once the state matches.
        /// </summary>
        internal void CheckCollisionEnabled()
        {
            if (m_collisionAdded)
            {
                if (!IsInSceneTree || !this.IsInActiveScene || !m_hitBoxEnabled || (m_hitBox == null && !(this is TileMap)))
                {
                    Manager.Collision.Remove(Id);
                    m_collisionAdded = false;
                }
            }
            else
            {
                if (IsInSceneTree && IsInActiveScene && m_hitBoxEnabled && (m_hitBox != null || this is TileMap))
                {
                    Manager.Collision.Add(Id);
                    m_collisionAdded = true;
                }
            }
        }

        /// <summary>
        /// Goes through Position so an attached body moves too.
        /// </summary>
        public void Translate(Vector2 translation)
        {
            Position += translation;
        }

        /// <summary>
        /// Normalizes to the range [0, 2π]; each loop reads Rotation, which is the body's value
        /// when one is attached. Example: 6.0 + 1.0 = 7.0, which is more than 2π, so it becomes
        /// about 0.717.
        /// </summary>
        public void Rotate(float toRotate)
        {
            Rotation += toRotate;
            while (Rotation > 2 * Math.PI)
                Rotation -= (float)(2 * Math.PI);
            while (Rotation < 0)
                Rotation += (float)(2 * Math.PI);
        }

        /// <summary>
        /// Atan2(dx, dy) measures the angle from +Y, and the result is 2π minus that angle.
        /// Example: dx = 10, dy = 0 gives π/2, so Rotation becomes 3π/2. With global false, target
        /// is used as the offset itself. The result lies in [π, 3π] and is not normalized.
        /// </summary>
        public void RotateTo(Vector2 target, bool global)
        {
            if (global)
            {
                Rotation = Convert.ToSingle(Math.PI * 2 - (Math.Atan2(target.X - this.GlobalPosition.X, target.Y - this.GlobalPosition.Y)));
            }
            else
            {
                Rotation = Convert.ToSingle(Math.PI * 2 - (Math.Atan2(target.X, target.Y)));
            }
        }

        /// <summary>
        /// The parentRelative variants set Rotation to GlobalRotation minus the angle computed as
        /// in the two-argument overload.
        /// </summary>
        public void RotateTo(Vector2 target, bool global, bool parentRelative)
        {
            if (global)
            {
                if (parentRelative)
                {
                    Rotation = GlobalRotation - Convert.ToSingle(Math.PI * 2 - (Math.Atan2(target.X - this.GlobalPosition.X, target.Y - this.GlobalPosition.Y)));
                }
                else
                {
                    Rotation = Convert.ToSingle(Math.PI * 2 - (Math.Atan2(target.X - this.GlobalPosition.X, target.Y - this.GlobalPosition.Y)));
                }
            }
            else
            {
                if (parentRelative)
                {
                    Rotation = GlobalRotation - Convert.ToSingle(Math.PI * 2 - (Math.Atan2(target.X, target.Y)));
                }
                else
                {
                    Rotation = Convert.ToSingle(Math.PI * 2 - (Math.Atan2(target.X, target.Y)));
                }
            }
        }

        /// <summary>
        /// Clearing the hit box first makes CheckCollisionEnabled unregister non-TileMap objects
        /// before base disposal.
        /// </summary>
        public override void Dispose()
        {
            m_hitBox = null;
            CheckCollisionEnabled();
            base.Dispose();

        }

        /// <summary>
        /// Throws when no body is attached or when geom.Body is a different instance. The
        /// simulator's GeomList is checked to avoid adding the geom twice, but the local list does
        /// not check for duplicates.
        /// </summary>
        public void AddPhysicsGeom(Geom geom)
        {
            if (m_physicsBody != null)
            {
                if (geom.Body == m_physicsBody)
                {
                    m_physicsGeoms.Add(geom);
                    if (IsInSceneTree && Scene is PhysicsScene)
                    {
                        if (!((PhysicsScene)Scene).PhysicsSimulator.GeomList.Contains(geom))
                        {
                            ((PhysicsScene)Scene).PhysicsSimulator.Add(geom);
                        }
                    }
                }
                else
                {
                    throw new Exception("Geom doesn't match body");
                }
                
            }
            else
            {
                throw new Exception("No PhysicsBody attached to object");
            }
        }

        /// <summary>
        /// Indexes in the order geoms were added; an out-of-range index throws.
        /// </summary>
        public Geom GetPhysicsGeom(int index)
        {
            return m_physicsGeoms[index];
        }

        /// <summary>
        /// Box corners come from HitBox.GetPoint around Position, not GlobalPosition, and the
        /// comparisons are strict, so points on an edge miss. A hit with a side direction projects
        /// the point onto that edge. Example: top edge y = 0 and point (3,4) with Top give (3,0).
        /// All and misses fall through to base.
        /// </summary>
        public override HitTestResult HitTest(ref Vector2 position, HitTestDirection direction)
        {
            if (HitBox != null && m_hitBoxEnabled && 
                position.X > HitBox.GetPoint(Position, HitBoxPointType.TopLeft).X && 
                position.X < HitBox.GetPoint(Position, HitBoxPointType.TopRight).X && 
                position.Y > HitBox.GetPoint(Position, HitBoxPointType.TopLeft).Y && 
                position.Y < HitBox.GetPoint(Position, HitBoxPointType.BottomLeft).Y)
            {
                switch (direction)
                {
                    case HitTestDirection.Top:
                        return new HitTestResult(new Vector2(position.X,HitBox.GetPoint(Position, HitBoxPointType.TopLeft).Y) , this);
                    case HitTestDirection.Bottom:
                        return new HitTestResult(new Vector2(position.X, HitBox.GetPoint(Position, HitBoxPointType.BottomLeft).Y), this);
                    case HitTestDirection.Left:
                        return new HitTestResult(new Vector2(HitBox.GetPoint(Position, HitBoxPointType.TopLeft).X, position.Y), this);
                    case HitTestDirection.Right:
                        return new HitTestResult(new Vector2(HitBox.GetPoint(Position, HitBoxPointType.TopRight).X, position.Y), this);
                    case HitTestDirection.All:
                    default:
                        break;
                }
            }
            return base.HitTest(ref position, direction);
        }

        /// <summary>
        /// Returns on the first position, in array order, that lies strictly inside the box; All or
        /// no hit defers to base.
        /// </summary>
        public override HitTestResult HitTest(ref Vector2[] positions, HitTestDirection direction)
        {
            if (HitBox != null && m_hitBoxEnabled)
            {
                foreach (Vector2 position in positions)
                {
                    if (position.X > HitBox.GetPoint(Position, HitBoxPointType.TopLeft).X &&
                    position.X < HitBox.GetPoint(Position, HitBoxPointType.TopRight).X &&
                    position.Y > HitBox.GetPoint(Position, HitBoxPointType.TopLeft).Y &&
                    position.Y < HitBox.GetPoint(Position, HitBoxPointType.BottomLeft).Y)
                    {
                        switch (direction)
                        {
                            case HitTestDirection.Top:
                                return new HitTestResult(new Vector2(position.X, HitBox.GetPoint(Position, HitBoxPointType.TopLeft).Y), this);
                            case HitTestDirection.Bottom:
                                return new HitTestResult(new Vector2(position.X, HitBox.GetPoint(Position, HitBoxPointType.BottomLeft).Y), this);
                            case HitTestDirection.Left:
                                return new HitTestResult(new Vector2(HitBox.GetPoint(Position, HitBoxPointType.TopLeft).X, position.Y), this);
                            case HitTestDirection.Right:
                                return new HitTestResult(new Vector2(HitBox.GetPoint(Position, HitBoxPointType.TopRight).X, position.Y), this);
                            case HitTestDirection.All:
                            default:
                                break;
                        }
                    }
                }
            }
            return base.HitTest(ref positions, direction);
        }
        /// <summary>
        /// Lets a caller clear the flag so the next Update can be detected.
        /// </summary>
        public void ResetIsUpdated()
        {
            m_isUpdated = false;
        }

        /// <summary>
        /// begin controls whether this call writes its own element, which lets a subclass nest
        /// these attributes in its element by passing false. An object named "Root" writes no
        /// transform attributes. Position and Rotation are read through the properties, so a body's
        /// pose is what gets saved.
        /// </summary>
        public override void Save(XmlWriter writer, bool begin)
        {
            if(begin)
                 writer.WriteStartElement("TransformObject");
            if (Name != "Root")
            {
                writer.WriteAttributeString("X", Position.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y", Position.Y.ToString(CultureInfo.InvariantCulture));

                writer.WriteAttributeString("ScaleX", m_scale.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("ScaleY", m_scale.Y.ToString(CultureInfo.InvariantCulture));

                writer.WriteAttributeString("Rotation", Rotation.ToString(CultureInfo.InvariantCulture));

                writer.WriteAttributeString("Alpha", m_alpha.ToString(CultureInfo.InvariantCulture));
            }
            base.Save(writer, false);
            if(begin)
                writer.WriteEndElement();
        }
    }
}
