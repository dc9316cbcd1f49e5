using DreadHunger.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;

namespace DreadHunger.Models
{
    /// <summary>
    /// 地图信息视图模型
    /// </summary>
    public class MapListInfo
    {
        public string? MapNumber { get; set; }
        public MapInfo MapItem { get; set; }

        /// <summary>
        /// A plain auto-property, so ticking a map notifies nothing, unlike PlayListInfo.IsChecked.
        /// </summary>
        public bool IsChecked { get; set; }
    }
    /// <summary>
    /// 游戏玩法视图模型
    /// </summary>
    public class PlayListInfo : INotifyPropertyChanged
    {
        private readonly ServerSettingsViewModel _serverSettingsViewModel;

        /// <param name="serverSettingsViewModel">
        /// 服务器设置视图模型
        /// </param>
        public PlayListInfo(ServerSettingsViewModel serverSettingsViewModel)
        {
            // Every IsChecked assignment calls back into this view model, so a null argument makes
            // the first assignment throw.
            _serverSettingsViewModel = serverSettingsViewModel;
        }

        public string? PlayNumber { get; set; }
        public PlayInfo PlayItem { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The field is stored before LoadModeCheckbox runs, so anything that reads
                // IsChecked during that call already sees the new value.
                _isChecked = value;
                // This runs on every assignment, even one that repeats the current value, and no
                // PropertyChanged event is raised here.
                _serverSettingsViewModel.LoadModeCheckbox();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// 游戏玩法信息领域
    /// </summary>
    public class PlayInfo
    {
        /// <summary>
        ///  游戏玩法编号
        /// </summary>
        public string? Play { get; set; }
        /// <summary>
        /// 玩法类型
        /// </summary>
        public int PlayType { get; set; }
        /// <summary>
        /// 玩法名称
        /// </summary>
        public string? PlayName { get; set; }
        /// <summary>
        /// 玩法介绍
        /// </summary>
        public string? PlayIntroduce { get; set; }
        /// <summary>
        /// 是否免费
        /// </summary>
        public int PlayIsFree { get; set; }
        /// <summary>
        /// 是否需要mod
        /// </summary>
        public int IsNeedMod { get; set; }
        /// <summary>
        /// mod名称
        /// </summary>
        public string ModName { get; set; }
    }

    /// <summary>
    /// 游戏玩法字典类，继承自<see cref="Dictionary{TKey,TValue}"/>，其中键为字符串，值为<see cref="PlayInfo"/>
    /// </summary>
    public class PlayInfoDictionary : Dictionary<string, PlayInfo> { }
}
