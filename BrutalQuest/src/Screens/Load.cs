/*
 * A networked loading screen that walks through three states. LoadMap sets camera zoom, creates
 * split cameras for two local players, and loads and registers the "BrutalMap" scene. The host
 * counts loaded gamers, while clients report with a MapLoadDone packet. Characters waits on the
 * host until every gamer has loaded, then creates each character at a start position and mirrors
 * this to clients through CreateCharacter and CharactersDone packets, handled in GotPacket. Finish
 * activates the map. NextScreen hands level, mode and episode to InGame, and Deactivate tears the
 * map down when no session remains.
 */
using System;
using System.Linq;
using XNaN;
using XNaN.Screens;
using XNaN.Objects;
using XNaN.Objects.Collision;
using XNaN.GUIs;
using XNaN.Graphics;
using XNaN.Objects.Network;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using XNaN.Screens.Net;

using BrutalQuest.Managers;

namespace BrutalQuest.Screens
{
	public class Load : XNaN.Screens.Net.Load
	{
		/// <summary>
		/// Index into Manager.Camera.Cameras for the next local character: 0 for a single local
		/// player, starting at 1 when split cameras exist. It is incremented once per local
		/// character.
		/// </summary>
		private int m_cameraId;
		/// <summary>
		/// Number of gamers known to have loaded the map. The host adds its own local gamers, and
		/// each MapLoadDone adds the gamer count of the sender's machine.
		/// </summary>
		private int m_playersLoadedMap;
		private string m_mapToLoad = "";
		private int m_episode;
		private int m_level;
		private bool m_changedRoundText;
		private GameMode m_gameMode;

		public GameMode GameMode { get { return m_gameMode; } set { m_gameMode = value; } }
		public int Level { get { return m_level; } set { m_level = value; } }
		public string MapToLoad { get { return m_mapToLoad; } set { m_mapToLoad = value; } }
		public int Episode { get { return m_episode; } set { m_episode = value; } }

		public override void LoadContent()
		{
			Background = Manager.Content.Game.Load<Texture2D>("Graphic/Backgrounds/Background");

			base.LoadContent();

			TextUIElement roundText = new TextUIElement(Manager.Graphic.Font, "Level"); roundText.Position = new Vector2(0.5f, 0.3f); roundText.Size = new Vector2(1.5f); roundText.OriginType = SpriteOriginType.Middle;
			GUIRoot.Childs.Add("RoundText", roundText);
		}

		public override void Activate()
		{
			base.Activate();

			m_playersLoadedMap = 0;
			m_episode = 0;

			// Only the host keeps the map name it was given. Clients clear it.
			if (!Manager.Session.NetworkSession.IsHost)
				m_mapToLoad = "";

			m_changedRoundText = false;
		}

