using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DreadHunger.Models;
// 可序列化的文件放在这里

[JsonSerializable(typeof(GetSelldeCard))]
[UnconditionalSuppressMessage("AOT", "IL3050: Calling members annotated with 'RequiresDynamicCodeAttribute' may break functionality when AOT compiling.", Justification = "Parsing a value type")]
public partial class GetSelldeCardContext : JsonSerializerContext;

/// <summary>
/// Details for looking up a sold card; unset properties stay null.
/// Property names are the JSON keys as written, so renaming one changes what is sent and read.
/// </summary>
public class GetSelldeCard
{
    public string? Contact { get; set; } // 联系方式

    public string? Out_trade_no { get; set; } // 订单信息

    public string? PayChannelNo { get; set; } // 支付通道
}
