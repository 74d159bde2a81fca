/*
 * Runs a network game screen. While active it listens to the session's game-end, gamer-join,
 * gamer-leave and session-end events. Each Update first updates the session and calls
 * Disconnection if no session is left. Otherwise it reads all waiting packets for each local,
 * non-guest player and then updates every player. A packet's first byte is its type, which
 * GotPacket passes to the session manager by default. A leaving gamer's Player is found through
 * the gamer's Tag, cleared and removed from Players.
 */
#region Using declarations

using XNaN.Managers;
using XNaN.Objects.Network;
using XNaN.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using System.Collections.Generic;

#endregion

namespace XNaN.Screens.Net
{
	/// <summary>
	/// Screen for a running network game.
	/// </summary>
	public class InGame : Screen
	{
		#region Variables

		/// <summary>
		/// List of players.
		/// </summary>
		public List<Player> Players;

		#endregion

		#region Load, Activate, Deactivate

		public override void LoadContent()
		{
			base.LoadContent();
		}

		public override void Activate()
		{
			base.Activate();

			// Handlers are attached only when a session exists; otherwise there is no
			// NetworkSession to subscribe to.
			if (Manager.Session.HasActiveSession)
			{
				Manager.Session.NetworkSession.GameEnded += GameEnded;
				Manager.Session.NetworkSession.GamerJoined += GamerJoined;
				Manager.Session.NetworkSession.GamerLeft += GamerLeft;
				Manager.Session.NetworkSession.SessionEnded += SessionEnded;
			}
		}

		public override void Deactivate()
		{
			base.Deactivate();

			// Detaching mirrors Activate, so the handlers don't stay attached to the session once
			// the screen is inactive.
			if (Manager.Session.HasActiveSession)
			{
				Manager.Session.NetworkSession.GameEnded -= GameEnded;
				Manager.Session.NetworkSession.GamerJoined -= GamerJoined;
				Manager.Session.NetworkSession.GamerLeft -= GamerLeft;
				Manager.Session.NetworkSession.SessionEnded -= SessionEnded;
			}
		}

		#endregion

		#region Disconnect

		public virtual void Disconnection()
		{
			Manager.Session.Disconnect();
			Manager.Screen.PopUp("Disconnected from session", 3f);
		}

		#endregion

		#region Update

		public override void Update(float deltaTime)
		{
			Manager.Session.Update();

			// Returning here skips packet reading and the player updates when the session is gone.
			if (!Manager.Session.HasActiveSession)
			{
				Disconnection();
				return;
			}

			foreach (Player player in Players)
			{
				if (player.IsLocal && !player.IsOfflineGuest)
				{
					// Only local gamers can receive data, so the cast is made only after the
					// IsLocal check.
					LocalNetworkGamer localGamer = (LocalNetworkGamer)player.Gamer;
					// All waiting packets are read in one frame, so none are left to pile up for
					// later frames.
					while (localGamer.IsDataAvailable)
					{
						PacketReader reader = new PacketReader();
						NetworkGamer sender;
						localGamer.ReceiveData(reader, out sender);
						// Packets with no sender, or sent by a local gamer, are read out of the
						// queue but not parsed.
						if (sender != null && !sender.IsLocal)
						{
							byte packetType = reader.ReadByte();
							GotPacket(packetType, reader, sender);
						}
					}
				}
				// Every player is updated each frame, including remote players and offline guests.
				player.Update(deltaTime);
			}

			base.Update(deltaTime);
		}

		#endregion

		#region Events

		/// <summary>
		/// Handles a packet received from a remote gamer.
		/// </summary>
		protected virtual void GotPacket(byte packetType, PacketReader reader, NetworkGamer sender)
		{
			Manager.Session.ParsePacket(sender, packetType, reader);
		}

		/// <summary>
		/// GameEnded event handler.
		/// </summary>
		protected virtual void GameEnded(object sender, GameEndedEventArgs e)
		{

		}

		/// <summary>
		/// GamerJoined event handler.
		/// </summary>
		private void GamerJoined(object sender, GamerJoinedEventArgs e)
		{

		}

		/// <summary>
		/// GamerLeft event handler.
		/// </summary>
		private void GamerLeft(object sender, GamerLeftEventArgs e)
		{
			((Player)e.Gamer.Tag).Clear();
			// Player objects are found through the gamer's Tag. The Tag is then set to null so the
			// gamer no longer points at the removed Player.
			Players.Remove((Player)e.Gamer.Tag);
			e.Gamer.Tag = null;
		}

		/// <summary>
		/// NetworkSessionEnded event handler.
		/// </summary>
		private void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
		{
			Manager.Session.Disconnect();
		}

		#endregion
	}
}
