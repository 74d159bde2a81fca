/*
 * Shows the results at the end of a game, then moves a highscore table through storage one stage
 * per Update call. Update first turns each player's statistics into the on-screen panels and a
 * combined score. For single-player Campaign runs it then deletes the save file and records the
 * next episode. It then loads the matching highscore file from a device picked in the
 * "StorageSelect" window, adds this run's entry, writes the table back with a checksum file and
 * fills the highscore panel. Boolean flags record which stages are done, and the help text marks a
 * stage that has already opened the storage window.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System.IO;

namespace BrutalQuest.Screens
{
    /// <summary>
    /// Update casts every entry of Players to Objects.BrutalPlayer, so this screen only works with
    /// players of that type.
    /// </summary>
    public class GameOver : XNaN.Screens.Net.InGame
    {
        /// <summary>
        /// SinglePlayer, GameMode, Episode, Level and Time describe the finished run and are read
        /// by Update; Activate does not reset them, so the caller's last values stand. SinglePlayer
        /// chooses between the SP and MP highscore files and decides whether the save-removal stage
        /// touches storage.
        /// </summary>
        public bool SinglePlayer = true;
        public GameMode GameMode;
        public int Episode;
        public int Level;
        /// <summary>
        /// Read as seconds: for modes other than Campaign, a value of 125.7 is stored in the
        /// highscore as 2:05.
        /// </summary>
        public float Time;

        /// <summary>
        /// Picks the music, makes the save-removal stage write the next episode number, and shows
        /// as * in a Campaign highscore entry. Activate clears it, so it has to be set after
        /// activation for Update to see it.
        /// </summary>
        public bool FinishedEpisode;

        /// <summary>
        /// Stage flags, tested in this order by Update's else-if chain, so each call runs at most
        /// one pending stage. A cancel in the save-removal or fetch stage also sets every later
        /// flag, which jumps straight to the main-menu stage.
        /// </summary>
        private bool m_calculated = false;
        private bool m_saveRemoved = false;
        private bool m_highscoreFetched = false;
        private bool m_highscoreAdded = false;
        private bool m_highscoreSaved = false;
        private bool m_highscorePresented = false;
        /// <summary>
        /// Exit also sets this when it is called before the scores are calculated, so the
        /// calculation stage can finish first and then exit.
        /// </summary>
        private bool m_exited = false;
        /// <summary>
        /// Sum of every player's score for this run; it is entered into the highscore as a single
        /// entry.
        /// </summary>
        private int m_totalScore;

        /// <summary>
        /// Created fresh for the current GameMode in the calculation stage, then loaded, extended,
        /// saved and listed by the later stages.
        /// </summary>
        private Objects.Highscore m_highscore;

        /// <summary>
        /// The storage selection screen, fetched in Activate. Each storage stage sets its Player,
        /// texts and opening options before opening it, then polls Done and Canceled on later
        /// calls.
        /// </summary>
        private XNaN.Screens.Storage.Select m_storageSelectWindow;

        /// <summary>
        /// Besides showing the current storage task, this acts as a stage marker: empty text means
        /// the current stage has not opened the storage window yet.
        /// </summary>
        private XNaN.GUIs.TextUIElement m_helpText;

        /// <summary>
        /// Builds the GUI once. Child names such as Player1ScoreBackground, Score, TotalScore,
        /// Names and Highlight are looked up by string in Activate and Update, so renaming one here
        /// must be matched there.
        /// </summary>
        public override void LoadContent()
        {
            Background = XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background");

            base.LoadContent();

            XNaN.GUIs.GraphicalUIElement header = new XNaN.GUIs.GraphicalUIElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/HeaderGameOver"));
            header.Position = new Vector2(0.1f);
            header.Size = new Vector2(0, 0.14166667f);
            header.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Header", header);

            m_helpText = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            m_helpText.OriginType = XNaN.Graphics.SpriteOriginType.BottomLeft;
            m_helpText.Position = new Vector2(.1f, .3f);
            m_helpText.Color = Color.White;
            GUIRoot.Childs.Add("HelpText", m_helpText);

            //Player 1
            XNaN.GUIs.GraphicalUIElement player1Background = new XNaN.GUIs.GraphicalUIElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/LobbyPlayerJoinBox"), new Vector2(.1F, 0.3f));
            player1Background.Size = new Vector2(0.2f, 0.6f);
            player1Background.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Player1ScoreBackground", player1Background);

            // Each player panel holds a gamer tag, a left column of labels (Score), a
            // right-aligned column of values (ScoreRight) and a total line. Update fills the two
            // columns line by line so their rows match.
            XNaN.GUIs.TextUIElement props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.01f, 0.01f);
            props.Size = new Vector2(1.5f, 1.5f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            player1Background.Childs.Add("GamerTag", props);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.01f, 0.10f);
            props.Size = new Vector2(0.8f, 0.8f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            player1Background.Childs.Add("Score", props);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.19f, 0.10f);
            props.Size = new Vector2(0.8f, 0.8f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopRight;
            player1Background.Childs.Add("ScoreRight", props);

            // The initial "Total: " text is replaced by Update with "Score: " and the formatted
            // value.
            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "Total: ");
            props.Position = new Vector2(0.19f, 0.59f);
            props.Size = new Vector2(1f, 1f);
            props.Color = Color.LightPink;
            props.OriginType = XNaN.Graphics.SpriteOriginType.BottomRight;
            player1Background.Childs.Add("TotalScore", props);

            //Player 2
            XNaN.GUIs.GraphicalUIElement player2Background = new XNaN.GUIs.GraphicalUIElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/LobbyPlayerJoinBox"), new Vector2(.35f, 0.3f));
            player2Background.Size = new Vector2(0.2f, 0.6f);
            player2Background.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Player2ScoreBackground", player2Background);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.01f, 0.01f);
            props.Size = new Vector2(1.5f, 1.5f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            player2Background.Childs.Add("GamerTag", props);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.01f, 0.10f);
            props.Size = new Vector2(0.8f, 0.8f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            player2Background.Childs.Add("Score", props);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.19f, 0.10f);
            props.Size = new Vector2(0.8f, 0.8f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopRight;
            player2Background.Childs.Add("ScoreRight", props);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "Total: ");
            props.Position = new Vector2(0.19f, 0.59f);
            props.Size = new Vector2(1f, 1f);
            props.Color = Color.LightPink;
            props.OriginType = XNaN.Graphics.SpriteOriginType.BottomRight;
            player2Background.Childs.Add("TotalScore", props);

            XNaN.GUIs.GraphicalUIElement highScoreBackground = new XNaN.GUIs.GraphicalUIElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/LobbyPlayerJoinBox"), new Vector2(.6f, 0.3f));
            highScoreBackground.Size = new Vector2(0.3f, 0.6f);
            highScoreBackground.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            GUIRoot.Childs.Add("Highscore", highScoreBackground);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "Highscore");
            props.Position = new Vector2(0.01f, 0.01f);
            props.Size = new Vector2(1.5f, 1.5f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            highScoreBackground.Childs.Add("Header", props);

            // A plain pixel tinted dark grey, hidden until the Add stage gets a position and moves
            // it behind the new entry.
            XNaN.GUIs.GraphicalUIElement highlight = new XNaN.GUIs.GraphicalUIElement(XNaN.Manager.Content.Engine.Load<Texture2D>("Graphic/Misc/Pixel"));
            highlight.Position = new Vector2(0.005f, 0.07f);
            highlight.Size = new Vector2(0.29f, 0.1f);
            highlight.Color = new Color(.1f, .1f, .1f);
            highlight.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            highScoreBackground.Childs.Add("Highlight", highlight);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.01f, 0.07f);
            props.Size = new Vector2(0.8f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopLeft;
            highScoreBackground.Childs.Add("Names", props);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.29f, 0.07f);
            props.Size = new Vector2(0.8f);
            props.Color = Color.White;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopRight;
            highScoreBackground.Childs.Add("LevelsOrTimes", props);

            props = new XNaN.GUIs.TextUIElement(XNaN.Manager.Graphic.Font, "");
            props.Position = new Vector2(0.29f, 0.07f);
            props.Size = new Vector2(0.8f);
            props.Color = Color.LightPink;
            props.OriginType = XNaN.Graphics.SpriteOriginType.TopRight;
            highScoreBackground.Childs.Add("Scores", props);

            XNaN.GUIs.GraphicalUIElement buttons = new XNaN.GUIs.GraphicalUIElement(XNaN.Manager.Content.Game.Load<Texture2D>("Graphic/GUI/ButtonMapGameOver"));
            buttons.Position = new Vector2(.9f, .29f);
            buttons.Size = new Vector2(0, 0.061111f);
            buttons.OriginType = XNaN.Graphics.SpriteOriginType.BottomRight;
            GUIRoot.Childs.Add("Buttons", buttons);
        }

        /// <summary>
        /// Resets the stage flags and the highscore panel, so a reused screen starts again from the
        /// calculation stage.
        /// </summary>
        public override void Activate()
        {
            base.Activate();

            m_calculated = false;
            m_saveRemoved = false;
            m_highscoreFetched = false;
            m_highscoreAdded = false;
            m_highscoreSaved = false;
            m_highscorePresented = false;
            m_exited = false;
            FinishedEpisode = false;

            // Clearing the columns and hiding the highlight keeps the previous game's table off
            // screen until the present stage fills it again.
            GUIRoot.Childs["Highscore"].Childs["Names"].Text = "";
            GUIRoot.Childs["Highscore"].Childs["LevelsOrTimes"].Text = "";
            GUIRoot.Childs["Highscore"].Childs["Scores"].Text = "";
            GUIRoot.Childs["Highscore"].Childs["Highlight"].Visible = false;

            // The storage window is a registered screen, so options set on it persist between
            // openings; every stage re-sets the ones it needs before opening it.
            m_storageSelectWindow = (XNaN.Screens.Storage.Select)XNaN.Manager.Screen.Get("StorageSelect");
            m_storageSelectWindow.OpenWithChoose = false;
            m_storageSelectWindow.OpenWithChooseIfNoneIsFound = true;

            // An empty help text makes the first storage stage open the window.
            m_helpText.Text = "";
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        /// <summary>
        /// Runs at most one stage per call through the else-if chain below. Stages that open the
        /// storage window return early and carry on in later calls once the window reports Done.
        /// </summary>
        public override void Update(float deltaTime)
        {
            XNaN.Manager.Sound.Update();

            // After the calculation stage, the screen ends if the network session is gone or
            // players are missing: single player needs at least one player and multiplayer at
            // least two.
            if (m_calculated)
            {
                if (!XNaN.Manager.Session.HasActiveSession ||
                    (SinglePlayer && Players.Count == 0) ||
                    (!SinglePlayer && Players.Count <= 1))
                {
                    // Closes whatever window is open, such as the storage window, before Exit
                    // picks the next screen.
                    XNaN.Manager.Screen.CloseWindow();
                    Exit();
                    base.Update(deltaTime);
                    return;
                }
            }

            #region Setup scores
            // Calculation stage: tears down the played level, then fills the player panels and
            // totals the score.
            if (!m_calculated)
            {
                // Clears the active scene, removes the loaded BrutalMap scene, disposes the
                // particle pool, resets the active camera to 0 and clears the session timer.
                XNaN.Manager.Scene.ClearActiveScene();
                XNaN.Manager.Scene.RemoveLoadedScene("BrutalMap");
                XNaN.Manager.Particle.DisposePool();
                XNaN.Manager.Camera.SetActiveCamera(0);
                XNaN.Manager.Session.ClearTimer();
                XNaN.Manager.RemoveNullObjectsAtEnd();

                // A new table for this GameMode; it stays empty unless the fetch stage loads a
                // file into it.
                m_highscore = new Objects.Highscore(GameMode);

                if (SinglePlayer || Players.Count == 1)
                {
                    GUIRoot.Childs["Player1ScoreBackground"].Visible = true;
                    GUIRoot.Childs["Player2ScoreBackground"].Visible = false;
                }
                else
                {
                    GUIRoot.Childs["Player1ScoreBackground"].Visible = true;
                    GUIRoot.Childs["Player2ScoreBackground"].Visible = true;
                }

                m_totalScore = 0;
                // Panel keys are built as Player1ScoreBackground and Player2ScoreBackground from
                // the loop index, matching the two panels built in LoadContent.
                for (int i = 0; i < Players.Count; i++)
                {
                    XNaN.GUIs.UIElement player = GUIRoot.Childs["Player" + (i + 1) + "ScoreBackground"];
                    // NewLevel is called on each player before TotalStatistics are read, and
                    // Dispose and ResetStatistics are called after. The totals are therefore read
                    // between those calls, and the reset clears them for the next game.
                    player.Childs["GamerTag"].Text = Players[i].Name;

                    ((Objects.BrutalPlayer)Players[i]).NewLevel();

                    player.Childs["Score"].Text = "";
                    player.Childs["ScoreRight"].Text = "";
                    
                    // Every label added to Score has its value added to ScoreRight with the same
                    // line ending, which keeps the two columns aligned row by row.
                    player.Childs["Score"].Text += "Kills:\r\n";
                    player.Childs["ScoreRight"].Text += ((Objects.BrutalPlayer)Players[i]).TotalStatistics.Kills + "\r\n";

                    player.Childs["Score"].Text += "Shots Fired:\r\n";
                    player.Childs["ScoreRight"].Text += ((Objects.BrutalPlayer)Players[i]).TotalStatistics.ShotsFired + "\r\n";

                    player.Childs["Score"].Text += "Shots Hit:\r\n";
                    player.Childs["ScoreRight"].Text += ((Objects.BrutalPlayer)Players[i]).TotalStatistics.ShotsHit + "\r\n";

                    // The hit ratio row appears only when shots were fired, which avoids a
                    // division by zero. For example, 30 hits from 45 shots shows 66.67%.
                    if (((Objects.BrutalPlayer)Players[i]).TotalStatistics.ShotsFired != 0)
                    {
                        player.Childs["Score"].Text += "Hit ratio:\r\n";
                        player.Childs["ScoreRight"].Text += Math.Round((double)((Objects.BrutalPlayer)Players[i]).TotalStatistics.ShotsHit / (double)((Objects.BrutalPlayer)Players[i]).TotalStatistics.ShotsFired * 100, 2).ToString() + "%\r\n";
                    }

                    player.Childs["Score"].Text += "Damage Delivered:\r\n";
                    player.Childs["ScoreRight"].Text += ((Objects.BrutalPlayer)Players[i]).TotalStatistics.DamageDelivered + "\r\n";

                    player.Childs["Score"].Text += "Health Lost:\r\n";
                    player.Childs["ScoreRight"].Text += ((Objects.BrutalPlayer)Players[i]).TotalStatistics.HealthLost + "\r\n";

                    player.Childs["Score"].Text += "Health Gained:\r\n";
                    player.Childs["ScoreRight"].Text += ((Objects.BrutalPlayer)Players[i]).TotalStatistics.HealthGained + "\r\n";

                    // The score is damage times kills times hit ratio, rounded to the nearest int
                    // by Convert.ToInt32. For example, 500 damage, 10 kills and 30 hits from 60
                    // shots give 500 * 10 * 0.5 = 2500. With no shots fired, the ratio is replaced
                    // by 0.6, so the same damage and kills give 3000.
                    int playerScore = 0;
                    if (((Objects.BrutalPlayer)Players[i]).TotalStatistics.ShotsFired != 0)
                    {
                        playerScore = Convert.ToInt32((float)((Objects.BrutalPlayer)Players[i]).TotalStatistics.DamageDelivered *
                                                            (float)((Objects.BrutalPlayer)Players[i]).TotalStatistics.Kills *
                                                            (((float)((Objects.BrutalPlayer)Players[i]).TotalStatistics.ShotsHit /
                                                            ((float)((Objects.BrutalPlayer)Players[i]).TotalStatistics.ShotsFired))));
                    }
                    else
                    {
                        playerScore = Convert.ToInt32((float)((Objects.BrutalPlayer)Players[i]).TotalStatistics.DamageDelivered *
                                                           (float)((Objects.BrutalPlayer)Players[i]).TotalStatistics.Kills *
                                                           .6f); //Bonus for not shooting, kinda
                    }
                    // The number is formatted by the highscore object's Dots before it is shown.
                    player.Childs["TotalScore"].Text = "Score: " + m_highscore.Dots(playerScore.ToString());

                    m_totalScore += playerScore;

                    ((Objects.BrutalPlayer)Players[i]).Dispose();
                    ((Objects.BrutalPlayer)Players[i]).ResetStatistics();
                }

                m_calculated = true;

                // An Exit requested before calculation only set m_exited; it is carried out here,
                // after the players have been scored and reset.
                if (m_exited)
                {
                    Exit();
                    return;
                }
            }
            #endregion
            #region Remove savefile
            else if (!m_saveRemoved)
            {
                // Save-removal stage: only single-player Campaign touches storage here, while
                // other games only pick the music.
                if (SinglePlayer && GameMode == GameMode.Campaign)
                {
                    // First call of this stage: opens the storage window for the first local
                    // gamer's PlayerIndex, and sets the help text so later calls wait on the
                    // window.
                    if (m_helpText.Text == "")
                    {
                        m_storageSelectWindow.Player = (int)XNaN.Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex;
                        m_storageSelectWindow.OpenWithStatus = "Removing your save file, but cant find it. Please specify storage device.";
                        m_storageSelectWindow.CancelText = "Dont save highscore";
                        m_storageSelectWindow.OpenWithChoose = false;
                        XNaN.Manager.Screen.OpenWindow("StorageSelect");
                        m_helpText.Text = "Removing savefile";
                        base.Update(deltaTime);
                        return;
                    }
                    else if (m_storageSelectWindow.Done)
                    {
                        // A cancel here sets every later flag, so no highscore is loaded, added,
                        // saved or shown, and the music is not changed on this path.
                        if (m_storageSelectWindow.Canceled)
                        {
                            m_saveRemoved = true;
                            m_highscoreFetched = true;
                            m_highscoreAdded = true;
                            m_highscoreSaved = true;
                            m_highscorePresented = true;
                            m_helpText.Text = "";
                            base.Update(deltaTime);
                            return;
                        }
                        else
                        {
                            StorageContainer container = null;
                            try
                            {
                                container = m_storageSelectWindow.StorageDevice.OpenContainer("Br00t4l Qwest");

                                // The save file and its hash are deleted whether the run ended in
                                // death or by finishing the episode.
                                string savefile = "SinglePlayerSave.txt";
                                string hashfile = "SinglePlayerSave.hash";
                                string target = Path.Combine(container.Path, savefile);
                                string target2 = Path.Combine(container.Path, hashfile);
                                if (File.Exists(target)) File.Delete(target);
                                if (File.Exists(target2)) File.Delete(target2);

                                // Finishing the episode writes Episode + 1 to SingleEpisode.txt;
                                // finishing episode 2 writes 3. A failure there only shows a
                                // pop-up, and the stage still completes.
                                if (FinishedEpisode)
                                {
                                    ((Game1)XNaN.Manager.Game).ChangeMusic("MusicIntermission");

                                    target = Path.Combine(container.Path, "SingleEpisode.txt");

                                    try
                                    {
                                        StreamWriter fileStream = File.CreateText(target);
                                        fileStream.Write(Episode + 1);
                                        fileStream.Flush();
                                        fileStream.Close();
                                    }
                                    catch
                                    {
                                        XNaN.Manager.Screen.PopUp("Could not save next episode", 2f);
                                    }
                                }
                                else
                                {
                                    ((Game1)XNaN.Manager.Game).ChangeMusic("MusicDie");
                                }

                                container.Dispose();
                                // Clearing the help text lets the fetch stage open the storage
                                // window on its next call.
                                m_helpText.Text = "";
                                m_saveRemoved = true;
                            }
                            catch
                            {
                                // On a storage error, the window is reopened with OpenWithChoose
                                // set so the player picks a device. The help text stays set, so
                                // later calls wait on that window instead of opening another.
                                if (container != null)
                                    container.Dispose();
                                m_storageSelectWindow.Player = (int)XNaN.Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex;
                                m_storageSelectWindow.CancelText = "Dont save highscore";
                                m_storageSelectWindow.OpenWithChoose = true;
                                m_storageSelectWindow.OpenWithStatus = "There was an error reading storage, please try again.";
                                XNaN.Manager.Screen.OpenWindow("StorageSelect");
                                XNaN.Manager.Screen.PopUp("Error found", 2f);
                            }
                        }
                    }
                }
                else
                {
                    // Outside single-player Campaign no file is touched, but the music still
                    // follows FinishedEpisode.
                    if (FinishedEpisode)
                    {
                        ((Game1)XNaN.Manager.Game).ChangeMusic("MusicIntermission");
                    }
                    else
                    {
                        ((Game1)XNaN.Manager.Game).ChangeMusic("MusicDie");
                    }
                    m_saveRemoved = true;
                }
            }
            #endregion
            #region Fetch highscore
            else if (!m_highscoreFetched)
            {
                // Fetch stage: the window is opened with Player set to -1 rather than a gamer's
                // index.
                if (m_helpText.Text == "")
                {
                    m_storageSelectWindow.Player = -1;
                    m_storageSelectWindow.CancelText = "Dont save highscore";
                    m_storageSelectWindow.OpenWithChoose = false;
                    m_storageSelectWindow.OpenWithChooseIfNoneIsFound = true;
                    m_storageSelectWindow.OpenWithStatus = "Choose storage to use for saving highscore. Highscores are saved for all profiles to see.";
                    XNaN.Manager.Screen.OpenWindow("StorageSelect");
                    m_helpText.Text = "Fetching highscore";
                    base.Update(deltaTime);
                    return;
                }
                else if (m_storageSelectWindow.Done)
                {
                    // A cancel here also skips the add, save and present stages.
                    if (m_storageSelectWindow.Canceled)
                    {
                        m_highscoreFetched = true;
                        m_highscoreAdded = true;
                        m_highscoreSaved = true;
                        m_highscorePresented = true;
                        m_helpText.Text = "";
                        base.Update(deltaTime);
                        return;
                    }
                    else
                    {
                        StorageContainer container = null;
                        try
                        {
                            container = m_storageSelectWindow.StorageDevice.OpenContainer("Br00t4l Qwest");

                            // File names depend on player count and mode. For example,
                            // single-player Campaign episode 2 uses SP_Ep2.txt and SP_Ep2.hash,
                            // while other modes use the Load screen's MapToLoad with an SPS_ or
                            // MPS_ prefix. The save stage builds the same names, so both places
                            // must change together.
                            string filename = "";
                            string hashfilename = "";
                            if (SinglePlayer)
                            {
                                if(GameMode == GameMode.Campaign)
                                {
                                    filename = "SP_Ep" + Episode + ".txt";
                                    hashfilename = "SP_Ep" + Episode + ".hash";
                                }
                                else
                                {
                                    filename = "SPS_" + ((Screens.Load)XNaN.Manager.Screen.Get("Load")).MapToLoad + ".txt";
                                    hashfilename = "SPS_" + ((Screens.Load)XNaN.Manager.Screen.Get("Load")).MapToLoad + ".hash";
                                }
                            }
                            else
                            {
                                if (GameMode == GameMode.Campaign)
                                {
                                    filename = "MP_Ep" + Episode + ".txt";
                                    hashfilename = "MP_Ep" + Episode + ".hash";
                                }
                                else
                                {
                                    filename = "MPS_" + ((Screens.Load)XNaN.Manager.Screen.Get("Load")).MapToLoad + ".txt";
                                    hashfilename = "MPS_" + ((Screens.Load)XNaN.Manager.Screen.Get("Load")).MapToLoad + ".hash";
                                }
                            }

                            string target = Path.Combine(container.Path, filename);
                            string target2 = Path.Combine(container.Path, hashfilename);

                            StreamReader fileStream = null;
                            int hashCheckNumber = 0;

                            // The checksum is the sum of the char codes of the whole file text,
                            // the same sum the save stage writes to the hash file.
                            if (File.Exists(target))
                            {
                                fileStream = File.OpenText(target);
                                string filecontent = fileStream.ReadToEnd();
                                fileStream.Close();

                                foreach (char c in filecontent)
                                    hashCheckNumber += (int)c;
                            }
                            else
                            {
                                // With no file there is nothing to load, and the table stays
                                // empty. The help text is not cleared on this path, so the save
                                // stage skips opening the window and acts on the storage window's
                                // current Done and Canceled state; the corrupt-file path below
                                // does the same.
                                container.Dispose();
                                m_highscoreFetched = true;
                                return;
                            }

                            // A missing hash file, or one whose text int.Parse rejects, leaves
                            // realHash at -1 for the comparison below.
                            int realHash = -1;
                            if (File.Exists(target2))
                            {
                                fileStream = File.OpenText(target2);
                                try
                                {
                                    realHash = int.Parse(fileStream.ReadToEnd());
                                }
                                catch
                                {
                                    realHash = -1;
                                }
                                
                                fileStream.Close();
                            }

                            // A matching sum loads the table into m_highscore. A mismatch deletes
                            // both files, shows a pop-up and leaves the table empty, the same as
                            // when no file exists.
                            if (File.Exists(target) && hashCheckNumber == realHash)
                                m_highscore.Load(target);
                            else
                            {
                                if (File.Exists(target))
                                    File.Delete(target);

                                if (File.Exists(target2))
                                    File.Delete(target2);
                                
                                container.Dispose();

                                m_highscoreFetched = true;
                                XNaN.Manager.Screen.PopUp("Highscore corrupt, deleted.", 2f);
                                return;
                            }

                            container.Dispose();

                            m_highscoreFetched = true;
                            m_helpText.Text = "";
                        }
                        catch
                        {
                            // On error, the window is reopened in choose mode with the help text
                            // still set, so later calls wait on it and then retry the whole fetch.
                            if (container != null)
                                container.Dispose();
                            m_storageSelectWindow.Player = -1;
                            m_storageSelectWindow.CancelText = "Dont save highscore";
                            m_storageSelectWindow.OpenWithChoose = true;
                            m_storageSelectWindow.OpenWithStatus = "Could not fetch highscore, please try again.";
                            XNaN.Manager.Screen.OpenWindow("StorageSelect");
                            XNaN.Manager.Screen.PopUp("There was an error loading highscore.", 2f);
                        }
                    }
                }
            }
            #endregion
            #region Add highscore
            else if (!m_highscoreAdded)
            {
                // Add stage: the entry name is the first gamer's tag when the game is single
                // player and the session has fewer than two gamers. Otherwise it is the first two
                // player names joined with "&", and it stays empty if neither case holds.
                string name = "";
                if (SinglePlayer && XNaN.Manager.Session.NetworkSession.AllGamers.Count < 2)
                    name = XNaN.Manager.Session.NetworkSession.AllGamers[0].Gamertag;
                else if (Players.Count > 1)
                    name = Players[0].Name + " & " + Players[1].Name;

                string gained = "";
                // Campaign entries record how far the run got: * for a finished episode, otherwise
                // Level + 1, so Level 0 is stored as 1.
                if (GameMode == GameMode.Campaign)
                {
                    if (FinishedEpisode)
                        gained = "*";
                    else
                        gained = (Level + 1).ToString();
                }
                else
                {
                    // Other modes store the time as minutes and zero-padded seconds: 125.7 gives 2
                    // minutes and 5 seconds, which becomes 2:05.
                    int minutes = (int)(Time / 60f);
                    int seconds = (int)(Time - minutes * 60f);
                    string seconds_padding = "";
                    if (seconds < 10)
                        seconds_padding = "0";

                    gained = minutes + ":" + seconds_padding + seconds;
                }

                // Add reports -1 when the score does not make the table; any other position moves
                // the highlight onto that entry.
                int position = -1;
                m_highscore.Add(name, gained, m_totalScore, out position);
                if (position != -1)
                {
                    // property_scale is the height of one text line at scale 0.8 as a fraction of
                    // the viewport height. The highlight is two lines tall and is stepped two
                    // lines per position. With 36-pixel lines on a 720-pixel viewport the scale is
                    // 0.04, so position 3 puts the highlight at 0.07 + 0.24 = 0.31.
                    float height = (1f / XNaN.Manager.Graphic.GraphicsDevice.Viewport.Height);
                    float property_scale = XNaN.Manager.Graphic.Font.MeasureString("A").Y * height * 0.8f;
                    GUIRoot.Childs["Highscore"].Childs["Highlight"].Size = new Vector2(GUIRoot.Childs["Highscore"].Childs["Highlight"].Size.X, property_scale * 2);
                    GUIRoot.Childs["Highscore"].Childs["Highlight"].Position = new Vector2(0.005f, 0.07f + property_scale * position * 2);
                    GUIRoot.Childs["Highscore"].Childs["Highlight"].Visible = true;
                }

                m_highscoreAdded = true;
            }
            #endregion
            #region Save highscore
            else if (!m_highscoreSaved)
            {
                // Save stage: opens the window again for a device to write to. A cancel only skips
                // saving, and the present stage still runs.
                if (m_helpText.Text == "")
                {
                    m_storageSelectWindow.Player = -1;
                    m_storageSelectWindow.CancelText = "Dont save highscore";
                    m_storageSelectWindow.OpenWithChoose = false;
                    m_storageSelectWindow.OpenWithChooseIfNoneIsFound = true;
                    m_storageSelectWindow.OpenWithStatus = "Choose storage to use for saving highscore. Highscores are saved for all profiles to see.";
                    XNaN.Manager.Screen.OpenWindow("StorageSelect");
                    m_helpText.Text = "Saving highscore";
                    base.Update(deltaTime);
                    return;
                }
                else if (m_storageSelectWindow.Done)
                {
                    if (m_storageSelectWindow.Canceled)
                    {
                        m_highscoreSaved = true;
                        m_helpText.Text = "";
                        base.Update(deltaTime);
                        return;
                    }
                    else
                    {
                        StorageContainer container = null;
                        try
                        {
                            container = m_storageSelectWindow.StorageDevice.OpenContainer("Br00t4l Qwest");

                            string filename = "";
                            string hashfilename = "";
                            if (SinglePlayer)
                            {
                                if (GameMode == GameMode.Campaign)
                                {
                                    filename = "SP_Ep" + Episode + ".txt";
                                    hashfilename = "SP_Ep" + Episode + ".hash";
                                }
                                else
                                {
                                    filename = "SPS_" + ((Screens.Load)XNaN.Manager.Screen.Get("Load")).MapToLoad + ".txt";
                                    hashfilename = "SPS_" + ((Screens.Load)XNaN.Manager.Screen.Get("Load")).MapToLoad + ".hash";
                                }
                            }
                            else
                            {
                                if (GameMode == GameMode.Campaign)
                                {
                                    filename = "MP_Ep" + Episode + ".txt";
                                    hashfilename = "MP_Ep" + Episode + ".hash";
                                }
                                else
                                {
                                    filename = "MPS_" + ((Screens.Load)XNaN.Manager.Screen.Get("Load")).MapToLoad + ".txt";
                                    hashfilename = "MPS_" + ((Screens.Load)XNaN.Manager.Screen.Get("Load")).MapToLoad + ".hash";
                                }
                            }

                            string target = Path.Combine(container.Path, filename);
                            string target2 = Path.Combine(container.Path, hashfilename);

                            // The hash is computed from the file as written to disk, so it is the
                            // same text the fetch stage will later read and sum.
                            m_highscore.Save(target);

                            #region Save hash
                            int hashCheckNumber = 0;
                            StreamReader fileStream = File.OpenText(target);
                            string filecontent = fileStream.ReadToEnd();
                            fileStream.Close();

                            foreach (char c in filecontent)
                                hashCheckNumber += (int)c;
                            
                            // The sum is written as decimal text, which the fetch stage reads back
                            // with int.Parse.
                            StreamWriter writer = File.CreateText(target2);
                            writer.Write(hashCheckNumber);
                            writer.Flush();
                            writer.Close();
                            #endregion

                            container.Dispose();
                            m_highscoreSaved = true;
                            m_helpText.Text = "";
                        }
                        catch
                        {
                            // On error, the window is reopened in choose mode and the help text
                            // stays set, so the stage retries once the window reports Done again.
                            if (container != null)
                                container.Dispose();
                            m_storageSelectWindow.OpenWithChoose = true;
                            m_storageSelectWindow.CancelText = "Dont save highscore";
                            m_storageSelectWindow.OpenWithStatus = "Could not save highscore, please try again.";
                            XNaN.Manager.Screen.OpenWindow("StorageSelect");
                            XNaN.Manager.Screen.PopUp("There was an error saving highscore", 2f);
                        }
                    }
                }
            }
            #endregion
            #region Present Highscore
            else if (!m_highscorePresented)
            {
                // Present stage: fills the three columns once with whatever the table holds, that
                // is, the loaded entries plus this run's entry, even when saving was cancelled.
                string names = "";
                string levelsOrTimes = "";
                string scores = "";

                m_highscore.GetList(out names, out levelsOrTimes, out scores, .8f);
                GUIRoot.Childs["Highscore"].Childs["Names"].Text = names;
                GUIRoot.Childs["Highscore"].Childs["LevelsOrTimes"].Text = levelsOrTimes;
                GUIRoot.Childs["Highscore"].Childs["Scores"].Text = scores;

                m_highscorePresented = true;
            }
            #endregion
            #region Main menu
            else if (!m_exited)
            {
                if (m_helpText.Text == "")
                {
                    m_helpText.Text = "";
                }

                // Main-menu stage: pressing B on any of the four gamepad indices calls Exit.
                for (int i = 0; i < 4; i++)
                {
                    if (XNaN.Manager.Input.IsGamePadButtonPressed(i, Buttons.B))
                    {
                        Exit();
                    }
                }
            }
            #endregion

            base.Update(deltaTime);
        }

        /// <summary>
        /// Leaves the screen. Before calculation it only records the request, because the
        /// calculation stage must first score and reset the players. Single player goes to
        /// SinglePlayerCampaignMenu for Campaign, otherwise to SinglePlayerSurvivalMenu. In
        /// multiplayer only the host acts: it ends the session's game, and GameEnded makes the
        /// screen change; on other machines the call does nothing.
        /// </summary>
        public void Exit()
        {
            if (!m_calculated)
            {
                m_exited = true;
                return;
            }

            if (SinglePlayer)
            {
                if (GameMode == GameMode.Campaign)
                {
                    XNaN.Manager.Screen.Change("SinglePlayerCampaignMenu");
                }
                else
                {
                    XNaN.Manager.Screen.Change("SinglePlayerSurvivalMenu");
                }
            }
            else
            {
                if (XNaN.Manager.Session.NetworkSession.IsHost)
                {
                    XNaN.Manager.Session.NetworkSession.EndGame();
                    m_exited = true;
                }
            }
        }

        /// <summary>
        /// Runs when the network session's game ends, for example after the host's EndGame call in
        /// Exit, and switches to the GameLobby screen.
        /// </summary>
        protected override void GameEnded(object sender, GameEndedEventArgs e)
        {
            base.GameEnded(sender, e);
            XNaN.Manager.Screen.Change("GameLobby");
        }
    }
}
