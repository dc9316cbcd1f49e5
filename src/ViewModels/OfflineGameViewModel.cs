/*
 * Stores the services an offline-game page view model receives by constructor injection, each in a
 * read-only field, and passes a title, gamepad icon, description and a number to its base class.
 */
using DreadHunger.Models;
using DreadHunger.Views;
using Material.Icons;
using DreadHunger.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace DreadHunger.ViewModels;

public partial class OfflineGameViewModel : DemoPageBase
{
    public global::Avalonia.Visual _visual;
    public readonly ConfigManager _configManager;
    public readonly PageNavigationService _nav;
    public readonly ISukiDialogManager _dialogManager;
    public readonly ISukiToastManager _toastManager;
    /// <summary>
    /// The toolkit's source generator turns this field into an ActiveVm property that raises change
    /// notification when a different title provider is assigned.
    /// </summary>
    [ObservableProperty] private ISukiStackPageTitleProvider _activeVm;

    public OfflineGameViewModel(PageNavigationService nav,ConfigManager configManager,
        ISukiDialogManager dialogManager,ISukiToastManager toastManager) 
        : base("离线版游戏", MaterialIconKind.GamepadOutline, "一键免费玩DreadHunger", 3)
    {
        _configManager = configManager;
        _nav = nav;
        _dialogManager = dialogManager;
        _toastManager = toastManager;
    }
}
