using System.Text.Json.Serialization;

namespace DreadHunger.Models;

[JsonSerializable(typeof(ModeInfoDictionary))]
public partial class ModeInfoContext : JsonSerializerContext;
