using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using BrutalQuest.Objects;
using BrutalQuest.Screens;
using XNaN;
using XNaN.GUIs;
using XNaN.Screens.Storage;
using Xunit;

namespace BrutalQuest.Tests
{
    /// <summary>
    /// Drives the real game through GameRunner steps with a virtual pad, and checks the trial and
    /// saving behaviour of the single-player campaign.
    /// </summary>
    public class CampaignTests
    {
        private VirtualPad m_pad;

        private static SinglePlayerCampaignStarter Starter
        {
            get { return (SinglePlayerCampaignStarter)Manager.Screen.Get("SinglePlayerCampaignStarter"); }
        }

        private static string PopUp
        {
            // Empty when the pop-up is hidden, so StartsWith checks stay false instead of matching
            // stale text.
            get { return Manager.GUI.Elements["XNaN PopUp"].Visible ? Manager.GUI.Elements["XNaN PopUp"].Childs["Text"].Text.Trim() : ""; }
        }

        /// <summary>
        /// The ids of the campaign menu's entries.
        /// </summary>
        private static List<string> MenuIds()
        {
            UIElement menu = Manager.Screen.Get("SinglePlayerCampaignMenu").GUIRoot.Childs["Menu"];
            // Empty unless the campaign menu is current, so Contains("NEW1") also waits for the
            // menu to be showing and built.
            return GameRunner.IsCurrent("SinglePlayerCampaignMenu") ? menu.Childs.Values.Select(button => ((ButtonElement)button).Id).ToList() : new List<string>();
        }

        /// <summary>
        /// The player is in a level with a character that has not left it.
        /// </summary>
        private static bool InLevel()
        {
            return GameRunner.IsCurrent("InGame") && Starter.Player.Character != null && !Starter.Player.Exited && !Starter.Player.Dead;
        }

        /// <summary>
        /// From the trial screen to the campaign menu with its storage chosen: A through the menus (signing in when asked), then A in the storage window.
        /// </summary>
        private void ToCampaignMenu(GameRunner runner)
        {
            int frame = 0;
            runner.Then(() => GameRunner.IsCurrent("LoadGame"), () => m_pad = new VirtualPad())
                  .Then(() => GameRunner.IsCurrent("Trial"));
            runner.Press(() => m_pad, VirtualPad.A)
                  .Then(() => GameRunner.IsCurrent("MainMenu"))
                  .Then(() =>
                  {
                      bool done = GameRunner.IsCurrent("SinglePlayerCampaignMenu");
                      // Frames 1 to 4 give A down, up, up, down: two frames pressed, two released.
                      // Each menu or sign-in prompt therefore sees a fresh press, and A is
                      // released once the menu is reached.
                      m_pad.Button(VirtualPad.A, !done && ++frame % 4 < 2);
                      return done;
                  })
                  .Then(GameRunner.Frames(2), () => m_pad.Button(VirtualPad.A, !((Select)Manager.Screen.Get("StorageSelect")).Done))
                  .Then(GameRunner.Frames(2), () => m_pad.Button(VirtualPad.A, false))
                  .Then(() => MenuIds().Contains("NEW1"));
        }

        /// <summary>
        /// Steps the character onto the level's exit with the left stick, then waits for the results between levels.
        /// </summary>
        private void FinishLevel(GameRunner runner)
        {
            runner.Then(InLevel, () =>
                  {
                      // The character is placed on the exit and the stick is held until Exited is
                      // set, then centred.
                      Starter.Player.Character.Position = ((Exit)Manager.Scene.ActiveScene.Root.TraverseNode("Exit")).Position;
                      m_pad.Axis(VirtualPad.LeftX, 20000);
                  })
                  .Then(() => Starter.Player.Exited, () => m_pad.Axis(VirtualPad.LeftX, 0))
                  .Then(() => GameRunner.IsCurrent("SinglePlayerCampaignStarter"));
        }

        /// <summary>
        /// Pauses, holds Back until the character dies, then takes B (exit) on the choice that follows, back to the campaign menu once it has read the storage.
        /// </summary>
        private void DieAndExit(GameRunner runner)
        {
            runner.Then(InLevel);
            // Back is held while paused until the character is dead, then released.
            runner.Press(() => m_pad, VirtualPad.Start)
                  .Then(GameRunner.Frames(2), () => m_pad.Button(VirtualPad.Back, true))
                  .Then(() => Starter.Player.Dead, () => m_pad.Button(VirtualPad.Back, false))
                  .Then(() => GameRunner.IsCurrent("ChooseLoadOrHighscore"));
            runner.Press(() => m_pad, VirtualPad.B);
            ToMenu(runner);
        }

        /// <summary>
        /// Waits for the campaign menu and a few frames, so that it has read the storage and built its entries.
        /// </summary>
        private static GameRunner ToMenu(GameRunner runner, Action action = null)
        {
            // The five frames give the menu time to read storage before its entries are taken.
            return runner.Then(() => GameRunner.IsCurrent("SinglePlayerCampaignMenu")).Then(GameRunner.Frames(5), action);
        }

