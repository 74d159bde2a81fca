/*
 * Numbers the kinds of network packets; the lobby sends and reads the type as one byte.
 */
namespace XNaN.Objects.Network {
    public enum PacketType {
        FileTransferStarted,
        FileTransferBytes,
        FileTransferFinished,

        TimerStart,
        TimerStartAck,
        TimerAdjust,

        /// <summary>
        /// The lobby values start at 20, so NetLobbyChangeColor is 21 and NetLoadStartGame is 23.
        /// </summary>
        NetLobbyPlayerData = 20,
        NetLobbyChangeColor,

        NetLoadDoneLoading,
        NetLoadStartGame
    }
}
