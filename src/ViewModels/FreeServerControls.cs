using DreadHunger.Models;

namespace DreadHunger.ViewModels
{
    /// <summary>
    /// The free-server room this user hosts, from the RoomInfo the server returned.
    /// </summary>
    public class FreeServerControls
    {
        public FreeServerControls(RoomInfo? room)
        {
            RoomName = room?.RoomName;
            RoomId = room?.RoomId ?? 0;
            GameServerIp = room?.GameServerIp;
            Port = room?.Port ?? 0;
        }

        public string? RoomName { get; }
        public int RoomId { get; }
        public string? GameServerIp { get; }
        public int Port { get; }

        /// <summary>
        /// "ip:port", the form the join helper reads.
        /// </summary>
        public string IpAndPort => $"{GameServerIp}:{Port}";
    }
}
