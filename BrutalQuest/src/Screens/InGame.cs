/*
 * The main gameplay screen. Each frame it updates the scene and sound, counts how many players
 * have died or exited, smooths the low-health screen effect for each player and a global
 * HealthEffect sound variable, and handles pausing. When every player is dead or has exited, it
 * starts a 4-unit ending countdown and then moves to the next level, to the load-or-highscore
 * choice, or to GameOver. Activate must run before Update and Draw, because it finds the tile map
 * and builds one ScreenPostProcessor per player. Draw renders every camera into one shared target
 * and then post-processes it for each player.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using BrutalQuest.Objects;
using BrutalQuest.Objects.Enemies;
using System;
using XNaN;
using XNaN.GUIs;
using XNaN.Graphics;
using XNaN.Objects;
using XNaN.Screens.Net;
using XNaN.Screens;

namespace BrutalQuest.Screens
{
    public class InGame : XNaN.Screens.Net.InGame
    {
        private TileMap m_tileMap;
        /// <summary>
        /// A value of -1 means no ending countdown is running. It is set to 4 when every player is
        /// dead or has exited.
        /// </summary>
        private float m_endTimer = -1.0f;
        /// <summary>
        /// Once this is true, player counting and pause input stop, and only the countdown and the
        /// fade of the effects run.
        /// </summary>
        private bool m_ending;
        private int m_episode;
        private int m_level = 1;
        private GameMode m_gameMode;
        /// <summary>
        /// This count and m_dead are rebuilt from zero on each frame that is not ending.
        /// </summary>
        private int m_exited;
        private int m_dead;
        /// <summary>
        /// Play time summed from deltaTime and passed on to GameOver or ChooseLoadOrHighscore. It
        /// is reset only after a loss, so it keeps adding up across completed levels.
        /// </summary>
        private float m_timer = 0;
        /// <summary>
        /// One DualVision effect per player, indexed the same way as Players.
        /// </summary>
        private ScreenPostProcessor[] m_screenEffects;
        /// <summary>
        /// The shared target that every player's view is drawn into before post-processing.
        /// </summary>
        private RenderTarget2D m_screenRenderTarget;
        private Cue m_ambience;
        private Random m_random = new Random();
        /// <summary>
        /// The smoothed average health fraction sent to the sound engine. It starts at 1, which is
        /// full health.
        /// </summary>
        private float m_soundHealthEffect = 1;
        private bool m_paused;
        private GraphicalUIElement m_pauseWindow;
        /// <summary>
        /// Time the suicide input has been held while paused. Once it passes 2, every living player
        /// is killed.
        /// </summary>
        private float m_suicideTimer;

        public float Timer
        {
            get
            {
                return m_timer;
            }

            set
            {
                m_timer = value;
            }
        }

        public GameMode GameMode
        {
            get
            {
                return m_gameMode;
            }

            set
            {
                m_gameMode = value;
            }
        }

        public int Level
        {
            get
            {
                return m_level;
            }

            set
            {
                m_level = value;
            }
        }

        public int Episode
        {
            get
            {
                return m_episode;
            }

            set
            {
                m_episode = value;
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Draw clears its own render target to black, so the automatic clear is turned off.
            AutoClearBlack = false;

            PresentationParameters presentationParameters = 
                Manager.Graphic.GraphicsDevice.PresentationParameters;

            // The target is sized to the viewport and uses the back buffer's multisample count, so
            // the post-processed image matches the screen.
            m_screenRenderTarget = new RenderTarget2D(
                Manager.Graphic.GraphicsDevice,
                Manager.Graphic.GraphicsDevice.Viewport.Width,
                Manager.Graphic.GraphicsDevice.Viewport.Height,
                false,
                SurfaceFormat.Color,
                DepthFormat.Depth24,
                presentationParameters.MultiSampleCount,
                RenderTargetUsage.PreserveContents);

            // The pause window is hidden by default. Draw shows it only around its own GUI draw
            // while the game is paused.
            m_pauseWindow = new GraphicalUIElement(
                Manager.Content.Game.Load<Texture2D>("Graphic/GUI/Pause"));

            m_pauseWindow.Position = new Vector2(0.250f, 0.25f);
            m_pauseWindow.Size = new Vector2(0.5f, 0.3f);
            m_pauseWindow.OriginType = SpriteOriginType.TopLeft;

            m_pauseWindow.Visible = false;
            GUIRoot.Childs.Add("PauseWindow", m_pauseWindow);
        }

        public override void Activate()
        {
            base.Activate();

            m_tileMap = (TileMap)Manager.Scene.ActiveScene.Root.TraverseNode("Tiles");

            m_endTimer = -1.0f;
            m_ending = false;

            m_screenEffects = null;

            // The effect array is rebuilt on every activation, so its length follows the current
            // player count.
            int playerCount = Players.Count;

            m_screenEffects = new ScreenPostProcessor[playerCount];
            for (int i = 0; i < playerCount; ++i)
            {
                m_screenEffects[i] = new ScreenPostProcessor(
                    "DualVision", ((BrutalPlayer)Players[i]).Camera, false);

                // The effect is centred on the middle of the screen for one player. With split
                // screen it is centred on the left quarter for player 0, and any later player gets
                // the right-half centre.
                if (i == 0 && playerCount == 1)
                    m_screenEffects[i].Vector2Parameters["middle"] = new Vector2(0.5f, 0.5f);
                else if (i == 0)
                    m_screenEffects[i].Vector2Parameters["middle"] = new Vector2(0.25f, 0.5f);
                else
                    m_screenEffects[i].Vector2Parameters["middle"] = new Vector2(0.75f, 0.5f);

                // Each player starts with no low-health effect. Update then smooths this value
                // toward its target.
                m_screenEffects[i].SingleParameters["amount"] = 0.0f;

                // Only local players' GUIs are added, keyed as "Player" plus the index. Draw shows
                // them one at a time.
                if (((BrutalPlayer)Players[i]).IsLocal)
                    GUIRoot.Childs.Add("Player" + i, ((BrutalPlayer)Players[i]).GUI);
            }

            // Episode 0 and episode 1 each have an ambience cue. Other episodes play none, and the
            // null check skips them.
            if (m_episode == 0)
                m_ambience = Manager.Sound.GetCue("Main", "Episode1Ambience");
            else if (m_episode == 1)
                m_ambience = Manager.Sound.GetCue("Main", "Episode2Ambience");

            if (m_ambience != null)
                m_ambience.Play();

            m_paused = false;
        }

        public override void Deactivate()
        {
            // The GUI root is cleared but the pause window is put back, because only LoadContent
            // creates it and Activate does not add it again.
            base.Deactivate();

            m_tileMap = null;
            GUIRoot.Childs.Clear();
            GUIRoot.Childs.Add("PauseWindow", m_pauseWindow);

            // The ambience is stopped and dropped, so the next Activate can pick a cue for its
            // episode.
            if (m_ambience != null)
            {
                m_ambience.Stop(AudioStopOptions.AsAuthored);
                m_ambience = null;
            }
        }

        public override void Disconnection()
        {
            base.Disconnection();

            // A lost connection sends the run's data to GameOver and calls its Exit right away.
            GameOver gameOver = (GameOver)Manager.Screen.Change("GameOver");
            gameOver.Players = Players;
            gameOver.SinglePlayer = ((MainMenu)Manager.Screen.Get("MainMenu")).SinglePlayer;
            gameOver.GameMode = m_gameMode;
            gameOver.Episode = m_episode;
            gameOver.Level = m_level;
            gameOver.Time = m_timer;
            gameOver.Exit();
        }

        public override void Update(float deltaTime)
        {
            int playerCount = Players.Count;

            if (m_paused)
            {
                // This flag makes sure the timer advances at most once per frame, even if the
                // keyboard key and several pads are held together.
                bool suicide = false;

                // The keyboard A key unpauses the game.
                if (Manager.Input.IsKeyboardButtonPressed(Keys.A))
                {
                    m_paused = false;
                }

                if (Manager.Input.NewKeyboardState.IsKeyDown(Keys.B))
                {
                    if (!suicide)
                    {
                        m_suicideTimer += deltaTime;
                        suicide = true;
                    }
                }

                // Start on any pad unpauses the game. The break skips the Back checks for the
                // remaining pads on that frame.
                for (int i = 0; i < playerCount; ++i)
                {
                    if (Manager.Input.IsGamePadButtonPressed(
                        Players[i].GamePad, Buttons.Start))
                    {
                        m_paused = false;
                        break;
                    }

                    GamePadState state = 
                        Manager.Input.NewGamePadStates[Players[i].GamePad];

                    if (state.IsButtonDown(Buttons.Back))
                    {
                        if (!suicide)
                        {
                            m_suicideTimer += deltaTime;
                            suicide = true;
                        }
                    }
                }

                // Letting go of every suicide input resets the hold time to zero.
                if (!suicide)
                {
                    m_suicideTimer = 0;
                }
                else
                {
                    // The hold time must build up past 2 across frames. For example, steady steps
                    // of 1/60 need 121 held frames.
                    if (m_suicideTimer > 2.0f)
                    {
                        for (int i = 0; i < playerCount; ++i)
                        {
                            // Only players that still have a character and are neither exited nor
                            // dead are killed. Died is given the character itself as its argument.
                            if (((BrutalPlayer)Players[i]).Character != null && 
                                !((BrutalPlayer)Players[i]).Exited && 
                                !((BrutalPlayer)Players[i]).Dead)
                            {
                                ((BrutalPlayer)Players[i]).Character.Died(
                                    ((BrutalPlayer)Players[i]).Character);
                            }
                        }

                        m_paused = false;
                    }
                }

                // This condition reduces to m_paused || !suicide. While still paused, or after
                // unpausing this frame without a suicide, only the base update and the sound run.
                // Only the frame that triggered the suicide falls through to the full update.
                if (m_paused || !m_paused && !suicide)
                {
                    base.Update(deltaTime);
                    Manager.Sound.Update();
                    return;
                }
            }

            // This is the full update: the timer, the scene and the sound all advance.
            base.Update(deltaTime);
            m_timer += deltaTime;

            Manager.Scene.Update(Manager.GameTime);
            Manager.Sound.Update();

            float healthTotal = 0;
            int players = 0;

            float health = 0;

            if (m_ending == false)
            {
                m_exited = 0;
                m_dead = 0;

                for (int i = 0; i < playerCount; ++i)
                {
                    if (((BrutalPlayer)Players[i]).Exited)
                        m_exited++;
                    if (((BrutalPlayer)Players[i]).Dead)
                        m_dead++;

                    // The amount is read back from the effect, so the smoothing carries on from
                    // the value of the last frame.
                    float amount = m_screenEffects[i].SingleParameters["amount"];

                    if (((BrutalPlayer)Players[i]).Character != null)
                    {
                        health = (float)((BrutalPlayer)Players[i]).Character.Health /
                            (float)((BrutalPlayer)Players[i]).Character.StartHealth;

                        healthTotal += health;
                        players++;

                        // Below 25% health the target rises in a straight line to 1 at zero
                        // health. For example, health 0.1 gives a target of 1 - 0.1/0.25 = 0.6.
                        // The amount then moves toward that target at 0.5 per unit of deltaTime
                        // and stops at the target rather than passing it.
                        if (health < 0.25f)
                        {
                            float normalizedAmount = 1.0f - (health / 0.25f);

                            if (amount > normalizedAmount)
                            {
                                amount -= deltaTime * 0.5f;

                                if (amount < normalizedAmount)
                                    amount = normalizedAmount;
                            }
                            else if (amount < normalizedAmount)
                            {
                                amount += deltaTime * 0.5f;

                                if (amount > normalizedAmount)
                                    amount = normalizedAmount;
                            }
                        }
                        else
                        {
                            // At or above 25% health the effect fades to 0 at the same rate.
                            if (amount > 0.0f)
                            {
                                amount -= deltaTime * 0.5f;

                                if (amount < 0)
                                    amount = 0;
                            }
                        }

                        // The character's HealthDropEffect is added on top of the smoothed value,
                        // and the sum is capped at 1.
                        amount += ((BrutalPlayer)Players[i]).Character.HealthDropEffect;

                        if (amount > 1)
                            amount = 1;
                    }
                    else
                    {
                        // A player with no character gets no health value, and its effect just
                        // fades out.
                        if (amount > 0.0f)
                        {
                            amount -= deltaTime * 0.5f;

                            if (amount < 0.0f)
                                amount = 0;
                        }
                    }

                    m_screenEffects[i].SingleParameters["amount"] = amount;
                    // A fresh random value is set every frame, including during the ending.
                    m_screenEffects[i].SingleParameters["random"] = (float)m_random.NextDouble();
                }

                // This is the average health fraction over the players that have a character. For
                // example, 0.5 and 1.0 give 0.75.
                healthTotal /= players;

                // Every player is dead or has exited, so the countdown starts, health is treated
                // as full so the sound eases back, and the music stops.
                if (m_dead + m_exited == playerCount)
                {
                    m_ending = true;
                    m_endTimer = 4.0f;
                    healthTotal = 1;
                    ((Game1)Manager.Game).StopMusic();
                }

                // The sound value moves toward the average at 1 per unit of deltaTime. There is no
                // clamp, so it can pass the target by up to one step.
                if (healthTotal < m_soundHealthEffect)
                    m_soundHealthEffect -= deltaTime;
                else if (healthTotal > m_soundHealthEffect)
                    m_soundHealthEffect += deltaTime;

                Manager.Sound.Engine.SetGlobalVariable("HealthEffect", m_soundHealthEffect);
            }
            else
            {
                // While ending, the effects keep their noise and fade out. No counting or health
                // tracking is done.
                for (int i = 0; i < playerCount; ++i)
                {
                    m_screenEffects[i].SingleParameters["random"] = (float)m_random.NextDouble();
                    
                    float amount = m_screenEffects[i].SingleParameters["amount"];
                    if (amount > 0)
                    {
                        amount -= deltaTime * 0.5f;

                        if (amount < 0)
                            amount = 0;
                    }

                    m_screenEffects[i].SingleParameters["amount"] = amount;
                }

                m_endTimer -= deltaTime;

                if (m_endTimer < 0)
                {
                    // Here the dead and exited counts add up to playerCount, so any exit means the
                    // level was won. SinglePlayer on MainMenu chooses which campaign starter goes
                    // on to the next level.
                    if (m_dead < playerCount && m_exited > 0)
                    {
                        if (((MainMenu)Manager.Screen.Get("MainMenu")).SinglePlayer)
                        {
                            // Campaign
                            SinglePlayerCampaignStarter starter =
                                (SinglePlayerCampaignStarter)
                                Manager.Screen.Change("SinglePlayerCampaignStarter");

                            // The single-player starter is told to offer a choice, and the co-op
                            // starter below is not.
                            starter.Choosing = true;
                            starter.CurrentLevel++;
                            starter.ClearScene = true;
                        }
                        else
                        {
                            // Campaign
                            CoOpCampaignStarter starter =
                                (CoOpCampaignStarter)
                                Manager.Screen.Change("CoOpCampaignStarter");

                            starter.Choosing = false;
                            starter.ClearScene = true;
                            starter.CurrentLevel++;
                            starter.SaveNow = false;
                        }
                    }
                    else if (m_dead == playerCount)
                    {
                        // Lost
                        if (((MainMenu)Manager.Screen.Get("MainMenu")).SinglePlayer &&
                            m_gameMode == GameMode.Campaign)
                        {
                            // The choice screen is fetched with Get and filled before Change, so
                            // its Level and the other fields are already set when it becomes the
                            // current screen.
                            ChooseLoadOrHighscore choose =
                                (ChooseLoadOrHighscore)Manager.Screen.Get("ChooseLoadOrHighscore");
                            choose.Players = Players;
                            choose.SinglePlayer = ((MainMenu)Manager.Screen.Get("MainMenu")).SinglePlayer;
                            choose.GameMode = m_gameMode;
                            choose.Level = m_level;
                            choose.Episode = m_episode;
                            choose.Time = m_timer;

                            Manager.Screen.Change("ChooseLoadOrHighscore");
                        }
                        else
                        {
                            GameOver gameOver = (GameOver)Manager.Screen.Change("GameOver");
                            gameOver.Players = Players;
                            gameOver.SinglePlayer = ((MainMenu)Manager.Screen.Get("MainMenu")).SinglePlayer;
                            gameOver.GameMode = m_gameMode;
                            gameOver.Episode = m_episode;
                            gameOver.Level = m_level;
                            gameOver.Time = m_timer;
                        }

                        m_timer = 0;
                    }
                }
            }

            // If not ending
            if (m_ending == false)
            {
                // Opening the platform Guide pauses the game at once.
                if (Guide.IsVisible)
                {
                    m_paused = true;
                    return;
                }

                // The keyboard P key pauses the game, but the pads are still checked on the same
                // frame.
                if (Manager.Input.IsKeyboardButtonPressed(Keys.P))
                {
                    m_paused = true;
                }

                for (int i = 0; i < playerCount; ++i)
                {
                    // Start on any pad pauses the game and ends the update.
                    if (Manager.Input.IsGamePadButtonPressed(
                        Players[i].GamePad, Buttons.Start))
                    {
                        m_paused = true;
                        return;
                    }

                    GamePadState state = Manager.Input.NewGamePadStates[Players[i].GamePad];
                    // The game pauses only when a pad that was connected last frame is now
                    // disconnected. A pad that stays disconnected changes nothing.
                    if (state.IsConnected || !Manager.Input.OldGamePadStates[Players[i].GamePad].IsConnected)
                    {
                        // Do nothing
                    }
                    else
                    {
                        m_paused = true;
                        return;
                    }
                }
            }
        }

        public override void Draw()
        {
            // Switch to player 1's camera object.
            Manager.Camera.SetActiveCamera(0);

            // Render the scene to the offscreen RenderTarget.
            Manager.Graphic.GraphicsDevice.SetRenderTarget(m_screenRenderTarget);

            // Clear the back buffer.
            Manager.Graphic.GraphicsDevice.Clear(Color.Black);

            // All cameras draw into the same target in turn, so each player's view ends up in its
            // own part of the one image.
            int playerCount = Players.Count;

            // Render scene for both players
            for (int i = 0; i < playerCount; ++i)
            {
                Manager.Camera.SetActiveCamera(((BrutalPlayer)Players[i]).Camera);
                Manager.Graphic.Draw();
            }

            Manager.Camera.SetActiveCamera(0);

            // Set rendering to the back buffer (screen).
            Manager.Graphic.GraphicsDevice.SetRenderTarget(null);

            // Now apply the post-processing effects
            if (m_screenEffects != null)
            {
                // Each effect post-processes the shared target. Then that player's GUI is made
                // visible only for its own GUI.Draw, so only one player's GUI draws at a time.
                // Dead players get no GUI.
                for (int i = 0; i < playerCount; ++i)
                {
                    m_screenEffects[i].PostProcess(m_screenRenderTarget);

                    if (!((BrutalPlayer)Players[i]).Dead)
                    {
                        Manager.Camera.SetActiveCamera(((BrutalPlayer)Players[i]).Camera);

                        ((BrutalPlayer)Players[i]).GUI.Visible = true;
                        Manager.GUI.Draw();

                        ((BrutalPlayer)Players[i]).GUI.Visible = false;
                        Manager.Camera.SetActiveCamera(0);
                    }
                }
            }

            // The pause window is drawn the same way, visible only for this one GUI draw.
            if (m_paused)
            {
                m_pauseWindow.Visible = true;
                Manager.GUI.Draw();
                m_pauseWindow.Visible = false;
            }

            // The base draw runs last, after the post-processed image and the GUIs.
            base.Draw();
        }
    }
}
