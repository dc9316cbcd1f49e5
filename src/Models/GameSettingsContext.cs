namespace DreadHunger.Models
{
    using global::System.Text.Json.Serialization;

    [JsonSerializable(typeof(global::DreadHunger.Models.GameSettings))]
    [JsonSerializable(typeof(global::DreadHunger.Models.DoubleSetting))]
    [JsonSerializable(typeof(global::DreadHunger.Models.IntSetting))]
    [JsonSerializable(typeof(int))]
    [JsonSerializable(typeof(double))]
    public partial class GameSettingsContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
