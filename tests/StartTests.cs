/*
 * Boots the game under GameRunner and checks, with one virtual pad, that the loading screen, then
 * the trial screen after pressing A, lead to the main menu.
 */
using Xunit;

namespace BrutalQuest.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameLoadsThenTheTrialScreenLeadsToTheMainMenu()
        {
            using (GameRunner runner = new GameRunner())
            {
                // The pad starts null because it is created in the first step's action, on the
                // game's thread; later steps capture the variable.
                VirtualPad pad = null;
                runner.Then(() => GameRunner.IsCurrent("LoadGame"), () => pad = new VirtualPad())
                      .Then(() => GameRunner.IsCurrent("Trial"), () => pad.Button(VirtualPad.A, true))
                      .Then(() => GameRunner.IsCurrent("MainMenu"));
                Assert.Equal(0, runner.Run());
            }
        }
    }
}
