/*
 * A screen that lists found network sessions and joins the one a player picks. Each joined gamer's
 * gamepad moves and selects in a single list whose item ids are either command words, a
 * placeholder "A", or a session's index in AvailableSessions. Update fills the list once a search
 * has finished, moves to the game lobby when a joined session exists, and shows a popup on a join
 * error. JoinedGamers must be set before Update, which enumerates it and passes it to each search.
 */
using System.Net.Sockets;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace XNaN.Screens.Net
{
    using XNaN.GUIs;

    public class JoinLobby : Screen
    {
        private ButtonMenuElement m_mainMenu;

        /// <summary>
        /// Copied into the list in LoadContent, so later changes do not reach it.
        /// </summary>
        public Color ListSelectedColor = Color.White;
        public Color ListUnselectedColor = Color.Gray;
        private ListElement m_sessionList;

        /// <summary>
        /// m_findingDone marks that the current search results were listed and m_showing that real
        /// sessions are shown; Refresh clears both, and they stop Update from refilling the list
        /// every frame.
        /// </summary>
        private bool m_findingDone;
        private bool m_showing;
        List<SignedInGamer> m_joinedGamers;
        
        public List<SignedInGamer> JoinedGamers
        {
            set
            {
                m_joinedGamers = value;
            }
            get
            {
                return m_joinedGamers;
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            m_sessionList = new ListElement(new Vector2(0.6f, .12f), 20, Manager.Graphic.Font);
            m_sessionList.SelectedColor = ListSelectedColor;
            m_sessionList.UnselectedColor = ListUnselectedColor;

            // These ids are dispatched by MenuSelect; FillList adds the same two items after the
            // sessions.
            m_sessionList.Add(" - Refresh list", "REFRESH");
            m_sessionList.Add(" - Back", "BACK");
            m_sessionList.UpdateList();
            GUIRoot.Childs.Add("SessionList", m_sessionList);
        }

        public override void Activate()
        {
            base.Activate();
        }

        public override void Update(float deltaTime)
        {
            if (!Manager.Session.IsFinding && !Manager.Session.IsJoining)
            {
                // Every joined gamer drives the same list, so two pads pressing down in one frame
                // move the selection twice.
                foreach (var g in m_joinedGamers)
                {
                    int i = (int)g.PlayerIndex;
                    if (Manager.Input.IsGamePadButtonPressed(i, Buttons.DPadUp) || Manager.Input.IsGamePadButtonPressed(i, Buttons.LeftThumbstickUp)) { m_sessionList.MoveUp(); }
                    if (Manager.Input.IsGamePadButtonPressed(i, Buttons.DPadDown) || Manager.Input.IsGamePadButtonPressed(i, Buttons.LeftThumbstickDown)) { m_sessionList.MoveDown(); }
                    if (Manager.Input.IsGamePadButtonPressed(i, Buttons.A)) { MenuSelect(); }
                }
            }
            // The list is filled only once per search, after it finishes with non-null results.
            if (!Manager.Session.IsFinding && !m_showing && !m_findingDone && Manager.Session.AvailableSessions != null) 
            {
                FillList();
            }
            // NextScreen receives the screen returned by the change; the base version does
            // nothing.
            if (!Manager.Session.IsJoining && Manager.Session.NetworkSession != null)
            {
                NextScreen(Manager.Screen.Change("GameLobby"));
            }
            else if (!Manager.Session.IsJoining && Manager.Session.HasJoinError)
            {
                Manager.Screen.PopUp("Could not join", 2);
                // Rebuilds the list from the last search results after the popup.
                FillList();
            }
            base.Update(deltaTime);
        }

        private void MenuSelect()
        {
            // "A" marks status rows and does nothing; any other id is taken as a session index.
            switch (m_sessionList.GetSelectedId())
            {
                case "A":
                    break;
                case "REFRESH":
                    Refresh();
                    break;
                case "BACK":
                    Manager.Screen.Change("LocalLobby");
                    break;
                default:
                    Connect();
                    break;
            }
        }

        private void Connect()
        {
            if (Manager.Session.AvailableSessions != null && Manager.Session.AvailableSessions.Count > 0)
            {
                m_showing = false;
                // The selected id is the index string FillList gave the session, so it parses back
                // to its position in AvailableSessions.
                Manager.Session.StartJoin(int.Parse(m_sessionList.GetSelectedId()));
                m_sessionList.Clear();
                m_sessionList.Add("Joining session...", "A");
                m_sessionList.UpdateList();
            }
        }

        private void Refresh()
        {
            // Ignored while a search is already running.
            if (!Manager.Session.IsFinding)
            {
                m_sessionList.Clear();
                m_sessionList.Add("Refreshing list", "A");
                m_sessionList.UpdateList();
                m_showing = false;
                m_findingDone = false;
                Manager.Session.StartFindSessions(m_joinedGamers);
            }
        }

        private void FillList()
        {
            m_sessionList.Clear();
            for (int i = 0; i < Manager.Session.AvailableSessions.Count; i++)
            {
                var session = Manager.Session.AvailableSessions[i];
                // A session with 2 gamers and 2 open public slots shows the host tag, two spaces
                // and "2/4".
                m_sessionList.Add(session.HostGamertag + "  " + session.CurrentGamerCount + "/" + (session.CurrentGamerCount + session.OpenPublicGamerSlots), i.ToString());
            }
            m_sessionList.UpdateList();
            m_findingDone = true;
            // With no sessions the list shows a status row; m_showing stays false, but
            // m_findingDone keeps Update from refilling it.
            if (Manager.Session.AvailableSessions.Count > 0)
            {
                m_showing = true;
            }
            else
            {
                m_sessionList.Clear();
                m_sessionList.Add("No sessions found", "A");
            }
            m_sessionList.Add(" - Refresh list", "REFRESH");
            m_sessionList.Add(" - Back", "BACK");
            m_sessionList.UpdateList();
        }

        /// <summary>
        /// Hook for subclasses to act on the game lobby screen.
        /// </summary>
        protected virtual void NextScreen(Screen screen)
        { }
    }
}
