/*
 * Drives the whole game with two virtual pads through GameRunner, whose chained steps each wait
 * for a condition and may act on the frame it holds. It signs in two gamers, walks the menus into
 * the local lobby, readies both pads, and plays episode one in split screen until game over. A
 * BackBuffer component, added to the game's components, copies the back buffer once the test sets
 * its flag, after the screens have drawn. After runner.Run(240) returns 0, the test checks the
 * values the steps recorded: cameras, viewports, HUD elements, grey tile pixels in each half, the
 * second level and the highscore file.
 */
using System;
using System.IO;
using System.Linq;
using BrutalQuest.Objects;
using BrutalQuest.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using XNaN;
using Xunit;

namespace BrutalQuest.Tests
{
    public class CoOpTests
    {
        /// <summary>
        /// Reads the back buffer once asked, after the screens have drawn (Game1.Draw draws the components last).
        /// </summary>
        private class BackBuffer : DrawableGameComponent
        {
            /// <summary>
            /// Stays null until the first capture, so the test's wait on a non-null value marks the
            /// frame the pixels were taken.
            /// </summary>
            public Color[] Pixels;
            /// <summary>
            /// Cleared right after one copy, so setting it once captures exactly one frame.
            /// </summary>
            public bool Read;

            public BackBuffer(Game game) : base(game) { }

            public override void Draw(GameTime gameTime)
            {
                if (Read)
                {
                    // Sized from the back buffer's real width and height; TileShare then indexes
                    // it as 1280 columns by 720 rows, so the two must match.
                    Pixels = new Color[GraphicsDevice.PresentationParameters.BackBufferWidth * GraphicsDevice.PresentationParameters.BackBufferHeight];
                    GraphicsDevice.GetBackBufferData(Pixels);
                    Read = false;
                }
            }
        }

        private static InGame InGameScreen { get { return (InGame)Manager.Screen.Get("InGame"); } }

        private static BrutalPlayer Player(int index)
        {
            // Index 0 is player one and 1 is player two; the cast fails if the game gives InGame a
            // player of another type.
            return (BrutalPlayer)InGameScreen.Players[index];
        }

        /// <summary>
        /// Share of the pixels of one half of the screen (a row of 1280) that show a floor or wall tile (the grey placeholder).
        /// </summary>
        private static float TileShare(Color[] pixels, int left)
        {
            int tiles = 0;
            // Samples every fourth pixel on both axes: 720 / 4 = 180 rows by 640 / 4 = 160
            // columns, which is the 28,800 divisor below.
            for (int y = 0; y < 720; y += 4)
            {
                for (int x = left; x < left + 640; x += 4)
                {
                    // Exact colour match: a tile pixel that is tinted, lit or blended by even one
                    // step does not count.
                    tiles += pixels[y * 1280 + x] == new Color(128, 128, 128) ? 1 : 0;
                }
            }
            // Example: 14,400 grey samples give 14400 / 28800 = 0.5, just short of the more than
            // 0.5 the test requires.
            return tiles / (180f * 160f);
        }

