/*
 * A scene object that plays an XACT cue placed in 3D from its 2D global position. It registers its
 * Id in Manager.Sound.ActiveEmitters only while it sits in the active scene tree and is enabled,
 * and Play starts nothing without that registration. Play creates either one cue against the
 * averaged listener or one cue per active listener, and tracks them in PlayingCues so Stop and
 * SetVariable reach all of them. Each frame, Update moves the AudioEmitter, refreshes the 3D
 * settings of the cue held by the Cue property, and restarts playback when SelfStart is set.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.Xml;

namespace XNaN.Objects.Sound
{
    public class SoundEmitter : TransformObject
    {
        private AudioEmitter m_emitter = new AudioEmitter();
        private Cue m_cue;
        private string m_soundBankName;
        private string m_cueName;
        private List<Cue> m_playingCues = new List<Cue>();
        private bool m_createNew;
        private bool m_removeWhenDone;
        private bool m_playingAverage;
        /// <summary>
        /// True while Id is in Manager.Sound.ActiveEmitters. CheckEmitterEnabled keeps the two in
        /// step, so the Id is never added or removed twice.
        /// </summary>
        private bool m_added;
        private bool m_selfStart;
        internal bool Playing;

        public AudioEmitter Emitter { get { return m_emitter; } }
        /// <summary>
        /// Lazily fetches a cue from the sound manager and applies 3D against the average listener.
        /// With CreateNew set, every read fetches a fresh cue and replaces the stored one. This cue
        /// is kept apart from PlayingCues.
        /// </summary>
        public Cue Cue
        {
            get 
            {
                if (m_cue == null || m_createNew)
                {
                    m_cue = Manager.Sound.GetCue(m_soundBankName, m_cueName);
                    m_cue.Apply3D(Manager.Sound.GetAverageListener(), m_emitter);
                }

                return m_cue; 
            }
        }
        public bool CreateNew
        {
            get { return m_createNew; }
            set { m_createNew = value; }
        }
        public bool RemoveWhenDone
        {
            get { return m_removeWhenDone; }
            set { m_removeWhenDone = value; }
        }

        internal List<Cue> PlayingCues { get { return m_playingCues; } }
        /// <summary>
        /// Assignments are ignored while Playing is true. Play itself overwrites the value with its
        /// average argument.
        /// </summary>
        public bool PlayingAverage
        {
            get { return m_playingAverage; }
            set 
            {
                if (!Playing)
                {
                    m_playingAverage = value;
                }
            }
        }
        public string SoundBankName
        {
            get { return m_soundBankName; }
            set { m_soundBankName = value; }
        }
        public string CueName
        {
            get { return m_cueName; }
            set { m_cueName = value; }
        }
        public bool SelfStart
        {
            get { return m_selfStart; }
            set { m_selfStart = value; }
        }
        public bool Enabled = true;
        internal bool UseAutoDistance = true;
        /// <summary>
        /// When true, self-started playback writes the squared listener distance into the cue's
        /// Distance variable.
        /// </summary>
        public bool AutoDistance
        {
            get { return UseAutoDistance; }
            set { UseAutoDistance = value; }
        }
        public SoundEmitter(string soundBankName, string cueName, bool createNew)
        {
            m_soundBankName = soundBankName;
            m_cueName = cueName;
            m_createNew = createNew;
        }
        /// <summary>
        /// CreateNew starts true here, so every read of Cue fetches a new cue.
        /// </summary>
        public SoundEmitter()
        {
            m_soundBankName = string.Empty;
            m_cueName = string.Empty;
            m_createNew = true;
        }
        /// <summary>
        /// Copies the bank, cue name, averaging, self-start and auto-distance settings. CreateNew
        /// and RemoveWhenDone are not copied, so the copy starts with both false.
        /// </summary>
        public SoundEmitter(SoundEmitter toCopy) : base(toCopy)
        {
            m_soundBankName = toCopy.m_soundBankName;
            m_cueName = toCopy.m_cueName;

            m_playingAverage = toCopy.m_playingAverage;

            m_selfStart = toCopy.m_selfStart;

            UseAutoDistance = toCopy.UseAutoDistance;
        }
        /// <summary>
        /// Reads the same five attributes Save writes and ignores any other attribute name.
        /// bool.Parse accepts True or False in any case and throws FormatException on any other
        /// value.
        /// </summary>
        public SoundEmitter(XmlNode node) : base(node)
        {
            foreach (XmlAttribute attrib in node.Attributes)
            {
                switch (attrib.Name)
                {
                    case ("SoundBankName"):
                        m_soundBankName = attrib.Value;
                        break;
                    case ("CueName"):
                        m_cueName = attrib.Value;
                        break;
                    case ("PlayingAverage"):
                        m_playingAverage = bool.Parse(attrib.Value);
                        break;
                    case ("SelfStart"):
                        m_selfStart = bool.Parse(attrib.Value);
                        break;
                    case ("UseAutoDistance"):
                        UseAutoDistance = bool.Parse(attrib.Value);
                        break;
                }
            }
        }
        /// <summary>
        /// Re-evaluates registration as the object enters a scene.
        /// </summary>
        protected override void AddedToScene()
        {
            CheckEmitterEnabled();
            base.AddedToScene();
        }
        /// <summary>
        /// Runs the base removal first, then stops and drops the Cue property's cue so a later read
        /// fetches a new one. Last, it re-evaluates registration, which unregisters the emitter
        /// once it is no longer in an active scene tree.
        /// </summary>
        protected override void RemovedFromScene()
        {
            base.RemovedFromScene();

            if (m_cue != null)
            {
                if (m_cue.IsPlaying || m_cue.IsPaused)
                {
                    m_cue.Stop(AudioStopOptions.AsAuthored);
                }
                m_cue = null;
            }

            CheckEmitterEnabled();
        }
        /// <summary>
        /// Registers only when all three conditions hold and unregisters as soon as any of them
        /// fails. Repeated calls with no change in state do nothing.
        /// </summary>
        internal void CheckEmitterEnabled()
        {
            if (m_added)
            {
                if (!IsInSceneTree || !IsInActiveScene || !Enabled)
                {
                    Manager.Sound.ActiveEmitters.Remove(Id);
                    m_added = false;
                }
            }
            else
            {
                if (IsInSceneTree && IsInActiveScene && Enabled)
                {
                    Manager.Sound.ActiveEmitters.Add(Id);
                    m_added = true;
                }
            }
        }
        /// <summary>
        /// Clearing Enabled first makes CheckEmitterEnabled unregister the Id before the playing
        /// cues are stopped.
        /// </summary>
        public override void Dispose()
        {
            Enabled = false;
            CheckEmitterEnabled();
            Stop();

            base.Dispose();
        }
        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            // Maps the 2D position onto the XZ plane with height 0. For example, global position
            // (10, 5) becomes (10, 0, 5).
            m_emitter.Position = new Vector3(GlobalPosition.X, 0.0f, GlobalPosition.Y);

            if (m_cue != null)
            {
                m_cue.Apply3D(Manager.Sound.GetAverageListener(), m_emitter);

                // A stopped cue with RemoveWhenDone set disposes the emitter, which also
                // unregisters it and stops PlayingCues.
                if (m_cue.IsStopped && m_removeWhenDone)
                {
                    Dispose();
                }
            }

            // With SelfStart set, playback starts whenever Playing is false, using the stored
            // averaging and auto-distance settings.
            if (m_selfStart && !Playing)
            {
                Play(m_playingAverage, UseAutoDistance);
            }
        }

        public void Play(bool average, bool distanceVariable)
        {
            // Previous cues are stopped first, even when the early return below then leaves
            // nothing playing.
            if (m_playingCues.Count > 0)
            {
                Stop();
            }

            // Only a registered emitter, one that is enabled and in the active scene tree, may
            // start cues.
            if (!m_added)
            {
                return;
            }

            Cue theCue = null;

            m_playingAverage = average;

            Playing = true;
            if (average)
            {
                AudioListener averageListener = Manager.Sound.GetAverageListener();
                theCue = Manager.Sound.GetCue(m_soundBankName, m_cueName);
                theCue.Apply3D(averageListener, m_emitter);
                // Distance is the squared length between the listener's X/Z and the emitter's
                // global position. A listener at X 3, Z 4 and an emitter at (0, 0) give 25.
                if (distanceVariable)
                    theCue.SetVariable("Distance", (new Vector2(averageListener.Position.X, averageListener.Position.Z) - GlobalPosition).LengthSquared());

                m_playingCues.Add(theCue);
                theCue.Play();
            }
            else
            {
                // Creates one cue per active listener, each placed relative to that listener. The
                // values in ActiveListeners index Manager.Objects and are cast to SoundListener.
                // With no active listeners, no cue is created.
                for (int i = 0; i < Manager.Sound.ActiveListeners.Count; i++)
                {
                    theCue = Manager.Sound.GetCue(m_soundBankName, m_cueName);
                    theCue.Apply3D(((SoundListener)Manager.Objects[Manager.Sound.ActiveListeners[i]]).Listener, m_emitter);
                    // Here the distance uses the listener's 2D GlobalPosition directly rather than
                    // its AudioListener position.
                    if (distanceVariable)
                        theCue.SetVariable("Distance", (((SoundListener)Manager.Objects[Manager.Sound.ActiveListeners[i]]).GlobalPosition - GlobalPosition).LengthSquared());

                    m_playingCues.Add(theCue);
                    theCue.Play();
                }
            }
        }
        /// <summary>
        /// Stops only cues that are still playing, letting their authored release play out, then
        /// empties the list in every case. It leaves Playing and the Cue property's cue unchanged.
        /// </summary>
        public void Stop()
        {
            for (int i = 0; i < m_playingCues.Count; i++)
            {
                if (m_playingCues[i].IsPlaying)
                {
                    m_playingCues[i].Stop(AudioStopOptions.AsAuthored);
                }
            }

            m_playingCues.Clear();
        }
        /// <summary>
        /// Sets the variable on every tracked cue that is not disposed. The Cue property's cue is
        /// not among them.
        /// </summary>
        public void SetVariable(string name, float value)
        {
            int count = m_playingCues.Count;
            for (int i = 0; i < count; i++)
            {
                if (!m_playingCues[i].IsDisposed)
                {
                    m_playingCues[i].SetVariable(name, value);
                }
            }
        }
        /// <summary>
        /// With begin true, the attributes go inside a new SoundEmitter element. base.Save gets
        /// false, so its attributes land on the same element, which only the call that opened it
        /// closes. bool.ToString writes True or False, which the XML constructor parses back.
        /// </summary>
        public override void Save(XmlWriter writer, bool begin)
        {
            if (begin)
            {
                writer.WriteStartElement("SoundEmitter");
            }

            writer.WriteAttributeString("SoundBankName", m_soundBankName);
            writer.WriteAttributeString("CueName", m_cueName);

            writer.WriteAttributeString("PlayingAverage", m_playingAverage.ToString());

            writer.WriteAttributeString("SelfStart", m_selfStart.ToString());

            writer.WriteAttributeString("UseAutoDistance", UseAutoDistance.ToString());

            base.Save(writer, false);

            if (begin)
            {
                writer.WriteEndElement();
            }
        }
    }
}
