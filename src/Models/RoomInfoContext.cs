using System.Text.Json;

namespace DreadHunger.Models;

[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::DreadHunger.Models.RoomInfo))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(int))]
public partial class RoomInfoContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
}
