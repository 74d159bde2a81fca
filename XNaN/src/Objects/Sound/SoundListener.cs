/*
 * Registers this object's Id in the sound manager's active-listener set only while it is in the
 * scene tree, in the active scene and enabled, and removes the Id once any of these no longer
 * holds. The check runs when the object is added to or removed from a scene and when it is
 * disposed. Each frame, the listener's 3D position follows the object's 2D global position.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace XNaN.Objects.Sound
{
    public class SoundListener : TransformObject
    {
        private AudioListener m_listener = new AudioListener();

        public AudioListener Listener { get { return m_listener; } }

        /// <summary>
        /// Changing this field does not re-run CheckListenerEnabled by itself, so the registration
        /// only updates at the next check.
        /// </summary>
        public bool Enabled = true;

        /// <summary>
        /// Records whether the Id is currently registered, so it is added at most once and removed
        /// only when it was added.
        /// </summary>
        bool m_added = false;

        public override void Dispose()
        {
            // Turning Enabled off first makes the check below take the Id out of the active set
            // before the base class disposes.
            Enabled = false;
            CheckListenerEnabled();

            base.Dispose();
        }

        protected override void AddedToScene()
        {
            CheckListenerEnabled();

            base.AddedToScene();
        }

        protected override void RemovedFromScene()
        {
            CheckListenerEnabled();

            base.RemovedFromScene();
        }

        internal void CheckListenerEnabled()
        {
            // If is added to list, check if should remove
            if(m_added)
            {
                if (!IsInSceneTree || !IsInActiveScene || !Enabled )
                {
                    Manager.Sound.ActiveListeners.Remove(this.Id);
                    m_added = false;
                }
            }
            // Else check if should be added
            else
            {
                if (IsInSceneTree && IsInActiveScene && Enabled )
                {
                    Manager.Sound.ActiveListeners.Add(this.Id);
                    m_added = true;
                }
            }
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Update listener position
            m_listener.Position = new Vector3(GlobalPosition.X, 0.5f, GlobalPosition.Y);
        }
    }
}
