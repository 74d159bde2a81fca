/*
 * Once the trial screen is current, changes the music four times and plays two menu cues about 1.2
 * seconds apart, then builds a scene with two listeners and one emitter. That scene checks the
 * averaged listener position and each listener's cue distance. Seconds gives step conditions whose
 * timers start on first evaluation, so the waits follow one another instead of all running from
 * when the steps are built.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using XNaN;
using XNaN.Objects.Sound;
using XNaN.Scenes;
using Xunit;

namespace BrutalQuest.Tests
{
    public class SoundTests
    {
        private static Func<bool> Seconds(double seconds)
        {
            // MinValue means "not started"; each Seconds call has its own end captured by its
            // lambda.
            DateTime end = DateTime.MinValue;
            return () =>
            {
                if (end == DateTime.MinValue)
                {
                    end = DateTime.Now.AddSeconds(seconds);
                }
                // The condition turns true only after the deadline has strictly passed.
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
                    // Each foreach iteration has its own music variable, so every lambda plays its
                    // own track name.
                    runner.Then(Seconds(1.2), () => runner.Game.ChangeMusic(music));
                }
                runner.Then(Seconds(1.2), () =>
                {
                    Manager.Sound.GetCue("Main", "MenuChange").Play();
                    Manager.Sound.GetCue("Main", "MenuSelect").Play();
                });
                runner.Then(() => true, () =>
                {
                    // Two listeners in a scene: their average stands between them on the ground plane, as each listener does.
                    Scene scene = new Scene();
                    // The scene is registered and made active so that the update below reaches its
                    // listeners and emitter.
                    Manager.Scene.LoadedScenes.Add(scene.Name, scene);
                    Manager.Scene.SetActiveScene(scene.Name);
                    SoundListener[] listeners = { new SoundListener { Position = new Vector2(0, 1) }, new SoundListener { Position = new Vector2(0, 3) } };
                    scene.Root.AddChild(listeners[0]);
                    scene.Root.AddChild(listeners[1]);
                    SoundEmitter emitter = new SoundEmitter("Main", "Explosion", true) { Position = new Vector2(0, 10), AutoDistance = false };
                    scene.Root.AddChild(emitter);
                    Manager.Scene.Update(Manager.GameTime);
                    // The listeners' 2D Y values 1 and 3 average to 2, which shows up as the Z
                    // component of the averaged position.
                    Assert.Equal(new Vector3(0, 0.5f, 2), Manager.Sound.GetAverageListener().Position);

                    // Played without the engine's distance variable, each listener's cue keeps the distance that its 3D position gives.
                    emitter.Play(false, false);
                    // PlayingCues is non-public and read by reflection; one cue per listener is
                    // expected.
                    List<Cue> cues = (List<Cue>)typeof(SoundEmitter).GetProperty("PlayingCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(emitter);
                    Assert.Equal(2, cues.Count);
                    for (int i = 0; i < 2; i++)
                    {
                        // Compared to three decimal places against the 3D listener and emitter
                        // positions rather than the 2D ones.
                        Assert.Equal((listeners[i].Listener.Position - emitter.Emitter.Position).Length(), cues[i].GetVariable("Distance"), 3);
                    }
                });
                Assert.Equal(0, runner.Run());
            }
        }
    }
}
