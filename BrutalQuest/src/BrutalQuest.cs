/*
 * Sets up a 1280x720 windowed game, starts the screen system on a loading screen, and runs a
 * per-frame loop that updates input, the Manager and the active screen before drawing. It also
 * owns the background-music crossfade. ChangeMusic and StopMusic only record a target cue and
 * raise m_fadeToNext. Update then lowers the shared "Music" category volume by elapsed seconds
 * until the current cue is stopped, plays the pending cue, and raises the volume back to 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNaN;

namespace BrutalQuest
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Cue that is audible now; it is faded to silence and stopped before the pending cue
        /// starts.
        /// </summary>
        private Cue m_currentMusic;
        /// <summary>
        /// Pending cue; it becomes m_currentMusic once its fade-in reaches full volume, or null
        /// when music is being stopped.
        /// </summary>
        private Cue m_nextMusic;
        /// <summary>
        /// True while a fade is in progress; Update does no volume work when it is false.
        /// </summary>
        private bool m_fadeToNext;
        /// <summary>
        /// Volume applied to the whole "Music" category, ramped between 0 and 1 at one unit per
        /// second of elapsed time, so a full fade-out or fade-in takes about one second each.
        /// </summary>
        private float m_musicVolume;
        private GraphicsDeviceManager graphics;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.IsFullScreen = false;

            graphics.PreferMultiSampling = false;
            graphics.SynchronizeWithVerticalRetrace = true;
            // With a variable time step, elapsed time drives the fade rate, so fades last about
            // the same real time at any frame rate.
            this.IsFixedTimeStep = false;

            // Registered as a game component so gamer services, such as the Guide trial check made
            // by the loading screen, are available.
            this.Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
        }

        /// <summary>
        /// Repeat requests for a cue that is already current or pending return early, so calling
        /// this every frame does not restart the fade.
        /// </summary>
        public void ChangeMusic(string name)
        {
            if (m_currentMusic != null && m_currentMusic.Name == name)
            {
                return;
            }

            if (m_nextMusic != null && m_nextMusic.Name == name)
            {
                return;
            }

            // A pending cue that is already playing is mid fade-in, so it is promoted to current
            // and faded out rather than left playing with no reference.
            if (m_nextMusic != null && m_nextMusic.IsPlaying)
            {
                m_currentMusic = m_nextMusic;
            }

            // The new cue is only fetched here from the "Main" sound bank; Update plays it after
            // the current cue has faded out.
            m_nextMusic = Manager.Sound.GetCue("Main", name);
            m_fadeToNext = true;
        }

        /// <summary>
        /// Same promotion as ChangeMusic, but with no pending cue Update fades the current cue to
        /// zero, stops it and ends the fade.
        /// </summary>
        public void StopMusic()
        {
            if (m_nextMusic != null && m_nextMusic.IsPlaying)
            {
                m_currentMusic = m_nextMusic;
            }

            m_nextMusic = null;
            m_fadeToNext = true;
        }

        /// <summary>
        /// base.Initialize runs first, then the Manager is set up, then only the loading screen is
        /// registered; every other screen is registered by that screen's background loading.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Manager.Initialize(this);

            Manager.Screen.Add("LoadGame", new BrutalQuest.Screens.LoadGame());
            Manager.Screen.Change("LoadGame");
        }

        protected override void LoadContent()
        {
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Input updating brackets the whole frame, with EndUpdate after base.Update so screens
            // and components all see the same frame's input.
            Manager.Input.StartUpdate();

            Manager.Update(gameTime);
            Manager.Screen.Update();

            if (m_fadeToNext)
            {
                // Fade-out branch. Example: at 60 frames per second volume drops about 0.0167 per
                // frame, reaching 0 from 1 after roughly 60 frames.
                if (m_currentMusic != null)
                {
                    m_musicVolume -= (float)Manager.GameTime.ElapsedGameTime.TotalSeconds;
                    // A cue that ended by itself is dropped at once; the pending cue is then
                    // started by the fade-in branch on a later frame.
                    if (m_currentMusic.IsStopped)
                    {
                        m_musicVolume = 0.0f;
                        m_currentMusic = null;

                        if (m_nextMusic == null)
                        {
                            m_fadeToNext = false;
                        }
                    }
                    else if (m_musicVolume <= 0.0f)
                    {
                        // Volume reached zero: stop the current cue and start the pending one at
                        // zero volume, so the fade-in branch raises it from the next frame.
                        m_musicVolume = 0.0f;
                        m_currentMusic.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                        m_currentMusic = null;

                        if (m_nextMusic != null)
                        {
                            m_nextMusic.Play();
                        }
                        else
                        {
                            m_fadeToNext = false;
                        }
                    }

                    Manager.Sound.Engine.GetCategory("Music").SetVolume(m_musicVolume);
                }
                else if (m_nextMusic != null)
                {
                    // Fade-in branch; the pending cue is started here when nothing was playing
                    // before or the previous cue stopped on its own.
                    if (!m_nextMusic.IsPlaying)
                    {
                        m_nextMusic.Play();
                    }

                    m_musicVolume += (float)Manager.GameTime.ElapsedGameTime.TotalSeconds;

                    // At full volume the pending cue becomes current and the fade ends.
                    if (m_musicVolume >= 1.0f)
                    {
                        m_musicVolume = 1.0f;
                        m_currentMusic = m_nextMusic;
                        m_nextMusic = null;
                        m_fadeToNext = false;
                    }

                    Manager.Sound.Engine.GetCategory("Music").SetVolume(m_musicVolume);
                }
                else
                {
                    // Neither cue exists, so there is nothing to fade.
                    m_fadeToNext = false;
                }
            }

            base.Update(gameTime);

            Manager.Input.EndUpdate();
        }

        protected override void Draw(GameTime gameTime)
        {
            Manager.Screen.Draw();

            base.Draw(gameTime);
        }
    }
}
