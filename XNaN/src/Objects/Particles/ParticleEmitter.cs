/*
 * Holds the settings of one particle emitter and turns them into randomized per-particle values
 * and a spawn count per tick. An emitter is built from an id with defaults, copied from another
 * emitter, or read from an XML node whose attribute names match those Save writes, so a saved
 * emitter loads back the same way. The Get methods draw lifetime, start speed, angle and color
 * uniformly between their configured bounds, and the rest return fixed values. Delayer keeps a
 * running timer against a randomly chosen delay and reports how many particles are due, carrying
 * leftover time forward. Angles are radians in the fields and in XML but degrees through the
 * properties.
 */
using System;
using System.Xml;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XNaN.Graphics;

namespace XNaN.Objects.Particles
{
    public class ParticleEmitter
    {
        /// <summary>
        /// Each emitter draws from its own generator for lifetimes, speeds, angles, colors and
        /// delays.
        /// </summary>
        private Random m_randomizer = new Random();

        private int m_id;
        /// <summary>
        /// The id constructor appends the id, giving names such as "Emitter 3"; an XML node without
        /// a Name attribute keeps plain "Emitter".
        /// </summary>
        private string m_name = "Emitter";
        private float m_startTime = 0.0f;
        private float m_timeLength = 1.0f;
        /// <summary>
        /// When false, Delayer clamps each step to the time left so no time past the end is
        /// counted.
        /// </summary>
        private bool m_loop = false;
        /// <summary>
        /// Lifetime bounds; GetLifeTime returns a value between them.
        /// </summary>
        private float m_maxLifeTime = 2.0f;
        private float m_minLifeTime = 1.0f;
        /// <summary>
        /// Bounds of the random wait between spawns; Delayer picks a new wait from them after each
        /// spawn.
        /// </summary>
        private float m_minDelayTime = 0.01f;
        private float m_maxDelayTime = 0.1f;
        /// <summary>
        /// Time gathered since the last spawn; Delayer keeps any remainder after subtracting whole
        /// delays.
        /// </summary>
        private float m_delayTimer = 0.0f;
        /// <summary>
        /// The wait currently in force. The id and XML constructors keep this tiny start value, so
        /// the first Delayer call spawns many at once: a 0.016 step gives 0.016 / 0.0001 - 0.5 =
        /// 159.5, which Convert.ToInt32 rounds to 160.
        /// </summary>
        private float m_currentDelayLimit = 0.0001f;
        /// <summary>
        /// Start angle in radians, with the arc width below; the default arc of two pi lets
        /// particles leave in any direction.
        /// </summary>
        private float m_startDirection = 0.0f;
        private float m_directionLength = MathHelper.TwoPi;
        /// <summary>
        /// Bounds for GetStartVelocity; the end velocity is a single fixed value.
        /// </summary>
        private float m_startMinVelocity = 2.0f;
        private float m_startMaxVelocity = 3.0f;
        private float m_endVelocity = 2.0f;

        /// <summary>
        /// Save writes this sprite's Name, so a sprite must be assigned before saving.
        /// </summary>
        private Sprite m_sprite;

        private Vector2 m_size = Vector2.One;
        private Vector2 m_endScale = Vector2.One;

        /// <summary>
        /// The two ends of the color range that GetColor blends between.
        /// </summary>
        private Color m_startColor1 = Color.White;
        private Color m_startColor2 = Color.White;
        private float m_startAlpha = 1.0f;
        private float m_endAlpha = 1.0f;

        /// <summary>
        /// Flags stored as bool text; bool.ToString writes True or False, which bool.Parse reads
        /// back.
        /// </summary>
        private bool m_inheritVelocity = true;
        private bool m_inheritDirection = false;
        private bool m_inheritRotation = false;
        private bool m_ignoreEndVelocity = false;

        /// <summary>
        /// Optional nested system; the copy constructor shares the same instance, the XML
        /// constructor builds a new one, and Save nests it inside this emitter's element.
        /// </summary>
        private ParticleSystem m_childParticleSystem;
        

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public float StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }
        
        public float TimeLength
        {
            get { return m_timeLength; }
            set { m_timeLength = value; }
        }

        public bool Loop
        {
            get { return m_loop; }
            set { m_loop = value; }
        }

