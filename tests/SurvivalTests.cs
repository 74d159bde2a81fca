/*
 * Drives the game with a virtual pad to check the survival highscore path from start to finish,
 * and checks the Highscore table directly. The first test seeds a table whose hash does not match
 * and confirms that a map outside the trial is refused. It then plays Prison Riot until game over
 * and, in step actions, records the statistics, the figures shown and the saved files. It then
 * opens the highscore viewer, appends to the table and comes back so the viewer reads it again;
 * the asserts run after Run returns. The second test adds scores in each mode and checks the
 * returned rows and the saved file after a load and save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrutalQuest.Objects;
using BrutalQuest.Screens;
using XNaN;
using XNaN.Screens.Storage;
using Xunit;

namespace BrutalQuest.Tests
{
    public class SurvivalTests
    {
        /// <summary>
        /// A field rather than a local, because steps are queued before the pad exists; the lambdas
        /// passed to Press and ChoosingStorage read it only when they run.
        /// </summary>
        private VirtualPad m_pad;

        /// <summary>
        /// A condition that presses A whenever the storage selector waits for a choice, until the given condition holds.
        /// </summary>
        private Func<bool> ChoosingStorage(Func<bool> until)
        {
            // Each returned condition has its own counter. ++frame takes the values 1, 2, 3, 4,
            // which give down, up, up, down by frame % 4 < 2, so A is pressed and released in turn
            // and each press starts from a release.
            int frame = 0;
            return () =>
            {
                m_pad.Button(VirtualPad.A, !((Select)Manager.Screen.Get("StorageSelect")).Done && ++frame % 4 < 2);
                return until();
            };
        }

        private static string Text(string screen, string box, string child)
        {
            // Reads a label's text by walking the screen's GUI tree by child name: screen, then
            // box, then child.
            return Manager.Screen.Get(screen).GUIRoot.Childs[box].Childs[child].Text;
        }

        [Fact]
        public void SurvivalRoundToGameOverSavesTheScoreWhichTheViewerListsAndTamperedTablesAreRefused()
        {
            using (GameRunner runner = new GameRunner())
            {
                // The table and hash are written into the game's storage folder before the game
                // starts, so the game finds them when it loads the table.
                string folder = Path.Combine(runner.StorageRoot, "Br00t4l Qwest");
                string table = Path.Combine(folder, "SPS_SurvivalRooms.txt"), hash = Path.Combine(folder, "SPS_SurvivalRooms.hash");
                Directory.CreateDirectory(folder);
                // Eight lines, with a hash of "1" that does not equal the character sum checked
                // below, so the game must refuse the table.
                File.WriteAllText(table, string.Concat(Enumerable.Repeat("Cheater#9:59#99999\n", 8)));
                File.WriteAllText(hash, "1");

                // Filled in by step actions during the run and checked only after Run returns.
                BrutalPlayer player = null;
                BrutalPlayerStatistics statistics = default(BrutalPlayerStatistics);
                float time = 0;
                bool trialRefused = false;
                string figures = null, total = null, savedHash = null, viewerNames = null, viewerScores = null, popup = null;
                string[] saved = null;
                runner.Then(() => GameRunner.IsCurrent("LoadGame"), () => { m_pad = new VirtualPad(); m_pad.Axis(VirtualPad.RightTrigger, short.MinValue); })
                      .Then(() => GameRunner.IsCurrent("Trial"));
                runner.Press(() => m_pad, VirtualPad.A).Then(() => GameRunner.IsCurrent("MainMenu"));
                runner.Press(() => m_pad, VirtualPad.A);
                runner.Press(() => m_pad, VirtualPad.DPadDown);
                runner.Press(() => m_pad, VirtualPad.A);
                runner.Press(() => m_pad, VirtualPad.A).Then(() => GameRunner.IsCurrent("SinglePlayerSurvivalMenu"));
                // M4ss4cr3, the first map, is not in the trial: START stays on the menu.
                runner.Press(() => m_pad, VirtualPad.A).Then(GameRunner.Frames(10), () => trialRefused = GameRunner.IsCurrent("SinglePlayerSurvivalMenu"));
                // Following the comment below, four Y presses take the selection from M4ss4cr3 to
                // Prison Riot.
                for (int i = 0; i < 4; i++)
                {
                    runner.Press(() => m_pad, VirtualPad.Y);
                }
                // Prison Riot: the round runs until the enemies kill the player.
                runner.Press(() => m_pad, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("InGame"), () => player = (BrutalPlayer)((InGame)Manager.Screen.Get("InGame")).Players[0])
                      .Then(() => GameRunner.IsCurrent("GameOver"), () => { statistics = player.Statistics; time = ((GameOver)Manager.Screen.Get("GameOver")).Time; })
                      .Then(ChoosingStorage(() => Text("GameOver", "Highscore", "Names") != ""), () =>
                      {
                          m_pad.Button(VirtualPad.A, false);
                          figures = Text("GameOver", "Player1ScoreBackground", "ScoreRight");
                          total = Text("GameOver", "Player1ScoreBackground", "TotalScore");
                          saved = File.ReadAllLines(table);
                          savedHash = File.ReadAllText(hash);
                      });
                // Back to the main menu and on to Highscore: Single player, Survival, Prison Riot.
                runner.Press(() => m_pad, VirtualPad.B).Then(() => GameRunner.IsCurrent("SinglePlayerSurvivalMenu"));
                runner.Press(() => m_pad, VirtualPad.DPadDown);
                runner.Press(() => m_pad, VirtualPad.A).Then(() => GameRunner.IsCurrent("MainMenu"));
                foreach (int button in new[] { VirtualPad.DPadDown, VirtualPad.A, VirtualPad.DPadDown, VirtualPad.DPadDown, VirtualPad.DPadDown, VirtualPad.A })
                {
                    runner.Press(() => m_pad, button);
                }
                // The viewer also asks for storage, so A is pressed until the selector reports
                // Done.
                runner.Then(() => GameRunner.IsCurrent("Highscore"))
                      .Then(ChoosingStorage(() => ((Select)Manager.Screen.Get("StorageSelect")).Done), () => m_pad.Button(VirtualPad.A, false));
                foreach (int button in new[] { VirtualPad.A, VirtualPad.DPadDown, VirtualPad.A, VirtualPad.DPadDown, VirtualPad.DPadDown, VirtualPad.DPadDown, VirtualPad.DPadDown })
                {
                    runner.Press(() => m_pad, button);
                }
                runner.Then(GameRunner.Frames(2), () =>
                {
                    viewerNames = Text("Highscore", "Highscore", "Names");
                    viewerScores = Text("Highscore", "Highscore", "Scores");
                    // A ninth line without a new hash, so the table no longer matches its hash
                    // when the viewer reads it again.
                    File.AppendAllText(table, "Cheater#9:59#99999\n");
                });
                // Away and back again: the viewer reads the table anew.
                runner.Press(() => m_pad, VirtualPad.DPadDown);
                runner.Press(() => m_pad, VirtualPad.DPadUp).Then(GameRunner.Frames(2), () => popup = Manager.GUI.Elements["XNaN PopUp"].Childs["Text"].Text.Trim());
                Assert.Equal(0, runner.Run(300));

                Assert.True(trialRefused);
                // The round's figures, as the game over screen shows them and as the table holds them.
                string[] lines = figures.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(new[] { statistics.Kills, statistics.ShotsFired, statistics.ShotsHit }.Select(n => n.ToString()), lines.Take(3));
                Assert.Equal(new[] { statistics.DamageDelivered, statistics.HealthLost, statistics.HealthGained }.Select(n => n.ToString()), lines.Skip(lines.Length - 3));
                Assert.True(statistics.HealthLost > 0);
                // Damage times kills times accuracy, with .6 when no shot was fired. With damage
                // 200, kills 3, 10 shots fired and 5 hits, the score is 200 * 3 * 0.5 = 300; with
                // no shots fired it is 200 * 3 * 0.6 = 360.
                int score = Convert.ToInt32(statistics.DamageDelivered * (float)statistics.Kills * (statistics.ShotsFired != 0 ? statistics.ShotsHit / (float)statistics.ShotsFired : .6f));
                Assert.Equal("Score: " + new Highscore(GameMode.Survival).Dots(score.ToString()), total);
                // The tampered table of eight cheaters was refused: only this round is in the saved table.
                Assert.Equal(new[] { player.Name + "#" + (int)(time / 60) + ":" + ((int)(time % 60)).ToString("00") + "#" + score }, saved);
                // The hash is the sum of the character codes of every line with its "\n"; for the
                // single line "ab" that is 97 + 98 + 10 = 205.
                Assert.Equal(string.Join("", saved.Select(line => line + "\n")).Sum(c => (int)c).ToString(), savedHash);
                Assert.StartsWith(player.Name, viewerNames);
                Assert.Equal(new Highscore(GameMode.Survival).Dots(score.ToString()), viewerScores.Trim());
                Assert.Equal("Highscore corrupt, deleted.", popup);
                Assert.False(File.Exists(table) || File.Exists(hash));
            }
        }

        [Fact]
        public void HighscoreKeepsTheEightBestInOrderOlderFirstOnTies()
        {
            string path = Path.GetTempFileName();
            foreach (GameMode mode in new[] { GameMode.Campaign, GameMode.Survival })
            {
                Highscore highscore = new Highscore(mode);
                List<int> rows = new List<int>();
                int row;
                foreach (int score in new[] { 50, 70, 51, 10, 90, 30, 20, 60, 5, 10, 80 })
                {
                    // The 51 is stored as 50 under the name "Second", which makes a tie with the
                    // earlier P50.
                    highscore.Add(score == 51 ? "Second" : "P" + score, "1:00", score == 51 ? 50 : score, out row);
                    rows.Add(row);
                }
                // 5 and the second 10 come after a full table of eight: not added; 80 pushes the last 10 out.
                Assert.Equal(new[] { 0, 0, 2, 3, 0, 4, 5, 2, -1, -1, 1 }, rows);
                // Saving, loading into a fresh table and saving again over the same file checks
                // that a load followed by a save keeps the names, times, scores and order.
                highscore.Save(path);
                Highscore loaded = new Highscore(mode);
                loaded.Load(path);
                loaded.Save(path);
                Assert.Equal(new[] { "P90", "P80", "P70", "P60", "P50", "Second", "P30", "P20" }.Zip(new[] { 90, 80, 70, 60, 50, 50, 30, 20 }, (name, score) => name + "#1:00#" + score), File.ReadAllLines(path));
            }
            File.Delete(path);
        }
    }
}
