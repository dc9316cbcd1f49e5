/*
 * Holds a room's name and numeric id together with its game server IP and port.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

public class RoomInfo
{
    public string RoomName { get; set; }
    public int RoomId { get; set; }
    public string GameServerIp { get; set; }
    public int Port { get; set; }
}
