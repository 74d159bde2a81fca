using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.Graphics;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.Objects.Particles;
using XNaN.Objects.Sound;

namespace BrutalQuest.Objects
{
    /// <summary>
    /// Teleporter end point loaded from XML; it shows a particle burst and plays a sound when a
    /// player comes out.
    /// </summary>
    public class Exit : SpriteObject
    {
        #region Variables
        /// <summary>
        /// Particle system for the exit.
        /// </summary>
        private ParticleSystem m_particleTeleport;

        /// <summary>
        /// Sound emitter for the exit.
        /// </summary>
        private SoundEmitter m_emitterTeleport;
        #endregion

        #region Constructors / Loading
        /// <summary>
        /// Constructs a new Exit using a node.
        /// </summary>
        /// <param name="node">Node to load object from.</param>
        public Exit(XmlNode node)
            : base(node)
        {
            // Setup Hit Box
            HitBox = new HitBox(Vector2.Zero, Size * 0.1f);
            // The hit box is a tenth of the sprite size, so a 64x64 exit collides over only
            // 6.4x6.4.
            HitBoxEnabled = true;

            // Makes exit particles
            m_particleTeleport = Manager.Particle.GetParticleSystemCopy("Teleport");
            // Each exit takes its own copy of the Teleport system, so starting one exit's burst
            // leaves other exits untouched.
            m_particleTeleport.ParticleDepth = 0.0f;
            AddChild(m_particleTeleport);

            // Makes exit sounds
            m_emitterTeleport = new SoundEmitter("Main", "TeleportExit", true);
            AddChild(m_emitterTeleport);

            // Set correct depth
            Depth = 0.9f;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called when a player exists the teleporter.
        /// </summary>
        public void PlayerExits()
        {
            m_particleTeleport.Start();
            Manager.Sound.PlayCue("Main", "TeleportExit");
        }
        #endregion
    }
}
