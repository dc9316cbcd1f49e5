/*
 * Backs a dialog page that keeps the dialog and the server settings view model only so it can
 * rebuild the settings page on close.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Dialogs;
using DreadHunger.ViewModels;

namespace DreadHunger.ViewModels
{
    public partial class GameAnnounceProtocolViewModel : ObservableObject
    {
        private readonly ISukiDialog _sukiDialog;
        private ServerSettingsViewModel _viewModel;
        public GameAnnounceProtocolViewModel(ISukiDialog sukiDialog, ServerSettingsViewModel viewModel)
        {
            _sukiDialog = sukiDialog;
            _viewModel = viewModel;
        }

        [RelayCommand]
        public void Close()
        {
            // Swaps the dialog's content back to a fresh SettingsViewModel instead of dismissing,
            // so the dialog stays open.
            _sukiDialog.ViewModel = new SettingsViewModel(_sukiDialog, _viewModel);
        }
    }
}
