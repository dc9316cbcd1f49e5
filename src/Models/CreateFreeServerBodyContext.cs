using System.Text.Json.Serialization;

namespace DreadHunger.Models;

[JsonSerializable(typeof(CreateFreeServerBody))]
[JsonSerializable(typeof(GameSetting))]
public partial class CreateFreeServerBodyContext: JsonSerializerContext;