		public override void Deactivate()
		{
			base.Deactivate();

			// Once no session remains, the map scene, particle pool and session timer are cleared,
			// and camera 0 becomes active again.
			if (!Manager.Session.HasActiveSession)
			{
				Manager.Scene.ClearActiveScene();
				Manager.Scene.RemoveLoadedScene("BrutalMap");
				Manager.Particle.DisposePool();
				Manager.Camera.SetActiveCamera(0);
				Manager.Session.ClearTimer();

				Manager.RemoveNullObjectsAtEnd();
			}
		}

		
		public override void RunState(float deltaTime)
		{
			// The round text is set once per activation. m_level is zero-based, so level 0 shows
			// "Level 1".
			if (!m_changedRoundText)
			{
				if (m_gameMode == GameMode.Survival)
					GUIRoot.Childs["RoundText"].Text = "SURVIVAL";
				else
					GUIRoot.Childs["RoundText"].Text = "Level " + (m_level + 1);

				m_changedRoundText = true;
			}

			switch ((BrutalQuestLoadState)State)
			{
				case BrutalQuestLoadState.LoadMap:
					{
						// Each state makes two passes: the first sets LoadingText, and the work
						// runs only on a later pass once TextChanged reports the text.
						if (!TextChanged)
						{
							LoadingText = "Loading map";
						}
						else
						{
							GC.Collect();

							if (GameMode == GameMode.Campaign)
								Manager.Camera.ActiveCamera.Zoom = 0.17f;
							else
								Manager.Camera.ActiveCamera.Zoom = 0.15f;

							// Let's get the real number of local players
							int local = 0;

							foreach (Player player in Players)
							{
								if (player.IsLocal)
									++local;
							}

							// Two local players get cameras 1 and 2 with a wider zoom than the
							// single camera. Their characters then take cameras starting at index
							// 1.
							if (local > 1)
							{
								if (local == 2)
								{
									Manager.Camera.CreateSplitCameras(2);

									if (GameMode == GameMode.Campaign)
									{
										Manager.Camera.Cameras[1].Zoom = 0.15f;
										Manager.Camera.Cameras[2].Zoom = 0.15f;
									}
									else
									{
										Manager.Camera.Cameras[1].Zoom = 0.12f;
										Manager.Camera.Cameras[2].Zoom = 0.12f;
									}
								}

								m_cameraId = 1;
							}
							else
							{
								m_cameraId = 0;
							}

							// Loads the map XML named by m_mapToLoad and registers it as
							// "BrutalMap". Its Tiles node gets collision enabled and a depth of
							// 0.99.
							BrutalQuest.Scenes.Map map = new BrutalQuest.Scenes.Map(Manager.Scene.LoadXmlAndGetNode("XML/Maps/" + m_mapToLoad, true));
							((TransformObject)map.Root.TraverseNode("Tiles")).HitBoxEnabled = true;
							((DrawableObject)map.Root.TraverseNode("Tiles")).Depth = 0.99f;
							Manager.Scene.LoadedScenes.Add("BrutalMap", map);

							// The host counts its own local gamers directly. A client sends the
							// host a reliable MapLoadDone instead.
							if (Manager.Session.NetworkSession.IsHost)
							{
								m_playersLoadedMap += Manager.Session.NetworkSession.LocalGamers.Count;
							}
							else
							{
								PacketWriter packet = Manager.Session.GetPacketWriter((byte)Objects.BrutalPacketType.MapLoadDone);
								Manager.Session.NetworkSession.LocalGamers[0].SendData(packet, SendDataOptions.ReliableInOrder, Manager.Session.NetworkSession.Host);
							}

							NextState();
						}
					}
					break;
				case BrutalQuestLoadState.Characters:
					{
						if (!TextChanged)
						{
							LoadingText = "Creating characters";
						}
						else
						{
							// Wait till all players are loaded
							if (Manager.Session.NetworkSession.IsHost && m_playersLoadedMap >= Manager.Session.NetworkSession.AllGamers.Count)
							{
								// The host only gets here once the count covers every gamer. For
								// example, 2 local gamers plus a MapLoadDone from a machine with 1
								// gamer gives 3 of 3. Local players take the next camera, and
								// remote players get none.
								foreach (Objects.BrutalPlayer player in Players)
								{
									Vector2 startPosition = ((Scenes.Map)Manager.Scene.LoadedScenes["BrutalMap"]).GetStartPosition();

									if (player.IsLocal)
									{
										player.CreateCharacter(startPosition, Manager.Camera.Cameras[m_cameraId], (Scenes.Map)Manager.Scene.LoadedScenes["BrutalMap"]);
										m_cameraId++;
									}
									else
									{
										player.CreateCharacter(startPosition, null, (Scenes.Map)Manager.Scene.LoadedScenes["BrutalMap"]);
									}

									// In network sessions, the gamer id and start position are
									// sent so clients build the same character through GotPacket.
									if (Manager.Session.Type != NetworkSessionType.Local)
									{
										PacketWriter packet = Manager.Session.GetPacketWriter((byte)Objects.BrutalPacketType.CreateCharacter);
										packet.Write(player.Gamer.Id);
										packet.Write(startPosition);
										((LocalNetworkGamer)Manager.Session.NetworkSession.Host).SendData(packet, SendDataOptions.ReliableInOrder);
									}
								}

								// CharactersDone tells clients to advance their own state machine
								// past Characters.
								if (Manager.Session.Type != NetworkSessionType.Local)
								{
									// Send a message that all players synced the characters
									PacketWriter packet = Manager.Session.GetPacketWriter((byte)Objects.BrutalPacketType.CharactersDone);
									((LocalNetworkGamer)Manager.Session.NetworkSession.Host).SendData(packet, SendDataOptions.ReliableInOrder);
								}

								NextState();
							}
						}
					}
					break;
				case BrutalQuestLoadState.Finish:
					{
						if (!TextChanged)
						{
							LoadingText = "Activating map";
						}
						else
						{
							// Activating the loaded map is the last step. NextStateLast then
							// leaves the loading states.
							Manager.Scene.SetActiveScene("BrutalMap");
							NextStateLast();
						}
					}
					break;
				default:
					base.RunState(deltaTime);
					break;
			}
		}

		public override void Update(float deltaTime)
		{
			// The sound manager is updated here, so audio keeps running while loading.
			Manager.Sound.Update();
			base.Update(deltaTime);
		}


		protected override void GotPacket(byte packetType, PacketReader reader, NetworkGamer sender)
		{
			switch ((Objects.BrutalPacketType)packetType)
			{
				case Objects.BrutalPacketType.MapLoadDone:
					m_playersLoadedMap += sender.Machine.Gamers.Count;
					break;
				case Objects.BrutalPacketType.CreateCharacter:
					{
						// Reads the fields in the order the host wrote them: the gamer id as a
						// byte, then the start position.
						Objects.BrutalPlayer player = (Objects.BrutalPlayer)Manager.Session.NetworkSession.FindGamerById(reader.ReadByte()).Tag;
						Vector2 startPosition = reader.ReadVector2();

						if (player.IsLocal)
						{
							player.CreateCharacter(startPosition, Manager.Camera.Cameras[m_cameraId], (Scenes.Map)Manager.Scene.LoadedScenes["BrutalMap"]);
							m_cameraId++;
						}
						else
						{
							player.CreateCharacter(startPosition, null, (Scenes.Map)Manager.Scene.LoadedScenes["BrutalMap"]);
						}
					}
					break;
				case Objects.BrutalPacketType.CharactersDone:
					NextState();
					break;
				default:
					base.GotPacket(packetType, reader, sender);
					break;
			}
		}

		protected override void NextScreen(Screen screen)
		{
			// Only an InGame screen receives the level, mode and episode, and its timer is reset
			// to zero.
			if (screen is InGame)
			{
				((InGame)screen).Level = Level;
				((InGame)screen).GameMode = GameMode;
				((InGame)screen).Episode = Episode;
				((InGame)screen).Timer = 0.0f;
			}
		}
	}
}
