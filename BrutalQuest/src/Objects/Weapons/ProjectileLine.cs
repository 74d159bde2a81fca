/*
 * A value type describing the line drawn for a projectile: its two endpoints, alpha, color, width
 * and a time multiplier. The second constructor keeps a stored line's style but uses new
 * endpoints, so weapons can hold one template and stamp it onto each shot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrutalQuest.Objects.Weapons
{
    public struct ProjectileLine
    {
        public Vector2 Start;
        public Vector2 End;
        public float Alpha;
        public Color Color;
        public float Width;
        public float TimeMultiplier;

        public ProjectileLine(Vector2 start, Vector2 end, float alpha, Color color, float width, float timeMultiplier)
        {
            Start = start;
            End = end;
            Alpha = alpha;
            Color = color;
            Width = width;
            TimeMultiplier = timeMultiplier;
        }

        /// <summary>
        /// Copies every field except Start and End from the template.
        /// </summary>
        public ProjectileLine(Vector2 start, Vector2 end, ProjectileLine projectileLine)
        {
            Start = start;
            End = end;
            Alpha = projectileLine.Alpha;
            Color = projectileLine.Color;
            Width = projectileLine.Width;
            TimeMultiplier = projectileLine.TimeMultiplier;
        }
    }
}
