using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    [JsonSerializable(typeof(TimeCardInfo))]
    [JsonSerializable(typeof(List<TimeCard>))]
    [JsonSerializable(typeof(List<PayChannelInfo>))]
    [JsonSerializable(typeof(TimeCard))]
    [JsonSerializable(typeof(PayChannelInfo))]
    public partial class TimeCardInfoContext : JsonSerializerContext
    {

    }
}
