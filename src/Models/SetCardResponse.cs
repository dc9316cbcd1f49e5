/*
 * Holds the reply to a card-setting request, with a source-generated context so System.Text.Json
 * can read it without reflection.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    public class SetCardResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public int RemainingTime { get; set; }
    }

    [JsonSerializable(typeof(SetCardResponse))]
    public partial class SetCardResponseContext : JsonSerializerContext
    {
    }
}
