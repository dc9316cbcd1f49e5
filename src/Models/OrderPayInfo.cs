/*
 * Carries RequestTime, Out_trade_no and PayGateway, plus a source-generated System.Text.Json
 * context covering this type and bare long values.
 */
using System.Text.Json.Serialization;

namespace DreadHunger.Models;

public class OrderPayInfo
{
    public long RequestTime { get; set; }
    public string Out_trade_no { get; set; }
    public string PayGateway { get; set; }
}

[JsonSerializable(typeof(OrderPayInfo)), JsonSerializable(typeof(long))]
public partial class OrderPayInfoContext : JsonSerializerContext;
