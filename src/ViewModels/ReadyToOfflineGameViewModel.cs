/*
 * Shows an instructions page whose Title feeds the SukiUI stack page header. Its command moves the
 * parent OfflineGameViewModel on to the next page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Controls;

namespace DreadHunger.ViewModels;

public partial class ReadyToOfflineGameViewModel : ObservableObject,ISukiStackPageTitleProvider
{
    public readonly OfflineGameViewModel _viewModel;

    [ObservableProperty] private string _title = "使用说明";

    public ReadyToOfflineGameViewModel(OfflineGameViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    [RelayCommand]
    public void UseOfflineGame()
    {
        // The new page gets the same parent, so it can change ActiveVm again.
        _viewModel.ActiveVm = new FlushSteamIdViewModel(_viewModel);
    }
}
