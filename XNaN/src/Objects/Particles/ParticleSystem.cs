/*
 * Groups particle emitters under one transform, starting each emitter once a running timer passes
 * its start time and spawning the particles it asks for into the scene's particle container.
 * Emitters are worked on only after Start, which resets their delay timers and queues them as
 * inactive; Update moves them to active and drops non-looping ones when their time runs out. When
 * both queues are empty and RemoveWhenDone is set, the system disposes itself. Systems can be
 * built from an id, copied with their emitters, or read from XML and written back with Save.
 */
using System.Collections.Generic;
using System.Linq;

using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNaN.Objects.Particles
{

    /// <summary>
    /// A particle system is a group of particle emitters. Use this
    /// system to group emitters for better control.
    /// </summary>
    public class ParticleSystem : TransformObject
    {
        #region Member Variables

        /// <summary>
        /// Used for the default name and written as the Id attribute by Save.
        /// </summary>
        int m_id;

        /// <summary>
        /// Collection of emitters for this particle system
        /// </summary>
        List<ParticleEmitter> m_particleEmitters = new List<ParticleEmitter>();

        /// <summary>
        /// Time passed since the system was started. Each emitter
        /// is activated once this passes its start time.
        /// </summary>
        float m_timer = 0;
        /// <summary>
        /// Set by Start and cleared by Stop; while false, Update skips all emitter work but still
        /// records positions.
        /// </summary>
        bool m_started = false;

        /// <summary>
        /// Will return true after the first update
        /// </summary>
        bool m_gotFirstLastPosition = false;
        /// <summary>
        /// Will return true after the second update
        /// </summary>
        bool m_gotSecondLastPosition = false;

        /// <summary>
        /// The particle can have an extra velocity added to it,
        /// this value will be independant
        /// </summary>
        Vector2 m_velocityAdd = Vector2.Zero;

        #endregion

        #region Properties

        public Vector2 VelocityAdd
        {
            get { return m_velocityAdd; }
            set { m_velocityAdd = value; }
        }

        /// <summary>
        /// GlobalPosition as captured during the most recent Update, before base.Update ran.
        /// </summary>
        public Vector2 LastGlobalPosition
        {
            get { return m_lastGlobalPosition; }
        }

        /// <summary>
        /// Returns the live list; changes only reach the activation queues at the next Start.
        /// </summary>
        public List<ParticleEmitter> ParticleEmitters
        {
            get { return m_particleEmitters; }
        }

        public float ParticleDepth
        {
            get { return m_particleDepth; }
            set { m_particleDepth = value; }
        }

        public float ParticleCameraDistance
        {
            get { return m_particleCameraDistance; }
            set { m_particleCameraDistance = value; }
        }

        public bool RemoveWhenDone
        {
            get { return m_removeWhenDone; }
            set { m_removeWhenDone = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Start fills these queues from m_particleEmitters; Update moves emitters from inactive to
        /// active and then removes them from active.
        /// </summary>
        private LinkedList<ParticleEmitter> m_inactiveEmitters = new LinkedList<ParticleEmitter>();
        private LinkedList<ParticleEmitter> m_activeEmitters = new LinkedList<ParticleEmitter>();

        public ParticleSystem(int id)
        {
            m_id = id;
            // A system with id 3 is named "System 3".
            Name = "System " + id;
        }

        public ParticleSystem(ParticleSystem toCopy)
            : base(toCopy)
        {
            m_id = toCopy.m_id;
            m_particleDepth = toCopy.m_particleDepth;
            m_particleCameraDistance = toCopy.m_particleCameraDistance;
            m_velocityAdd = toCopy.m_velocityAdd;
            m_removeWhenDone = toCopy.m_removeWhenDone;
            // Each emitter is copied, so the copy does not share emitter objects; timer, started
            // flag and queues are not copied, so the copy needs Start.
            m_particleEmitters = new List<ParticleEmitter>();
            foreach (ParticleEmitter emitter in toCopy.m_particleEmitters)
            {
                m_particleEmitters.Add(new ParticleEmitter(emitter));
            }
        }

        /// <summary>
        /// Reads only the Id and Name attributes and Emitter children; other attributes and
        /// children are ignored, and a non-numeric Id makes int.Parse throw.
        /// </summary>
        public ParticleSystem(XmlNode node)
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Id":
                        m_id = int.Parse(attribute.Value);
                        break;
                    case "Name":
                        Name = attribute.Value;
                        break;
                }
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "Emitter":
                        m_particleEmitters.Add(new ParticleEmitter(child));
                        break;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This will start the emitters in this particle system
        /// by reseting the emitters delaytimers, which effect
        /// how soon or late it is started
        /// </summary>
        public void Start()
        {
            ResetIsUpdated();
            m_activeEmitters.Clear();
            m_inactiveEmitters.Clear();
            // Emitters are queued in list order, which is the order Update checks them for
            // activation.
            for (int i = 0; i < m_particleEmitters.Count; i++)
            {
                m_particleEmitters[i].ResetDelayTimer();
                m_inactiveEmitters.AddLast(m_particleEmitters[i]);
            }
            m_timer = 0;
            m_started = true;
        }

        /// <summary>
        /// Stop all emitters from emitting more particles.
        /// </summary>
        public void Stop()
        {
            m_started = false;
        }

        /// <summary>
        /// This will update the emitters in the system
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void Update(float deltaTime)
        {
            if (m_started && IsUpdated)
            {
                m_timer += deltaTime;

                int i = 0;

                LinkedListNode<ParticleEmitter> node = null;

                // The loop breaks after the first emitter it activates, so at most one emitter
                // starts per update; two emitters with StartTime 0 start on two consecutive
                // updates.
                if (m_inactiveEmitters.Count > 0)
                {
                    node = m_inactiveEmitters.First;
                    while (true)
                    {
                        if (m_timer > node.Value.StartTime)
                        {
                            m_activeEmitters.AddLast(node.Value);
                            m_inactiveEmitters.Remove(node);
                            break;
                        }

                        node = node.Next;

                        if (node == null) { break; }
                    }
                }

                if (m_activeEmitters.Count > 0)
                {
                    List<ParticleEmitter> toDeactivate = new List<ParticleEmitter>();

                    ParticleEmitter pe = null;

                    node = m_activeEmitters.First;
                    while (true)
                    {
                        pe = node.Value;

                        // The second argument is the emitter's remaining time as of the start of
                        // this frame: StartTime 1, TimeLength 3 and a timer of 2.5 after adding
                        // 0.5 gives 3 - (2.0 - 1) = 2.
                        int spawnCount = pe.Delayer(deltaTime, pe.TimeLength - ((m_timer - deltaTime) - pe.StartTime));

                        // Spawn the selected number of particles.
                        if (spawnCount > 0 && pe.Sprite != null && m_gotSecondLastPosition)
                        {
                            // Reached only with a sprite and from the third Update call on, so
                            // spawn counts from the first two calls are dropped.
                            for (i = 0; i < spawnCount; i++)
                            {
                                Scene.ParticleContainer.AddChild(Manager.Particle.CreateParticle(pe, this, deltaTime));
                            }
                        }

                        // Looping emitters stay active; with StartTime 1 and TimeLength 3 a
                        // non-looping one leaves once the timer passes 4.
                        if (!pe.Loop && m_timer > pe.StartTime + pe.TimeLength)
                        {
                            toDeactivate.Add(pe);
                        }

                        node = node.Next;

                        if (node == null) { break; }
                    }

                    // Removal is deferred so the active list is not changed while it is being
                    // walked.
                    for (i = 0; i < toDeactivate.Count; i++)
                    {
                        m_activeEmitters.Remove(toDeactivate[i]);
                    }
                }

                // Only checked while started, so Stop never disposes; an empty emitter list with
                // RemoveWhenDone disposes on the first update after Start, and the return skips
                // position tracking and base.Update.
                if (m_activeEmitters.Count == 0 && m_inactiveEmitters.Count == 0 && m_removeWhenDone)
                {
                    Dispose();
                    return;
                }

            }

            // Runs even when the system is not started, so the position history builds up before
            // Start.
            m_lastGlobalPosition = GlobalPosition;

            // The first call sets the first flag and the second call sets the second, which the
            // spawn check reads before this point.
            if (m_gotFirstLastPosition)
            {
                m_gotSecondLastPosition = true;
            }
            else
            {
                m_gotFirstLastPosition = true;
            }

            base.Update(deltaTime);
        }

        Vector2 m_lastGlobalPosition = Vector2.Zero;

        /// <summary>
        /// Default depth when none is set.
        /// </summary>
        float m_particleDepth = 0.5f;
        float m_particleCameraDistance;

        bool m_removeWhenDone = false;

        /// <summary>
        /// Writes only Id, Name and the emitters, matching what the XML constructor reads; depth,
        /// camera distance, VelocityAdd and RemoveWhenDone are not stored.
        /// </summary>
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("ParticleSystem");
            writer.WriteAttributeString("Id", m_id.ToString());
            writer.WriteAttributeString("Name", Name);
            foreach (ParticleEmitter emitter in m_particleEmitters)
            {
                emitter.Save(writer);
            }
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
