/*
 * Defines a reply holding a numeric code and message, with a source-generated System.Text.Json
 * context to serialize it.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    public class Response
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    [JsonSerializable(typeof(Response))]
    public partial class ResponseContext : JsonSerializerContext;
}
