using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    /// <summary>
    /// Custom source generation context for the <see cref="RoomIp"/> and other associated types.
    /// </summary>
    [JsonSerializable(typeof(RoomIp))]
    [JsonSerializable(typeof(int))]
    public partial class RoomIpContext : JsonSerializerContext
    {
    }
}
