/*
 * Teleports a character to a fixed point read from the level XML and marks the arrival with an
 * explosion effect. The constructor takes the Destination attribute. On moves the given character
 * there and adds a particle system and a sound emitter at the same point under the active scene
 * root; both are set to remove themselves when done. Off and Trigger do nothing.
 */
using System;
using XNaN.Objects;
using System.Xml;
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Objects.Particles;
using XNaN.Objects.Sound;
using BrutalQuest.Objects.Weapons;

namespace BrutalQuest.Objects.Interactive
{
    public class Teleport : ProximityTriggerObject
    {
        public Teleport(XmlNode node) :
            base(node)
        {
            foreach (XmlAttribute attribute in node.Attributes)
                switch (attribute.Name)
                {
                    case "Destination":
                        // The value is an "x,y" pair parsed with the invariant culture, so
                        // "3.5,-2" gives (3.5, -2) on any locale. With no comma, destStr[1]
                        // throws; without the attribute, the destination stays at Vector2.Zero.
                        string[] destStr = attribute.Value.Split(',');

                        m_destination.X = float.Parse(destStr[0], System.Globalization.CultureInfo.InvariantCulture);
                        m_destination.Y = float.Parse(destStr[1], System.Globalization.CultureInfo.InvariantCulture);
                        break;
                }
        }

        private Vector2 m_destination = Vector2.Zero;

        public override void On(Objects.Character character)
        {
            character.Position = m_destination;

            ParticleSystem particle = Manager.Particle.GetParticleSystemCopy("ExplosionRocketLauncher");
            particle.RemoveWhenDone = true;
            particle.Position = m_destination;
            particle.ParticleDepth = 0.0f;
            Manager.Scene.ActiveScene.Root.AddChild(particle);
            particle.Start();

            SoundEmitter soundEffect = new SoundEmitter("Main", "Explosion", true);
            soundEffect.Position = m_destination;
            soundEffect.RemoveWhenDone = true;
            Manager.Scene.ActiveScene.Root.AddChild(soundEffect);
            soundEffect.SelfStart = true;
            soundEffect.AutoDistance = true;
            soundEffect.PlayingAverage = false;
        }

        public override void Off()
        {
        }

        public override void Trigger()
        {
        }
    }
}
