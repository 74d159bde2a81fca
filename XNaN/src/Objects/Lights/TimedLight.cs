/*
 * A light that switches itself off once the summed deltaTime reaches ShowTime. By default it then
 * removes itself from the active lights and disposes itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using XNaN;
using XNaN.Graphics;

namespace XNaN.Objects.Lights
{
    public class TimedLight : LightSource
    {
        private float m_showTime = 1.0f;

        private float m_timer = 0.0f;

        private bool m_removeWhenDone = true;

        public bool RemoveWhenDone
        {
            get { return m_removeWhenDone; }
            set { m_removeWhenDone = value; }
        }

        public float ShowTime
        {
            get { return m_showTime; }
            set { m_showTime = value; }
        }

        public float Timer
        {
            get { return m_timer; }
        }

        public TimedLight(Sprite sprite, Color color, float range, float showTime)
            : base(sprite, color, range)
        {
            m_showTime = showTime;
        }

        public override void Update(float deltaTime)
        {
            // The timer is never reset, so once the limit is reached the branch below runs on
            // every later update too.
            m_timer += deltaTime;

            if (m_timer >= m_showTime)
            {
                Enabled = false;

                // For example, with ShowTime 1.0 and steps of 0.3, the light is disabled on the
                // fourth update, when the timer reaches 1.2. The base update still runs
                // afterwards.
                if (m_removeWhenDone)
                {
                    if (Manager.Graphic.ActiveLights.Contains(this))
                    {
                        Manager.Graphic.ActiveLights.Remove(this);
                    }
                    Dispose();
                }
            }

            base.Update(deltaTime);
        }
    }
}
