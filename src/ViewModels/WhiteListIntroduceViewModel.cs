/*
 * Backs a whitelist introduction dialog. Closing swaps the dialog's content back to a settings
 * view model, while the report command asks the navigation service for the report page and then
 * dismisses the dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DreadHunger.Services;
using SukiUI.Dialogs;

namespace DreadHunger.ViewModels
{
    public partial class WhiteListIntroduceViewModel : ObservableObject
    {
        private readonly ISukiDialog _sukiDialog;
        private ServerSettingsViewModel _viewModel;
        private readonly PageNavigationService _pageNavigationService;
        public WhiteListIntroduceViewModel(ISukiDialog sukiDialog,PageNavigationService pageNavigationService, ServerSettingsViewModel viewModel)
        {
            _sukiDialog = sukiDialog;
            _pageNavigationService = pageNavigationService;

            _viewModel = viewModel;
        }

        [RelayCommand]
        public void Close()
        {
            // Passing the same ServerSettingsViewModel back lets the settings dialog keep the
            // state it had before this introduction opened.
            _sukiDialog.ViewModel = new SettingsViewModel(_sukiDialog, _viewModel);
        }
        [RelayCommand]
        public void OpenReportCommand()
        {
            // Navigation is requested before dismissing, while the dialog host is still active.
            _pageNavigationService.RequestNavigation<ReportViewModel>();
            // The dialog closes so the report page, where the ID is copied, can be used.
            _sukiDialog.Dismiss();
        }
    }
}
