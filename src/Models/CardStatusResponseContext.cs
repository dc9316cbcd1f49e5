using System.Text.Json.Serialization;

namespace DreadHunger.Models;

[JsonSerializable(typeof(CardStatusResponse))]
public partial class CardStatusResponseContext : JsonSerializerContext;
