#nullable enable

namespace DreadHunger.Models;

[global::System.Text.Json.Serialization.JsonSourceGenerationOptions(WriteIndented = true, PropertyNameCaseInsensitive = true, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::DreadHunger.Models.SessionListResponse))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(int))]
public partial class DreadHungerJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
{
}
