/*
 * Pairs a map or play-mode key with its model and a check flag. MapListInfo only holds values,
 * while PlayListInfo keeps the ServerSettingsViewModel given to its constructor. On each IsChecked
 * write, PlayListInfo stores the value, calls that view model's LoadModeCheckbox, and then raises
 * PropertyChanged.
 */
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
        /// Unlike PlayListInfo.IsChecked, this plain property raises no change notification.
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
                // The field is set first so the new value is already in place when
                // LoadModeCheckbox runs and when listeners are notified.
                _isChecked = value;
                // This runs on every assignment, even one that repeats the current value.
                _serverSettingsViewModel.LoadModeCheckbox();
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional makes this do nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
