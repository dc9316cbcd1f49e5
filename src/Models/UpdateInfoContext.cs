using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    [JsonSerializable(typeof(UpdateInfo))]
    public partial class UpdateInfoContext : JsonSerializerContext
    {
    }
}
