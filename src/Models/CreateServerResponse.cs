using System.Collections.Generic;

namespace DreadHunger.Models
{
    /// <summary>
    /// Holds an open set of keys with object values, so readers must check each value's runtime
    /// type before using it.
    /// </summary>
    public class Data : Dictionary<string, object>
    {

    }

    public class CreateServerResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public Data Data { get; set; }
        public string Dhs_log_download { get; set; }
        public string Dhs_log_preview { get; set; }
        public int Wait_start_time { get; set; }
        public string Stop_room_api { get; set; }
        public string Gm_console_url { get; set; }
        public string Restart_room_api { get; set; }
    }
}
