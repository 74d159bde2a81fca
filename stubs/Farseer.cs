// Stand-in for Farseer Physics 2.x (not served as a package): bodies move by their velocities; no collision response. See README.md.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>Holds bodies and geoms and moves the bodies by their velocities.</summary>
    public class PhysicsSimulator
    {
        private readonly List<Body> m_bodies = new List<Body>();
        private readonly List<Geom> m_geoms = new List<Geom>();

        /// <summary>Creates an empty simulator. The gravity is not applied: nothing would stop a falling body.</summary>
        public PhysicsSimulator(Vector2 gravity)
        {
        }

        /// <summary>The geoms added to the simulator.</summary>
        public List<Geom> GeomList
        {
            get { return m_geoms; }
        }

        /// <summary>Adds a body (once).</summary>
        public void Add(Body body)
        {
            if (!m_bodies.Contains(body))
            {
                m_bodies.Add(body);
            }
        }

        /// <summary>Adds a geom (once).</summary>
        public void Add(Geom geom)
        {
            if (!m_geoms.Contains(geom))
            {
                m_geoms.Add(geom);
            }
        }

        /// <summary>Removes a body.</summary>
        public void Remove(Body body)
        {
            m_bodies.Remove(body);
        }

        /// <summary>Removes a geom.</summary>
        public void Remove(Geom geom)
        {
            m_geoms.Remove(geom);
        }

        /// <summary>Moves each non-static body by its velocities over <paramref name="dt"/> seconds; <paramref name="dtReal"/> is unused.</summary>
        public void Update(float dt, float dtReal)
        {
            foreach (Body body in m_bodies)
            {
                if (!body.IsStatic)
                {
                    body.Position += body.LinearVelocity * dt;
                    body.Rotation += body.AngularVelocity * dt;
                }
            }
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>A rigid body: position, rotation, mass and velocities.</summary>
    public class Body
    {
        private float m_torque;

        /// <summary>Creates a body of mass 1 at the origin.</summary>
        public Body()
        {
            Mass = 1f;
        }

        /// <summary>Creates a body with the mass and static flag of <paramref name="body"/>, at rest at its position and rotation.</summary>
        public Body(Body body)
        {
            Mass = body.Mass;
            IsStatic = body.IsStatic;
            Position = body.Position;
            Rotation = body.Rotation;
        }

        /// <summary>Position in world units.</summary>
        public Vector2 Position { get; set; }

        /// <summary>Rotation in radians.</summary>
        public float Rotation { get; set; }

        /// <summary>Mass; impulses change the velocity only when it is above zero.</summary>
        public float Mass { get; set; }

        /// <summary>A static body is not moved by the simulator.</summary>
        public bool IsStatic { get; set; }

        /// <summary>Linear velocity in units per second.</summary>
        public Vector2 LinearVelocity { get; set; }

        /// <summary>Angular velocity in radians per second.</summary>
        public float AngularVelocity { get; set; }

        /// <summary>Accumulated torque (nothing applies torque in this stand-in).</summary>
        public float Torque
        {
            get { return m_torque; }
        }

        /// <summary>Clears the accumulated torque.</summary>
        public void ClearTorque()
        {
            m_torque = 0f;
        }

        /// <summary>Changes the velocity by impulse / Mass.</summary>
        public void ApplyImpulse(Vector2 impulse)
        {
            if (Mass > 0f)
            {
                LinearVelocity += impulse / Mass;
            }
        }

        /// <summary>Rotation then translation of the body.</summary>
        public Matrix GetBodyMatrix()
        {
            return Matrix.CreateRotationZ(Rotation) * Matrix.CreateTranslation(Position.X, Position.Y, 0f);
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    /// <summary>Base of the joints; present because callers import this namespace.</summary>
    public abstract class Joint
    {
    }
}

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>A collision shape attached to a body.</summary>
    public class Geom
    {
        private readonly Body m_body;

        /// <summary>Creates a copy of <paramref name="geometry"/> attached to <paramref name="body"/> (the stand-in keeps no shape).</summary>
        public Geom(Body body, Geom geometry)
        {
            m_body = body;
        }

        /// <summary>The body the geom is attached to.</summary>
        public Body Body
        {
            get { return m_body; }
        }
    }

    /// <summary>A polygon outline.</summary>
    public class Vertices : List<Vector2>
    {
        /// <summary>The rectangle around the non-transparent pixels of a texture's data (alpha in the top byte), in pixels; empty if none.</summary>
        public static Vertices CreatePolygon(uint[] data, int width, int height)
        {
            int minX = width, minY = height, maxX = -1, maxY = -1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if ((data[y * width + x] >> 24) != 0)
                    {
                        minX = System.Math.Min(minX, x);
                        minY = System.Math.Min(minY, y);
                        maxX = System.Math.Max(maxX, x);
                        maxY = System.Math.Max(maxY, y);
                    }
                }
            }

            Vertices outline = new Vertices();
            if (maxX >= 0)
            {
                outline.Add(new Vector2(minX, minY));
                outline.Add(new Vector2(maxX + 1, minY));
                outline.Add(new Vector2(maxX + 1, maxY + 1));
                outline.Add(new Vector2(minX, maxY + 1));
            }
            return outline;
        }

        /// <summary>Multiplies each vertex by <paramref name="value"/>, component by component.</summary>
        public void Scale(ref Vector2 value)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] *= value;
            }
        }
    }
}

namespace FarseerGames.FarseerPhysics.Factories
{
    /// <summary>Factory of bodies (only its instance is used).</summary>
    public class BodyFactory
    {
        private static readonly BodyFactory sm_instance = new BodyFactory();

        private BodyFactory()
        {
        }

        /// <summary>The single instance.</summary>
        public static BodyFactory Instance
        {
            get { return sm_instance; }
        }
    }

    /// <summary>Factory of geoms (only its instance is used).</summary>
    public class GeomFactory
    {
        private static readonly GeomFactory sm_instance = new GeomFactory();

        private GeomFactory()
        {
        }

        /// <summary>The single instance.</summary>
        public static GeomFactory Instance
        {
            get { return sm_instance; }
        }
    }

    /// <summary>Factory of joints (only its instance is used).</summary>
    public class JointFactory
    {
        private static readonly JointFactory sm_instance = new JointFactory();

        private JointFactory()
        {
        }

        /// <summary>The single instance.</summary>
        public static JointFactory Instance
        {
            get { return sm_instance; }
        }
    }

    /// <summary>Factory of springs (only its instance is used).</summary>
    public class SpringFactory
    {
        private static readonly SpringFactory sm_instance = new SpringFactory();

        private SpringFactory()
        {
        }

        /// <summary>The single instance.</summary>
        public static SpringFactory Instance
        {
            get { return sm_instance; }
        }
    }
}
