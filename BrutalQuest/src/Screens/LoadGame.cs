/*
 * Runs the first screen. It fades two splash images in and out while a thread-pool work item loads
 * sound, sprites, tiles, fonts and particles and registers every other screen. The first Update
 * queues DoLoading. Later Updates cycle the loading text's color, advance the background fade, and
 * read the flags DoLoading sets while holding m_loadingMutex. Menu music starts once sound is
 * ready, and the second splash may leave only after all loading is done. When the final fade-out
 * ends, the screen changes to Trial or MainMenu depending on trial mode, and Deactivate releases
 * the splash content.
 */
using XNaN.Screens;
using XNaN.GUIs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Threading;
using XNaN;
using BrutalQuest.Managers;
using XNaN.Screens.Storage;

namespace BrutalQuest.Screens
{
    public class LoadGame : Screen
    {
        /// <summary>
        /// Red, green and blue of the loading text, each 0 to 1; only one channel changes at a
        /// time.
        /// </summary>
        private Vector3 m_textColor = Color.White.ToVector3();
        
        /// <summary>
        /// Written by the loading thread and read by Update, always while holding m_loadingMutex.
        /// </summary>
        private bool m_doneLoading = false;
        /// <summary>
        /// Set once the sound engine and banks are loaded, so music can start before the rest
        /// finishes.
        /// </summary>
        private bool m_soundLoaded = false;
        /// <summary>
        /// Guards the flags shared with the loading thread; it stays null until the first Update,
        /// so creating it also marks that loading has been queued.
        /// </summary>
        private Mutex m_loadingMutex;
        /// <summary>
        /// True once menu music was requested; Sound.Update is then called every frame.
        /// </summary>
        private bool m_playingSound = false;
        private TextUIElement m_textElement;
        private Random m_random = new Random();
        /// <summary>
        /// Channel being animated, where 0 is red, 1 is green and 2 is blue.
        /// </summary>
        private int m_colorItem;
        private bool m_colorDown = true;
        /// <summary>
        /// 0 while the first image shows, 1 while the second splash waits for loading, and 2 once
        /// loading is done and the screen should leave after the next fade-out.
        /// </summary>
        private int m_backgroundState = 0;
        /// <summary>
        /// Ranges from -0.2 to 2.0, beyond what the color alpha can show, so the climb from 1 to 2
        /// holds the image fully visible for about 1.33 seconds and the drop from 0 to -0.2 holds
        /// it hidden for about 0.27 seconds at 0.75 per second.
        /// </summary>
        private float m_backgroundAlpha;
        private bool m_backgroundAlphaUp = true;

        /// <summary>
        /// A separate ContentManager lets the splash textures be unloaded without touching the
        /// game's main content.
        /// </summary>
        private Microsoft.Xna.Framework.Content.ContentManager m_startContent;

        private GraphicalUIElement m_background;

