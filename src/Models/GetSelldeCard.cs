namespace DreadHunger.Models;

/// <summary>
/// Details for looking up a sold card; unset properties stay null.
/// </summary>
public class GetSelldeCard
{
    public string Contact { get; set; }

    public string Out_trade_no { get; set; }

    public string PayChannelNo { get; set; }
}
