using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace DreadHunger.Models
{
    [JsonSerializable(typeof(List<PatchContent>))]
    public partial class PatchContentContext : JsonSerializerContext
    {
    }
}
