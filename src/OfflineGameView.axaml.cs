using Avalonia.Controls;
using Avalonia.Interactivity;
using DreadHunger.ViewModels;

namespace DreadHunger;

public partial class OfflineGameView : UserControl
{
    public OfflineGameView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Keeps this view for the file picker and opens the page on its first step: the manage step
    /// when a game is bound as offline, else the instructions.
    /// </summary>
    private void UserControl_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is OfflineGameViewModel vm)
        {
            if (vm._visual == null)
            {
                vm._visual = this;
            }
            if (vm.ActiveVm == null)
            {
                vm.ActiveVm = vm._configManager.GetConfig().IsOfflineGame
                    ? new OfflineGameManageViewModel(vm)
                    : new ReadyToOfflineGameViewModel(vm);
            }
        }
    }
}
