#nullable disable
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

#pragma warning disable 1591
[JsonSerializable(typeof(List<GameHistory>))]
[JsonSerializable(typeof(GameHistory))]
public partial class GameHistoryContext : JsonSerializerContext
{
}
#pragma warning restore 1591
