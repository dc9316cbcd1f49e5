using System.Text.Json;
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

[JsonSerializable(typeof(ServerAlive))]
[JsonSerializable(typeof(int))]
public partial class ServerAliveContext : JsonSerializerContext
{
}
