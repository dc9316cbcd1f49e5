using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    [JsonSerializable(typeof(PlayInfoDictionary))]  // Car数据格式
    public partial class PlayInfoContext : JsonSerializerContext
    {
        
    }
    
    #region Car数据格式
    /// <summary>
    /// Fields missing from the JSON stay null or 0, so PlayIsFree then means a redeem code is
    /// needed and IsNeedMod takes the first case.
    /// </summary>
    public class PlayInfo
    {
        public string? Play { get; set; }  // Car/Driver/Z280
        /// <summary>
        /// Car/Driver/Train/Speedboat/Spacecraft
        /// </summary>
        public int PlayType { get; set; }
        public string? PlayName { get; set; } // 雷克萨斯电动Z GENESIS Z600 23款 标准版运动 / 测试灾难级载具 / 福特巡航者
        public string? PlayIntroduce { get; set; } //简介
        /// <summary>
        /// 0 需要兑换码
        /// 1 免费
        /// </summary>
        public int PlayIsFree { get; set; }
        /// <summary>
        /// 0 被cts收录，数据来自官方
        /// 1 未被cts收录，数据来自玩家自定义
        /// 2 使用mod，数据来自玩家自定义
        /// </summary>
        public int IsNeedMod { get; set; }
        /// <summary>
        /// Mod名称
        /// </summary>
        public string? ModName { get; set; }
    }

    /// <summary>
    /// Named subclass so PlayInfoContext can generate its serializer; JSON property names become
    /// the keys.
    /// </summary>
    public class PlayInfoDictionary : Dictionary<string, PlayInfo>
    {
    }
    #endregion
}
