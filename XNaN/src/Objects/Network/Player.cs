using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace XNaN.Objects.Network
{
    /// <summary>
    /// A lobby participant: either a network gamer, or an offline guest that has a name and a
    /// gamepad index but no gamer.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// The network gamer associated with this player. If the player is an offline
        /// guest this will be null.
        /// </summary>
        NetworkGamer m_gamer = null;

        /// <summary>
        /// The player name.
        /// </summary>
        string m_name = "Unnamed";

        /// <summary>
        /// The color associated with the player.
        /// </summary>
        Color m_color = Color.White;

        /// <summary>
        /// The gamepad index of the player.
        /// </summary>
        int m_gamePad;

        public NetworkGamer Gamer
        {
            get
            {
                return m_gamer;
            }
            set
            {
                m_gamer = value;
            }
        }
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        public int GamePad
        {
            get
            {
                return m_gamePad;
            }
        }
        public Color Color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
            }
        }
        /// <summary>
        /// A player with no gamer counts as local. Only a gamer that is not a LocalNetworkGamer
        /// makes this false.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                if (m_gamer != null)
                {
                    if (m_gamer is LocalNetworkGamer)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
        }
        public bool IsOfflineGuest
        {
            get
            {
                return m_gamer == null;
            }
        }

        public Player()
        {
        }

        public Player(NetworkGamer gamer)
        {
            m_gamer = gamer;
            m_name = gamer.Gamertag;
            // The gamer's Tag points back at this Player, so the session can find the player from
            // a gamer.
            gamer.Tag = this;
            // Only local gamers have a pad index. Remote players keep 0.
            if (IsLocal)
            {
                // IsLocal with a non-null gamer means the gamer is a LocalNetworkGamer, so the
                // cast holds.
                m_gamePad = (int)((LocalNetworkGamer)gamer).SignedInGamer.PlayerIndex;
            }
        }

        public Player(string name, int gamePad)
        {
            m_name = name;
            m_gamePad = gamePad;
        }

        public virtual void Update(float deltaTime)
        {
        }

        /// <summary>
        /// Sends the packet to a specific member in the current game session.
        /// </summary>
        /// <param name="reciever">NetworkGamer with reciever of the packet intended for.</param>
        public void SendData(NetworkGamer reciever)
        {
            // Guests have no gamer, so there is no Id for WritePacket to write and nothing is
            // sent.
            if (IsOfflineGuest)
            {
                return;
            }
            // Get the pooled packet writer for writing the network data
            PacketWriter writer = Manager.Session.GetPacketWriter((byte)PacketType.NetLobbyPlayerData);

            WritePacket(writer);
            // A directed send goes out through the session host cast to LocalNetworkGamer, so the
            // cast throws unless the host is on this machine. A null receiver broadcasts to all
            // other machines instead.
            if (reciever != null)
            {
                //Send the data to the network gamer
                ((LocalNetworkGamer)Manager.Session.NetworkSession.Host).SendData(writer, SendDataOptions.ReliableInOrder, reciever);
            }
            else
            {
                Manager.Session.SendToAllOtherMachines(writer, SendDataOptions.ReliableInOrder);
            }
        }

        /// <summary>
        /// Called by the parent SendData.
        /// </summary>
        /// <param name="writer"></param>
        protected virtual void WritePacket(PacketWriter writer)
        {
            // The gamer Id is written before the color, but ReadPacket reads only the color. The
            // Id must be consumed before ReadPacket runs, and overrides must keep both sides in
            // the same order.
            writer.Write(Gamer.Id);
            writer.Write(Color);
        }

        /// <summary>
        /// Reads the player's data from the packet. This is called by the game session.
        /// </summary>
        /// <param name="reader">PacketReader with data to be read from.</param>
        public virtual void ReadPacket(PacketReader reader)
        {
            m_color = reader.ReadColor();
        }

        /// <summary>
        /// Called by the game session to clear a specific player.
        /// </summary>
        public virtual void Clear()
        {
            // After this the player reports as an offline guest and as local. Name and color are
            // kept.
            m_gamer = null;
        }
    }
}
