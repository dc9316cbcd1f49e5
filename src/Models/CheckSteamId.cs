/*
 * Holds a Steam ID check result and registers it with System.Text.Json source-generated
 * serialization.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    public class CheckSteamId
    {
        public int Code { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Underscored names match JSON keys under default naming options.
        /// </summary>
        public string Steam_id { get; set; }
        public string Steam_name { get; set; }
    }

    [JsonSerializable(typeof(CheckSteamId))]
    public partial class CheckSteamIdContext : JsonSerializerContext
    {
    }
}
