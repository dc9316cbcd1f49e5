using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

[JsonSerializable(typeof(List<ModContent>))]
public partial class ModContentContext : JsonSerializerContext
{
}
