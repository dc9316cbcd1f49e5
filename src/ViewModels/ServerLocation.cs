/*
 * A selectable server entry whose command hands a chosen entry back to the owning
 * SettingsViewModel.
 */
using CommunityToolkit.Mvvm.Input;

namespace DreadHunger.ViewModels
{
    public partial class ServerLocation
    {
        private SettingsViewModel _settingsViewModel;
        public ServerLocation(SettingsViewModel settingsViewModel)
        {
            _settingsViewModel = settingsViewModel;
        }
        public string Server { get; set; }
        public string ServerName { get; set; }
        public bool IsChecked { get; set; }

        /// <summary>
        /// Generates ChangeServerLocationCommand; the bound command parameter, not necessarily this
        /// instance, is what gets forwarded.
        /// </summary>
        [RelayCommand]
        public void ChangeServerLocation(ServerLocation serverLocation)
        {
            _settingsViewModel.ChangeServerLocation(serverLocation);
        }
    }
}
