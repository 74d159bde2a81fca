/*
 * An additive-blended glow sprite whose alpha is driven over time. LightStrenght is the base
 * alpha. Update either flickers between LightStrenght and Variation every Intencity seconds, or
 * pulses alpha down by up to Variation and back within each Intencity period. The constructor
 * selects the pulse mode with CornflowerBlue, 8x scale and a starting alpha of zero.
 */
using System;
using XNaN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Objects;

namespace BrutalQuest.Objects
{
    class Light : SpriteObject
    {
        private float m_fLightStrenght;
        private LightTypes LightType;
        private float m_fTimer;
        private Random m_rRandom;
        private float m_fIntencity;
        private float m_fVariation;
        private float m_fPulseDifference;
        /// <summary>
        /// Either +1 or -1. It flips every Intencity seconds so the pulse reverses.
        /// </summary>
        private Int16 m_fPulseDirection;

        public float LightStrenght 
        { 
            get 
            { 
                return m_fLightStrenght; 
            } 
            set
            {
                m_fLightStrenght = value;
                // Setting LightStrenght also sets Alpha. It is the top alpha for both flicker and
                // pulse.
                Alpha = m_fLightStrenght;
            }
        }
        public float Intencity
        {
            get
            {
                return m_fIntencity;
            }
            set
            {
                m_fIntencity = value;
                
            }
        }
        public float Variation
        {
            get
            {
                return m_fVariation;
            }
            set
            {
                m_fVariation = value;
            }
        }
        public Light()
        {
            // Set visuals
		    Sprite = Manager.Sprite.GetSpriteCopy("Particle_FadeDot");
		    Sprite.ChangeAnimation("BASE", false);

            BlendMode = BlendState.Additive;
		    Scale = new Vector2(8.0f, 8.0f);
            Color = Color.CornflowerBlue;
            LightStrenght = 0.5f;
            Depth = 0;
            LightType = LightTypes.PULSE;
            Intencity = 2.0f;
            Variation = 0.5f;
            m_fPulseDirection = 1;
            m_fPulseDifference = 0;
            m_rRandom = new Random();
            // Alpha restarts at zero after LightStrenght set it, and in pulse mode Update
            // recomputes it every frame.
            Alpha = 0.0f;
        }

        public override void Update(float deltaTime)
        {
            m_fTimer += deltaTime;
            base.Update(deltaTime);
            switch(LightType)
            {
                case LightTypes.FLICKER:
                    // Every Intencity seconds, alpha jumps to Variation or to LightStrenght with
                    // even odds.
                    if (m_fTimer > Intencity)
                    {
                        m_fTimer = 0;
                        if (m_rRandom.NextDouble() > 0.5)
                            Alpha = Variation;
                        else
                            Alpha = LightStrenght;
                    }
                    break;
                case LightTypes.PULSE:
                    // With the defaults (Variation 0.5, Intencity 2), the difference grows by 0.25
                    // per second. Over 2 seconds, alpha falls from 0.5 to about 0.0, then climbs
                    // back as the direction flips.
                    m_fPulseDifference += Variation * deltaTime * m_fPulseDirection / Intencity;
                    Alpha = LightStrenght - m_fPulseDifference;
                    if (m_fTimer > Intencity)
                    {
                        m_fPulseDirection *= -1;
                        m_fTimer = 0;
                    }
                    break;
                case LightTypes.STATIC:
                    break;
            }
        }
    }
}
