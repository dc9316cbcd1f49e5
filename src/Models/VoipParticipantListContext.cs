using System.Text.Json;
using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    [JsonSerializable(typeof(VoipParticipantList))]
    [JsonSerializable(typeof(List<VoipParticipant>))]
    [JsonSerializable(typeof(double))]
    [JsonSerializable(typeof(bool))]
    public partial class VoipParticipantListContext : JsonSerializerContext
    {
    }
}
