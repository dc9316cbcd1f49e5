using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Services;
using SukiUI.Dialogs;

namespace DreadHunger.ViewModels
{
    /// <summary>
    /// The 服务器设置 dialog: the server region and the auto-create switch, saved to the theme file,
    /// the card's EOSPlusID and game announcement (filled by SettingsView when it loads), and the two
    /// help dialogs, which come back here when closed.
    /// </summary>
    public partial class SettingsViewModel : ObservableObject
    {
        public readonly ConfigManager _configManager;
        private readonly ISukiDialog _dialog;
        private readonly ServerSettingsViewModel _viewModel;

        [ObservableProperty] private string? _EOSPlusID;
        [ObservableProperty] private string? _EOSPlusIDTime;
        [ObservableProperty] private string? _gameAnnounce;
        [ObservableProperty] private bool _autoCreateServer;

        public ObservableCollection<ServerLocation> ServerLocations { get; } = [];

        public SettingsViewModel(ISukiDialog dialog, ServerSettingsViewModel viewModel)
        {
            _dialog = dialog;
            _viewModel = viewModel;
            _configManager = viewModel.ViewModel._configManager;
            _autoCreateServer = _configManager.GetConfig().Theme.AutoCreateServer;
            // The region is sent as "server" in every create request.
            foreach (var (server, name) in new[] { ("sh", "华东 上海"), ("gz", "华南 广州"), ("bj", "华北 北京"), ("hk", "香港") })
            {
                ServerLocations.Add(new ServerLocation(this)
                {
                    Server = server,
                    ServerName = name,
                    IsChecked = server == _configManager.GetConfig().Theme.Server
                });
            }
        }

        public void ChangeServerLocation(ServerLocation serverLocation)
        {
            foreach (var location in ServerLocations)
                location.IsChecked = location == serverLocation;
            _configManager.GetConfig().Theme.Server = serverLocation.Server;
            _configManager.SaveThemeConfig();
        }

        partial void OnAutoCreateServerChanged(bool value)
        {
            _configManager.GetConfig().Theme.AutoCreateServer = value;
            _configManager.SaveThemeConfig();
        }

        [RelayCommand]
        public void ShowWhiteListIntroduce()
        {
            _dialog.ViewModel = new WhiteListIntroduceViewModel(_dialog, _viewModel.ViewModel._nav, _viewModel);
        }

        [RelayCommand]
        public void ShowGameAnnounceProtocol()
        {
            _dialog.ViewModel = new GameAnnounceProtocolViewModel(_dialog, _viewModel);
        }

        [RelayCommand]
        public void Close()
        {
            _dialog.Dismiss();
        }
    }
}
