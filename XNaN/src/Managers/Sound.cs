/*
 * Wraps an XACT audio engine with its wave banks and named sound banks, and each frame positions
 * the cues of active sound emitters in 3D. LoadEngine must come before the bank loaders, which
 * pass the engine to every bank. Active listeners and emitters are kept as integer ids looked up
 * in Manager.Objects. Update walks the emitters, disposes stopped cues, and applies 3D settings
 * against either an averaged listener or the listener at the cue's index. Emitters flagged
 * RemoveWhenDone are disposed once none of their cues still play, and the engine is updated last.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using XNaN;
using XNaN.Managers;
using XNaN.Objects.Sound;
#endregion

namespace XNaN.Managers
{
    public class Sound
    {
        public Sound()
        {
        }

        public void LoadEngine(string filePath)
        {
            m_engine = new AudioEngine(filePath);
        }

        public void LoadWaveBank(string filePath, bool streaming)
        {
            if (streaming)
            {
                // The streaming form opens the bank at offset 0 with a packet size of 4, as taken
                // by XNA's streaming WaveBank constructor.
                m_waveBanks.Add(new WaveBank(m_engine, filePath, 0, 4));
            }
            else
            {
                m_waveBanks.Add(new WaveBank(m_engine, filePath));
            }
        }

        public void LoadSoundBank(string name, string filePath)
        {
            // Dictionary.Add throws on a duplicate name, so each sound bank name can be loaded
            // only once.
            m_soundBanks.Add(name, new SoundBank(m_engine, filePath));
        }

        public Cue GetCue(string soundBankName, string cueName)
        {
            // An unknown bank name throws KeyNotFoundException from the dictionary indexer, here
            // and in PlayCue and GetSoundBank.
            return m_soundBanks[soundBankName].GetCue(cueName);
        }

        public void PlayCue(string soundBankName, string cueName)
        {
            m_soundBanks[soundBankName].PlayCue(cueName);
        }

        public SoundBank GetSoundBank(string soundBankName)
        {
            return m_soundBanks[soundBankName];
        }

        public void Update()
        {
            if (m_engine != null)
            {
                int emitterCount = m_activeEmitters.Count;
                // Disposal is deferred until the loop has visited every emitter.
                List<SoundEmitter> removeEmitters = new List<SoundEmitter>();
                for (int i = 0; i < emitterCount; i++)
                {
                    // Set when any cue of this emitter is neither disposed nor stopped; it decides
                    // whether the emitter counts as finished.
                    bool isPlaying = false;
                    SoundEmitter emitter = (SoundEmitter)Manager.Objects[m_activeEmitters[i]];
                    if (emitter.PlayingCues.Count > 0)
                    {
                        // The average listener is computed at most once per emitter, and only when
                        // a live cue needs it.
                        AudioListener averageListener = null;
                        for (int k = 0; k < emitter.PlayingCues.Count; k++)
                        {
                            // Disposed cues are skipped; stopped cues are disposed here but stay
                            // in PlayingCues until the list is cleared once nothing plays.
                            if (emitter.PlayingCues[k].IsDisposed == false)
                            {
                                if (emitter.PlayingCues[k].IsStopped == true)
                                {
                                    emitter.PlayingCues[k].Dispose();
                                }
                                else
                                {
                                    isPlaying = true;
                                    if (emitter.PlayingAverage == true)
                                    {
                                        if (averageListener == null)
                                        {
                                            averageListener = GetAverageListener();
                                        }
                                        emitter.PlayingCues[k].Apply3D(averageListener, emitter.Emitter);
                                        if (emitter.UseAutoDistance)
                                        {
                                            // Distance gets the squared distance between the
                                            // listener's X and Z and the emitter position: a
                                            // listener at X 3, Z 4 and an emitter at (0,0) give
                                            // 25.
                                            emitter.PlayingCues[k].SetVariable("Distance", (new Vector2(averageListener.Position.X, averageListener.Position.Z) - emitter.GlobalPosition).LengthSquared());
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise cue k pairs with listener k, and cues beyond
                                        // the listener count get no 3D update this frame.
                                        if (m_activeListeners.Count > k)
                                        {
                                            emitter.PlayingCues[k].Apply3D(((SoundListener)Manager.Objects[m_activeListeners[k]]).Listener, emitter.Emitter);
                                            if (emitter.UseAutoDistance)
                                            {
                                                // Here the squared distance is taken between the two
                                                // objects' GlobalPosition values.
                                                emitter.PlayingCues[k].SetVariable("Distance", (((SoundListener)Manager.Objects[m_activeListeners[k]]).GlobalPosition - emitter.GlobalPosition).LengthSquared());
                                            }
                                        }                                        
                                    }
                                }
                            }
                        }

                        // Emitters with no live cue are marked not playing and their cue list
                        // emptied; an emitter whose PlayingCues was already empty is left as it
                        // is.
                        if (isPlaying == false)
                        {
                            emitter.Playing = false;
                            emitter.PlayingCues.Clear();
                            if (emitter.RemoveWhenDone)
                            {
                                removeEmitters.Add(emitter);
                            }
                        }
                    }
                }

                for (int i = 0; i < removeEmitters.Count; i++)
                {
                    removeEmitters[i].Dispose();
                }
                removeEmitters.Clear();
                // Runs only when an engine is loaded, after every cue has its 3D settings for this
                // frame.
                m_engine.Update();
            }
        }

        /// <summary>
        /// With no active listeners a default AudioListener is returned and with one, that
        /// listener's own Listener; with several, a new listener at the mean X and Z of their
        /// positions and height 0.5, so listeners at X,Z (0,0) and (4,2) give (2, 0.5, 1).
        /// </summary>
        public AudioListener GetAverageListener()
        {
            AudioListener retListener = new AudioListener();

            if (m_activeListeners.Count == 1)
            {
                retListener = ((SoundListener)Manager.Objects[m_activeListeners[0]]).Listener;
            }
            else if (m_activeListeners.Count > 1)
            {
                Vector2 position = Vector2.Zero;
                for (int i = 0; i < m_activeListeners.Count; i++)
                {
                    position += new Vector2(((SoundListener)Manager.Objects[m_activeListeners[i]]).Listener.Position.X, ((SoundListener)Manager.Objects[m_activeListeners[i]]).Listener.Position.Z);
                }
                position /= m_activeListeners.Count;

                retListener.Position = new Vector3(position.X, 0.5f, position.Y);
            }

            return retListener;
        }

        public AudioEngine Engine
        {
            get { return m_engine; }
        }

        internal List<int> ActiveListeners
        {
            get { return m_activeListeners; }
        }

        internal List<int> ActiveEmitters
        {
            get { return m_activeEmitters; }
        }

        #region Members

        AudioEngine m_engine;

        List<WaveBank> m_waveBanks = new List<WaveBank>();
        Dictionary<string, SoundBank> m_soundBanks = new Dictionary<string, SoundBank>();

        /// <summary>
        /// Ids into Manager.Objects, cast to SoundListener and SoundEmitter at each use.
        /// </summary>
        List<int> m_activeListeners = new List<int>();
        List<int> m_activeEmitters = new List<int>();

        #endregion            
    }
}
