#nullable disable
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

#pragma warning disable 1591
[JsonSerializable(typeof(List<IpPortData>))]
[JsonSerializable(typeof(IpPortData))]
[JsonSerializable(typeof(int))]
public partial class IpPortDataContext : JsonSerializerContext
{
}
#pragma warning restore 1591
