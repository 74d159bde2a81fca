/*
 * Presses a virtual pad through the trial screen's buy refusal and then pages the how-to-play
 * screen back and forth until it returns to the main menu. Each press step records Page() one
 * frame later into a list, which is compared at the end with the expected page order. Page() names
 * the background texture while how-to-play is current and otherwise names the screen, so leaving
 * too early or too late shows up in the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.GUIs;
using Xunit;

namespace BrutalQuest.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Null until the first step runs, which is why each press reads it through a lambda rather
        /// than taking the pad when the steps are built.
        /// </summary>
        private VirtualPad m_pad;

        /// <summary>
        /// The current how-to-play page, or the current screen once it has left.
        /// </summary>
        private static string Page()
        {
            Texture2D page = Manager.Screen.Get("HowToPlay").Background;
            // "?" stands for any other screen and can never match the expected list.
            return GameRunner.IsCurrent("HowToPlay") ? page.Name : GameRunner.IsCurrent("MainMenu") ? "MainMenu" : "?";
        }

        [Fact]
        public void TrialRefusesThePurchaseThenHowToPlayPagesThroughNinePagesToTheMenu()
        {
            using (GameRunner runner = new GameRunner())
            {
                UIElement popup = null;
                bool stayedInTrial = false;
                List<string> pages = new List<string>();
                VirtualPad second = null;
                runner.Then(() => GameRunner.IsCurrent("LoadGame"), () =>
                      {
                          m_pad = new VirtualPad();
                          second = new VirtualPad();
                      })
                      .Then(() => GameRunner.IsCurrent("Trial"));
                runner.Press(() => m_pad, VirtualPad.X)
                      .Then(GameRunner.Frames(1), () => { popup = Manager.GUI.Elements["XNaN PopUp"]; stayedInTrial = GameRunner.IsCurrent("Trial") && popup.Visible; });
                runner.Press(() => m_pad, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("MainMenu"));
                // Two steps down from the first menu entry, then A, must reach HowToPlay, as the
                // condition after the next press requires.
                runner.Press(() => m_pad, VirtualPad.DPadDown);
                runner.Press(() => m_pad, VirtualPad.DPadDown);
                runner.Press(() => m_pad, VirtualPad.A)
                      .Then(() => GameRunner.IsCurrent("HowToPlay"), () => pages.Add(Page()));
                // A goes forward a page and B back, giving pages 1, 2 and then 1 again.
                runner.Press(() => m_pad, VirtualPad.A).Then(GameRunner.Frames(1), () => pages.Add(Page()));
                runner.Press(() => m_pad, VirtualPad.B).Then(GameRunner.Frames(1), () => pages.Add(Page()));
                // From page 1, eight presses show pages 2 to 9; the ninth leaves page 9 for the
                // main menu.
                for (int i = 0; i < 9; i++)
                {
                    runner.Press(() => m_pad, VirtualPad.A).Then(GameRunner.Frames(1), () => pages.Add(Page()));
                }
                // Back on the first page, two pads press B together: the menu, once.
                runner.Press(() => m_pad, VirtualPad.A).Then(() => GameRunner.IsCurrent("HowToPlay"))
                      .Then(GameRunner.Frames(2), () =>
                      {
                          m_pad.Button(VirtualPad.B, true);
                          second.Button(VirtualPad.B, true);
                      })
                      .Then(GameRunner.Frames(2), () =>
                      {
                          m_pad.Button(VirtualPad.B, false);
                          second.Button(VirtualPad.B, false);
                      })
                      .Then(() => GameRunner.IsCurrent("MainMenu"));
                Assert.Equal(0, runner.Run());

                Assert.True(stayedInTrial);
                Assert.True(Guide.IsTrialMode);
                // Trial.Buy refuses before the Marketplace: no profile on the pad, or a profile that may not buy.
                Assert.Equal(Gamer.SignedInGamers[PlayerIndex.One] == null ? "Gamepad not signed in" : "You are not signed in to Xbox LIVE on this controller", popup.Childs["Text"].Text.Trim());
                // The list becomes HowToPlay1, HowToPlay2, HowToPlay1, HowToPlay2 through
                // HowToPlay9, then MainMenu: twelve entries, one per recorded step.
                List<string> expected = new List<string> { "HowToPlay1", "HowToPlay2", "HowToPlay1" };
                for (int i = 2; i <= 9; i++)
                {
                    expected.Add("HowToPlay" + i);
                }
                expected.Add("MainMenu");
                // With no '/' in a name, LastIndexOf gives -1 and the whole name is kept.
                Assert.Equal(expected, pages.ConvertAll(page => page.Substring(page.LastIndexOf('/') + 1)));
            }
        }
    }
}
