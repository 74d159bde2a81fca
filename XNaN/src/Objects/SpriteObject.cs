#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using XNaN.Graphics;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Globalization;
#endregion

namespace XNaN.Objects
{
    /// <summary>
    /// Represents a sprite that is drawn to a location
    /// SpriteObject supports also rotation animations and flipping
    /// </summary>
    public class SpriteObject : DrawableObject
    {
        #region Properties

        /// <summary>
        /// Is the sprite flipped horizontally
        /// </summary>
        public bool FlipHorizontal
        {
            get { return m_flipHorizontal; }
            set { m_flipHorizontal = value; }
        }

        /// <summary>
        /// Is the sprite flipped vertically
        /// </summary>
        public bool FlipVertical
        {
            get { return m_flipVertical; }
            set { m_flipVertical = value; }
        }

        /// <summary>
        /// Coloring that appears over the sprite
        /// </summary>
        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        /// <summary>
        /// Sprite that is drawn to the scene
        /// </summary>
        public Sprite Sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        /// <summary>
        /// Height of the rectangle that the sprite is drawn
        /// </summary>
        public float Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        /// <summary>
        /// Width of the rectangle that the sprite is drawn
        /// </summary>
        public float Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        /// <summary>
        /// Width and height as vector2
        /// </summary>
        public Vector2 Size
        {
            get { return new Vector2(m_width, m_height); }
            set { m_width = value.X; m_height = value.Y; }
        }

        /// <summary>
        /// Origin point of the sprite texture, to where the position is placed
        /// </summary>
        public SpriteOriginType SpriteOrigin
        {
            get { return m_spriteOriginType; }
            set { m_spriteOriginType = value; }
        }

        /// <summary>
        /// If rotated, objects in the same plane are drawn in wrong order
        /// Change value or set it to float.MaxValue and use depth value instead
        /// </summary>
        public float CameraDistance
        {
            get { return m_cameraDistance; }
            set { m_cameraDistance = value; }
        }

        /// <summary>
        /// Rotates the sprite with 360 degrees and uses frame number logic combined
        /// with the current global rotation
        /// Object CameraDistance needs to be float.MaxValue or this will not work
        /// </summary>
        public bool ConnectFrameNumberWithRotation
        {
            get { return m_connectFrameNumberWithRotation; }
            set { m_connectFrameNumberWithRotation = value; }
        }

        /// <summary>
        /// Animation names to use when ConnectFrameNumberWithRotation is active
        /// </summary>
        public List<string> RotationAnimations
        {
            get { return m_rotationAnimations; }
        }

        #endregion

        #region Constructors

        public SpriteObject()
            : base()
        {
        }

        /// <summary>
        /// Creates a new SpriteObject from a source Sprite object
        /// </summary>
        public SpriteObject(SpriteObject toCopy)
            : base(toCopy)
        {
            // A fresh copy of the source's sprite is fetched by name and reset to "BASE", so the
            // two objects share no animation state. The source must have a sprite.
            m_sprite = Manager.Sprite.GetSpriteCopy(toCopy.m_sprite.Name);
            m_sprite.ChangeAnimation("BASE", true);
            m_width = toCopy.m_width;
            m_height = toCopy.m_height;
            m_connectFrameNumberWithRotation = toCopy.m_connectFrameNumberWithRotation;
            m_rotationAnimations = new List<string>(toCopy.m_rotationAnimations);
            m_flipVertical = toCopy.m_flipVertical;
            m_flipHorizontal = toCopy.m_flipHorizontal;
            m_flipEffect = toCopy.m_flipEffect;
            m_spriteOriginType = toCopy.m_spriteOriginType;
            m_color = toCopy.m_color;
            m_cameraDistance = toCopy.m_cameraDistance;
            Offset = toCopy.Offset;
            UseOffset = toCopy.UseOffset;
        }