        public Sprite Sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }
        
        public float MinLifeTime
        {
            get { return m_minLifeTime; }
            set { m_minLifeTime = value; }
        }

        public float MaxLifeTime
        {
            get { return m_maxLifeTime; }
            set { m_maxLifeTime = value; }
        }

        /// <summary>
        /// Converts between degrees here and the radians in the field, e.g. setting 90 stores pi/2.
        /// </summary>
        public float StartDirection
        {
            get { return MathHelper.ToDegrees(m_startDirection); }
            set { m_startDirection = MathHelper.ToRadians(value); }
        }

        /// <summary>
        /// Same conversion for the arc width; the default two pi reads back as 360.
        /// </summary>
        public float DirectionLength
        {
            get { return MathHelper.ToDegrees(m_directionLength); }
            set { m_directionLength = MathHelper.ToRadians(value); }
        }

        public float StartMinVelocity
        {
            get { return m_startMinVelocity; }
            set { m_startMinVelocity = value; }
        }

        public float StartMaxVelocity
        {
            get { return m_startMaxVelocity; }
            set { m_startMaxVelocity = value; }
        }

        public float EndVelocity
        {
            get { return m_endVelocity; }
            set { m_endVelocity = value; }
        }

        public float MinDelayTime
        {
            get { return m_minDelayTime; }
            set { m_minDelayTime = value; }
        }

        public float MaxDelayTime
        {
            get { return m_maxDelayTime; }
            set { m_maxDelayTime = value; }
        }

        public Vector2 Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public Vector2 EndScale
        {
            get { return m_endScale; }
            set { m_endScale = value; }
        }

        public Color StartColor1
        {
            get { return m_startColor1; }
            set { m_startColor1 = value; }
        }

        public Color StartColor2
        {
            get { return m_startColor2; }
            set { m_startColor2 = value; }
        }

        public float StartAlpha
        {
            get { return m_startAlpha; }
            set { m_startAlpha = value; }
        }

        public float EndAlpha
        {
            get { return m_endAlpha; }
            set { m_endAlpha = value; }
        }

        public bool InheritVelocity
        {
            get { return m_inheritVelocity; }
            set { m_inheritVelocity = value; }
        }

        public bool InheritDirection
        {
            get { return m_inheritDirection; }
            set { m_inheritDirection = value; }
        }

        public bool InheritRotation
        {
            get { return m_inheritRotation; }
            set { m_inheritRotation = value; }
        }

        public ParticleSystem ChildParticleSystem
        {
            get { return m_childParticleSystem; }
            set { m_childParticleSystem = value; }
        }

        public bool IgnoreEndVelocity
        {
            get { return m_ignoreEndVelocity; }
            set { m_ignoreEndVelocity = value; }
        }

        /// <summary>
        /// Leaves every other field at its default, including the tiny starting delay.
        /// </summary>
        public ParticleEmitter(int id)
        {
            m_id = id;
            m_name += " " + id.ToString();
        }

        /// <summary>
        /// Copies every field, then replaces the copied delay with a fresh random one and sets the
        /// timer equal to it, so the first Delayer call with any positive step spawns at once:
        /// limit 0.05, step 0.016 gives 1.32 - 0.5 = 0.82, which rounds to 1. The sprite and child
        /// system are shared, not duplicated.
        /// </summary>
        public ParticleEmitter(ParticleEmitter toCopy)
        {
            m_id = toCopy.m_id;
            m_name = toCopy.m_name;
            m_startTime = toCopy.m_startTime;
            m_timeLength = toCopy.m_timeLength;
            m_loop = toCopy.m_loop;
            m_maxLifeTime = toCopy.m_maxLifeTime;
            m_minLifeTime = toCopy.m_minLifeTime;
            m_minDelayTime = toCopy.m_minDelayTime;
            m_maxDelayTime = toCopy.m_maxDelayTime;
            m_delayTimer = toCopy.m_delayTimer;
            m_currentDelayLimit = toCopy.m_currentDelayLimit;
            m_startDirection = toCopy.m_startDirection;
            m_directionLength = toCopy.m_directionLength;
            m_startMinVelocity = toCopy.m_startMinVelocity;
            m_startMaxVelocity = toCopy.m_startMaxVelocity;
            m_endVelocity = toCopy.m_endVelocity;
            m_currentDelayLimit = m_minDelayTime + ((m_maxDelayTime - m_minDelayTime) * Convert.ToSingle(m_randomizer.NextDouble()));
            m_delayTimer = m_currentDelayLimit;
            m_sprite = toCopy.m_sprite;
            m_size = toCopy.m_size;
            m_endScale = toCopy.m_endScale;
            m_startColor1 = toCopy.m_startColor1;
            m_startColor2 = toCopy.m_startColor2;
            m_startAlpha = toCopy.m_startAlpha;
            m_endAlpha = toCopy.m_endAlpha;
            m_inheritVelocity = toCopy.m_inheritVelocity;
            m_inheritDirection = toCopy.m_inheritDirection;
            m_inheritRotation = toCopy.m_inheritRotation;
            m_ignoreEndVelocity = toCopy.m_ignoreEndVelocity;

            // Lots of Fancy stuff will have to be done here to insure we don't use the same instance of child
            // but use of copy constructor for all objects contained in ParticleSystem would work
            m_childParticleSystem = toCopy.m_childParticleSystem;
        }

        /// <summary>
        /// Reads attributes by name; unknown ones are ignored and missing ones keep their defaults.
        /// Numbers use invariant culture, so "0.5" parses the same on every machine and bad text
        /// makes float.Parse throw. StartDirection and DirectionLength are read as radians,
        /// bypassing the degree properties.
        /// </summary>
        public ParticleEmitter(XmlNode node)
        {
            foreach (XmlAttribute att in node.Attributes)
            {
                switch (att.Name)
                {
                    case("Id"): m_id = int.Parse(att.Value); break;
                    case("Name"): Name = att.Value; break;
                    case("StartTime"): m_startTime = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("TimeLength"): m_timeLength = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("Loop"): m_loop = bool.Parse(att.Value); break;
                    case("MaxLifeTime"): m_maxLifeTime = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("MinLifeTime"): m_minLifeTime = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("MinDelayTime"): m_minDelayTime = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("MaxDelayTime"): m_maxDelayTime = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("StartDirection"): m_startDirection = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("DirectionLength"): m_directionLength = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("StartMinVelocity"): m_startMinVelocity = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("StartMaxVelocity"): m_startMaxVelocity = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("EndVelocity"): m_endVelocity = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    // The sprite is looked up by name in the particle manager's sprite table, so
                    // that table must be filled before emitters load.
                    case("Sprite"): m_sprite = Manager.Particle.ParticleSprites[att.Value]; break;
                    case("SizeX"): m_size.X = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("SizeY"): m_size.Y = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("EndScaleX"): m_endScale.X = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("EndScaleY"): m_endScale.Y = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    // Expects three comma separated red, green and blue components in the zero to
                    // one form Save writes; alpha is kept separately.
                    case("StartColor1"):
                        {
                            string[] col = att.Value.Split(',');
                            m_startColor1 = new Color(float.Parse(col[0], CultureInfo.InvariantCulture), 
                            float.Parse(col[1], CultureInfo.InvariantCulture),
                            float.Parse(col[2], CultureInfo.InvariantCulture));
                        }
                        break;
                    case("StartColor2"):
                        {
                            string[] col = att.Value.Split(',');
                            m_startColor2 = new Color(float.Parse(col[0], CultureInfo.InvariantCulture), 
                            float.Parse(col[1], CultureInfo.InvariantCulture), 
                            float.Parse(col[2], CultureInfo.InvariantCulture));
                        }
                        break;
                    case("StartAlpha"): m_startAlpha = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("EndAlpha"): m_endAlpha = float.Parse(att.Value, CultureInfo.InvariantCulture); break;
                    case("InheritVelocity"): m_inheritVelocity = bool.Parse(att.Value); break;
                    case("InheritDirection"): m_inheritDirection = bool.Parse(att.Value); break;
                    case("InheritRotation"): m_inheritRotation = bool.Parse(att.Value); break;
                    case("IgnoreEndVelocity"): m_ignoreEndVelocity = bool.Parse(att.Value); break;
                }
            }
            // Only a ParticleSystem child node is recognised; if there are several, the last one
            // wins.
            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case("ParticleSystem"): // Child Emitters custom particles
                        {
                            m_childParticleSystem = new ParticleSystem(child);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Clears the gathered time so the next spawn waits the full current delay.
        /// </summary>
        public void ResetDelayTimer()
        {
            m_delayTimer = 0.0f;
        }

        /// <summary>
        /// Uniform pick between the bounds, e.g. min 1, max 2 and a random 0.25 give 1.25.
        /// </summary>
        public float GetLifeTime()
        {
            return ((m_maxLifeTime - m_minLifeTime) * Convert.ToSingle(m_randomizer.NextDouble()) + m_minLifeTime);
        }

        /// <summary>
        /// Uniform pick between the start bounds, e.g. 2 and 3 with a random 0.5 give 2.5.
        /// </summary>
        public float GetStartVelocity()
        {
            return m_startMinVelocity + ((m_startMaxVelocity - m_startMinVelocity) * Convert.ToSingle(m_randomizer.NextDouble()));
        }

        public float GetEndVelocity()
        {
            return m_endVelocity;
        }

        /// <summary>
        /// Returns radians in [start, start + arc), e.g. start 0 and arc pi/2 keep particles within
        /// a quarter turn.
        /// </summary>
        public float GetAngle()
        {
            return m_startDirection + (Convert.ToSingle(m_randomizer.NextDouble()) * (m_directionLength));
        }

        public Vector2 GetSize()
        {
            return m_size;
        }

        public Vector2 GetEndScale()
        {
            return m_endScale;
        }

        /// <summary>
        /// One random t drives all three channels, so the result lies on the straight blend between
        /// the two colors rather than mixing channels independently; e.g. white and black with t
        /// 0.5 give mid grey. The color comes out opaque, since alpha is handled by the start and
        /// end alpha values.
        /// </summary>
        public Color GetColor()
        {
            float t = Convert.ToSingle(m_randomizer.NextDouble());
            Vector3 col = Color.White.ToVector3();
            Vector3 c1 = m_startColor1.ToVector3();
            Vector3 c2 = m_startColor2.ToVector3();
            col.X = c1.X + (c2.X - c1.X) * t;
            col.Y = c1.Y + (c2.Y - c1.Y) * t;
            col.Z = c1.Z + (c2.Z - c1.Z) * t;

            return new Color(col);
        }

        public float GetStartAlpha()
        {
            return m_startAlpha;
        }

        public float GetEndAlpha()
        {
            return m_endAlpha;
        }

        /// <summary>
        /// Returns the number of particles due this tick, or zero while the gathered time has not
        /// passed the current delay.
        /// </summary>
        public int Delayer(float deltaTime, float timeToEnd)
        {
            // For a non-looping emitter a step longer than the time left is cut to the time left.
            if (deltaTime > timeToEnd && !m_loop)
                deltaTime = timeToEnd;
                
            m_delayTimer += deltaTime;
            if (m_delayTimer > m_currentDelayLimit)
            {
                // Rounds the whole number of delays that fit, e.g. timer 0.25 and delay 0.1 give
                // 2.5 - 0.5 = 2 with 0.05 left over; timer 0.11 gives 0.6, which rounds to 1.
                // Convert.ToInt32 rounds halves to the even number.
                int amount = Convert.ToInt32((m_delayTimer / m_currentDelayLimit) - 0.5f);
                m_delayTimer -= amount * m_currentDelayLimit;	// Anything left will be carried on to next particle for extra particles at less delay.
                // The new delay is picked after the subtraction, so the leftover time is measured
                // against the new delay on the next call.
                m_currentDelayLimit = m_minDelayTime + ((m_maxDelayTime - m_minDelayTime) * Convert.ToSingle(m_randomizer.NextDouble()));
                return amount;	// i.e. I want N particles in one tick of engine, but with 2 particles in one frame, 20% crossing over 
                                // to next frame will make it so 20% more particles (rounded) are emitted then cranked out on next pass.

            }
            return 0;
        }

        /// <summary>
        /// Writes one Emitter element whose attribute names match those the XML constructor reads,
        /// so a saved emitter loads back with the same settings. Angles are written in radians
        /// straight from the fields, colors as comma separated components, and the child system, if
        /// any, is nested before the element closes.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("Emitter");    // Emitter
            writer.WriteAttributeString("Id", m_id.ToString());
            writer.WriteAttributeString("Name", m_name);
            writer.WriteAttributeString("StartTime", m_startTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("TimeLength", m_timeLength.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Loop", m_loop.ToString());
            writer.WriteAttributeString("MaxLifeTime", m_maxLifeTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MinLifeTime", m_minLifeTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MinDelayTime", m_minDelayTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("MaxDelayTime", m_maxDelayTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartDirection", m_startDirection.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("DirectionLength", m_directionLength.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartMinVelocity", m_startMinVelocity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartMaxVelocity", m_startMaxVelocity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndVelocity", m_endVelocity.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Sprite", m_sprite.Name);
            writer.WriteAttributeString("SizeX", m_size.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SizeY", m_size.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndScaleX", m_endScale.X.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndScaleY", m_endScale.Y.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartColor1", m_startColor1.ToVector3().X.ToString(CultureInfo.InvariantCulture) + ","
                                                        + m_startColor1.ToVector3().Y.ToString(CultureInfo.InvariantCulture) + "," 
                                                        + m_startColor1.ToVector3().Z.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartColor2", m_startColor2.ToVector3().X.ToString(CultureInfo.InvariantCulture) + "," 
                                                        + m_startColor2.ToVector3().Y.ToString(CultureInfo.InvariantCulture) + "," 
                                                        + m_startColor2.ToVector3().Z.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("StartAlpha", m_startAlpha.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("EndAlpha", m_endAlpha.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("InheritVelocity", m_inheritVelocity.ToString());
            writer.WriteAttributeString("InheritDirection", m_inheritDirection.ToString());
            writer.WriteAttributeString("InheritRotation", m_inheritRotation.ToString());
            writer.WriteAttributeString("IgnoreEndVelocity", m_ignoreEndVelocity.ToString());
                
            if (m_childParticleSystem != null)
            {
                m_childParticleSystem.Save(writer);   
            }

            writer.WriteEndElement();   // Emitter
        }

        /// <summary>
        /// Returns the name, so the emitter shows by name wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }
    }
}
