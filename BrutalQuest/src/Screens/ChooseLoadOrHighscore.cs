/*
 * The screen shown after a single-player campaign loss, read by the first local player's pad. A
 * restarts or loads through SinglePlayerCampaignStarter, B exits through it, and X opens GameOver
 * with the run's data. InGame fills GameMode, Episode, Level, Time and SinglePlayer before
 * switching here. Level drives both the button art in Activate and the choice made in Load: at
 * level 0 the episode starts fresh instead of loading.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using BrutalQuest.Objects;
using XNaN;
using XNaN.GUIs;
using XNaN.Objects;
using XNaN.Graphics;
using XNaN.Screens;
using XNaN.Screens.Net;

namespace BrutalQuest.Screens
{
    public class ChooseLoadOrHighscore : XNaN.Screens.Net.InGame
    {
        /// <summary>
        /// These values come from InGame and are copied into GameOver when the highscore is chosen.
        /// Level also chooses the button art and how Load behaves.
        /// </summary>
        public GameMode GameMode;
        public int Episode;
        public int Level;
        public float Time;

        /// <summary>
        /// This is kept as a field so that Activate can swap its texture each time the screen
        /// opens.
        /// </summary>
        private GraphicalUIElement m_buttons;

        public bool SinglePlayer = true;

        public override void LoadContent()
        {
            base.LoadContent();

            GraphicalUIElement header = new GraphicalUIElement(
                Manager.Content.Game.Load<Texture2D>("Graphic/GUI/HeaderChoose"));
                
            header.Position = new Vector2(0.0f, 0.0f);
            header.Size = new Vector2(0.0f, 0.4555555f);
            header.OriginType = SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Header", header);

            m_buttons = new GraphicalUIElement(
                Manager.Content.Game.Load<Texture2D>("Graphic/GUI/ButtonMapChoose"));
                
            m_buttons.Position = new Vector2(0.5f, 0.5f);
            m_buttons.Size = new Vector2(0.0f, 0.154166657f);
            m_buttons.OriginType = SpriteOriginType.Middle;
            GUIRoot.Childs.Add("Buttons", m_buttons);
        }

        public override void Activate()
        {
            base.Activate();

            ((Game1)Manager.Game).ChangeMusic("MusicDie");

            // At level 0 a different button picture is used, matching Load, which restarts the
            // episode in that case instead of loading.
            if (Level == 0)
                m_buttons.Texture = Manager.Content.Game.Load<Texture2D>(
                    "Graphic/GUI/ButtonMapChooseSuck");
            else 
                m_buttons.Texture = Manager.Content.Game.Load<Texture2D>(
                    "Graphic/GUI/ButtonMapChoose");
        }

        public override void Update(float deltaTime)
        {
            // The session is updated first, so the check below sees the current session state.
            Manager.Session.Update();

            // With no session or no local gamer left, the screen leaves through the exit path and
            // returns before the button checks that read Players[0].
            if (!Manager.Session.HasActiveSession || Manager.Session.NetworkSession.LocalGamers.Count == 0)
            {
                Exit(false);
                return;
            }

            // Checks if a button was pressed
            if (Manager.Input.IsGamePadButtonPressed(
                (int)((LocalNetworkGamer)Players[0].Gamer).SignedInGamer.PlayerIndex, Buttons.A))
            {
                Load();
            }
            else if (Manager.Input.IsGamePadButtonPressed(
                (int)((LocalNetworkGamer)Players[0].Gamer).SignedInGamer.PlayerIndex, Buttons.B))
            {
                Exit(false);
            }
            else if (Manager.Input.IsGamePadButtonPressed(
                (int)((LocalNetworkGamer)Players[0].Gamer).SignedInGamer.PlayerIndex, Buttons.X))
            {
                Exit(true);
            }

            Manager.Sound.Update();
            base.Update(deltaTime);
        }

        private void Load()
        {
            // At level 0 the episode is restarted from its first level and the player statistics
            // are reset. At any other level LoadNow is set instead and the statistics are left
            // alone.
            if (Level == 0)
            {
                SinglePlayerCampaignStarter starter =
                    (SinglePlayerCampaignStarter)Manager.Screen.Change("SinglePlayerCampaignStarter");

                starter.Choosing = false;
                starter.ClearScene = true;
                starter.CurrentLevel = 0;
                starter.Episode = Episode;
                starter.LoadNow = false;
                starter.SaveNow = false;

                // ResetStatistics runs after Change, on the Player that the starter screen holds.
                starter.Player.ResetStatistics();
            }
            else
            {
                SinglePlayerCampaignStarter starter =
                    (SinglePlayerCampaignStarter)Manager.Screen.Change("SinglePlayerCampaignStarter");

                starter.Choosing = false;
                starter.CurrentLevel = 0;
                starter.LoadNow = true;
                starter.SaveNow = false;
                starter.ClearScene = true;
            }

            ((Game1)Manager.Game).StopMusic();
        }

        /// <summary>
        /// When highscore is true, the run data goes to GameOver. When it is false, the campaign
        /// starter is told to exit, with ExitNow set and saving and loading turned off.
        /// </summary>
        private void Exit(bool highscore)
        {
            if (highscore)
            {
                GameOver gameOver = (GameOver)Manager.Screen.Change("GameOver");
                gameOver.Players = Players;
                gameOver.SinglePlayer = this.SinglePlayer;
                gameOver.GameMode = GameMode;
                gameOver.Episode = Episode;
                gameOver.Level = Level;
                gameOver.Time = Time;
            }
            else
            {
                SinglePlayerCampaignStarter starter =
                    (SinglePlayerCampaignStarter)Manager.Screen.Change("SinglePlayerCampaignStarter");

                starter.Choosing = false;
                starter.CurrentLevel = 0;
                starter.LoadNow = false;
                starter.SaveNow = false;
                starter.ExitNow = true;
                starter.ClearScene = true;
            }
        }
    }
}
