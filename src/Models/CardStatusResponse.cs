namespace DreadHunger.Models;

/// <summary>
/// 卡片状态响应
/// </summary>
public class CardStatusResponse
{
    /// <summary>
    /// 返回代码
    /// </summary>
    public int Code { get; set; }

    /// <summary>
    /// 返回消息
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// 剩余时间
    /// </summary>
    public int? RemainingTime { get; set; }

    /// <summary>
    /// 激活状态
    /// </summary>
    public int? IsActive { get; set; }
}
