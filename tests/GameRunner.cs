using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using XNaN;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrutalQuest.Tests
{
    /// <summary>
    /// Runs the real Game1 with Game.Run, as Program.Main does, and drives it by steps:
    /// each step waits for its condition, then does its action. The game exits when all steps are done or time runs out.
    /// </summary>
    public sealed class GameRunner : IDisposable
    {
        private readonly Queue<KeyValuePair<Func<bool>, Action>> m_steps = new Queue<KeyValuePair<Func<bool>, Action>>();
        private DateTime m_end;

        public Game1 Game { get; private set; }

        public string StorageRoot { get; private set; }

        public GameRunner()
        {
            // Each runner gets its own folder under the temp path, so saves from one test never
            // show up in another.
            StorageRoot = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BrutalQuestTests" + Guid.NewGuid().ToString("N"));
            // Set before Game1 is made, so the game is already running against this test's folder
            // from its first frame.
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", StorageRoot);
            VirtualPad.Reset();
            Game = new Game1();
            Game.Components.Add(new Driver(this));
        }

        /// <summary>
        /// Adds a step: wait until the condition holds, then do the action.
        /// </summary>
        public GameRunner Then(Func<bool> until, Action action = null)
        {
            m_steps.Enqueue(new KeyValuePair<Func<bool>, Action>(until, action));
            return this;
        }

        /// <summary>
        /// Runs the game until every step is done; returns the number of steps left when time ran out.
        /// </summary>
        public int Run(double maxSeconds = 120)
        {
            m_end = DateTime.Now.AddSeconds(maxSeconds);
            Game.Run();
            return m_steps.Count;
        }

        /// <summary>
        /// Whether the screen registered under id is the current screen.
        /// </summary>
        public static bool IsCurrent(string id)
        {
            try
            {
                // A screen id that isn't registered, or no current screen at all, counts as not
                // current.
                return Manager.GUI.Elements.ContainsKey("CurrentScreen") && Manager.GUI.Elements["CurrentScreen"] == Manager.Screen.Get(id).GUIRoot;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// A condition that holds after the given number of frames.
        /// </summary>
        public static Func<bool> Frames(int count)
        {
            int frame = 0;
            // The counter is never reset, so a Frames condition belongs to one step only. It holds
            // on the (count + 1)th check. For example, Frames(2) is false twice and then true.
            return () => ++frame > count;
        }

        /// <summary>
        /// Adds steps that press a pad button and let it go, a few frames apart.
        /// </summary>
        public GameRunner Press(Func<VirtualPad> pad, int button)
        {
            // The button stays down for a few frames and stays up for a few frames after, so the
            // press and the release land in different updates.
            return Then(Frames(2), () => pad().Button(button, true)).Then(Frames(2), () => pad().Button(button, false));
        }

        /// <summary>
        /// The game is not disposed: MonoGame cannot dispose one game's GL context and sound system and start another in the same process.
        /// </summary>
        public void Dispose()
        {
        }

        private class Driver : GameComponent
        {
            private readonly GameRunner m_runner;

            public Driver(GameRunner runner)
                : base(runner.Game)
            {
                m_runner = runner;
            }

            public override void Update(GameTime gameTime)
            {
                // Only the front step's condition is checked. A finished step lets the next one be
                // tried in the same frame, so several steps can end in one update.
                while (m_runner.m_steps.Count > 0 && m_runner.m_steps.Peek().Key())
                {
                    Action action = m_runner.m_steps.Dequeue().Value;
                    if (action != null)
                    {
                        action();
                    }
                }
                // The game also exits when time runs out; Run then reports how many steps were
                // left.
                if (m_runner.m_steps.Count == 0 || DateTime.Now > m_runner.m_end)
                {
                    Game.Exit();
                }
            }
        }
    }
}
