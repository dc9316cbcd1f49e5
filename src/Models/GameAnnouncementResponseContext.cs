using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::DreadHunger.Models.GameAnnouncementResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(int))]
    public partial class GameAnnouncementResponseContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
