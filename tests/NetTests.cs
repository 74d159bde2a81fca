using System;
using System.Collections.Generic;
using System.Linq;
using BrutalQuest.Screens;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using XNaN;
using XNaN.GUIs;
using XNaN.Screens.Net;
using Xunit;

namespace BrutalQuest.Tests
{
    public class NetTests
    {
        private VirtualPad m_pad1, m_pad2;

        /// <summary>
        /// Attaches two pads (players one and two) and signs both profiles in through the stand-in.
        /// </summary>
        private GameRunner Start(GameRunner runner)
        {
            // Two profiles are signed in at LoadGame so that both pads have one in the lobbies. A
            // is held on Trial and released at MainMenu, so it does not carry into the menu.
            return runner.Then(() => GameRunner.IsCurrent("LoadGame"), () => { m_pad1 = new VirtualPad(); m_pad2 = new VirtualPad(); Guide.ShowSignIn(2, false); })
                         .Then(() => GameRunner.IsCurrent("Trial"), () => m_pad1.Button(VirtualPad.A, true))
                         .Then(() => GameRunner.IsCurrent("MainMenu"), () => m_pad1.Button(VirtualPad.A, false));
        }

        /// <summary>
        /// Holds a button for two frames, then waits two frames.
        /// </summary>
        private static GameRunner Press(GameRunner runner, Func<bool> until, Func<VirtualPad> pad, int button)
        {
            // The release and the two-frame gap mean the next Press starts from a released button,
            // so each press is a separate edge.
            return runner.Then(until, () => pad().Button(button, true)).Then(GameRunner.Frames(2), () => pad().Button(button, false)).Then(GameRunner.Frames(2));
        }

        private static UIElement PlayerBox(int index)
        {
            // The index is zero-based: box 0 shows the first player.
            return Manager.Screen.Get("GameLobby").GUIRoot.Childs["PlayerListBackground"].Childs["Player" + index];
        }

        /// <summary>
        /// The host of a System Link session sees both local players in the lobby; when both are ready, "Start the game" leads to Load.
        /// </summary>
        [Fact]
        public void HostStartsASystemLinkGameFromTheLobby()
        {
            using (GameRunner runner = new GameRunner())
            {
                Start(runner).Then(GameRunner.Frames(2), () =>
                {
                    Manager.Session.Type = NetworkSessionType.SystemLink;
                    // Only players one and two are taken, matching the two pads attached in Start.
                    Manager.Session.Create(Gamer.SignedInGamers.Where(g => (int)g.PlayerIndex < 2).ToList());
                    ((CoOpGameLobby)Manager.Screen.Change("GameLobby")).OfflineGuests = new List<int>();
                });
                // Waits until the second player's box is shown before either pad presses X.
                Press(runner, () => PlayerBox(1).Visible, () => m_pad1, VirtualPad.X);
                Press(runner, () => true, () => m_pad2, VirtualPad.X);
                // A is pressed only once the session reports every gamer ready.
                Press(runner, () => Manager.Session.NetworkSession.IsEveryoneReady, () => m_pad1, VirtualPad.A);
                runner.Then(() => GameRunner.IsCurrent("Load"));
                Assert.Equal(0, runner.Run());
                Assert.Equal(new[] { "Player1", "Player2" }, new[] { PlayerBox(0).Childs["GamerTag"].Text, PlayerBox(1).Childs["GamerTag"].Text });
                // Reaching Load must also have moved the session into Playing.
                Assert.Equal(NetworkSessionState.Playing, Manager.Session.NetworkSession.SessionState);
            }
        }

        /// <summary>
        /// Co-op on one machine: both pads join in the local lobby and Continue makes a Local session; in its lobby,
        /// pad two's shoulders change player two's class and swap the two skins, as both players' boxes show.
        /// </summary>
        [Fact]
        public void SecondPadChangesClassAndSkinsInTheLocalLobby()
        {
            using (GameRunner runner = new GameRunner())
            {
                // From the main menu, DPadDown and two presses of A reach LocalLobby.
                Press(Start(runner), GameRunner.Frames(2), () => m_pad1, VirtualPad.DPadDown);
                Press(runner, () => true, () => m_pad1, VirtualPad.A);
                Press(runner, () => true, () => m_pad1, VirtualPad.A);
                // Both pads press X in LocalLobby, then pad one's A continues to the GameLobby.
                Press(runner, () => GameRunner.IsCurrent("LocalLobby"), () => m_pad1, VirtualPad.X);
                Press(runner, () => true, () => m_pad2, VirtualPad.X);
                Press(runner, () => true, () => m_pad1, VirtualPad.A);
                // The shoulders wait for the GameLobby and player two's box, so no press is lost
                // before the box is shown.
                Press(runner, () => GameRunner.IsCurrent("GameLobby") && PlayerBox(1).Visible, () => m_pad2, VirtualPad.RightShoulder);
                Press(runner, () => true, () => m_pad2, VirtualPad.LeftShoulder);
                Assert.Equal(0, runner.Run());
                Assert.Equal(NetworkSessionType.Local, Manager.Session.Type);
                // Player one keeps "Spider"; player two's class and both skins have changed.
                Assert.Equal(new[] { "Spider", "Tank" }, new[] { PlayerBox(0).Childs["ClassTypeText"].Text, PlayerBox(1).Childs["ClassTypeText"].Text });
                Assert.Equal(new[] { "Cerebral Enforcer", "Alien Gunslinger" }, new[] { PlayerBox(0).Childs["CharacterTypeText"].Text, PlayerBox(1).Childs["CharacterTypeText"].Text });
            }
        }

        /// <summary>
        /// Join: a refresh finds no session on this machine, the list says so, and Back returns to the lobby.
        /// </summary>
        [Fact]
        public void JoinFindsNoSessionAndGoesBack()
        {
            using (GameRunner runner = new GameRunner())
            {
                ListElement sessions = null;
                Start(runner).Then(GameRunner.Frames(2), () =>
                {
                    Manager.Session.Type = NetworkSessionType.SystemLink;
                    JoinLobby join = (JoinLobby)Manager.Screen.Change("JoinLobby");
                    // Only player one is in the join list.
                    join.JoinedGamers = new List<SignedInGamer> { Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One] };
                    sessions = (ListElement)join.GUIRoot.Childs["SessionList"];
                });
                Press(runner, () => true, () => m_pad1, VirtualPad.A);
                // The refresh has finished once "A" is selected and no sessions are available. Two
                // steps down then reach "BACK".
                Press(runner, () => sessions.GetSelectedId() == "A" && Manager.Session.AvailableSessions.Count == 0, () => m_pad1, VirtualPad.DPadDown);
                Press(runner, () => true, () => m_pad1, VirtualPad.DPadDown);
                Press(runner, () => sessions.GetSelectedId() == "BACK", () => m_pad1, VirtualPad.A);
                runner.Then(() => GameRunner.IsCurrent("LocalLobby"));
                Assert.Equal(0, runner.Run());
                // With no sessions, the first list item carries the message.
                Assert.Equal("No sessions found", sessions.Childs["Item0"].Text);
            }
        }
    }
}