        /// <summary>
        /// Create a new SpriteObject with properties from XmlNode
        /// </summary>
        public SpriteObject(XmlNode node)
            : base(node)
        {
            foreach(XmlAttribute attrib in node.Attributes)
            {
                switch (attrib.Name)
                {
                    // Floats are parsed with the invariant culture to match Save, so a file reads
                    // the same on any locale.
                    case "Width": m_width = float.Parse(attrib.Value, CultureInfo.InvariantCulture); break;
                    case "Height": m_height = float.Parse(attrib.Value, CultureInfo.InvariantCulture); break;
                    case "Sprite":
                        m_sprite = Manager.Sprite.GetSpriteCopy(attrib.Value);
                        m_sprite.ChangeAnimation("BASE", true);
                        break;
                    // OriginType is the enum's integer value, as Save writes it.
                    case "OriginType": m_spriteOriginType = (SpriteOriginType)int.Parse(attrib.Value.Trim()); break;
                    case "FlipVertical": m_flipVertical = bool.Parse(attrib.Value.Trim()); break;
                    case "FlipHorizontal": m_flipHorizontal = bool.Parse(attrib.Value.Trim()); break;
                    case "CameraDistance": m_cameraDistance = float.Parse(attrib.Value, CultureInfo.InvariantCulture); break;
                    case "Color":
                        string[] color = attrib.Value.Split(',');
                        // Color is "R,G,B,A" as four decimal bytes, the format Save writes. Fewer
                        // than four parts, or a value above 255, throws.
                        m_color = new Color(byte.Parse(color[0]), byte.Parse(color[1]), byte.Parse(color[2]), byte.Parse(color[3]));
                        break;
                }
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates the sprite
        /// </summary>
        public override void Update(float deltaTime)
        {
            if (m_sprite != null)
            {
                if (m_connectFrameNumberWithRotation == true)
                {
                    // The rotation is brought into [0, 2π) by adding or removing one full turn.
                    // That covers inputs from -2π up to just below 4π.
                    float rot = GlobalRotation;
                    if (rot < 0)
                    {
                        rot = MathHelper.TwoPi + rot;
                    }
                    if (rot >= MathHelper.TwoPi)
                    {
                        rot -= MathHelper.TwoPi;
                    }
                    float arc = rot / (MathHelper.TwoPi); //0-1
                    float start = (1f);
                    // With N rotation animations the circle is cut into N equal arcs. The loop
                    // picks the arc, and arc is then rescaled to 0-1 within it. With 4 animations
                    // and arc 0.6, two steps of 0.25 leave 0.1, giving animation index 2, and 0.1
                    // rescales to 0.4.
                    if(m_rotationAnimations.Count > 0)
                    {
                        start = 1f / m_rotationAnimations.Count;
                        int anim = 0;
                        while (arc > start)
                        {
                            arc -= start;
                            anim++;
                        }
                        arc *= m_rotationAnimations.Count;
                        m_sprite.ChangeAnimation(m_rotationAnimations[anim], false);
                    }
                    // The frame index is the floor of the local arc times the frame count, so 0.4
                    // with 8 frames gives frame 3.
                    m_sprite.CurrentAnimation.CurrentFrame = Convert.ToInt32(Math.Floor(Convert.ToDouble(arc * (m_sprite.CurrentAnimation.NumberOfFrames))));
                    // This is the angle left over inside the frame's slice, and Draw applies it as
                    // extra rotation. Here that is 2π · 0.25 · (0.4 - 3/8) ≈ 0.039 radians. With
                    // no rotation animations start stays 1, and 8 frames cut the full circle into
                    // slices of π/4.
                    m_frameExtraRotation = (MathHelper.TwoPi) * start * (arc - (Convert.ToSingle(m_sprite.CurrentAnimation.CurrentFrame) / m_sprite.CurrentAnimation.NumberOfFrames));
                }
                m_sprite.Update(deltaTime);
            }
            base.Update(deltaTime);
        }

        #endregion

        #region Dispose
        
        public override void Dispose()
        {
            base.Dispose();
            ConnectFrameNumberWithRotation = false;
            m_rotationAnimations.Clear();
            m_sprite = null;
        }

        #endregion

        #region Draw
        /// <summary>
        /// Draws the sprite with the settings it has been set
        /// Note that UseOffset field needs to be true inorder to draw an offset
        /// </summary>
        public override void Draw()
        {
            if (m_sprite != null && IsUpdated == true)
            {	
                Vector3 scale;
                Quaternion rotation;
                Vector3 position;
                GlobalMatrix.Decompose(out scale, out rotation, out position);
                Vector2 destinationPosition = new Vector2(position.X, position.Y);
                Vector2 destinationScale = new Vector2(scale.X, scale.Y);

                float extraRotation = 0.0f;
                if (!m_connectFrameNumberWithRotation)
                {
                    //right rotation when angle is not needed
                    extraRotation = Convert.ToSingle(Math.Acos(Convert.ToDouble(rotation.W))) * 2f;
                    // For a pure Z rotation θ the quaternion has W = cos(θ/2) and Z = sin(θ/2). So
                    // 2·acos(W) gives the size of θ, and the sign of Z restores its direction. For
                    // θ = -π/2, W ≈ 0.707 gives π/2, and Z < 0 turns it into -π/2.
                    if (rotation.Z < 0)
                    {
                        extraRotation *= -1;
                    }
                }
                else
                {
                    extraRotation = m_frameExtraRotation;
                }

                if (UseOffset == true)
                {
                    // The offset is turned by the same rotation as the sprite but is not scaled.
                    destinationPosition += Vector2.Transform(Offset, Matrix.CreateRotationZ(extraRotation));
                }

                SingleRectangle rect = new SingleRectangle();
                rect.X = destinationPosition.X;
                rect.Y = destinationPosition.Y;
                // An infinite X scale falls back to the unscaled Width and Height.
                if (float.IsInfinity(destinationScale.X))
                {
                    rect.Width = m_width;
                    rect.Height = m_height;
                }
                else
                {
                    rect.Width = m_width * destinationScale.X;
                    rect.Height = m_height * destinationScale.Y;
                }

                // Both flags need the combined value, and in the else branch at most one flag is
                // true. The effect is rebuilt on every draw, so a value copied from another object
                // only lasts until then.
                if (m_flipHorizontal == true && m_flipVertical == true)
                {
                    m_flipEffect = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                }
                else
                {
                    m_flipEffect = SpriteEffects.None;
                    if (m_flipHorizontal == true)
                    {
                        m_flipEffect = SpriteEffects.FlipHorizontally;
                    }
                    if (m_flipVertical == true)
                    {
                        m_flipEffect = SpriteEffects.FlipVertically;
                    }
                }

                m_sprite.Draw(ref rect, extraRotation, Depth, m_cameraDistance, new Color(m_color, Alpha), m_spriteOriginType, true, m_flipEffect);
            }
        }

        /// <summary>
        /// Saves sprite object data
        /// </summary>
        public override void Save(XmlWriter writer, bool begin)
        {
            if (begin == true)
            {
                writer.WriteStartElement("SpriteObject");
            }
            // A sprite must be set. These attributes mirror what the XML constructor reads.
            writer.WriteAttributeString("Sprite", m_sprite.Name);
            writer.WriteAttributeString("Width", m_width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Height", m_height.ToString(CultureInfo.InvariantCulture));
            int type = (int)m_spriteOriginType;
            writer.WriteAttributeString("OriginType", type.ToString());
            writer.WriteAttributeString("FlipVertical", m_flipVertical.ToString());
            writer.WriteAttributeString("FlipHorizontal", m_flipHorizontal.ToString());
            writer.WriteAttributeString("CameraDistance", m_cameraDistance.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Color", m_color.R.ToString() + "," + 
                m_color.G.ToString() + "," + m_color.B.ToString() + "," + m_color.A.ToString());

            base.Save(writer, false);

            if (begin == true)
            {
                writer.WriteEndElement();
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Draw multiplies these by the global scale.
        /// </summary>
        float m_width = 1.0f;
        float m_height = 1.0f;

        Sprite m_sprite;
        bool m_flipVertical = false;
        bool m_flipHorizontal = false;
        SpriteEffects m_flipEffect = SpriteEffects.None;

        SpriteOriginType m_spriteOriginType = SpriteOriginType.Middle;

        Color m_color = Color.White;

        float m_cameraDistance = 0;

        /// <summary>
        /// Flips the object according to current frame rotation number
        /// </summary>
        bool m_connectFrameNumberWithRotation = false;

        /// <summary>
        /// Animation names to use with ConnectFrameNumberWithRotation
        /// </summary>
        private List<string> m_rotationAnimations = new List<string>();

        float m_frameExtraRotation = 0;

        /// <summary>
        /// Offset is used to change the position of the sprite
        /// Important to remember that property UseOffset flag need to be true (disabled by default)
        /// </summary>
        public Vector2 Offset = Vector2.Zero;

        /// <summary>
        /// UseOffset tells if the Offset is used when drawing the object, disabled by default
        /// </summary>
        public bool UseOffset = false;

        #endregion
    }
}