        /// <summary>
        /// Co-op on one machine: two pads join and start episode 1; Load gives each player a character and its own half of the screen,
        /// which InGame draws side by side with each player's HUD. Both reach the exit (player one still firing) and CoOpCampaignStarter loads level 2;
        /// there both give up (pause, hold Back) and GameOver saves the co-op highscore, then B ends the game back to the lobby.
        /// </summary>
        [Fact]
        public void TwoPlayersPlayACampaignInSplitScreenToGameOver()
        {
            using (GameRunner runner = new GameRunner())
            {
                VirtualPad pad1 = null, pad2 = null;
                BackBuffer backBuffer = new BackBuffer(runner.Game);
                runner.Game.Components.Add(backBuffer);
                int characters = 0, level = -1;
                string map = null;
                bool[] split = null;
                Rectangle[] halves = null;
                // The file GameOver writes when the highscore is saved; a later step waits for it
                // to exist.
                string highscores = Path.Combine(runner.StorageRoot, "Br00t4l Qwest", "MP_Ep0.txt");
                runner.Then(() => GameRunner.IsCurrent("LoadGame"), () =>
                      {
                          pad1 = new VirtualPad();
                          pad2 = new VirtualPad();
                          // Two signed-in gamers, so each pad has a profile when it joins the
                          // lobby.
                          Guide.ShowSignIn(2, false);
                      })
                      .Then(() => GameRunner.IsCurrent("Trial"), () => pad1.Button(VirtualPad.A, true))
                      .Then(() => GameRunner.IsCurrent("MainMenu"), () => pad1.Button(VirtualPad.A, false))
                      .Press(() => pad1, VirtualPad.DPadDown).Press(() => pad1, VirtualPad.A).Press(() => pad1, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("LocalLobby"))
                      .Press(() => pad1, VirtualPad.X).Press(() => pad2, VirtualPad.X).Press(() => pad1, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("GameLobby"))
                      .Press(() => pad1, VirtualPad.X).Press(() => pad2, VirtualPad.X)
                      .Then(() => Manager.Session.NetworkSession.IsEveryoneReady)
                      .Press(() => pad1, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("InGame"))
                      .Then(GameRunner.Frames(10), () => backBuffer.Read = true)
                      .Then(() => backBuffer.Pixels != null, () =>
                      {
                          characters = ((Scenes.Map)Manager.Scene.ActiveScene).Characters.Count;
                          // The players' cameras must be camera slots 1 and 2, each centred on its
                          // own character, and each player's GUI must be the InGame child named
                          // after it.
                          split = new[] { Player(0).Camera == Manager.Camera.Cameras[1], Player(1).Camera == Manager.Camera.Cameras[2],
                              Player(0).Camera.GlobalPosition == Player(0).Character.GlobalPosition, Player(1).Camera.GlobalPosition == Player(1).Character.GlobalPosition,
                              InGameScreen.GUIRoot.Childs["Player0"] == Player(0).GUI, InGameScreen.GUIRoot.Childs["Player1"] == Player(1).GUI };
                          halves = new[] { Player(0).Camera.Viewport.Bounds, Player(1).Camera.Viewport.Bounds };
                          // Right trigger held fully, so player one keeps firing while it is moved
                          // onto the exit.
                          pad1.Axis(VirtualPad.RightTrigger, short.MaxValue);
                          Player(0).Character.Position = new Vector2(38f, 4.5f);
                      })
                      .Then(() => Player(0).Exited, () => Player(1).Character.Position = new Vector2(38.05f, 4.55f))
                      .Then(() => GameRunner.IsCurrent("CoOpCampaignStarter"))
                      .Then(() => GameRunner.IsCurrent("InGame"), () =>
                      {
                          level = InGameScreen.Level;
                          map = ((Load)Manager.Screen.Get("Load")).MapToLoad;
                          // short.MinValue on the trigger axis lets go of the fire held since
                          // level one.
                          pad1.Axis(VirtualPad.RightTrigger, short.MinValue);
                      })
                      .Press(() => pad1, VirtualPad.Start)
                      .Then(GameRunner.Frames(2), () => pad1.Button(VirtualPad.Back, true))
                      .Then(() => GameRunner.IsCurrent("GameOver"), () => pad1.Button(VirtualPad.Back, false))
                      .Then(() => Manager.GUI.Elements.ContainsKey("Window1"))
                      .Press(() => pad1, VirtualPad.A)
                      .Then(() => File.Exists(highscores))
                      .Press(() => pad1, VirtualPad.B)
                      .Then(() => GameRunner.IsCurrent("GameLobby"));
                Assert.Equal(0, runner.Run(240));
                Assert.Equal(2, characters);
                Assert.Equal(new[] { true, true, true, true, true, true }, split);
                Assert.Equal(new[] { new Rectangle(0, 0, 640, 720), new Rectangle(640, 0, 640, 720) }, halves);
                Assert.True(TileShare(backBuffer.Pixels, 0) > 0.5f && TileShare(backBuffer.Pixels, 640) > 0.5f);
                Assert.Equal(new object[] { 1, "MP_E1M2" }, new object[] { level, map });
                // The file's text must begin with both gamer names joined by " & ", then fields
                // separated by '#'.
                Assert.StartsWith("Player1 & Player2#2#", File.ReadAllText(highscores));
            }
        }
    }
}