        [Fact]
        public void NewEpisodeGoesLevelToLevelWithoutSavingUntilTheTrialStopsIt()
        {
            using (GameRunner runner = new GameRunner())
            {
                // Whether this file exists shows whether the game has saved.
                string save = Path.Combine(runner.StorageRoot, "Br00t4l Qwest", "SinglePlayerSave.txt");
                List<string> steps = new List<string>();
                ToCampaignMenu(runner);
                runner.Press(() => m_pad, VirtualPad.A);
                // Each of the four levels ends on either the load screen or the trial pop-up, and
                // the level, the save file's existence and the pop-up text are recorded then.
                for (int level = 0; level < 4; level++)
                {
                    FinishLevel(runner);
                    runner.Press(() => m_pad, VirtualPad.A)
                          .Then(() => GameRunner.IsCurrent("Load") || PopUp.StartsWith("To continue"), () => steps.Add(Starter.CurrentLevel + ":" + File.Exists(save) + ":" + PopUp));
                }
                bool stayed = false;
                // After the trial stop, 30 frames confirm the game stays on the starter screen.
                runner.Then(GameRunner.Frames(30), () => stayed = GameRunner.IsCurrent("SinglePlayerCampaignStarter"));
                runner.Press(() => m_pad, VirtualPad.Y).Then(GameRunner.Frames(1), () => steps.Add(PopUp));
                runner.Press(() => m_pad, VirtualPad.X);
                ToMenu(runner, () => steps.Add(string.Join(",", MenuIds()) + ":" + File.Exists(save)));
                Assert.Equal(0, runner.Run(240));

                // In trial each finished level goes on to the next without saving (a pop-up says so); the trial stops after the fourth level, buys nothing, and X leaves without saving.
                Assert.Equal(new List<string>
                {
                    "1:False:You can't save in trial mode\nContinuing to the next level",
                    "2:False:You can't save in trial mode\nContinuing to the next level",
                    "3:False:You can't save in trial mode\nContinuing to the next level",
                    "4:False:To continue you must buy the full version.",
                    "You are not signed in to Xbox LIVE on this controller",
                    "NEW1,BACK:False"
                }, steps);
                Assert.True(stayed);
                Assert.True(Guide.IsTrialMode);
            }
        }

        [Fact]
        public void SavedGameLoadsBackAndATamperedSaveIsRefused()
        {
            using (GameRunner runner = new GameRunner())
            {
                string save = Path.Combine(runner.StorageRoot, "Br00t4l Qwest", "SinglePlayerSave.txt");
                string loaded = null;
                bool refused = false;
                List<string> menu = null;
                ToCampaignMenu(runner);
                // Set inside the run so that the trial path is used up to the menu. The finally
                // resets it because Guide is shared static state, and the other test asserts trial
                // mode.
                runner.Then(() => true, () => Guide.SimulatePurchase = true);
                // These presses choose the class and skin that the loaded level must bring back as
                // "Tank:Brain".
                runner.Press(() => m_pad, VirtualPad.LeftShoulder);
                runner.Press(() => m_pad, VirtualPad.RightShoulder);
                runner.Press(() => m_pad, VirtualPad.A);
                FinishLevel(runner);
                runner.Press(() => m_pad, VirtualPad.A);
                DieAndExit(runner);
                runner.Press(() => m_pad, VirtualPad.DPadDown);
                runner.Press(() => m_pad, VirtualPad.A)
                      .Then(InLevel, () => loaded = ((InGame)Manager.Screen.Get("InGame")).Level + ":" + Starter.Player.Type + ":" + Starter.Player.Skin);
                DieAndExit(runner);
                runner.Then(GameRunner.Frames(1), () =>
                {
                    string[] lines = File.ReadAllLines(save);
                    // Changing the second line makes the file's checksum no longer match, so the
                    // load must delete it.
                    lines[1] = "7";
                    File.WriteAllLines(save, lines);
                });
                runner.Press(() => m_pad, VirtualPad.DPadDown);
                // This waits for the save to be deleted, then 30 more frames for the storage
                // window to show its read error.
                runner.Press(() => m_pad, VirtualPad.A)
                      .Then(() => !File.Exists(save))
                      .Then(GameRunner.Frames(30), () => refused = GameRunner.IsCurrent("SinglePlayerCampaignStarter") && ((Select)Manager.Screen.Get("StorageSelect")).GUIRoot.Childs["Background"].Childs["Status"].Text.Replace("\n", "").Trim() == "There was an error reading storage, please try again.");
                // B leaves the storage window. With the save gone, the menu offers only a new game
                // and back.
                runner.Press(() => m_pad, VirtualPad.B);
                ToMenu(runner, () => menu = MenuIds());
                try
                {
                    Assert.Equal(0, runner.Run(240));
                }
                finally
                {
                    Guide.SimulatePurchase = false;
                }

                // The bought game saves on A; the saved level, class and skin come back from the file; a file whose checksum does not match is deleted, not loaded.
                Assert.Equal("1:Tank:Brain", loaded);
                Assert.True(refused);
                Assert.Equal(new List<string> { "NEW1", "BACK" }, menu);
            }
        }
    }
}
