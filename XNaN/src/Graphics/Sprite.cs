/*
 * Holds a set of named animations, one current animation and a queue of animations waiting to
 * play. Update advances the current animation and, once it reports finished, starts the next
 * queued one. Both Draw overloads hand the current animation's position and frame to its sprite
 * sheet, and draw nothing until some animation is current. Sprites loaded from XML or renamed
 * register themselves by name in Manager.Sprite.Sprites. Save writes a Sprite element with a Name
 * attribute and lets each animation write itself inside it.
 */
using System.Collections.Generic;
using XNaN.Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace XNaN.Graphics
{
    public class Sprite
    {
        /// <summary>
        /// ChangeAnimation and QueueAnimation look names up here, so an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, SpriteAnimation> m_animations = new Dictionary<string, SpriteAnimation>();
        /// <summary>
        /// Holds the same instances stored in m_animations, so queuing one name twice queues the
        /// same object twice.
        /// </summary>
        private Queue<SpriteAnimation> m_animationQueue = new Queue<SpriteAnimation>();
        /// <summary>
        /// Null until ChangeAnimation or Update selects an animation.
        /// </summary>
        private SpriteAnimation m_currentAnimation;
        private string m_cName;

        public Sprite(string cName)
        {
            m_cName = cName;
        }

        /// <summary>
        /// Each Animation child element is constructed with this sprite as its owner; the returned
        /// object is not kept in this constructor.
        /// </summary>
        public Sprite(XmlNode node)
        {
            string name = "";
            foreach (XmlAttribute attr in node.Attributes)
            {
                switch (attr.Name)
                {
                    case "Name":
                        name = attr.Value;
                        m_cName = attr.Value;
                        break;
                }
            }
            // Registration happens before any animation is read, and a name already in the
            // dictionary makes Add throw ArgumentException.
            Manager.Sprite.Sprites.Add(name, this);
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    switch (child.Name)
                    {
                        case "Animation":
                            SpriteAnimation anim = new SpriteAnimation(this, child);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each animation through SpriteAnimation's copy constructor with this sprite as the
        /// new owner. The name goes straight into the field, bypassing the Name setter, so the copy
        /// is not registered with the manager. The current animation and the queue are not copied,
        /// so nothing plays until one is chosen.
        /// </summary>
        public Sprite(Sprite toCopy)
        {
            m_cName = toCopy.Name;
            foreach (KeyValuePair<string, SpriteAnimation> animation in toCopy.m_animations)
            {
                m_animations.Add(animation.Key, new SpriteAnimation(animation.Value, this));
            }
        }

        public Dictionary<string, SpriteAnimation> Animations { get { return m_animations; } set { m_animations = value; } }
        public SpriteAnimation CurrentAnimation { get { return m_currentAnimation; } }
        public Queue<SpriteAnimation> AnimationQueue { get { return m_animationQueue; } }
        /// <summary>
        /// The old entry is removed only when it points at this sprite, so a sprite sharing the
        /// name keeps its registration; Add then throws if the new name belongs to any other
        /// sprite.
        /// </summary>
        public string Name { get { return m_cName; } set { if (Manager.Sprite.Sprites.ContainsKey(m_cName) && Manager.Sprite.Sprites[m_cName] == this) Manager.Sprite.Sprites.Remove(m_cName); m_cName = value; Manager.Sprite.Sprites.Add(m_cName, this); } }

        public void Draw(ref SingleRectangle destinationRectangle, float rotation, float depth, float cameraDistance, Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
        {
            if (m_currentAnimation != null)
            {
                m_currentAnimation.SpriteSheet.Draw(m_currentAnimation.Position, ref destinationRectangle, m_currentAnimation.CurrentFrame, rotation, depth, cameraDistance, colorTint, origin, cameraRelative, flipEffect);
            }
        }
        /// <summary>
        /// Width and height are the sheet's sprite size divided by 1000 and multiplied by scale;
        /// for example SpriteWidth 200 with scale.X 2 gives 200 / 1000 * 2 = 0.4.
        /// </summary>
        public void Draw(ref Vector2 destinationPosition, ref Vector2 scale, float rotation, float depth, float cameraDistance, Color colorTint, SpriteOriginType origin, bool cameraRelative, SpriteEffects flipEffect)
        {
            if (m_currentAnimation != null)
            {
                SingleRectangle rect = new SingleRectangle(destinationPosition.X, destinationPosition.Y, (m_currentAnimation.SpriteSheet.SpriteWidth / 1000.0f) * scale.X, (m_currentAnimation.SpriteSheet.SpriteHeight / 1000.0f) * scale.Y);
                m_currentAnimation.SpriteSheet.Draw(m_currentAnimation.Position, ref rect, m_currentAnimation.CurrentFrame, rotation, depth, cameraDistance, colorTint, origin, cameraRelative, flipEffect);
            }
        }

        /// <summary>
        /// Clearing the queue first stops previously queued animations from playing after this one.
        /// IsLoop is set on the shared instance, so it also affects any queued reference to it.
        /// </summary>
        public void ChangeAnimation(string animation, bool loop)
        {
            m_animationQueue.Clear();
            m_currentAnimation = m_animations[animation];
            m_currentAnimation.IsLoop = loop;
            m_currentAnimation.Start();
        }

        public void QueueAnimation(string animation, bool loop)
        {
            // The loop flag is stored on the shared animation when it is queued, so queuing one
            // name twice with different flags leaves the last flag on both entries.
            m_animations[animation].IsLoop = loop;
            m_animationQueue.Enqueue(m_animations[animation]);
        }

        public void Update(float deltaTime)
        {
            if (m_currentAnimation != null)
            {
                m_currentAnimation.Update(deltaTime);
                // A finished animation stays current when the queue is empty, and an unfinished
                // one is never interrupted by the queue.
                if (m_currentAnimation.IsFinished && m_animationQueue.Count > 0)
                {
                    m_currentAnimation = m_animationQueue.Dequeue();
                    m_currentAnimation.Start();
                }
            }
            else
            {
                // The dequeued animation is started but not advanced by deltaTime until the next
                // call.
                if (m_animationQueue.Count > 0)
                {
                    m_currentAnimation = m_animationQueue.Dequeue();
                    m_currentAnimation.Start();
                }
            }
        }

        public override string ToString()
        {
            return m_cName;
        }

        public void Save(XmlTextWriter writer)
        {
            writer.WriteStartElement("Sprite");
            writer.WriteAttributeString("Name", m_cName);
            foreach (KeyValuePair<string, SpriteAnimation> pair in m_animations)
            {
                pair.Value.Save(writer);
            }
            writer.WriteEndElement();
        }
    }
}
