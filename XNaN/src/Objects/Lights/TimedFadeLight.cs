#region Using Statements
using Microsoft.Xna.Framework;
using XNaN;
using XNaN.Graphics;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace XNaN.Objects.Lights
{
    /// <summary>
    /// This light is shown only for a specific amount of time
    /// And it fades to transparent during the time
    /// It is automatically removed when the timer reaches the show time
    /// </summary>
    public class TimedFadeLight : TimedLight
    {
        #region Constructor, Destructor

        /// <summary>
        /// Constructor sets up a light to fade away during the display time
        /// </summary>
        public TimedFadeLight(Sprite sprite, Color color, float range, float showTime, float fadeTime)
            : base(sprite, color, range, showTime + fadeTime)
        {
            // The base timer runs for showTime plus fadeTime, so the fade comes after the full
            // showTime.
            m_fadeTime = fadeTime;
        }

        #endregion

        #region Update

        /// <summary>
        /// Light update
        /// </summary>
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            if (Timer > ShowTime - m_fadeTime)
            {
                // Alpha falls linearly from 1 to 0 over the last m_fadeTime; e.g. fade 2, total 5,
                // Timer 4 gives (2 - (4 - 3)) / 2 = 0.5.
                Alpha = (m_fadeTime - (Timer - (ShowTime - m_fadeTime))) / m_fadeTime;
            }
        }

        #endregion

        #region Members

        float m_fadeTime;

        #endregion
    }
}
