using System;
using XNaN;
using Xunit;

namespace BrutalQuest.Tests
{
    public class SoundTests
    {
        private static Func<bool> Seconds(double seconds)
        {
            DateTime end = DateTime.MinValue;
            return () =>
            {
                if (end == DateTime.MinValue)
                {
                    end = DateTime.Now.AddSeconds(seconds);
                }
                return DateTime.Now > end;
            };
        }

        [Fact]
        public void EveryMusicChangeAndMenuCuePlaysFromTheLoadedBanks()
        {
            using (GameRunner runner = new GameRunner())
            {
                runner.Then(() => GameRunner.IsCurrent("Trial"));
                foreach (string music in new[] { "MusicIntermission", "MusicBoss", "MusicDie", "MusicMenu" })
                {
                    runner.Then(Seconds(1.2), () => runner.Game.ChangeMusic(music));
                }
                runner.Then(Seconds(1.2), () =>
                {
                    Manager.Sound.GetCue("Main", "MenuChange").Play();
                    Manager.Sound.GetCue("Main", "MenuSelect").Play();
                });
                Assert.Equal(0, runner.Run());
            }
        }
    }
}
