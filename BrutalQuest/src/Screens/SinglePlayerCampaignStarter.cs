/*
 * Screen shown between single-player campaign levels, driven by a flag-based state machine in
 * Update. Finishing the episode hands off to GameOver. Otherwise at most one step runs per frame,
 * in this order: clear the scene and show statistics, load a save, wait for the player's choice,
 * save, exit to the campaign menu, or start the next level. The flags are public properties, and
 * Activate resets them. Loading and saving go through the shared StorageSelect window over several
 * frames, using a text file guarded by a sum-of-characters checksum stored beside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNaN.GUIs;
using XNaN.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNaN;
using XNaN.Objects;
using XNaN.Objects.Network;
using XNaN.Scenes;
using XNaN.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using BrutalQuest.Objects;
using Microsoft.Xna.Framework.GamerServices;
using XNaN.Screens.Storage;

namespace BrutalQuest.Screens
{
	public class SinglePlayerCampaignStarter : Screen
	{
		private int m_episode;
		private int m_currentLevel;
		private bool m_saveNow;
		private bool m_clearScene;
		private bool m_exitNow;
		private bool m_loadNow;
		/// <summary>
		/// Set in Activate when there is no session or no local gamer; it then skips the storage
		/// window setup and the statistics display.
		/// </summary>
		private bool m_lostSession;
		/// <summary>
		/// True by default, so once scene clearing and loading are done the screen waits for the
		/// player's button choice.
		/// </summary>
		private bool m_choosing = true;

		private TextUIElement m_helpText;
		private UIElement m_statistics;
		private TextUIElement m_roundStatistics;
		private TextUIElement m_totalStatistics;
		private TextUIElement m_trialText;
		private BrutalPlayer m_player;
		private Select m_storageSelectWindow;
		
		/// <summary>
		/// Two episodes of eight maps each. m_episode picks the row and m_currentLevel the map, and
		/// a level index equal to the row length means the episode is finished.
		/// </summary>
		private string[][] m_levels = new string[2][]
		                              	{
		                              		new string[8]{"E1M1SP", "E1M2SP", "E1M3SP", "E1M4SP", "E1M5SP", "E1M6SP", "E1M7SP", "E1M8SP"},
		                              		new string[8]{"E2M1SP", "E2M2SP", "E2M3SP", "E2M4SP", "E2M5SP", "E2M6SP", "E2M7SP", "E2M8SP"}
		                              	};

		public int Episode
		{
			get { return m_episode; }
			set { m_episode = value; }
		}

		public int CurrentLevel
		{
			get { return m_currentLevel; }
			set { m_currentLevel = value; }
		}

		public bool SaveNow
		{
			get { return m_saveNow; }
			set { m_saveNow = value; }
		}

		/// <summary>
		/// Returns the array itself, so callers share the level table and can change it.
		/// </summary>
		public string[][] Levels
		{
			get { return m_levels; }
		}

		public bool ClearScene
		{
			get { return m_clearScene; }
			set { m_clearScene = value; }
		}

		public bool Choosing
		{
			get { return m_choosing; }
			set { m_choosing = value; }
		}

		public BrutalPlayer Player
		{
			get { return m_player; }
			set { m_player = value; }
		}

		public bool LoadNow
		{
			get { return m_loadNow; }
			set { m_loadNow = value; }
		}

		public bool ExitNow
		{
			get { return m_exitNow; }
			set { m_exitNow = value; }
		}

		/// <summary>
		/// Builds the fixed GUI: a header, a centred statistics group with round and total boxes
		/// side by side, help text, a hidden trial notice and the button map.
		/// </summary>
		public override void LoadContent()
		{
			Background = Manager.Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background");
			base.LoadContent();

			GraphicalUIElement firstHeader = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/HeaderResults"));
			firstHeader.Position = new Vector2(0.1f, 0.1f);
			firstHeader.Size = new Vector2(0, 0.1138888f);
			firstHeader.OriginType = SpriteOriginType.TopLeft;
			GUIRoot.Childs.Add("Header", firstHeader);
			
			m_statistics = new UIElement(new Vector2(0.5f, 0.5f));
			m_statistics.OriginType = SpriteOriginType.Middle;
			GUIRoot.Childs.Add("Statistics", m_statistics);

			GraphicalUIElement statisticsBox = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/LobbyPlayerJoinBox"), new Vector2(-0.4f, -0.25f));
			statisticsBox.OriginType = SpriteOriginType.TopLeft;
			statisticsBox.Size = new Vector2(0.3f, 0.5f);
			statisticsBox.Color = Color.White;
			m_statistics.Childs.Add("Round", statisticsBox);

			m_roundStatistics = new TextUIElement(Manager.Graphic.Font, "");
			m_roundStatistics.Position = new Vector2(0.05f, 0.05f);
			m_roundStatistics.Color = Color.White;
			m_roundStatistics.OriginType = SpriteOriginType.TopLeft;
			statisticsBox.Childs.Add("Stats", m_roundStatistics);

			statisticsBox = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/LobbyPlayerJoinBox"), new Vector2(0.1f, -0.25f));
			statisticsBox.OriginType = SpriteOriginType.TopLeft;
			statisticsBox.Size = new Vector2(0.3f, 0.5f);
			statisticsBox.Color = Color.White;
			m_statistics.Childs.Add("Total", statisticsBox);

			m_totalStatistics = new TextUIElement(Manager.Graphic.Font, "");
			m_totalStatistics.Position = new Vector2(0.05f, 0.05f);
			m_totalStatistics.Color = Color.White;
			m_totalStatistics.OriginType = SpriteOriginType.TopLeft;
			statisticsBox.Childs.Add("Stats", m_totalStatistics);

			m_helpText = new TextUIElement(Manager.Graphic.Font, "");
			m_helpText.Position = new Vector2(0.7f, 0.7f);
			m_helpText.OriginType = SpriteOriginType.Middle;
			GUIRoot.Childs.Add("HelpText", m_helpText);

			m_trialText = new TextUIElement(Manager.Graphic.Font, "Press Y to buy the full version of Br00t4l Qwest");
			m_trialText.Position = new Vector2(0.5f, 0.8f);
			m_trialText.OriginType = SpriteOriginType.Middle;
			m_trialText.Visible = false;
			GUIRoot.Childs.Add("TrialText", m_trialText);
			
			GraphicalUIElement buttonMap = new GraphicalUIElement(Manager.Content.Game.Load<Texture2D>("Graphic/GUI/ButtonMapResults"));
			buttonMap.Position = new Vector2(0.5f, 0.5f);
			buttonMap.Size = new Vector2(0, 0.161111f);
			buttonMap.OriginType = SpriteOriginType.Middle;
			GUIRoot.Childs.Add("Buttons", buttonMap);
		}

		public override void Activate()
		{
			base.Activate();
			// Resets every step flag, so a reactivated screen starts by waiting for the player's
			// choice with statistics hidden.
			m_saveNow = false;
			m_clearScene = false;
			m_choosing = true;
			m_exitNow = false;
			m_loadNow = false;
			m_helpText.Text = "";
			m_statistics.Visible = false;
			m_lostSession = false;

			// A missing session or local gamer marks the session as lost, and the storage window
			// is then left unconfigured.
			if(!Manager.Session.HasActiveSession ||
				Manager.Session.NetworkSession.LocalGamers.Count == 0)
			{
				m_lostSession = true;
			}

			if(!m_lostSession)
			{
				// Points the shared storage window at the first local gamer's controller and
				// clears its choose-on-open options.
				m_storageSelectWindow = (Select)Manager.Screen.Get("StorageSelect");
				m_storageSelectWindow.Player = (int)Manager.Session.NetworkSession.LocalGamers[0].SignedInGamer.PlayerIndex;
				m_storageSelectWindow.OpenWithChoose = false;
				m_storageSelectWindow.OpenWithChooseIfNoneIsFound = false;
			}
		}

		public override void Update(float deltaTime)
		{
			// Sound is updated on every call, even when the screen itself is not being updated.
			Manager.Sound.Update();
            if (IsUpdated)
            {
            	m_trialText.Visible = Guide.IsTrialMode;
            	// Count() on a row of eight returns 8, so after the last map (index 7) the episode
            	// is over and GameOver gets Level 7, the last map played. This check comes before
            	// every other step and returns without calling base.Update.
            	if(m_currentLevel == m_levels[m_episode].Count())
            	{
            		List<Player> plys = new List<Player>();
            		plys.Add(m_player);
            		m_player.Dispose();
            		GameOver screen = ((GameOver)Manager.Screen.Change("GameOver"));
					screen.Players = plys;
					screen.SinglePlayer = true;
					screen.GameMode = GameMode.Campaign;
					screen.Episode = m_episode;
					screen.Level = m_currentLevel - 1;
					screen.Time = 0;
					screen.FinishedEpisode = true;
					return;
            	}
            	// Runs once after a level ends. It tears down the map and particles, resets the
            	// camera and timer, then fills both statistics boxes; the flag is cleared here so
            	// later frames move on.
            	if(m_clearScene)
            	{
            		((Game1)Manager.Game).ChangeMusic("MusicIntermission");
            		Manager.Scene.ClearActiveScene();
					Manager.Scene.RemoveLoadedScene("BrutalMap");
					Manager.Particle.DisposePool();
					Manager.Camera.SetActiveCamera(0);
					Manager.Session.ClearTimer();
					Manager.RemoveNullObjectsAtEnd();
					m_clearScene = false;
					if(!m_lostSession)
					{
						m_statistics.Visible = true;
						m_roundStatistics.Text = "";
						m_roundStatistics.Text += "Round Statistics:\r\n";
						m_roundStatistics.Text += "Kills: "+m_player.Statistics.Kills.ToString()+"\r\n";
						m_roundStatistics.Text += "Shots Fired: "+m_player.Statistics.ShotsFired.ToString()+"\r\n";
						m_roundStatistics.Text += "Shots Hit: "+m_player.Statistics.ShotsHit.ToString()+"\r\n";
						// Skipped when nothing was fired, so there is no division by zero; for
						// example, 3 hits from 8 shots gives 37.5%.
						if(m_player.Statistics.ShotsFired != 0)
							m_roundStatistics.Text += "Hit ratio: "+(Math.Round(((double)m_player.Statistics.ShotsHit / (double)m_player.Statistics.ShotsFired) * 100, 2)).ToString()+"%\r\n";
						m_roundStatistics.Text += "Damage Delivered: "+m_player.Statistics.DamageDelivered.ToString()+"\r\n";
						m_roundStatistics.Text += "Health Lost: "+m_player.Statistics.HealthLost.ToString()+"\r\n";
						m_roundStatistics.Text += "Health Gained: "+m_player.Statistics.HealthGained.ToString()+"\r\n";
						// Round statistics are read before NewLevel and totals after it, so the
						// totals shown are the values left once NewLevel has run.
						m_player.NewLevel();

						m_totalStatistics.Text = "";
						m_totalStatistics.Text += "Total Statistics:\r\n";
						m_totalStatistics.Text += "Kills: "+m_player.TotalStatistics.Kills.ToString()+"\r\n";
						m_totalStatistics.Text += "Shots Fired: "+m_player.TotalStatistics.ShotsFired.ToString()+"\r\n";
						m_totalStatistics.Text += "Shots Hit: "+m_player.TotalStatistics.ShotsHit.ToString()+"\r\n";
						if(m_player.TotalStatistics.ShotsFired != 0)
							m_totalStatistics.Text += "Hit ratio: "+(Math.Round(((double)m_player.TotalStatistics.ShotsHit / (double)m_player.TotalStatistics.ShotsFired) * 100, 2)).ToString()+"%\r\n";
						m_totalStatistics.Text += "Damage Delivered: "+m_player.TotalStatistics.DamageDelivered.ToString()+"\r\n";
						m_totalStatistics.Text += "Health Lost: "+m_player.TotalStatistics.HealthLost.ToString()+"\r\n";
						m_totalStatistics.Text += "Health Gained: "+m_player.TotalStatistics.HealthGained.ToString()+"\r\n";
					}
            	}
            	else if(m_loadNow)
            	{
            		// An empty help text means the storage window has not been opened yet. The
            		// first frame opens it and sets "Loading...", and later frames poll the window
            		// until it is Done.
            		if(m_helpText.Text == "")
            		{
            			m_storageSelectWindow.CancelText = "Exit campaign";
            			m_storageSelectWindow.OpenWithChoose = false;

						Manager.Screen.OpenWindow("StorageSelect");
						m_helpText.Text = "Loading...";
						base.Update(deltaTime);
						return;
            		}
            		else if(m_storageSelectWindow.Done)
            		{
            			// Cancelling the load leaves the campaign, with only the exit flag still
            			// set.
            			if(m_storageSelectWindow.Canceled)
            			{
            				m_choosing = false;
            				m_exitNow = true;
            				m_loadNow = false;
            				m_saveNow = false;
            				base.Update (deltaTime);
        					return;
            			}
            			else
            			{
            				StorageContainer con = null;
            				try
            				{
								con = m_storageSelectWindow.StorageDevice.OpenContainer("Br00t4l Qwest");
								string saveFileName = System.IO.Path.Combine(con.Path, "SinglePlayerSave.txt");
								string saveFileNameHash = System.IO.Path.Combine(con.Path, "SinglePlayerSave.hash");
								// The checksum is the sum of the file's character codes; for
								// example, the text "1\n2\n" sums 49 + 10 + 50 + 10 = 119.
								int correctChecksum = 0;
								System.IO.StreamReader file = null;

								if (System.IO.File.Exists(saveFileName))
								{
									file = System.IO.File.OpenText(saveFileName);
									string s = file.ReadToEnd();
									file.Close();
									foreach (char c in s)
									{
										correctChecksum += c;
									}
								}

								// -1 marks a missing or non-numeric hash file.
								int reference = -1;
								if (System.IO.File.Exists(saveFileNameHash))
								{
									file = System.IO.File.OpenText(saveFileNameHash);
									try
									{
										reference = int.Parse(file.ReadToEnd());
									}
									catch
									{
										reference = -1;
									}
									file.Close();
								}

								if (System.IO.File.Exists(saveFileName) && correctChecksum == reference)
								{
									file = System.IO.File.OpenText(saveFileName);
									// The save holds the episode, then the level, each on its own
									// line, followed by the player's data, which m_player.Load
									// reads.
									m_episode = int.Parse(file.ReadLine());
									m_currentLevel = int.Parse(file.ReadLine());
									m_player.Load(file);
									file.Close();
								}
								else
								{
									// On a mismatch both files are deleted and the window reopens
									// with an error status. m_loadNow and the help text stay set,
									// so later frames keep waiting in this branch.
									if (System.IO.File.Exists(saveFileName))
									{
										System.IO.File.Delete(saveFileName);
									}

									if (System.IO.File.Exists(saveFileNameHash))
									{
										System.IO.File.Delete(saveFileNameHash);
									}

									con.Dispose();
									m_storageSelectWindow.OpenWithChoose = true;
									m_storageSelectWindow.OpenWithStatus = "There was an error reading storage, please try again.";
									m_storageSelectWindow.CancelText = "Exit campaign";

									Manager.Screen.OpenWindow("StorageSelect");
									base.Update(deltaTime);
									return;
								}

								// After a good load the help text is cleared and m_loadNow is
								// dropped, so later frames move on to the following steps.
								con.Dispose();
								m_helpText.Text = "";
								m_loadNow = false;
            				}
            				catch
            				{
            					// Any exception, including a malformed number in the save, takes
            					// the same retry path as a checksum mismatch, but here the files
            					// are kept.
            					if (con != null)
            						con.Dispose();
            					m_storageSelectWindow.OpenWithChoose = true;
            					m_storageSelectWindow.OpenWithStatus = "There was an error reading storage, please try again.";
            					m_storageSelectWindow.CancelText = "Exit campaign";

            					Manager.Screen.OpenWindow("StorageSelect");
            				}
            			}
            		}
            	}
            	else if(m_choosing)
            	{
            		// Losing the session, or every local gamer, while choosing forces an exit
            		// without saving and skips base.Update for this frame.
            		Manager.Session.Update();
            		if(!Manager.Session.HasActiveSession ||
            			Manager.Session.NetworkSession.LocalGamers.Count == 0)
            		{
            			m_choosing = false;
            			m_saveNow = false;
            			m_exitNow = true;
            			m_helpText.Text = "";
            			return;
            		}
            		// In trial mode, A continues unsaved below level 4 and is refused from level 4
            		// on; for example, m_currentLevel 3 continues and 4 shows the purchase
            		// message. In the full version A saves first, then the next level loads.
            		if(Manager.Input.IsGamePadButtonPressed((int)((LocalNetworkGamer)m_player.Gamer).SignedInGamer.PlayerIndex, Buttons.A))
					{
						if(Guide.IsTrialMode && m_currentLevel < 4)
						{
							Manager.Screen.PopUp("You can't save in trial mode\r\nContinuing to the next level", 2f);
						}
						else if(Guide.IsTrialMode)
						{
							Manager.Screen.PopUp("To continue you must buy the full version.", 2f);
							return;
						}
						m_choosing = false;
					 	m_saveNow = !Guide.IsTrialMode;
						m_exitNow = false;
					}
					// Buttons are checked in order and each sets all three flags, so a later press
					// in the same frame overrides an earlier one; A with X ends as an exit without
					// saving.
					if(Manager.Input.IsGamePadButtonPressed((int)((LocalNetworkGamer)m_player.Gamer).SignedInGamer.PlayerIndex, Buttons.X))
					{
						m_choosing = false;
					 	m_saveNow = false;
						m_exitNow = true;
					}
					// B saves and then exits, because the save step runs before the exit step;
					// trial mode refuses it.
					if(Manager.Input.IsGamePadButtonPressed((int)((LocalNetworkGamer)m_player.Gamer).SignedInGamer.PlayerIndex, Buttons.B))
					{
						if(Guide.IsTrialMode)
						{
							Manager.Screen.PopUp("You can't save in trial mode. If you want to Exit press X instead.", 2f);
							return;
						}
						m_saveNow = true;
						m_choosing = false;
						m_exitNow = true;
					}
					if(Manager.Input.IsGamePadButtonPressed((int)((LocalNetworkGamer)m_player.Gamer).SignedInGamer.PlayerIndex, Buttons.Y))
					{
						// Y only opens the purchase flow and leaves the step flags unchanged.
						Buy((int)((LocalNetworkGamer)m_player.Gamer).SignedInGamer.PlayerIndex);
					}
            	}
				else if(m_saveNow)
				{
					// Uses the same help-text marker as loading: the first frame opens the window
					// with "Saving...", and later frames poll it.
					if(m_helpText.Text == "")
					{
						m_storageSelectWindow.CancelText = "Continue without saving";
						m_storageSelectWindow.OpenWithChoose = false;
						
						Manager.Screen.OpenWindow("StorageSelect");
						m_helpText.Text = "Saving...";
						base.Update(deltaTime);
						return;
					}
					else if(m_storageSelectWindow.Done)
					{
						// Cancelling skips the save; the exit flag then decides whether the next
						// frame exits or starts the next level.
						if(m_storageSelectWindow.Canceled)
						{
							m_saveNow = false;
							base.Update(deltaTime);
							return;
						}
						else
						{
	        				StorageContainer con = null;
	        				System.IO.StreamWriter file = null;
	        				try
	        				{
	        					con = m_storageSelectWindow.StorageDevice.OpenContainer("Br00t4l Qwest");
								string saveFileName = System.IO.Path.Combine(con.Path, "SinglePlayerSave.txt");
								string saveFileNameHash = System.IO.Path.Combine(con.Path, "SinglePlayerSave.hash");

								file = System.IO.File.CreateText(saveFileName);
															
								file.NewLine = "\n";
								file.WriteLine(m_episode.ToString());
								file.WriteLine(m_currentLevel.ToString());
								m_player.Save(file);
								file.Flush();
								file.Close();

								// The checksum is computed from the file read back after writing,
								// so it covers exactly the text the load path will sum.
								System.IO.StreamReader fileInput = System.IO.File.OpenText(saveFileName);
								int correctChecksum = 0;

								string s = fileInput.ReadToEnd();
								fileInput.Close();
								foreach (char c in s)
								{
									correctChecksum += c;
								}

								// The sum is written as decimal text, the form the load path
								// parses with int.Parse.
								file = System.IO.File.CreateText(saveFileNameHash);

								file.Write(correctChecksum);
								file.Flush();
								file.Close();

								con.Dispose();
								m_saveNow = false;
	        				}
	        				catch
	        				{
	        					// On failure the writer and container are released and the window
	        					// reopens with an error status. m_saveNow stays true, so later
	        					// frames stay in the save step.
	        					if (file != null)
	        						file.Close();
	        					if (con != null)
	        						con.Dispose();
	        					m_storageSelectWindow.OpenWithChoose = true;
	        					m_storageSelectWindow.OpenWithStatus = "There was an error saving progress, please try again.";
	        					m_storageSelectWindow.CancelText = "Continue without saving";
	        					
            					Manager.Screen.OpenWindow("StorageSelect");
	        				}
						}
					}
				}
				else if(m_exitNow)
				{
					// Disposes of the player and drops the reference before returning to the
					// campaign menu.
					m_player.Dispose();
					m_player = null;
					Manager.Screen.Change("SinglePlayerCampaignMenu");
				}
				else
				{
					// With no step pending, the map at m_levels[m_episode][m_currentLevel] is
					// started; for example, episode 1, level 2 loads m_levels[1][2], and the Load
					// screen gets the same player, level and episode. A lost session sets the exit
					// flag instead.
					Manager.Session.Update();
            		if(!Manager.Session.HasActiveSession ||
            			Manager.Session.NetworkSession.LocalGamers.Count == 0)
            		{
            			m_exitNow = true;
            		}
            		else
            		{
						Load screen = ((Load)Manager.Screen.Change("Load"));
						screen.MapToLoad = m_levels[m_episode][m_currentLevel];
						List<Player> plys = new List<Player>();
						plys.Add(m_player);
						screen.Players = plys;
						screen.Level = m_currentLevel;
						screen.Episode = m_episode;
						screen.GameMode = GameMode.Campaign;
						((Game1)Manager.Game).StopMusic();
            		}
				}
            }
			// Every path that reaches here, including a failed load or save, also runs the base
			// update.
			base.Update(deltaTime);
			return;
		}

		/// <summary>
		/// Looks up the signed-in gamer on the given controller. Only a gamer with purchase
		/// privileges opens the marketplace, and any exception from the Guide is shown as a pop-up.
		/// </summary>
		public void Buy(int gamePad)
		{
			SignedInGamer inGamer = null;
			foreach(SignedInGamer g in Gamer.SignedInGamers)
			{
				if((int)g.PlayerIndex == gamePad)
				{
					inGamer = g;
					break;
				}
			}
			if(inGamer != null)
			{
				if(inGamer.Privileges.AllowPurchaseContent)
				{
					try
				    {
				    	Guide.ShowMarketplace((PlayerIndex)gamePad);
				    }
				    catch
				    {
				    	Manager.Screen.PopUp("Could not open marketplace", 2f);
				    }
				}
				else
				{
					Manager.Screen.PopUp("You are not signed in to Xbox LIVE on this controller", 2f);
					return;
				}
			}
			else
			{
				Manager.Screen.PopUp("Gamepad not signed in", 2f);
			}
		}
	}
}
