using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DreadHunger.Models
{
    /// <summary>
    /// 地图信息领域
    /// </summary>
    public class MapInfo
    {
        /// <summary>
        ///  地图编号
        /// </summary>
        public string? Map {  get; set; }
        /// <summary>
        /// 地图名称
        /// </summary>
        public string? MapName { get; set; }
        /// <summary>
        /// 地图介绍
        /// </summary>
        public string? MapIntroduce { get; set; }
        /// <summary>
        /// 是否需要mod
        /// </summary>
        public int IsNeedMod{ get; set; }
        /// <summary>
        /// mod名称
        /// </summary>
        public string ModName { get; set; }
    }

    /// <summary>
    /// 地图字典类，继承自<see cref="Dictionary{TKey,TValue}"/>，其中键为字符串，值为<see cref="MapInfo"/>
    /// </summary>
    public class MapInfoDictionary : Dictionary<string, MapInfo> { }

    /// <summary>
    /// Custom source generation context for the <see cref="MapInfo"/> and other associated types.
    /// </summary>
    [JsonSerializable(typeof(MapInfoDictionary))]
    public partial class MapInfoContext : JsonSerializerContext
    {
    }
}
