/*
 * A sprite shows the state of one dependent pair through its animation frame. Every half second it
 * checks the owning Map: frame 2 once the pair id appears in DependentTriggered, frame 1 while
 * DependentPairs holds a non-null button for the id, and frame 0 otherwise. The Scene is cast to
 * Map on each check, so the lamp must live in a Map.
 */
using System;
using System.Linq;
using System.Xml;
using XNaN;
using XNaN.Objects;
using BrutalQuest.Scenes;

namespace BrutalQuest.Objects.Interactive
{
    public class LampPair : SpriteObject
    {
        private int m_pairId;

        private bool m_paired;

        /// <summary>
        /// Collects elapsed time until it passes 0.5 seconds, then restarts from zero, so the map
        /// lookups happen about twice a second.
        /// </summary>
        private float m_timer = 0;

        /// <summary>
        /// Reads PairId from the XML; if the attribute is missing the id stays 0, and a non-numeric
        /// value makes int.Parse throw.
        /// </summary>
        public LampPair(XmlNode node)
            : base(node)
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "PairId":
                        m_pairId = int.Parse(attribute.Value);
                        break;
                }
            }
            Depth = 0.8999f;
        }

        public LampPair(int pairId, bool rusty)
        {
            if (rusty)
            {
                Sprite = Manager.Sprite.GetSpriteCopy("LampPairRusty");
            }
            else
            {
                Sprite = Manager.Sprite.GetSpriteCopy("LampPairScience");
            }

            Sprite.ChangeAnimation("BASE", false);
            m_pairId = pairId;
            Depth = 0.8999f;
        }

        public override void Update(float deltaTime)
        {
            // Once the pair has triggered, polling stops for good and frame 2 stays shown.
            if (!m_paired)
            {
                m_timer += deltaTime;
                if (m_timer > 0.5f)
                {
                    m_timer = 0;
                    if (((Map)Scene).DependentTriggered.Contains(m_pairId))
                    {
                        m_paired = true;
                        Sprite.CurrentAnimation.CurrentFrame = 2;
                        base.Update(deltaTime);
                        return;
                    }
                    else if (((Map)Scene).DependentPairs.ContainsKey(m_pairId) && ((Map)Scene).DependentPairs[m_pairId] != null)
                    {
                        Sprite.CurrentAnimation.CurrentFrame = 1;
                        base.Update(deltaTime);
                        return;
                    }
                    else
                    {
                        Sprite.CurrentAnimation.CurrentFrame = 0;
                    }
                }
            }

            base.Update(deltaTime);
        }
    }
}
