/*
 * Describes the JSON replies returned when a room is created or checked for liveness, and
 * registers the create reply with a source-generated System.Text.Json context so it can be read
 * without reflection.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace DreadHunger.Models
{
    /// <summary>
    /// When System.Text.Json fills this dictionary, each object value arrives as a JsonElement, so
    /// callers must check its kind before converting it.
    /// </summary>
    public class Data : Dictionary<string, object>
    {

    }

    public class CreateServerResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public Data Data { get; set; }
        /// <summary>
        /// The context sets no naming policy, so underscored names like this one match JSON keys
        /// spelled exactly the same way.
        /// </summary>
        public string Dhs_log_download { get; set; }
        public string Dhs_log_preview { get; set; }
        public int Wait_start_time { get; set; }
        public string Stop_room_api { get; set; }
        public string Gm_console_url { get; set; }
        public string Restart_room_api { get; set; }
    }

    public class ServerAlive
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string Server_ip { get; set; }
        public int Room_id { get; set; }
        public string Region { get; set; }
        public string Map { get; set; }
        public string Dhs_log_download { get; set; }
        public string Dhs_log_preview { get; set; }
        public string Stop_room_api { get; set; }
        public string Gm_console_url { get; set; }
        public string Restart_room_api { get; set; }
    }

    [JsonSerializable(typeof(CreateServerResponse))]
    [JsonSerializable(typeof(Data))]
    [JsonSerializable(typeof(int))]
    public partial class CreateServerResponseContext : JsonSerializerContext
    {
    }
}