        public override void LoadContent()
        {
            m_startContent = new Microsoft.Xna.Framework.Content.ContentManager(Manager.Content.Game.ServiceProvider, "Content");

            base.LoadContent();

            // Create the logo on the screen

            m_background = new GraphicalUIElement(m_startContent.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphic/Backgrounds/AShitLoadOfLogos"));
            m_background.Position = new Vector2(0.0f, 0.0f);
            m_background.Size = new Vector2(1.0f);
            m_background.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            // The background starts fully transparent and fades in from the first Update.
            m_background.Color = new Microsoft.Xna.Framework.Color(Microsoft.Xna.Framework.Color.White, 0.0f);
            GUIRoot.Childs.Add("LoadBackground", m_background);

            // Create the loading text

            m_textElement = new TextUIElement(Manager.Graphic.Font, "Loading...");
            m_textElement.OriginType = XNaN.Graphics.SpriteOriginType.BottomLeft;
            m_textElement.Position = new Vector2(0.5f, 0.8f);
            m_textElement.Size = new Vector2(2);
            m_textElement.Color = Color.White;
            // Hidden until the second splash has faded in past full opacity.
            m_textElement.Visible = false;
            GUIRoot.Childs.Add("LoadingText", m_textElement);

            // The first channel is random, and because the text starts white, moving it down is
            // always possible.
            m_colorItem = m_random.Next(0, 3);
        }

        public override void Deactivate()
        {
            // Unloads and drops the splash content, then forces a collection so the texture memory
            // can be reclaimed before the next screen runs.
            m_startContent.Unload();
            m_startContent.Dispose();
            m_startContent = null;

            System.GC.Collect();

            base.Deactivate();
        }

        public override void Update(float deltaTime)
        {
            if (this.IsUpdated)
            {
                if (m_loadingMutex == null)
                {
                    // The mutex is created before the work item is queued, so the loading thread
                    // always finds it when it waits.
                    m_loadingMutex = new Mutex();
                    System.Threading.ThreadPool.QueueUserWorkItem(this.DoLoading);
                }
                else
                {
                    // The chosen channel moves one unit per second toward 0 or 1. On reaching that
                    // end it is clamped, a new channel is drawn at random, and ColorDown sets the
                    // direction. Example: red reaches 0, green is drawn while still at 1, so green
                    // now falls.
                    switch (m_colorItem)
                    {
                        case 0:
                            if (m_colorDown)
                            {
                                m_textColor.X -= deltaTime;
                                if (m_textColor.X <= 0.0f)
                                {
                                    m_textColor.X = 0.0f;
                                    m_colorItem = m_random.Next(0, 3);
                                    m_colorDown = ColorDown(m_colorItem);
                                }
                            }
                            else
                            {
                                m_textColor.X += deltaTime;
                                if (m_textColor.X >= 1.0f)
                                {
                                    m_textColor.X = 1.0f;
                                    m_colorItem = m_random.Next(0, 3);
                                    m_colorDown = ColorDown(m_colorItem);
                                }
                            }
                            break;
                        case 1:
                            if (m_colorDown)
                            {
                                m_textColor.Y -= deltaTime;
                                if (m_textColor.Y <= 0.0f)
                                {
                                    m_textColor.Y = 0.0f;
                                    m_colorItem = m_random.Next(0, 3);
                                    m_colorDown = ColorDown(m_colorItem);
                                }
                            }
                            else
                            {
                                m_textColor.Y += deltaTime;
                                if (m_textColor.Y >= 1.0f)
                                {
                                    m_textColor.Y = 1.0f;
                                    m_colorItem = m_random.Next(0, 3);
                                    m_colorDown = ColorDown(m_colorItem);
                                }
                            }
                            break;
                        case 2:
                            if (m_colorDown)
                            {
                                m_textColor.Z -= deltaTime;
                                if (m_textColor.Z <= 0.0f)
                                {
                                    m_textColor.Z = 0.0f;
                                    m_colorItem = m_random.Next(0, 3);
                                    m_colorDown = ColorDown(m_colorItem);
                                }
                            }
                            else
                            {
                                m_textColor.Z += deltaTime;
                                if (m_textColor.Z >= 1.0f)
                                {
                                    m_textColor.Z = 1.0f;
                                    m_colorItem = m_random.Next(0, 3);
                                    m_colorDown = ColorDown(m_colorItem);
                                }
                            }
                            break;
                    }

                    m_textElement.Color = new Microsoft.Xna.Framework.Color(m_textColor);

                    if (m_backgroundAlphaUp)
                    {
                        // In state 1 the image stays held at 2 without fading out, because
                        // m_backgroundAlphaUp is only cleared in other states; this keeps the
                        // second splash up until loading finishes.
                        m_backgroundAlpha += deltaTime * 0.75f;

                        if (m_backgroundState == 1 && m_backgroundAlpha > 1.0f)
                        {
                            m_textElement.Visible = true;
                        }

                        if (m_backgroundAlpha > 2.0f)
                        {
                            m_backgroundAlpha = 2.0f;

                            if (m_backgroundState != 1)
                            {
                                m_backgroundAlphaUp = false;
                            }
                        }
                    }
                    else
                    {
                        m_backgroundAlpha -= deltaTime * 0.75f;

                        // Fully faded out: the hold ends and the state advances. Going from 0 to 1
                        // swaps in the second splash, and any later step leaves the screen.
                        if (m_backgroundAlpha < -0.2f)
                        {
                            m_backgroundAlpha = -0.2f;
                            m_backgroundAlphaUp = true;
                            m_backgroundState++;

                            if (m_backgroundState == 1)
                            {
                                m_startContent.Unload();
                                m_background.Texture = m_startContent.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphic/Backgrounds/Br00talSplash");
                            }
                            else
                            {
                                m_startContent.Unload();

                                // Screen change happens only after state 2, which requires
                                // m_doneLoading, so the screens registered by DoLoading already
                                // exist.
                                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                                {
                                    Manager.Screen.Change("Trial");
                                }
                                else
                                {
                                    Manager.Screen.Change("MainMenu");
                                }
                            }
                        }
                    }

                    m_background.Color = new Microsoft.Xna.Framework.Color(Microsoft.Xna.Framework.Color.White, m_backgroundAlpha);

                    // Check if the loading has finished

                    m_loadingMutex.WaitOne();

                    // Music starts once, right after sound loads; Game1.Update then fades
                    // MusicMenu in.
                    if (m_soundLoaded && !m_playingSound)
                    {
                        Manager.Sound.Update();
                        ((Game1)Manager.Game).ChangeMusic("MusicMenu");
                        m_playingSound = true;
                    }

                    // If loading finished during the first image, this fires as soon as state 1
                    // begins, so the second splash still fades in and out once but the loading
                    // text may never appear.
                    if (m_doneLoading && m_backgroundState == 1)
                    {
                        m_backgroundState = 2;
                        m_textElement.Visible = false;
                    }

                    m_loadingMutex.ReleaseMutex();

                    // Update the sound

                    if (m_playingSound)
                    {
                        Manager.Sound.Update();
                    }
                }
            }

            base.Update(deltaTime);
        }

        private bool ColorDown(int item)
        {
            // Picks the direction for the newly chosen channel: up only when it sits at 0,
            // otherwise down. Update clamps channels to exactly 0 or 1, so each channel alternates
            // between those ends.
            switch (m_colorItem)
            {
                case 0:
                    if (m_textColor.X == 0.0f)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                case 1:
                    if (m_textColor.Y == 0.0f)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                case 2:
                    if (m_textColor.Z == 0.0f)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
            }

            return true;
        }

        private void DoLoading(object state)
        {
            // Load sound code

            Manager.Sound.LoadEngine("Content/Sound/BrutalQuest.xgs");
            // Two wave banks are loaded, one with the flag false and one with it true.
            Manager.Sound.LoadWaveBank("Content/Sound/WaveBank.xwb", false);
            Manager.Sound.LoadWaveBank("Content/Sound/WaveBankStream.xwb", true);
            Manager.Sound.LoadSoundBank("Main", "Content/Sound/SoundBank.xsb");

            // Stuff that uses the audio stuff

            m_loadingMutex.WaitOne();
            m_soundLoaded = true;
            m_loadingMutex.ReleaseMutex();

            // Make sure the rest keeps loading

            Manager.Sprite.LoadSpriteSheetFromXML("XML/Sprites", true);
            Manager.Tile.LoadTilesFromXML("XML/Tiles");
            Manager.Add("Decal", new DecalManager(60));
            Manager.Graphic.Font = Manager.Content.Game.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("Default");
            Manager.Particle.LoadParticleSystemsFromXML("XML/Particles");

            // XNaN Screen stuff

            Manager.Screen.PopUpBackground = Manager.Content.Game.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphic/GUI/MessageBox");
            Manager.Screen.PopUpTextColor = Microsoft.Xna.Framework.Color.White;
            Manager.Screen.PopUpColor = Microsoft.Xna.Framework.Color.White; 

            // Game specific stuff

            Manager.Add("Enemy", new EnemyManager(40));

            // Every later screen is registered from this thread before m_doneLoading is set.
            Select storageSelect = new Select();
            Manager.Screen.Add("StorageSelect", storageSelect);
            storageSelect.Background = Manager.Content.Game.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphic/GUI/StorageSelect");
            storageSelect.TextColor = Microsoft.Xna.Framework.Color.White;

            Manager.Screen.Add("Trial", new Screens.Trial());
            Manager.Screen.Add("MainMenu", new Screens.MainMenu());
            Manager.Screen.Add("HowToPlay", new Screens.HowToPlay());
            Manager.Screen.Add("Highscore", new Screens.HighscoreViewer());

            Manager.Screen.Add("SinglePlayerCampaignMenu", new Screens.SinglePlayerCampaignMenu());
            Manager.Screen.Add("SinglePlayerCampaignStarter", new Screens.SinglePlayerCampaignStarter());
            Manager.Screen.Add("SinglePlayerSurvivalMenu", new Screens.SinglePlayerSurvivalMenu());

            Manager.Screen.Add("LocalLobby", new Screens.CoOpLocalLobby());
            Manager.Screen.Add("JoinLobby", new Screens.CoOpJoinLobby());
            Manager.Screen.Add("GameLobby", new Screens.CoOpGameLobby());

            Manager.Screen.Add("CoOpCampaignStarter", new Screens.CoOpCampaignStarter());

            Manager.Screen.Add("Load", new Screens.Load());
            Manager.Screen.Add("InGame", new Screens.InGame());
            Manager.Screen.Add("ChooseLoadOrHighscore", new Screens.ChooseLoadOrHighscore());
            Manager.Screen.Add("GameOver", new Screens.GameOver());

            // Local and total player counts are fixed at exactly two.
            Manager.Session.MaxLocalPlayers = 2;
            Manager.Session.MinLocalPlayers = 2;
            Manager.Session.MaxPlayers = 2;

            // Setting this last, under the mutex, signals that every resource and screen above is
            // in place.
            m_loadingMutex.WaitOne();
            m_doneLoading = true;
            m_loadingMutex.ReleaseMutex();
        }
    }
}
